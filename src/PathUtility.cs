/*
 * Geometry helpers for 2D polylines, open or closed. They compute segment normals, per-vertex
 * averaged directions, and segment and running lengths. From these they answer arc-length lookups
 * for points, directions and rotations, find nearest points, offset paths and build a triangle
 * strip between a path and its offset. The list generators share an optional Cache: each stores
 * its list back, and later calls return that list while its count equals the path's point count.
 * Arc-length queries search the running lengths for the segment, then interpolate inside it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathUtility {

	/// <summary>
	/// Per-thread scratch buffers for GetNearestLinearPoint. ThreadStatic gives each thread its own
	/// copy starting at null, hence the lazy creation there.
	/// </summary>
	[System.ThreadStatic]
	private static ListOfVector2 _tempOffsetPath1;
	[System.ThreadStatic]
	private static ListOfVector2 _tempOffsetPath2;
	[System.ThreadStatic]
	private static PathUtility.Cache _tempOffsetCache;

	public enum RibbonType {
		KeepPath,
		BestFit
	}

	public enum ExtrudeMethod {
		ExtrudeRound,
		ExtrudeSimple
	}

	public enum PathType {
		Closed,
		Open
	}

	/// <summary>
	/// Memo for one path: lists count as valid only while their count equals the point count, and
	/// the path type is not checked. After moving points without changing the count, the caller
	/// must Clear it or stale values come back. totalDistance is -1 until GenerateDistances fills
	/// it.
	/// </summary>
	public class Cache {
		public List<float> distances;
		public List<float> accumulatedDistances;
		public ListOfVector2 normals;
		public ListOfVector2 tangents;
		public float totalDistance = -1;
		public void Clear() {
			if (distances != null) { distances.Clear(); }
			if (accumulatedDistances != null) { accumulatedDistances.Clear(); }
			if (normals != null) { normals.Clear(); }
			if (tangents != null) { tangents.Clear(); }
			totalDistance = -1;
		}
	}

	/// <summary>
	/// Turns the unit direction p1→p2 by 90° clockwise, (dx,dy)→(dy,-dx); (0,0)→(1,0) gives (0,-1).
	/// Coincident points give zero instead of dividing by zero.
	/// </summary>
	private static Vector2 LineNormal(Vector2 p1, Vector2 p2) {
		float dx = (p2.x - p1.x);
		float dy = (p2.y - p1.y);
		if (dx == 0 && dy == 0) { return Vector2.zero; }
		// Normalize
		float invLen = 1f / Mathf.Sqrt(dx * dx + dy * dy);
		dx = dx * invLen;
		dy = dy * invLen;
		return new Vector2(dy, -dx);
	}

	/// <summary>
	/// Each vertex gets the normalized midpoint of the normals of the segment ending there and the
	/// segment starting there, so corners get the bisector. For the counterclockwise unit square
	/// from (0,0), vertex 0 blends (-1,0) and (0,-1) into (-0.707,-0.707), pointing out of the
	/// shape. Opposite normals cancel and normalize to zero.
	/// </summary>
	public static ListOfVector2 GenerateTangents(ListOfVector2 path, PathType pathType, PathUtility.Cache cache=null) {
		ListOfVector2 tangents = null;
		if (cache != null && cache.tangents != null) {
			tangents = cache.tangents;
		}
		if (tangents == null) {
			tangents = new ListOfVector2(path.Count);
		}
		// A reused cache list of the wrong length is cleared and rebuilt.
		if (tangents.Count == path.Count) {
			return tangents;
		}
		tangents.Clear();

		var normals = GenerateNormals(path, pathType, cache);

		for (int i = 0; i < path.Count; i++) {
			int nextIndex = i;
			int prevIndex = i - 1;
			// Closed paths wrap vertex 0 to the closing segment's normal. Open ends reuse their
			// single neighbouring segment: index 0 uses normal 0 twice, and the last index uses
			// normal n-2 twice.
			if (prevIndex < 0) {
				if (pathType == PathType.Open) {
					prevIndex = i;
				}else {
					prevIndex = prevIndex + path.Count;
				}
			}else if (i == path.Count-1 && pathType == PathType.Open) {
				nextIndex = nextIndex - 1;
			}

			Vector3 v0 = normals[prevIndex];
			Vector3 v1 = normals[nextIndex];
			Vector2 tangent = v0;
			tangent = Vector3.Lerp(v0, v1, 0.5f).normalized;
			tangents.Add(tangent);
		}

		if (cache != null) {
			cache.tangents = tangents;
		}

		return tangents;
	}

	/// <summary>
	/// Builds one normal per segment i→(i+1)%n, so entry n-1 belongs to the closing segment
	/// last→first.
	/// </summary>
	public static ListOfVector2 GenerateNormals(ListOfVector2 path, PathType pathType, PathUtility.Cache cache=null) {
		ListOfVector2 normals = null;
		if (cache != null && cache.normals != null) {
			if (cache.normals.Count == path.Count) {
				return cache.normals;
			}
			normals = cache.normals;
		}

		if (normals == null) {
			normals = new ListOfVector2(path.Count);
		}
		normals.Clear();

        for (var i = 0; i < path.Count; i++)
		{
			normals.Add(LineNormal(path[i], path[(i+1)%path.Count]));
        }

		// Open paths overwrite the closing entry with the previous one, keeping length n for
		// index-parallel use; this needs at least two points.
		if (pathType == PathType.Open) {
			normals[normals.Count - 1] = normals[normals.Count - 2];
		}

		if (cache != null) {
			cache.normals = normals;
		}
		return normals;
	}

	/// <summary>
	/// Running sum of GenerateDistances: entry i is the length from vertex 0 to vertex i+1, and the
	/// last entry includes the closing segment. The unit square's segments [1,1,1,1] give
	/// [1,2,3,4], so segment i spans entries i-1 (or 0) to i.
	/// </summary>
	public static List<float> GenerateAccumulatedDistances(ListOfVector2 path, PathUtility.Cache cache=null) {
		List<float> accDistances = null;
		if (cache != null && cache.accumulatedDistances != null) {
			if (cache.accumulatedDistances.Count == path.Count) { return cache.accumulatedDistances; }
		}

		if (cache != null) {
			accDistances = cache.accumulatedDistances;
		}
		if (accDistances == null) {
			accDistances = new List<float>(path.Count);
		}
		accDistances.Clear();
		var distances = GenerateDistances(path, cache);

		float accDistance = 0f;
		for (int i = 0; i < distances.Count; i++) {
			accDistance += distances[i];
			accDistances.Add(accDistance);
		}
		if (cache != null) {
			cache.accumulatedDistances = accDistances;
		}

		return accDistances;
	}

	/// <summary>
	/// Needs a non-null cache, because it reads the list back from it. The closed length is the
	/// last entry (4 for the unit square); the open length skips the closing segment (3). Too few
	/// entries give 0.
	/// </summary>
	public static float GenerateTotalDistance(ListOfVector2 path, PathType pathType, PathUtility.Cache cache) {
		PathUtility.GenerateAccumulatedDistances(path, cache);
		if (pathType == PathType.Closed) {
			if (cache.accumulatedDistances.Count >= 1) {
				return cache.accumulatedDistances[cache.accumulatedDistances.Count-1];
			}
		}else if (pathType == PathType.Open) {
			if (cache.accumulatedDistances.Count >= 2) {
				return cache.accumulatedDistances[cache.accumulatedDistances.Count-2];
			}
		}
		return 0;
	}

	/// <summary>
	/// Lists segment lengths followed by the closing length |last-first|, one entry per point; a
	/// single point yields [0]. The cache's totalDistance gets only the open sum and is set only
	/// when the list is recomputed.
	/// </summary>
	public static List<float> GenerateDistances(ListOfVector2 path, PathUtility.Cache cache=null) {
		List<float> distances = null;
		if (cache != null && cache.distances != null) {
			if (cache.distances.Count == path.Count) { return cache.distances; }
		}

		if (cache != null) {
			distances = cache.distances;
		}
		if (distances == null) {
			distances = new List<float>(path.Count);
		}
		distances.Clear();

		float totalDistance = 0;

		for (int i=0; i<path.Count-1; i++) {
			float distance = (path[i+1] - path[i]).magnitude;
			distances.Add(distance);

			totalDistance += distance;
		}

		if (path.Count > 0) {
			distances.Add((path[path.Count-1] - path[0]).magnitude);
		}

		if (cache != null) {
			cache.distances = distances;
			cache.totalDistance = totalDistance;
		}

		return distances;
	}


	/// <summary>
	/// Arc length at fraction delta along segment index; for the unit square, index 2 with delta
	/// 0.5 gives lerp(2,3,0.5)=2.5.
	/// </summary>
	public static float DistanceAtPoint(ListOfVector2 path, int index, float delta, PathUtility.Cache cache=null) {
		if (path.Count < 2) {
			return 0;
		}

		var distances = GenerateAccumulatedDistances(path, cache);

		float offset = 0;
		if (index > 0){
			offset = distances[index-1];
		}
		
		return Mathf.Lerp(offset, distances[index], delta);
	}

	public static Vector2 PointAtDistance(ListOfVector2 path, float distance, PathType pathType, PathUtility.Cache cache=null) {
		float t;
		int index = IndexAtDistance(path, distance, pathType, out t, cache);
		// The modulo makes the closing segment end at vertex 0.
		return Vector2.Lerp(path[index], path[(index+1)%path.Count], t);
    }

	public static Vector3 PositionAtDistance(ListOfVector2 path, float distance, PathType pathType, PathUtility.Cache cache=null) {
		var a = PointAtDistance(path, distance, pathType, cache);
		return Handy.Vector2DToVector3D(a);
    }

	/// <summary>
	/// Keeps only the yaw of the turn from world forward to the path direction, so the rotation is
	/// about the vertical axis alone.
	/// </summary>
	public static Quaternion RotationAtDistance(ListOfVector2 path, float distance, PathType pathType, PathUtility.Cache cache=null) {
		var forward = ForwardAtDistance(path, distance, pathType, cache);
		var forward3D = Handy.Vector2DToVector3D(forward);
		var e = Quaternion.FromToRotation(Vector3.forward, forward3D).eulerAngles;
		return Quaternion.Euler(0, e.y, 0);
	}

	/// <summary>
	/// Interpolation search over running lengths: each guess is placed in proportion between the
	/// current bounds rather than at the midpoint. t comes back as the fraction along the found
	/// segment. Open paths leave out the closing segment's entry.
	/// </summary>
	public static int IndexAtDistance(ListOfVector2 path, float distance, PathType pathType, out float t, PathUtility.Cache cache=null) {
		var distances = GenerateAccumulatedDistances(path, cache);
		int numIter = distances.Count;
		if (pathType == PathType.Open) {
			numIter = numIter-1;
		}
		
		int start = 0;
		int end = numIter-1;
		if (distances.Count-1 < start) {
			t = 0;
			return start;
		}

		// Distances up to the first entry land in segment 0; distances at or past the last
		// considered entry return the last segment.
		if (distance <= distances[start]) {
			t = distance/distances[start];
			return start;
		}else if (distance >= distances[end]) {
			t = distance/distances[end];
			return end;
		}
		float startDistance = distances[start];
		float endDistance = distances[end];

		// Unit square, closed, distance 2.5: bounds 1..4 give f=0.5 and mid=(int)1.5=1. Since
		// 2.5>2, start becomes 2; the next f clamps to 0, so mid=2. There 2.5<3 and 2.5>2, so the
		// search stops at segment 2.
		float f = Mathf.Clamp01((distance-startDistance) / (endDistance-startDistance));
		int mid = (int)Mathf.Lerp(start, end, f);
		int index;
		do {
			float midDistance = distances[mid];
			if (distance > midDistance) {
				start = mid+1;
				startDistance = distances[start];
			}else if (distance < midDistance){
				// Below this entry and above the previous one means the distance lies inside
				// segment mid.
				if (mid == 0 || distance > distances[mid-1]) {
					break; // We are between these two points!
				}
				end = mid-1;
				endDistance = distances[end];
			}else {
				break; // We landed exactly on this distance
			}
			f = Mathf.Clamp01((distance-startDistance) / (endDistance-startDistance));
			mid = (int)Mathf.Lerp(start, end, f);
		}while(start < end);

		if (mid == 0) {
			index = 0;
			t = distance/distances[0];
		}else {
			index = mid;
			// In the trace above, (2.5-2)/(3-2)=0.5, so PointAtDistance returns the midpoint of
			// (1,1)→(0,1), which is (0.5,1).
			t = (distance-distances[index-1]) / (distances[index]-distances[index-1]);
		}

		return index;
	}

	/// <summary>
	/// Blends the found segment's normal with the next segment's by t; the result is not
	/// renormalized.
	/// </summary>
	public static Vector2 NormalAtDistance(ListOfVector2 path, float distance, PathType pathType, PathUtility.Cache cache=null) {
		var normals = GenerateNormals(path, pathType, cache);
		float t;
		int index = IndexAtDistance(path, distance, pathType, out t, cache);
		return Vector2.Lerp(normals[index], normals[(index+1)%normals.Count], t);
	}

	/// <summary>
	/// Blends the directions at the segment's two vertices, so the result turns smoothly across
	/// corners.
	/// </summary>
	public static Vector2 TangentAtDistance(ListOfVector2 path, float distance, PathType pathType, PathUtility.Cache cache=null) {
		var tangents = GenerateTangents(path, pathType, cache);
		float t;
		int index = IndexAtDistance(path, distance, pathType, out t, cache);
		return Vector2.Lerp(tangents[index], tangents[(index+1)%tangents.Count], t);
	}

	/// <summary>
	/// Rotates counterclockwise, (x,y)→(-y,x), which undoes LineNormal's clockwise turn. A segment
	/// along +x has normal (0,-1) and yields forward (1,0), the direction of travel.
	/// </summary>
	public static Vector2 ForwardAtDistance(ListOfVector2 path, float distance, PathType pathType, PathUtility.Cache cache=null) {
		var e = TangentAtDistance(path, distance, pathType, cache);
		var tmp = -e.y;
		e.y = e.x;
		e.x = tmp;
		return e;
	}

    /// <summary>
    /// Casts a segment 999 units from the inner vertex against its tangent, inward for a
    /// counterclockwise path, and returns the nearest crossing with any outer segment. If nothing
    /// is hit, it returns the vertex itself.
    /// </summary>
    public static Vector2 GetPointOnOuterPath(int innerPointIndex, ListOfVector2 innerPath, ListOfVector2 outerPath, PathUtility.Cache innerPathCache=null) {
		var tangents = GenerateTangents(innerPath, PathType.Closed, innerPathCache);

		var start = innerPath[innerPointIndex];

		int idx = innerPointIndex;
		if (idx < 0) {
			idx += tangents.Count;
		}
		var fwd = tangents[idx];

		float closestSqrDistance = float.MaxValue;
		Vector2 closestPoint = start;

		for (int i=0; i<outerPath.Count; i++) {
			var b1 = outerPath[i];
			var b2 = outerPath[(i+1)%outerPath.Count];

			Vector2 aboveStart = start - fwd*999;
			Vector2 belowStart = start;

			float t;
			Vector2 hit;
			bool intersect = LineSegementsIntersect(b1, b2, aboveStart, belowStart, out hit, out t);
			if (intersect)
			{
				var sqrDistance = (hit-start).sqrMagnitude;
				if (sqrDistance < closestSqrDistance){
					closestSqrDistance = sqrDistance;
					closestPoint = hit;
				}
			}
		}

		return closestPoint;
	}

	/// <summary>
	/// The z of the 3D cross product; it is positive when v2 turns counterclockwise from v1, e.g.
	/// Cross((1,0),(0,1))=1.
	/// </summary>
	public static float Cross(Vector2 v1, Vector2 v2)
	{
		return v1.x * v2.y - v1.y * v2.x;
	}

    // return a new vector rotated 90 degrees clockwise
    public static Vector2 Cross(Vector2 v)
    {
		return new Vector2(v.y, -v.x);
    }


	//Return TRUE if the lines intersect, the intersection point is stored in the intersection vector. The T value along the first segment to the intersecting point is stored in the t parameter
	public static bool LineSegementsIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection, out float t)
	{
	    intersection = new Vector2();
		t = 0;
	    float multi;
	    float multi2;
	    float denominator;
	    float dX1;
	    float dX2;
	    float dX3;
	    float dY1;
	    float dY2;
	    float dY3;
	    float tX1;
	    float tX2;
	    float tY1;
	    float tY2;

	    // Cheap bounding-box rejection on x, then on y, before the exact test. dX2 and dY2 run
	    // from p4 to p3, the reverse of dX1's direction.
	    dX1 = p2.x - p1.x;
	    dX2 = p3.x - p4.x;
	    if (dX1 < 0) { tX2 = p2.x; tX1 = p1.x; } else { tX1 = p2.x; tX2 = p1.x;} // Sort
	    if (dX2 > 0)
	    {
	        if ((tX1 < p4.x) || (p3.x < tX2)) { return false; } //no intersect
	    } else { if ((tX1 < p3.x) || (p4.x < tX2)) { return false;} }

	    dY1 = p2.y - p1.y;
	    dY2 = p3.y - p4.y;
	    if (dY1 < 0) { tY2 = p2.y; tY1 = p1.y; } else { tY1 = p2.y; tY2 = p1.y;} // Sort
	    if (dY2 > 0)
	    {
	        if ((tY1 < p4.y) || (p3.y < tY2)) { return false; } //no intersect
	    } else { if ((tY1 < p3.y) || (p4.y < tY2)) { return false;} }

	    dX3 = p1.x - p3.x;
	    dY3 = p1.y - p3.y;
	    // multi/denominator is the parameter along p1→p2 and multi2/denominator the one along
	    // p3→p4. Each must lie in [0,1], which is checked by comparing numerator to denominator by
	    // sign without dividing; endpoints count as hits.
	    multi = ((dY2 * dX3) - (dX2 * dY3));
	    denominator = (dY1 * dX2) - (dX1 * dY2);
	    if (denominator > 0)
	    {
	        if ((multi < 0) || (multi > denominator)) { return false; }
	    } else { if ((multi > 0) || (multi < denominator)) { return false;} }

	    multi2 = (dX1 * dY3) - (dY1 * dX3);
	    if (denominator > 0)
	    {
	        if ((multi2 < 0) || (multi2 > denominator)) { return false; }
	    } else { if ((multi2 > 0) || (multi2 < denominator)) { return false;} }

	    // A zero denominator passes the range checks only with zero numerators, which happens for
	    // collinear segments, and those are rejected here too.
	    if (denominator == 0) { return false; } // No intersect, Lines parallel

	    // Example: p1=(0,0), p2=(2,0), p3=(1,-1), p4=(1,1) give multi=2 and denominator=4, so
	    // t=0.5 and the intersection is (1,0).
	    intersection.x = p1.x + ((multi * dX1) / denominator);
	    intersection.y = p1.y + ((multi * dY1) / denominator);
	    t = multi / denominator;
	    return true; // Lines intersect, intersection in intersection vector
	}

	/// <summary>
	/// With no paths the position itself is returned; an empty sub-path contributes Vector2.zero as
	/// a candidate.
	/// </summary>
	public static Vector2 GetNearestPoint(Vector2 position, ListOfListOfVector2 paths, PathType pathType) {
		float closestDistance = float.MaxValue;
		Vector2 closestPoint = position;
		for (int i=0; i<paths.Count; i++) {
			var p = GetNearestPoint(position, paths[i], pathType);
			var sqrDistance = (p-position).sqrMagnitude;
			if (sqrDistance < closestDistance) {
				closestDistance = sqrDistance;
				closestPoint = p;
			}
		}
		return closestPoint;
	}

	/// <summary>
	/// Projection t = dot(AP,AB)/|AB|², clamped to [0,1] for a segment. P=(1,1), A=(0,0), B=(2,0)
	/// give t=2/4=0.5 and the point (1,0).
	/// </summary>
	public static Vector2 GetNearestPointOnLine(Vector2 P, Vector2 A, Vector2 B, out float t, bool segmentClamp=true)
	{
		var AP = P - A;       //Vector from A to P   
		var AB = B - A;       //Vector from A to B 

		var magnitudeAB = AB.x*AB.x + AB.y*AB.y;     //Magnitude of AB vector (it's length squared)     
		var ABAPproduct = AP.x*AB.x + AP.y*AB.y;    //The DOT product of a_to_p and a_to_b     
		t = ABAPproduct / magnitudeAB; //The normalized "distance" from a to your closest point  

		if (segmentClamp) {
	        if (t < 0) {
	            t = 0;
	        } else if (t > 1) {
	            t = 1;
	        } 
	    }

		return A + AB*t; //Add the distance to A, moving towards B
	}

	public static Vector2 GetNearestPointOnLine(Vector2 position, Vector2 p1, Vector2 p2, bool segmentClamp=true) {
		float t = 0;
		return GetNearestPointOnLine(position, p1, p2, out t, segmentClamp);
	}
		
	/// <summary>
	/// Segment k runs path[k-1]→path[k%n], for k from 1 to n-1, or to n on closed paths. On return
	/// ix is the segment's first vertex and t the fraction along it; an empty path gives zero with
	/// ix -1.
	/// </summary>
	public static Vector2 GetNearestPoint(Vector2 position, ListOfVector2 path, PathType pathType, out int ix, out float t) {
		ix = -1;
		t = 0;

		if (path.Count == 0) {
			return Vector2.zero;
		}else if (path.Count == 1) {
			ix = 0;
			return path[0];
		}

		float closestDistance = float.MaxValue;
		Vector2 closestPoint = position;
		
		int startIx = 1;
		int endIx = pathType == PathType.Closed ? path.Count : path.Count-1;

		int dir = 1;
		float startSqrDistance = GetNearestSqrDistanceOnPathLine(position, path, startIx);
		float endSqrDistance = GetNearestSqrDistanceOnPathLine(position, path, endIx);
		// The scan starts from whichever end segment is closer and walks toward the other end.
		if ( startSqrDistance > endSqrDistance ) {
			int temp = startIx;
			startIx = endIx;
			endIx = temp;
			dir = -1;	// Search dirs reversed
		}

		for (int i=startIx; i != endIx+dir; i+=dir) {
			float lt;
			var p = GetNearestPointOnLine(position, path[i-1], path[i%path.Count], out lt, true);
			var sqrDistance = (p-position).sqrMagnitude;
			if (sqrDistance < closestDistance) {
				closestDistance = sqrDistance;
				closestPoint = p;
				ix = i-1;
				t = lt;
			}else if (closestDistance != float.MaxValue) {
				break;
			}
		}
		return closestPoint;
	}

	// Assumes path.Count > 0
	static float GetNearestSqrDistanceOnPathLine(Vector2 position, ListOfVector2 path, int ix) {
		// ix must be 1..n; returns the squared distance to segment path[ix-1]→path[ix%n].
		float t;
		var p = GetNearestPointOnLine(position, path[ix-1], path[ix%path.Count], out t);
		return (p-position).sqrMagnitude;
	}

	public static Vector2 GetNearestPoint(Vector2 position, ListOfVector2 path, PathType pathType) {
		int ix;
		float t;
		return GetNearestPoint(position, path, pathType, out ix, out t);
	}

	/// <summary>
	/// Past 0.5 units, the distance is signed negative when the position lies opposite the segment
	/// normal. A window of up to five points around ix is then offset by that signed distance. The
	/// nearest point on the offset window is mapped back to the same segment and t on the original
	/// path.
	/// </summary>
	public static Vector2 GetNearestLinearPoint(Vector2 position, ListOfVector2 path, PathType pathType, out int ix, out float t, out float distance) {
		Vector2 nearestPoint = GetNearestPoint(position, path, pathType, out ix, out t);
		var offset = position - nearestPoint;
		distance = offset.magnitude;
		if (distance > 0.5f && ix < path.Count-1) {		// Threshold since we don't want to warp into the center of the multiline when we are close
			Vector2 normal = LineNormal(path[ix], path[ix+1]);
			var dot = Vector2.Dot(normal, offset);
			if (dot < 0) {
				distance = -distance;
			}

			// Adjust point 
			if (_tempOffsetPath1 == null) { _tempOffsetPath1 = new ListOfVector2(); }
			if (_tempOffsetPath2 == null) { _tempOffsetPath2 = new ListOfVector2(); }
			if (_tempOffsetCache == null) { _tempOffsetCache = new Cache(); }

			_tempOffsetPath1.Clear();
			_tempOffsetPath2.Clear();
			_tempOffsetCache.Clear();

			// The window starts up to two points before ix, and startOffset (at most 0) maps
			// window indices back. ix=5 gives startIx 3 and startOffset -2, so window segment 2
			// maps to 5+2-2=5.
			var startIx = Mathf.Max(ix-2, 0);
			var startOffset = startIx - ix;
			for (int i=0; i<5; i++) {
				if (startIx + i >= path.Count) {
					break;
				}
				_tempOffsetPath2.Add(path[startIx+i]);
			}

			// Offset appends, so the buffers were cleared above. The cache is cleared because
			// lists from the previous window can have the same count and would be reused.
			Offset(_tempOffsetPath1, _tempOffsetPath2, distance, PathType.Open, _tempOffsetCache);

			int newIx;
			GetNearestPoint(position, _tempOffsetPath1, PathType.Open, out newIx, out t);
			ix = ix + newIx + startOffset;
			if (ix < path.Count-1) {
				// Reapplies the window's t to the original segment.
				nearestPoint = Vector2.Lerp(path[ix], path[ix+1], t);
			}else {
				nearestPoint = path[ix];
			}
		}

		return nearestPoint;
	}

	public static Vector2 GetNearestLinearPoint(Vector2 position, ListOfVector2 path, PathType pathType) {
		int ix;
		float t;
		float distance;
		return GetNearestLinearPoint(position, path, pathType, out ix, out t, out distance);
	}

	/// <summary>
	/// Same result as DistanceAtPoint, but without its guard for paths of fewer than two points.
	/// </summary>
	public static float GetDistanceForIndex(ListOfVector2 path, int ix, float t, PathUtility.Cache cache = null) {
		float distance = 0;
		var distances = GenerateAccumulatedDistances(path, cache);
		if (ix == 0) {
			distance = Mathf.Lerp(0, distances[ix], t);
		}else {
			distance = Mathf.Lerp(distances[ix-1], distances[ix], t);
		}
		return distance;
	}

	/// <summary>
	/// Moves each vertex by delta along its GenerateTangents direction and appends the result
	/// without clearing outPath. Corners move along the bisector by exactly delta, so the edges
	/// shift less: on a square, by delta/√2 ≈ 0.71·delta. Positive delta moves a counterclockwise
	/// path outward.
	/// </summary>
	public static void Offset(ListOfVector2 outPath, ListOfVector2 path, float delta, PathType pathType, PathUtility.Cache cache=null) {
		var tangents = GenerateTangents(path, pathType, cache);

        for (var i = 0; i < path.Count; i++) {
			int ix = i%path.Count;
			outPath.Add(path[ix] + tangents[ix]*delta);
		}
	}

	public static ListOfVector2 Offset(ListOfVector2 path, float delta, PathType pathType, PathUtility.Cache cache=null) {
		ListOfVector2 outPath = new ListOfVector2(path.Count);
		Offset(outPath, path, delta, pathType, cache);
		return outPath;
    }

	/// <summary>
	/// Copies points from startIx on and measures the open length after each addition. It stops
	/// once three points have reached past minLength, or at the path's end. For points at x=0..6
	/// with minLength 2.5, the lengths 3, 4 and 5 exceed it, so x=0..5 are kept.
	/// </summary>
	public static void Extract(ListOfVector2 outPath, Cache outCache, ListOfVector2 path, int startIx, float minLength, Cache cache) {
		outPath.Clear();

		int extractNum = 3;
		int ix = startIx;
		float distance = 0;
		while (extractNum != 0 && ix < path.Count) {
			outPath.Add(path[ix]);
			ix++;

			// Cleared so the lengths are recomputed for the grown outPath.
			outCache.Clear();
			distance = DistanceAtPoint(outPath, outPath.Count-1, 0, outCache);
			if (outPath.Count >= 2 &&
				distance > minLength) {
				extractNum--;
			}
		}
    }

	/// <summary>
	/// Sums (x2-x1)(y2+y1) over every edge, including last→first; a positive sum means clockwise
	/// with y up. The counterclockwise unit square gives -2, so false; empty paths give 0.
	/// </summary>
	public static bool IsClockwiseWindingOrder(ListOfVector2 path) {
		float det = 0;
		for (int i=0; i<path.Count; i++) {
			var v1 = path[i];
			var v2 = path[(i+1)%path.Count];
			det += (v2.x - v1.x)*(v2.y + v1.y);
		}
		return det > 0;
	}

	/// <summary>
	/// Holds the mesh as parallel vertices and uvs (two per path point plus a closing pair) with
	/// triangle indices, and the two edges as placed.
	/// </summary>
	public class Ribbon {
		public List<Vector3> vertices;
		public ListOfVector2 uvs;
		public List<int> indices;
		public ListOfVector2 innerPath;
		public ListOfVector2 outerPath;
	}

	/// <summary>
	/// Builds a closed strip between a counterclockwise path and its offset; clockwise input
	/// returns null. Vertices lie at (x, z, y). U is offsetU plus the arc length along the inner
	/// path; V is minV on the inner edge and maxV on the outer.
	/// </summary>
	public static Ribbon BuildRibbon(ListOfVector2 path, float delta, ExtrudeMethod method, RibbonType ribbonType, float z=0, float minV=0, float maxV=1, float offsetU=0) {
		Ribbon ret = new Ribbon();

		if (IsClockwiseWindingOrder(path)) {
			return null;
		}


		ListOfListOfVector2 paths = null;
		if (method == ExtrudeMethod.ExtrudeRound) {
			var extruder = new PathExtruder();
			extruder.AddPath(path, PathExtruder.PathType.PolygonRound);
			paths = extruder.DoExtrude(delta);
		}else if (method == ExtrudeMethod.ExtrudeSimple) {
			paths = new ListOfListOfVector2();
			paths.Add(Offset(path, delta, PathType.Closed));
		}

		// With no offset shapes it returns the input as both edges and leaves the mesh lists null.
		if (paths.Count == 0) {
			ret.innerPath = path;
			ret.outerPath = path;
			return ret;
		}

		var vertices = new List<Vector3>((path.Count+1)*2);
		var uvs = new ListOfVector2((path.Count+1)*2);
		var indices = new List<int>((path.Count+1)*3);

		var outPath = paths[0];
		if (paths.Count > 1) {
			Debug.LogWarning("BuildRibbon has "+paths.Count+" offset paths. Something will probably look a bit broken.");
			outPath = paths[0];
		}

		bool clockWise = false;
		if (IsClockwiseWindingOrder(outPath)) {
			clockWise = true;
		}

		var innerPath = outPath;
		var outerPath = path;
		var nearestPath = new ListOfVector2(outPath.Count);
		var furthestPath = new ListOfVector2(outPath.Count);

		// KeepPath walks the original path and matches points on the offset; BestFit does the
		// reverse. The returned edges are swapped to match, and clockWise is toggled because
		// swapping roles mirrors every triangle.
		if (ribbonType == RibbonType.KeepPath) {
			innerPath = path;
			outerPath = outPath;
			ret.innerPath = furthestPath;
			ret.outerPath = nearestPath;
			clockWise = !clockWise;
		}else if (ribbonType == RibbonType.BestFit) {
			innerPath = outPath;
			outerPath = path;
			ret.innerPath = nearestPath;
			ret.outerPath = furthestPath;
		}

		var innerPathCache = new PathUtility.Cache();
		var innerDistances = GenerateAccumulatedDistances(innerPath, innerPathCache);
		var innerTangents = GenerateTangents(innerPath, PathType.Closed, innerPathCache);

		Vector2 bestInner = Vector2.zero;
		Vector2 best2 = bestInner;
		Vector2 best = bestInner;
		Vector2 best0 = bestInner;

		// Each pass emits the pair (inner vertex i, its outer match). The match for vertex i+1 is
		// carried into the next pass through best2 and bestInner instead of being recomputed.
		for (int i=0; i<innerPath.Count; i++) {
			int innerT0Index = i;
			int innerT1Index = (i+1)%innerPath.Count;

			// With bestScale 0 the tangent term drops out, so the Round lookup is the nearest
			// outer point to the inner vertex.
			float bestScale = 0;
			if (i == 0) {
				best0 = innerPath[innerT0Index];
				if (method == ExtrudeMethod.ExtrudeRound) {
					best = GetNearestPoint(best0+innerTangents[innerT0Index]*delta*bestScale, outerPath, PathType.Closed);
				}else if (method == ExtrudeMethod.ExtrudeSimple) {
					// Simple offsets map one-to-one, so the match has the same index.
					best = outerPath[innerT0Index];
				}
			}else {
				best0 = best2;
				best = bestInner;
			}

			best2 = innerPath[innerT1Index];
			if (method == ExtrudeMethod.ExtrudeRound) {
				bestInner = GetNearestPoint(best2+innerTangents[innerT1Index]*delta*bestScale, outerPath, PathType.Closed);
			}else if (method == ExtrudeMethod.ExtrudeSimple) {
				bestInner = outerPath[innerT1Index];
			}

			// With v = vertices.Count, the triangles are (v+1,v+2,v) and (v+1,v+3,v+2), where v+2
			// and v+3 are the next pair; the first pass gives (1,2,0) and (1,3,2).
			indices.Add(vertices.Count+1);
			indices.Add(vertices.Count+2);
			indices.Add(vertices.Count);

			indices.Add(vertices.Count+1);
			indices.Add(vertices.Count+3);
			indices.Add(vertices.Count+2);

			furthestPath.Add(best);
			nearestPath.Add(best0);

			vertices.Add(new Vector3(best0.x, z, best0.y));
			vertices.Add(new Vector3(best.x, z, best.y));

			float uvOffset = 0;
			if (i > 0) {
				uvOffset = innerDistances[i-1];
			}
			uvs.Add(new Vector2(offsetU+uvOffset, minV));
			uvs.Add(new Vector2(offsetU+uvOffset, maxV));

			// The closing pair sits at vertex 0's position with U at the full closed length, so
			// the texture wraps with a seam. n points yield 2(n+1) vertices and 6n indices.
			if (i == innerPath.Count-1) {
				furthestPath.Add(bestInner);
				nearestPath.Add(best2);

				vertices.Add(new Vector3(best2.x, z, best2.y));
				vertices.Add(new Vector3(bestInner.x, z, bestInner.y));

				float inD = innerDistances[i];
				uvs.Add(new Vector2(offsetU+inD, minV));
				uvs.Add(new Vector2(offsetU+inD, maxV));
			}
		}

		// Triples start at multiples of three, so reversing the list reverses every triangle's
		// order and flips its facing.
		if (clockWise) {
			indices.Reverse();
		}

		ret.vertices = vertices;
		ret.uvs = uvs;
		ret.indices = indices;

		return ret;
	}
}
