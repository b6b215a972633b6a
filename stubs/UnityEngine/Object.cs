// Part of the engine stand-in (UnityEngine): Object (fake null, Destroy, Instantiate), base asset types, attributes, enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the engine's base object. An object counts as null once it is flagged destroyed,
	/// and asset-type objects are added to EngineHost.assets when they are constructed. Instantiate
	/// either shallow-copies an asset or rebuilds a whole GameObject tree in three passes. CopyTree
	/// makes the new objects and a map from each original to its copy. CopyFields then copies
	/// fields through MapValue, so references into the tree point at the copies. Last, the
	/// EngineCloned hooks run and EngineHost.Sync takes the new components.
	/// </summary>
	public class Object
	{
		static int s_nextId;
		int m_id = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed;

		public Object() { if(!(this is GameObject) && !(this is Component)) EngineHost.assets.Add(this); }

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }
		public int GetInstanceID() { return m_id; }
		public override int GetHashCode() { return m_id; }
		public override bool Equals(object other) { return other is Object || other == null ? this == (Object)other : false; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }
		public static bool operator ==(Object x, Object y) { bool a = IsNull(x), b = IsNull(y); return a || b ? a && b : ReferenceEquals(x, y); }
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if((object)obj != null) EngineHost.QueueDestroy(obj, t); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if((object)go != null) go.transform.root.gameObject.m_keep = true;
		}

		/// <summary>
		/// Searches only components on live GameObjects, so an asset type such as ScriptableObject
		/// is never found here, unlike Unity, which also returns loaded assets of the type.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach(GameObject g in EngineHost.gameObjects.ToArray())
				if(g.Live) foreach(Component c in g.m_comps) if(type.IsInstanceOfType(c)) return c;
			return null;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Component>();
			foreach(GameObject g in EngineHost.gameObjects.ToArray())
				if(g.Live) foreach(Component c in g.m_comps) if(type.IsInstanceOfType(c)) found.Add(c);
			Array a = Array.CreateInstance(type, found.Count);
			for(int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
			return (Object[])a;
		}

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		static Object Clone(Object original, bool place, Vector3 pos, Quaternion rot)
		{
			if(original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			Component comp = original as Component;
			GameObject go = comp != null ? comp.gameObject : original as GameObject;
			if((object)go == null)
			{
				Object a = (Object)original.MemberwiseClone();
				a.m_id = ++s_nextId;
				a.m_name = original.m_name + "(Clone)";
				EngineHost.assets.Add(a);
				return a;
			}
			var map = new Dictionary<Object, Object>();
			var originals = new List<Component>();
			GameObject root = CopyTree(go, null, map, originals);
			foreach(Component o in originals) CopyFields(o, (Component)map[o], map);
			root.name = go.name + "(Clone)";
			Transform t = root.transform;
			t.m_pos = place ? pos : go.transform.position;
			t.m_rot = place ? rot : go.transform.rotation;
			var clones = new List<Component>();
			foreach(Component o in originals) { Component c = (Component)map[o]; clones.Add(c); c.EngineCloned(o); }
			EngineHost.Sync(clones);
			return comp != null ? map[comp] : root;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> originals)
		{
			var g = new GameObject(src.name);
			g.tag = src.tag;
			g.layer = src.layer;
			g.m_active = src.m_active;
			Transform st = src.transform, t = g.transform;
			t.m_pos = st.m_pos; t.m_rot = st.m_rot; t.m_scale = st.m_scale;
			if((object)parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			map[src] = g;
			map[st] = t;
			foreach(Component c in src.m_comps.ToArray())
				if(!(c is Transform)) { map[c] = g.AddRaw(c.GetType()); originals.Add(c); }
			foreach(Transform k in st.m_children.ToArray()) CopyTree(k.gameObject, t, map, originals);
			return g;
		}

		static void CopyFields(Component o, Component c, Dictionary<Object, Object> map)
		{
			if(o is Behaviour) ((Behaviour)c).m_enabled = ((Behaviour)o).m_enabled;
			for(Type t = o.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool script = t.Assembly != typeof(Object).Assembly;
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if(!script || Serialized(f)) f.SetValue(c, MapValue(f.GetValue(o), map, 0));
			}
		}

		internal static bool Serialized(FieldInfo f)
		{
			return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		// References inside the cloned tree point at their clones; containers and [Serializable] plain classes are copied.
		static object MapValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if(v == null) return null;
			Object uo = v as Object;
			if((object)uo != null) { Object m; return map.TryGetValue(uo, out m) ? m : uo; }
			Type t = v.GetType();
			if(t.IsArray)
			{
				Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
				for(int i = 0; i < a.Length; i++) n.SetValue(MapValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach(object e in (IList)v) n.Add(MapValue(e, map, depth));
				return n;
			}
			if(depth < 8 && t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Object).Assembly
				&& !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System")))
			{
				object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
				for(Type k = t; k != typeof(object); k = k.BaseType)
					foreach(FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if(Serialized(f)) f.SetValue(n, MapValue(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}

	public class ScriptableObject : Object { }

	public class TrackedReference
	{
		protected TrackedReference() { }
		public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
		public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }
		public static implicit operator bool(TrackedReference exists) { return (object)exists != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public class TextAsset : Object
	{
		internal byte[] m_bytes;
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { using(var r = new StreamReader(new MemoryStream(m_bytes), System.Text.Encoding.UTF8, true)) return r.ReadToEnd(); } }
		public byte[] bytes { get { return m_bytes; } }
	}

	public sealed class HideInInspector : Attribute { }
	public sealed class SerializeField : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum Space { World = 0, Self = 1 }
}
