// Part of the engine stand-in (UnityEngine): Application, Resources, Time, Input, Debug.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_dataPath;
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>
		/// Unlike Unity's read-only path, this stub builds a temporary folder named after the
		/// process id, creates it on every read, and lets callers set a path.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if(s_dataPath == null) s_dataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn-" + System.Diagnostics.Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(s_dataPath);
				return s_dataPath;
			}
			set { s_dataPath = value; }
		}
		// Inside a frame (or while a scene loads) the load waits for the end of the frame; otherwise it runs at once.
		public static void LoadLevel(string name)
		{
			if(EngineHost.s_inStep || EngineHost.s_busy > 0) EngineHost.s_pendingLevel = name;
			else EngineHost.RunLoads(name);
		}
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> s_files = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			Object o;
			if(EngineHost.s_resources.TryGetValue(path, out o) || s_files.TryGetValue(path, out o)) return o;
			foreach(string ext in new[] { ".txt", ".json", ".bytes", "" })
			{
				string f = Path.Combine(EngineHost.ResourcesFolder, path + ext);
				if(!File.Exists(f)) continue;
				// Every file found on disk comes back as a TextAsset whatever its extension, while
				// Unity returns an asset of the imported type.
				o = new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) };
				s_files[path] = o;
				return o;
			}
			return null;
		}
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Load(path);
			return (object)o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public Touch(int fingerId, Vector2 position, TouchPhase phase) { this.fingerId = fingerId; this.position = position; this.phase = phase; }
		public int fingerId { get; }
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}

	public static class Input
	{
		internal static Touch[] s_touches = new Touch[0];
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }
		public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }
	}

	public static class Debug
	{
		static void Write(string line)
		{
			EngineHost.Log.Add(line);
			if(EngineHost.Echo) Console.Out.WriteLine(line);
		}
		public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception exception) { EngineHost.Exceptions.Add(exception); Write("Exception: " + exception); }
	}
}
