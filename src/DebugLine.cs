using System;
using UnityEngine;

/// <summary>
/// A line DebugLines keeps until time passes duration. A class, so DebugLines can age it in place.
/// </summary>
[Serializable]
public class DebugLine
{
	public Vector3 p0;
	public Vector3 p1;
	public Color color;
	public bool worldSpace;
	public float duration;
	public float time;
}
