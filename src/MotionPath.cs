using UnityEngine;

/// <summary>
/// A path of straight segments through points given in this object's local space. A normalised
/// position is a share of the travelled length, so equal steps move equal distances.
/// </summary>
public class MotionPath : MonoBehaviour
{
	[SerializeField] Vector3[] _points = new Vector3[0];

	public float length
	{
		get
		{
			float total = 0f;
			for (int i = 1; i < _points.Length; ++i)
			{
				total += Vector3.Distance(GetPoint(i - 1), GetPoint(i));
			}
			return total;
		}
	}

	Vector3 GetPoint(int ix)
	{
		return transform.TransformPoint(_points[ix]);
	}

	// ------------------------------------------------------
	/// <summary>
	/// Finds the segment that holds the point at t (clamped to 0..1) and how far along it the point
	/// lies; false when there is no segment.
	/// </summary>
	bool FindSegment(float t, out Vector3 start, out Vector3 end, out float fraction)
	{
		start = end = transform.position;
		fraction = 0f;

		if (_points.Length < 2) return false;

		float distance = Mathf.Clamp01(t) * length;

		for (int i = 1; i < _points.Length; ++i)
		{
			start = GetPoint(i - 1);
			end = GetPoint(i);
			float segment = Vector3.Distance(start, end);

			if (distance <= segment || i == _points.Length - 1)
			{
				fraction = segment > 0f ? Mathf.Clamp01(distance / segment) : 0f;
				break;
			}

			distance -= segment;
		}

		return true;
	}

	public Vector3 PointOnNormalizedPath(float t)
	{
		Vector3 start, end;
		float fraction;
		if (!FindSegment(t, out start, out end, out fraction))
		{
			return _points.Length == 1 ? GetPoint(0) : transform.position;
		}

		return Vector3.Lerp(start, end, fraction);
	}

	/// <summary>
	/// The direction of travel at t.
	/// </summary>
	public Vector3 NormalOnNormalizedPath(float t)
	{
		Vector3 start, end;
		float fraction;
		if (!FindSegment(t, out start, out end, out fraction)) return transform.forward;

		return (end - start).normalized;
	}
}
