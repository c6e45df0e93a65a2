// Stand-in for UnityEngine.Bounds (the engine is not rebuilt): an axis-aligned box kept as centre and extents.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		[SerializeField] Vector3 _center;
		[SerializeField] Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			_center = center;
			_extents = size * 0.5f;
		}

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 size
		{
			get { return _extents * 2f; }
			set { _extents = value * 0.5f; }
		}

		public Vector3 min => _center - _extents;
		public Vector3 max => _center + _extents;

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			_extents = (max - min) * 0.5f;
			_center = min + _extents;
		}

		public void Encapsulate(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			SetMinMax(new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z)),
				new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z)));
		}

		public void Expand(Vector3 amount)
		{
			_extents += amount * 0.5f;
		}

		public Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
		}
	}
}
