// Part of the engine stand-in (UnityEngine): Transform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_pos, m_scale = Vector3.one;
		internal Quaternion m_rot = Quaternion.identity;
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		protected Transform() { }

		bool IsRoot { get { return (object)m_parent == null; } }
		public Vector3 localPosition { get { return m_pos; } set { m_pos = value; } }
		public Quaternion localRotation { get { return m_rot; } set { m_rot = value.Normalized(); } }
		public Vector3 localScale { get { return m_scale; } set { m_scale = value; } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_rot.eulerAngles; } set { m_rot = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return IsRoot ? m_pos : m_parent.TransformPoint(m_pos); }
			set { m_pos = IsRoot ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return IsRoot ? m_rot : m_parent.rotation * m_rot; }
			set { m_rot = (IsRoot ? value : Quaternion.Inverse(m_parent.rotation) * value).Normalized(); }
		}
		public Vector3 lossyScale { get { return IsRoot ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				if(ReferenceEquals(value, m_parent)) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if(!IsRoot) m_parent.m_children.Remove(this);
				m_parent = value;
				if(!IsRoot) m_parent.m_children.Add(this);
				Vector3 ps = IsRoot ? Vector3.one : m_parent.lossyScale;
				position = p;
				rotation = r;
				m_scale = new Vector3(ps.x != 0 ? s.x / ps.x : s.x, ps.y != 0 ? s.y / ps.y : s.y, ps.z != 0 ? s.z / ps.z : s.z);
				EngineHost.Sync(gameObject.SubtreeComponents());
			}
		}
		public Transform root { get { Transform t = this; while((object)t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 v = m_pos + m_rot * Vector3.Scale(m_scale, position);
			return IsRoot ? v : m_parent.TransformPoint(v);
		}
		/// <summary>
		/// Internal here, while Unity's InverseTransformPoint is public, so code outside this
		/// assembly cannot call it.
		/// </summary>
		internal Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 v = (IsRoot ? position : m_parent.InverseTransformPoint(position)) - m_pos;
			v = Quaternion.Inverse(m_rot) * v;
			return new Vector3(m_scale.x != 0 ? v.x / m_scale.x : v.x, m_scale.y != 0 ? v.y / m_scale.y : v.y, m_scale.z != 0 ? v.z / m_scale.z : v.z);
		}
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if(d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void Rotate(Vector3 eulerAngles) { localRotation = m_rot * Quaternion.Euler(eulerAngles); }
		public void Rotate(Vector3 axis, float angle) { localRotation = m_rot * Quaternion.AngleAxis(angle, axis); }
		public void Translate(Vector3 translation) { position += TransformDirection(translation); }
	}
}
