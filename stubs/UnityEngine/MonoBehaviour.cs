// Part of the engine stand-in (UnityEngine): Component, Behaviour, MonoBehaviour, coroutine types.
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the engine's component classes. A component passes lookups, messages and tag checks
	/// on to its GameObject, and changing enabled hands the behaviour to EngineHost.Sync.
	/// StartCoroutine runs a routine's first step at once and then keeps it in
	/// EngineHost.s_coroutines. There, Ready and Advance decide when the next step runs, based on
	/// the yielded value and the frame and time it was yielded at.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_go;
		internal bool m_awoken, m_held, m_enabledState, m_started;

		public GameObject gameObject { get { return m_go; } }
		public Transform transform { get { return m_go.transform; } }
		public string tag { get { return m_go.tag; } }
		internal override string GetName() { return m_go.name; }
		internal override void SetName(string value) { m_go.name = value; }
		internal bool CanRun { get { return !m_destroyed && !m_held && m_go.Live; } }

		// Hooks for built-in components: EngineUpdate runs once a frame (after LateUpdate); EngineCloned after Instantiate copied the fields.
		internal virtual void EngineUpdate() { }
		internal virtual void EngineCloned(Component original) { }

		public Component GetComponent(Type type) { return m_go.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return m_go.GetComponent<T>(); }
		public Component GetComponentInChildren(Type t) { return m_go.GetComponentInChildren(t); }
		public T GetComponentInChildren<T>() where T : Component { return m_go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return m_go.GetComponentsInChildren<T>(); }
		public bool CompareTag(string tag) { return m_go.tag == tag; }

		public void SendMessage(string methodName, SendMessageOptions options) { m_go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_go.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_go.BroadcastMessage(methodName, parameter, options); }

		public Rigidbody rigidbody { get { return m_go.rigidbody; } }
		public Collider collider { get { return m_go.collider; } }
		public Renderer renderer { get { return m_go.renderer; } }
		public Animation animation { get { return m_go.animation; } }
		public AudioSource audio { get { return m_go.audio; } }
		public Camera camera { get { return m_go.camera; } }
		public ParticleSystem particleSystem { get { return m_go.particleSystem; } }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled
		{
			get { return m_enabled; }
			set { if(m_enabled == value) return; m_enabled = value; EngineHost.Sync(new System.Collections.Generic.List<Component> { this }); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { m_routine = routine, m_owner = this };
			EngineHost.s_coroutines.Add(co);
			co.Advance();
			return co;
		}
		public void StopAllCoroutines() { foreach(Coroutine co in EngineHost.s_coroutines) if(co.m_owner == this) co.m_done = true; }
		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class AsyncOperation : YieldInstruction { internal AsyncOperation() { } }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_routine;
		internal MonoBehaviour m_owner;
		internal bool m_done;
		internal object m_wait;
		internal int m_frame;
		internal float m_time;
		internal Coroutine() { }

		internal bool Ready
		{
			get
			{
				if(Time.frameCount < m_frame) return false;
				if(m_wait is WaitForSeconds) return Time.time + 1e-5f >= m_time;
				if(m_wait is Coroutine) return ((Coroutine)m_wait).m_done;
				return true;
			}
		}

		internal void Advance()
		{
			try
			{
				if(!m_routine.MoveNext()) { Finish(); return; }
			}
			catch(Exception e) { Debug.LogException(e); Finish(); return; }
			m_wait = m_routine.Current;
			m_frame = Time.frameCount + 1;
			if(m_wait is WaitForSeconds) m_time = Time.time + ((WaitForSeconds)m_wait).m_seconds;
		}

		// A coroutine waiting on this one goes on in the same frame.
		void Finish()
		{
			m_done = true;
			foreach(Coroutine co in EngineHost.s_coroutines.ToArray()) if(!co.m_done && co.m_wait == this) co.Advance();
		}
	}
}
