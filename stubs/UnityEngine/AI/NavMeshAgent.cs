// Stand-in for UnityEngine.AI (the engine is not rebuilt): no NavMesh is baked here, so a path is the
// straight line to the destination, and an enabled agent that is not stopped moves along the path it
// was given at its speed each frame.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		static readonly List<NavMeshAgent> s_agents = new List<NavMeshAgent>();

		[SerializeField] float _speed = 3.5f;
		[SerializeField] float _angularSpeed = 120f;
		NavMeshPath _path = new NavMeshPath();

		public NavMeshAgent()
		{
			s_agents.Add(this);
		}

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
			path.status = NavMeshPathStatus.PathComplete;
			path.corners = new[] { transform.position, targetPosition };
			return true;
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

		// Each frame, after Update: every agent that may move goes its speed's way along its path.
		internal static void MoveAll(float deltaTime)
		{
			s_agents.RemoveAll(a => a._destroyed);
			foreach (var agent in s_agents.ToArray())
			{
				if (agent.isActiveAndEnabled && !agent.isStopped && agent.updatePosition && agent.hasPath)
				{
					agent.Move(agent._speed * deltaTime);
				}
			}
		}

		// Along the corners by the step; the path then starts where the agent stands.
		void Move(float step)
		{
			var corners = _path.corners;
			var position = transform.position;
			int next = 1;
			while (next < corners.Length && step > 0f)
			{
				float d = Vector3.Distance(position, corners[next]);
				if (d <= step)
				{
					position = corners[next++];
					step -= d;
				}
				else
				{
					position += (corners[next] - position) * (step / d);
					step = 0f;
				}
			}
			transform.position = position;
			var rest = new Vector3[corners.Length - next + 1];
			rest[0] = position;
			System.Array.Copy(corners, next, rest, 1, corners.Length - next);
			_path.corners = rest;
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
