// Stand-in for UnityEngine.Ray and Plane (the engine is not rebuilt): a ray with a unit direction; a plane as unit normal and distance.
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 _origin;
		Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			_origin = origin;
			_direction = direction.normalized;
		}

		public Vector3 origin => _origin;
		public Vector3 direction => _direction;
	}

	// ------------------------------------------------------
	public struct Plane
	{
		Vector3 _normal;
		float _distance;

		public Plane(Vector3 inNormal, float d)
		{
			_normal = inNormal.normalized;
			_distance = d;
		}

		public Vector3 normal => _normal;

		public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(_normal, p) + _distance;
	}
}
