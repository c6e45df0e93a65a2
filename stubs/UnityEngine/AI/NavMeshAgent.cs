// Stand-in for UnityEngine.AI (the engine is not rebuilt): no NavMesh is baked here, so no path can
// be found and an agent never moves; an agent keeps its settings and the path it was given.
namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		[SerializeField] float _speed = 3.5f;
		[SerializeField] float _angularSpeed = 120f;
		NavMeshPath _path = new NavMeshPath();

		public float speed
		{
			get { return _speed; }
			set { _speed = value; }
		}

		public float angularSpeed
		{
			get { return _angularSpeed; }
			set { _angularSpeed = value; }
		}

		public bool isStopped { get; set; }
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool pathPending { get { return false; } }

		public NavMeshPath path
		{
			get { return _path; }
		}

		public NavMeshPathStatus pathStatus
		{
			get { return _path.status; }
		}

		public bool hasPath
		{
			get { return _path.corners.Length > 0; }
		}

		// Along the path's corners from the agent; unknown (infinite) without a path.
		public float remainingDistance
		{
			get
			{
				if (!hasPath)
				{
					return Mathf.Infinity;
				}
				float d = 0f;
				var from = transform.position;
				foreach (var corner in _path.corners)
				{
					d += Vector3.Distance(from, corner);
					from = corner;
				}
				return d;
			}
		}

		// ------------------------------------------------------
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			path.status = NavMeshPathStatus.PathInvalid;
			path.corners = new Vector3[0];
			return false;
		}

		public bool SetPath(NavMeshPath path)
		{
			if (path.status == NavMeshPathStatus.PathInvalid)
			{
				return false;
			}
			_path = new NavMeshPath { status = path.status, corners = (Vector3[])path.corners.Clone() };
			return true;
		}

		public void ResetPath()
		{
			_path = new NavMeshPath();
		}
	}

	public sealed class NavMeshPath
	{
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		public Vector3[] corners { get; internal set; } = new Vector3[0];
	}

	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}
}
