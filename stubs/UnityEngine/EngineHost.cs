// Part of the engine stand-in (UnityEngine): the host API (tests and the example drive the engine through it), the frame loop and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Object> assets = new List<Object>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static int s_buildDepth, s_busy;
		internal static List<Component> s_buildList = new List<Component>();
		internal static bool s_inStep;
		internal static string s_pendingLevel;

		class PendingDestroy { public Object obj; public int frame; public float time; }
		static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();

		public static readonly List<string> Log = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool Echo;
		public static string ResourcesFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
		public static int frameCount { get { return Time.frameCount; } }

		static partial void ResetMedia();

		public static void Reset()
		{
			foreach(GameObject g in gameObjects) { g.m_destroyed = true; foreach(Component c in g.m_comps) c.m_destroyed = true; }
			foreach(Object a in assets) a.m_destroyed = true;
			gameObjects.Clear(); assets.Clear(); s_coroutines.Clear(); s_resources.Clear(); s_scenes.Clear(); s_destroys.Clear(); s_buildList.Clear();
			Resources.s_files.Clear();
			Input.s_touches = new Touch[0];
			Log.Clear(); Exceptions.Clear();
			s_buildDepth = 0; s_busy = 0; s_inStep = false; s_pendingLevel = null;
			Physics.Clear();
			Time.time = 0; Time.deltaTime = 0; Time.realtimeSinceStartup = 0; Time.timeScale = 1; Time.frameCount = 0;
			Application.loadedLevelName = "";
			ResetMedia();
		}

		public static void Build(Action build)
		{
			s_buildDepth++;
			try { build(); }
			finally
			{
				if(--s_buildDepth == 0)
				{
					List<Component> list = s_buildList;
					s_buildList = new List<Component>();
					foreach(Component c in list) c.m_held = false;
					s_busy++;
					try { Sync(list); } finally { s_busy--; }
					if(!s_inStep && s_busy == 0 && s_pendingLevel != null) RunLoads(s_pendingLevel);
				}
			}
		}

		public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }
		public static void RegisterResource(string path, Object asset) { s_resources[path] = asset; }
		public static GameObject NewPrefab(string name) { var g = new GameObject(name); g.m_asset = true; return g; }
		public static void ApplicationPause(bool paused) { foreach(MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationPause", paused, true); }

		public static void Step(int frames = 1, float deltaTime = 0.02f)
		{
			for(int n = 0; n < frames; n++)
			{
				s_inStep = true;
				try
				{
					Time.deltaTime = deltaTime * Time.timeScale;
					Time.time += Time.deltaTime;
					Time.realtimeSinceStartup += deltaTime;
					Time.frameCount++;
					foreach(MonoBehaviour mb in Behaviours()) Ready(mb);
					// FixedUpdate and the physics step run exactly once per frame here, with the
					// frame's scaled delta, and never when time is paused; Unity runs them zero or
					// more times per frame at a fixed interval.
					if(Time.deltaTime > 0) { Run("FixedUpdate"); Physics.Step(Time.deltaTime); }
					Run("Update");
					foreach(Coroutine co in s_coroutines.ToArray())
					{
						if(!co.m_done && (co.m_owner.m_destroyed || !co.m_owner.m_go.Live)) co.m_done = true;
						if(!co.m_done && co.Ready) co.Advance();
					}
					s_coroutines.RemoveAll(c => c.m_done);
					Run("LateUpdate");
					// Built-in components such as Animation and AudioSource advance after
					// LateUpdate here, whereas Unity evaluates legacy animation before LateUpdate,
					// so a LateUpdate override of an animated pose sees a different order.
					foreach(GameObject g in gameObjects.ToArray())
						if(g.Live) foreach(Component c in g.m_comps.ToArray())
							if(!(c is MonoBehaviour) && !c.m_destroyed && (!(c is Behaviour) || ((Behaviour)c).m_enabled))
							{
								try { c.EngineUpdate(); } catch(Exception e) { Debug.LogException(e); }
							}
					// OnGUI is sent once per frame in this stub; Unity calls it at least once per
					// GUI event, for example once for layout and once for repaint.
					Run("OnGUI");
					for(;;)
					{
						List<PendingDestroy> due = s_destroys.FindAll(d => Time.frameCount >= d.frame && Time.time + 1e-5f >= d.time);
						if(due.Count == 0) break;
						s_destroys.RemoveAll(due.Contains);
						foreach(PendingDestroy d in due) DestroyNow(d.obj);
					}
					if(s_pendingLevel != null) RunLoads(s_pendingLevel);
					gameObjects.RemoveAll(g => g.m_destroyed);
					assets.RemoveAll(a => a.m_destroyed);
				}
				finally { s_inStep = false; }
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach(GameObject g in gameObjects.ToArray())
				if(g.Live) foreach(Component c in g.m_comps) if(c is MonoBehaviour && c.m_awoken && !c.m_held) list.Add((MonoBehaviour)c);
			return list;
		}

		static bool Ready(MonoBehaviour mb)
		{
			if(!mb.m_enabled || !mb.m_awoken || !mb.CanRun) return false;
			if(mb.m_started) return true;
			mb.m_started = true;
			Call(mb, "Start");
			return mb.m_enabled && mb.CanRun;
		}

		static void Run(string message) { foreach(MonoBehaviour mb in Behaviours()) if(Ready(mb)) Call(mb, message); }

		// Awake for every component that may run and has not woken, then OnEnable/OnDisable where the enabled state changed.
		internal static void Sync(List<Component> list)
		{
			foreach(Component c in list)
				if(!c.m_awoken && c.CanRun) { c.m_awoken = true; if(c is MonoBehaviour) Call((MonoBehaviour)c, "Awake"); }
			foreach(Component c in list)
			{
				var mb = c as MonoBehaviour;
				if((object)mb == null) continue;
				bool want = mb.m_awoken && mb.m_enabled && mb.CanRun;
				if(want != mb.m_enabledState) { mb.m_enabledState = want; Call(mb, want ? "OnEnable" : "OnDisable"); }
			}
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			s_destroys.Add(new PendingDestroy { obj = obj, frame = s_inStep ? Time.frameCount : Time.frameCount + 1, time = Time.time + t });
		}

		internal static void DestroyNow(Object o)
		{
			if(o.m_destroyed) return;
			var go = o as GameObject;
			var comp = o as Component;
			if((object)go == null && (object)comp == null) { o.m_destroyed = true; return; }
			if(comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
			List<Component> comps = (object)go != null ? go.SubtreeComponents() : new List<Component> { comp };
			foreach(Component c in comps)
				if(c is MonoBehaviour && c.m_enabledState) { c.m_enabledState = false; Call((MonoBehaviour)c, "OnDisable"); }
			foreach(Component c in comps)
				if(c is MonoBehaviour && c.m_awoken && !c.m_destroyed) Call((MonoBehaviour)c, "OnDestroy");
			if((object)go == null) { comp.m_go.m_comps.Remove(comp); comp.m_destroyed = true; return; }
			Transform p = go.transform.m_parent;
			if((object)p != null) p.m_children.Remove(go.transform);
			foreach(GameObject g in go.Subtree()) { g.m_destroyed = true; foreach(Component c in g.m_comps) c.m_destroyed = true; }
		}

		internal static void RunLoads(string name)
		{
			while(name != null)
			{
				s_pendingLevel = null;
				s_busy++;
				try
				{
					foreach(GameObject g in gameObjects.ToArray())
						if(!g.m_destroyed && (object)g.transform.m_parent == null && !g.m_keep && g.InScene) DestroyNow(g);
					Application.loadedLevelName = name;
					Action build;
					if(s_scenes.TryGetValue(name, out build)) Build(build);
					else Debug.LogWarning("Level '" + name + "' couldn't be loaded because it has not been registered.");
				}
				finally { s_busy--; }
				name = s_pendingLevel;
			}
		}

		class Handler { public MethodInfo method; public Type param; }
		static readonly Dictionary<Type, Dictionary<string, Handler[]>> s_handlers = new Dictionary<Type, Dictionary<string, Handler[]>>();

		// Message handlers by name, most-derived declaration first (private ones too); per class, the one-parameter form first.
		static Handler[] Handlers(Type type, string name)
		{
			Dictionary<string, Handler[]> byName;
			if(!s_handlers.TryGetValue(type, out byName)) s_handlers[type] = byName = new Dictionary<string, Handler[]>();
			Handler[] found;
			if(byName.TryGetValue(name, out found)) return found;
			var list = new List<Handler>();
			for(Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			{
				var level = new List<Handler>();
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if(ps.Length == 1) level.Insert(0, new Handler { method = m, param = ps[0].ParameterType });
					else if(ps.Length == 0) level.Add(new Handler { method = m });
				}
				list.AddRange(level);
			}
			return byName[name] = list.ToArray();
		}

		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
		{
			foreach(Handler h in Handlers(mb.GetType(), name))
			{
				if((object)h.param != null && !(hasArg && (arg == null || h.param.IsInstanceOfType(arg)))) continue;
				try
				{
					object r = h.method.Invoke(mb, (object)h.param == null ? null : new[] { arg });
					// This stub starts any handler that returns an IEnumerator as a coroutine,
					// Update included, whereas Unity accepts coroutines only for some messages,
					// such as Start, and reports an error for Update.
					if(r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
				}
				catch(Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
				return true;
			}
			return false;
		}
	}
}
