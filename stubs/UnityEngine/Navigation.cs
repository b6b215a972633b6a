// Part of the engine stand-in: navigation (NavMeshAgent, NavMesh, NavMeshPath, NavMeshHit).
namespace UnityEngine
{
	/// <summary>
	/// Stands in for navigation without a navmesh. Every path is a complete straight line from
	/// start to target, and FindClosestEdge returns the query point itself. Each EngineUpdate moves
	/// the agent straight toward its destination, unlike Unity, which plans around the baked
	/// navmesh.
	/// </summary>
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public struct NavMeshHit
	{
		public Vector3 position;
	}

	public sealed class NavMeshPath
	{
		Vector3[] points = new Vector3[0];
		internal NavMeshPathStatus pathStatus;

		public Vector3[] corners { get { return (Vector3[])points.Clone(); } internal set { points = value; } }
		public NavMeshPathStatus status { get { return pathStatus; } }

		public void ClearCorners() { points = new Vector3[0]; }
	}

	public static class NavMesh
	{
		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int passableMask)
		{
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			path.corners = new Vector3[] { sourcePosition, targetPosition };
			path.pathStatus = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float radius = 0.5f;
		public float height = 2f;
		Vector3 destination;

		public Vector3 velocity { get; private set; }
		public bool hasPath { get; private set; }
		public float remainingDistance { get; private set; }
		public NavMeshPathStatus pathStatus { get; private set; }

		public bool SetDestination(Vector3 target)
		{
			destination = target;
			hasPath = true;
			pathStatus = NavMeshPathStatus.PathComplete;
			remainingDistance = (target - transform.position).magnitude;
			return true;
		}

		internal override void EngineUpdate()
		{
			if(!hasPath) return;
			float dt = Time.deltaTime;
			Vector3 to = destination - transform.position;
			float dist = to.magnitude;
			float move = Mathf.Min(speed * dt, dist);
			Vector3 delta = dist > 0f ? to * (move / dist) : Vector3.zero;
			transform.position = transform.position + delta;
			velocity = dt > 0f ? delta / dt : Vector3.zero;
			remainingDistance = dist - move;
			Vector3 flat = new Vector3(delta.x, 0f, delta.z);
			if(flat.sqrMagnitude > 0f && angularSpeed > 0f)
			{
				float angle = Vector3.Angle(transform.forward, flat);
				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(flat), angle > 0f ? Mathf.Min(1f, angularSpeed * dt / angle) : 1f);
			}
		}
	}
}
