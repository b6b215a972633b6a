// Part of the engine stand-in (UnityEngine): GameObject.
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_comps = new List<Component>();
		internal bool m_active = true, m_asset, m_keep;
		Transform m_transform;
		static Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			m_transform = (Transform)AddRaw(typeof(Transform));
			EngineHost.gameObjects.Add(this);
		}

		/// <summary>
		/// This stub accepts any string as a tag, and FindGameObjectsWithTag simply returns no
		/// match for an unknown one; Unity rejects tags that are not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy
		{
			get
			{
				for(Transform t = m_transform; (object)t != null; t = t.m_parent) if(!t.gameObject.m_active) return false;
				return true;
			}
		}
		internal bool InScene { get { return !m_destroyed && !m_transform.root.gameObject.m_asset; } }
		internal bool Live { get { return InScene && activeInHierarchy; } }

		public void SetActive(bool value)
		{
			if(m_active == value) return;
			m_active = value;
			EngineHost.Sync(SubtreeComponents());
		}

		internal List<GameObject> Subtree()
		{
			var list = new List<GameObject> { this };
			for(int i = 0; i < list.Count; i++) foreach(Transform k in list[i].m_transform.m_children) list.Add(k.gameObject);
			return list;
		}
		internal List<Component> SubtreeComponents() { return Subtree().SelectMany(g => g.m_comps).ToList(); }

		internal Component AddRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_go = this;
			m_comps.Add(c);
			// As Unity's serializer does, a script's serialized strings, arrays and lists are never null.
			if(type.Assembly != typeof(Object).Assembly)
				for(Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
					foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if(Object.Serialized(f) && f.GetValue(c) == null)
						{
							Type ft = f.FieldType;
							if(ft == typeof(string)) f.SetValue(c, "");
							else if(ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
							else if(ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
						}
			if(EngineHost.s_buildDepth > 0) { c.m_held = true; EngineHost.s_buildList.Add(c); }
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			foreach(RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if((object)r.m_Type0 != null && (object)GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = AddRaw(componentType);
			EngineHost.Sync(new List<Component> { c });
			return c;
		}
		public Component AddComponent(string className)
		{
			Type t;
			if(!s_types.TryGetValue(className, out t))
			{
				t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
					.FirstOrDefault(x => x.Name == className && typeof(Component).IsAssignableFrom(x));
				s_types[className] = t;
			}
			if((object)t == null) { Debug.LogError("AddComponent: script '" + className + "' not found"); return null; }
			return AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			foreach(Component c in m_comps) if(type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return GetComponent(typeof(T)) as T; }
		public Component GetComponentInChildren(Type type)
		{
			// Subtree lists objects level by level, so this search is breadth-first, unlike
			// Unity's depth-first search: a component one level down in a later branch wins over a
			// deeper one in an earlier branch, and GetComponentsInChildren returns them in the
			// same order.
			foreach(GameObject g in Subtree()) if(g.activeInHierarchy) { Component c = g.GetComponent(type); if((object)c != null) return c; }
			return null;
		}
		public T GetComponentInChildren<T>() where T : Component { return GetComponentInChildren(typeof(T)) as T; }
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return Subtree().Where(g => g.activeInHierarchy).SelectMany(g => g.m_comps.OfType<T>()).ToArray();
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options, false); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options, false); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options, true); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Send(methodName, parameter, true, options, true); }

		void Send(string name, object value, bool hasArg, SendMessageOptions options, bool broadcast)
		{
			bool got = broadcast ? Broadcast(name, value, hasArg) : Deliver(name, value, hasArg);
			if(!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// As in Unity, an object's children are looked up after its own scripts have had the message, so a script that
		// moves a child away keeps the message from it.
		bool Broadcast(string name, object value, bool hasArg)
		{
			bool got = Deliver(name, value, hasArg);
			foreach(Transform k in m_transform.m_children.ToArray()) got |= k.gameObject.Broadcast(name, value, hasArg);
			return got;
		}

		internal bool Deliver(string name, object value, bool hasArg)
		{
			if(!Live) return false;
			bool got = false;
			foreach(Component c in m_comps.ToArray())
				if(c is MonoBehaviour && !c.m_destroyed) got |= EngineHost.Call((MonoBehaviour)c, name, value, hasArg);
			return got;
		}

		public static GameObject Find(string name)
		{
			// This stub matches only the exact name, so a path such as "Parent/Child" finds
			// nothing, whereas Unity's Find follows the path through the hierarchy.
			return EngineHost.gameObjects.FirstOrDefault(g => g.Live && g.name == name);
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return EngineHost.gameObjects.Where(g => g.Live && g.tag == tag).ToArray();
		}
	}
}
