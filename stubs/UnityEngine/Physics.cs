// Part of the engine stand-in (UnityEngine): colliders, rigidbodies and a plain bounds-based physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for engine physics using world-space bounding boxes, each built from a collider's
	/// shape, its transform's scale and its rotation. Step first integrates the non-kinematic
	/// bodies and then tests the boxes of every collider pair. It sends enter and trigger-exit
	/// messages for pairs that are new since the last step or gone from it. Finally it pushes each
	/// body out of solid colliders along the axis of least overlap, with no bounce or friction.
	/// </summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for(Transform t = transform; (object)t != null; t = t.m_parent) { Rigidbody r = t.gameObject.GetComponent<Rigidbody>(); if((object)r != null) return r; }
				return null;
			}
		}
		internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		internal virtual Vector3 LocalExtents { get { return Vector3.zero; } }
		internal virtual bool Round { get { return false; } }
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 s = t.lossyScale, e = LocalExtents;
				s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
				if(Round) return new Bounds(t.TransformPoint(LocalCenter), e * 2f * Math.Max(s.x, Math.Max(s.y, s.z)));
				e = Vector3.Scale(e, s);
				Quaternion r = t.rotation;
				Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward, w = Vector3.zero;
				for(int i = 0; i < 3; i++) w[i] = Math.Abs(ax[i]) * e.x + Math.Abs(ay[i]) * e.y + Math.Abs(az[i]) * e.z;
				return new Bounds(t.TransformPoint(LocalCenter), w * 2f);
			}
		}
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds; Vector3 lo = b.min, hi = b.max;
			return new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalExtents { get { return size * 0.5f; } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalExtents { get { return Vector3.one * radius; } }
		internal override bool Round { get { return true; } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalExtents { get { Vector3 e = Vector3.one * radius; e[direction] = Math.Max(height * 0.5f, radius); return e; } }
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalExtents { get { return new Vector3(radius, Math.Max(height * 0.5f, radius), radius); } }
		/// <summary>
		/// Moves by the full motion with no collision test and counts as grounded whenever motion.y
		/// is zero or less, unlike Unity, which sweeps the capsule against colliders and sets
		/// isGrounded from contact below.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			isGrounded = motion.y <= 0;
			velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero;
			return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
		}
	}

	public class Rigidbody : Component
	{
		Vector3 m_velocity, m_accel;
		bool m_sleeping;
		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; m_sleeping = false; } }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public bool IsSleeping() { return m_sleeping; }
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if(mode == ForceMode.Force) m_accel += force / mass;
			else if(mode == ForceMode.Acceleration) m_accel += force;
			else if(mode == ForceMode.Impulse) m_velocity += force / mass;
			else m_velocity += force;
			m_sleeping = false;
		}

		internal void Integrate(float dt)
		{
			if(useGravity) m_velocity += Physics.gravity * dt;
			m_velocity += m_accel * dt;
			m_accel = Vector3.zero;
			int c = (int)constraints;
			for(int i = 0; i < 3; i++) if((c & (2 << i)) != 0) m_velocity[i] = 0;
			transform.position += m_velocity * dt;
			Vector3 w = angularVelocity;
			for(int i = 0; i < 3; i++) if((c & (16 << i)) != 0) w[i] = 0;
			float m = Math.Min(w.magnitude, 7f);
			if(m > 1e-6f) transform.rotation = Quaternion.AngleAxis(m * dt * Mathf.Rad2Deg, w) * transform.rotation;
		}
		internal void Settle() { m_sleeping = m_velocity.sqrMagnitude < 0.0025f; }
		internal void Push(Vector3 normal, float depth)
		{
			transform.position += normal * depth;
			float v = Vector3.Dot(m_velocity, normal);
			if(v < 0) m_velocity -= normal * v;
		}
	}

	public struct ContactPoint
	{
		public ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
		public Vector3 point { get; }
		public Vector3 normal { get; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public ContactPoint[] contacts { get; internal set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return (object)collider != null ? collider.transform : null; } }
	}

	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		class Contact { public Collider a, b; public bool trigger; }
		static Dictionary<long, Contact> s_pairs = new Dictionary<long, Contact>();
		internal static void Clear() { s_pairs.Clear(); gravity = new Vector3(0, -9.81f, 0); }

		static List<Collider> Colliders()
		{
			var list = new List<Collider>();
			foreach(GameObject g in EngineHost.gameObjects.ToArray())
				if(g.Live) foreach(Component c in g.m_comps) if(c is Collider && ((Collider)c).enabled) list.Add((Collider)c);
			return list;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask); }
		/// <summary>
		/// Casts against each collider's axis-aligned bounds rather than its true shape, so spheres
		/// and rotated boxes are hit on their enclosing box, unlike Unity, which tests the real
		/// shape.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			bool found = false;
			foreach(Collider c in Colliders())
			{
				if((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds; Vector3 lo = b.min, hi = b.max;
				float tin = float.NegativeInfinity, tout = float.PositiveInfinity; int axis = -1; bool miss = false;
				for(int i = 0; i < 3 && !miss; i++)
				{
					if(Math.Abs(d[i]) < 1e-8f) { miss = origin[i] < lo[i] || origin[i] > hi[i]; continue; }
					float t1 = (lo[i] - origin[i]) / d[i], t2 = (hi[i] - origin[i]) / d[i];
					if(t1 > t2) { float x = t1; t1 = t2; t2 = x; }
					if(t1 > tin) { tin = t1; axis = i; }
					tout = Math.Min(tout, t2);
				}
				if(miss || axis < 0 || tin < 0 || tin > tout || tin > distance || (found && tin >= hitInfo.distance)) continue;
				Vector3 n = Vector3.zero; n[axis] = d[axis] > 0 ? -1 : 1;
				hitInfo = new RaycastHit { point = origin + d * tin, normal = n, distance = tin, collider = c };
				found = true;
			}
			return found;
		}

		// Overlap of two boxes: the contact point, and the normal (pointing toward a) along the axis of least depth.
		static float Overlap(Bounds a, Bounds b, out Vector3 point, out Vector3 normal)
		{
			Vector3 lo = Vector3.zero, hi = Vector3.zero; float depth = float.PositiveInfinity; int axis = 0;
			for(int i = 0; i < 3; i++)
			{
				lo[i] = Math.Max(a.min[i], b.min[i]); hi[i] = Math.Min(a.max[i], b.max[i]);
				if(hi[i] - lo[i] < depth) { depth = hi[i] - lo[i]; axis = i; }
			}
			point = (lo + hi) * 0.5f;
			normal = Vector3.zero; normal[axis] = a.center[axis] >= b.center[axis] ? 1 : -1;
			return depth;
		}

		internal static void Step(float dt)
		{
			var bodies = new List<Rigidbody>();
			foreach(GameObject g in EngineHost.gameObjects.ToArray())
				if(g.Live) foreach(Component c in g.m_comps) if(c is Rigidbody && !((Rigidbody)c).isKinematic) bodies.Add((Rigidbody)c);
			foreach(Rigidbody r in bodies) r.Integrate(dt);

			List<Collider> cols = Colliders();
			var bounds = cols.ConvertAll(c => c.bounds);
			var rbs = cols.ConvertAll(c => c.attachedRigidbody);
			var now = new Dictionary<long, Contact>();
			var enter = new List<Contact>();
			for(int i = 0; i < cols.Count; i++)
				for(int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					if(ReferenceEquals(a.m_go, b.m_go) || ((object)rbs[i] != null && ReferenceEquals(rbs[i], rbs[j])) || !bounds[i].Intersects(bounds[j])) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					// Trigger pairs fire with no rigidbody on either side, and a kinematic body
					// counts as a body for collisions, unlike Unity, which needs a rigidbody for
					// trigger messages and a non-kinematic one for collision messages.
					if(!trigger && (object)rbs[i] == null && (object)rbs[j] == null) continue;
					if(a.GetInstanceID() > b.GetInstanceID()) { Collider x = a; a = b; b = x; }
					long key = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
					var k = new Contact { a = a, b = b, trigger = trigger };
					now[key] = k;
					if(!s_pairs.ContainsKey(key)) enter.Add(k);
				}
			// Only enter messages and trigger exits are sent, so Unity's OnCollisionStay,
			// OnCollisionExit and OnTriggerStay never arrive here.
			var exit = new List<Contact>();
			foreach(var p in s_pairs) if(p.Value.trigger && !now.ContainsKey(p.Key)) exit.Add(p.Value);
			s_pairs = now;

			foreach(Contact k in enter)
			{
				if(k.trigger) { k.a.m_go.Deliver("OnTriggerEnter", k.b, true); k.b.m_go.Deliver("OnTriggerEnter", k.a, true); continue; }
				Vector3 point, normal;
				Overlap(k.a.bounds, k.b.bounds, out point, out normal);
				k.a.m_go.Deliver("OnCollisionEnter", new Collision { collider = k.b, contacts = new[] { new ContactPoint(point, normal) } }, true);
				k.b.m_go.Deliver("OnCollisionEnter", new Collision { collider = k.a, contacts = new[] { new ContactPoint(point, -normal) } }, true);
			}
			foreach(Contact k in exit) { k.a.m_go.Deliver("OnTriggerExit", k.b, true); k.b.m_go.Deliver("OnTriggerExit", k.a, true); }

			// Push moving bodies out of the solid colliders they sank into.
			foreach(Rigidbody r in bodies)
			{
				if(r.m_destroyed || r.isKinematic) continue;
				for(int i = 0; i < cols.Count; i++)
				{
					if(cols[i].isTrigger || !ReferenceEquals(rbs[i], r) || cols[i].m_destroyed) continue;
					for(int j = 0; j < cols.Count; j++)
					{
						if(cols[j].isTrigger || ReferenceEquals(rbs[j], r) || cols[j].m_destroyed) continue;
						Bounds mine = cols[i].bounds;
						if(!mine.Intersects(bounds[j])) continue;
						Vector3 point, normal;
						float depth = Overlap(mine, bounds[j], out point, out normal);
						if(depth > 0) r.Push(normal, depth);
					}
				}
				r.Settle();
			}
		}
	}
}
