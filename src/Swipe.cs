using UnityEngine;

/// <summary>
/// A finished swipe: the pointer positions it passed through and how long it took.
/// </summary>
public class Swipe
{
	public readonly Vector2[] points;
	public readonly float totalTime;
	public readonly float deltaTime;

	public Swipe(Vector2[] points, float totalTime, float deltaTime)
	{
		this.points = points;
		this.totalTime = totalTime;
		this.deltaTime = deltaTime;
	}
}
