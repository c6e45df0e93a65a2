// Stand-in for the engine's physics: Physics, RaycastHit, Collision, Rigidbody, Rigidbody2D and the
// colliders, and Gizmos (the engine is not rebuilt). Nothing is simulated and no collider is
// tracked, so casts hit nothing; bodies and colliders keep what is set on them.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Transform transform { get; internal set; }
	}

	public class Collision
	{
	}

	// ------------------------------------------------------
	public class Collider : Component
	{
		[SerializeField] bool _enabled = true;
		[SerializeField] bool _isTrigger;

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public bool isTrigger
		{
			get { return _isTrigger; }
			set { _isTrigger = value; }
		}
	}

	public sealed class BoxCollider : Collider
	{
		[SerializeField] Vector3 _center;
		[SerializeField] Vector3 _size = Vector3.one;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 size
		{
			get { return _size; }
			set { _size = value; }
		}
	}

	public sealed class MeshCollider : Collider
	{
		[SerializeField] Mesh _sharedMesh;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set { _sharedMesh = value; }
		}
	}

	public class Collider2D : Behaviour
	{
	}

	public sealed class CircleCollider2D : Collider2D
	{
		[SerializeField] float _radius = 0.5f;

		public float radius
		{
			get { return _radius; }
			set { _radius = value; }
		}
	}

	// ------------------------------------------------------
	public sealed class Rigidbody : Component
	{
		[SerializeField] bool _isKinematic;

		public bool isKinematic
		{
			get { return _isKinematic; }
			set { _isKinematic = value; }
		}
	}

	public sealed class Rigidbody2D : Component
	{
		[SerializeField] bool _simulated = true;

		public bool simulated
		{
			get { return _simulated; }
			set { _simulated = value; }
		}

		// The body sits where its transform is; placing it moves the transform.
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		// No simulation runs, so a force moves nothing.
		public void AddForce(Vector2 force)
		{
		}
	}

	// ------------------------------------------------------
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}
}
