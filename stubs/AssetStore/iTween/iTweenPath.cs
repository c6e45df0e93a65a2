// Stand-in for the iTween asset's iTweenPath (a named path of nodes placed in the scene, not rebuilt).
using System;
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	// The nodes of the active path of that name (any case), or null.
	public static Vector3[] GetPath(string requestedName)
	{
		foreach (var path in FindObjectsOfType<iTweenPath>())
		{
			if (string.Equals(path.pathName, requestedName, StringComparison.OrdinalIgnoreCase))
			{
				return path.nodes.ToArray();
			}
		}
		return null;
	}
}
