/*
 * Static helpers for Unity code that treats the XZ plane as 2D: each Vector2 maps x to world x and
 * y to world z. They normalise angles, convert paths between local and world space, and build
 * rectangles from bounds. They also convert float paths to and from ClipperLib integer paths
 * through a caller-chosen fixed-point scale, and compute cumulative path lengths, triangle areas
 * and eased interpolation. The path conversions can fill ListOfVector2 instances taken from a
 * PathPool.
 */
using ClipperLib;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Handy
{
	/// <summary>
	/// Shifts by whole turns until the angle is in [0, 360), so -30 becomes 330 and 725 becomes 5.
	/// </summary>
	public static float ClampAngle(float angle)
	{
		while (angle >= 360)
			angle -= 360;
		while (angle < 0)
			angle += 360;

		return angle;
	}
	
	public static Vector3 ClampAngles(Vector3 angles)
	{
		angles.x = ClampAngle(angles.x);
		angles.y = ClampAngle(angles.y);
		angles.z = ClampAngle(angles.z);
		return angles;
	}

	public static Vector3 Vector2DToVector3D(Vector2 pos, float y = 0f)
	{
		return new Vector3(pos.x, y, pos.y);
	}

	public static Vector2 Vector3DToVector2D(Vector3 pos)
	{
		return new Vector2(pos.x, pos.z);
	}

	/// <summary>
	/// Each entry of distances is the length walked from the first point, so the first is always 0;
	/// (0,0),(3,4),(3,10) gives 0,5,11 and returns 11, while an empty list gives 0.
	/// </summary>
	public static float GetDistancesBetweenPositions2D(List<Vector2> positions, out List<float> distances)
	{
		var totalDistance = 0.0f; 
		
		distances = new List<float>(positions.Count);
		for (int p = 0; p < positions.Count; ++p)
		{
			float distance = 0f;
			if (p > 0)
				distance = (positions[p] - positions[p - 1]).magnitude;
			
			totalDistance += distance;
			distances.Add(totalDistance);
		}

		return totalDistance;
	}

	/// <summary>
	/// A null list counts as empty and the shorter list is padded with its constant, so Xs [1,2,3],
	/// Ys [5] and constantY 0 give (1,5),(2,0),(3,0).
	/// </summary>
	public static List<Vector2> CreateVector2sFromFloats(List<float> Xs, List<float> Ys, float constantX, float constantY)
	{
		var outps = new List<Vector2>();
		int XCount = 0, YCount = 0;
		if (Xs != null)
			XCount = Xs.Count;
		if (Ys != null)
			YCount = Ys.Count;

		int commonIndex = Mathf.Max(XCount, YCount);
		for (int i = 0; i < commonIndex; ++i)
		{
			var p = Vector2.zero;
			if (i < XCount)
				p.x = Xs[i];
			else
				p.x = constantX;
			
			if (i < YCount)
				p.y = Ys[i];
			else
				p.y = constantY;
			
			outps.Add(p);
		}
		
		return outps;
	}
	
	public static List<Vector2> PathToWorldSpace(Transform transform, List<Vector2> path)
	{
		var result = new List<Vector2>(path.Count);
		for (int p = 0; p < path.Count; ++p)
		{
			// The 2D point is placed at height 0 before transforming; the transformed height is
			// then dropped.
			var p1 = transform.TransformPoint(Vector2DToVector3D(path[p]));
			var p2 = Vector3DToVector2D(p1);
			result.Add(p2);
		}

		return result;
	}

	public static List<Vector2> PathToLocalSpace(Transform transform, List<Vector2> path)
	{
		var result = new List<Vector2>(path.Count);
		for (int p = 0; p < path.Count; ++p)
		{
			var p1 = transform.InverseTransformPoint(Vector2DToVector3D(path[p]));
			var p2 = Vector3DToVector2D(p1);
			result.Add(p2);
		}

		return result;
	}
	
	public static List<Polygon2D> PathsToPolygons(List<List<Vector2>> paths)
	{
		var polygons = new List<Polygon2D>(paths.Count);
		for (int p = 0; p < paths.Count; ++p)
		{
			var polygon = new Polygon2D();
			polygon.SetPath(paths[p]);
			polygons.Add(polygon);
		}
		
		return polygons;
	}
	
	public static ListOfVector2 BoundsToPath(Bounds bounds)
	{
		var path = new ListOfVector2();
		
		path.Add(new Vector2(bounds.min.x, bounds.min.z));
		path.Add(new Vector2(bounds.max.x, bounds.min.z));
		path.Add(new Vector2(bounds.max.x, bounds.max.z));
		path.Add(new Vector2(bounds.min.x, bounds.max.z));

		return path;
	}
	
	public static List<IntPoint> PathToIntPath(List<Vector2> path, float fixedPointScale)
	{
		var intPath = new List<IntPoint>(); 
		for (int p = 0; p < path.Count; ++p)
		{
			var cPoint = path[p];
			// The cast to long truncates toward zero, so 1.239 at scale 100 becomes 123 and that
			// precision is lost on the way back.
			var intPoint = new IntPoint((long)(cPoint.x * fixedPointScale), (long)(cPoint.y * fixedPointScale));
			intPath.Add(intPoint);
		}

		return intPath;
	}
	
	public static ListOfVector2 IntPathToPath(List<IntPoint> intPath, float fixedPointScale)
	{
		var path = new ListOfVector2();
		for (int p = 0; p < intPath.Count; ++p)
		{
			var intPoint = intPath[p];
			var point = new Vector2(intPoint.X / fixedPointScale, intPoint.Y / fixedPointScale);
			path.Add(point);
		}
		
		return path;
	}
	
	/// <summary>
	/// Appends to path without clearing it first.
	/// </summary>
	public static void IntPathToPath(ListOfVector2 path, List<IntPoint> intPath, float fixedPointScale)
	{
		for (int p = 0; p < intPath.Count; ++p)
		{
			var intPoint = intPath[p];
			var point = new Vector2(intPoint.X / fixedPointScale, intPoint.Y / fixedPointScale);
			path.Add(point);
		}
	}
	
	public static ListOfListOfVector2 IntPathsToPaths(List<List<IntPoint>> intPaths, float fixedPointScale)
	{
		var paths = new ListOfListOfVector2(intPaths.Count);
		for (int i = 0; i < intPaths.Count; ++i)
		{
			var intPath = intPaths[i];
			var path = IntPathToPath(intPath, fixedPointScale);
			paths.Add(path);
		}

		return paths;
	}

	/// <summary>
	/// Takes one path from pathsPool per integer path and fills it; no list is returned.
	/// </summary>
	public static void IntPathsToPathsPool(PathPool pathsPool, List<List<IntPoint>> intPaths, float fixedPointScale)
	{
		for (int i = 0; i < intPaths.Count; ++i)
		{
			var path = pathsPool.Take();
			IntPathToPath(path, intPaths[i], fixedPointScale);
		}
	}
	
	/// <summary>
	/// Heron's formula from the three side lengths; sides 3, 4 and 5 give s 6 and area
	/// sqrt(6*3*2*1) = 6.
	/// </summary>
	public static float AreaOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
	{
		var a = (p1 - p2).magnitude;
		var b = (p2 - p3).magnitude;
		var c = (p3 - p1).magnitude;

		var s = (a + b + c) / 2;
		return Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));
	}
	
	/// <summary>
	/// Smoothstep for the first half and linear for the second.
	/// </summary>
	public static float EaseIn(float a, float b, float t)
	{
		return t < 0.5f ? Mathf.SmoothStep(a, b, t) : Mathf.Lerp(a, b, t);
	}

	public static float EaseOut(float a, float b, float t)
	{
		return t < 0.5f ? Mathf.Lerp(a, b, t) : Mathf.SmoothStep(a, b, t);
	}

}
