// Part of the engine stand-in: device services (Handheld movies, WWW, SystemLanguage) and the media part of EngineHost.Reset.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public static class Handheld
	{
		public static List<string> moviesPlayed = new List<string>();

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			moviesPlayed.Add(path);
			return true;
		}
	}

	public sealed class WWW
	{
		public bool isDone { get; private set; }
		public string error { get; private set; }

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : null;
			return new WWW { isDone = true, error = path != null && File.Exists(path) ? null : "Couldn't open " + url };
		}
	}
}

namespace UnityEngine
{
	static partial class EngineHost
	{
		static partial void ResetMedia()
		{
			Handheld.moviesPlayed.Clear();
			LightmapSettings.lightmaps = new LightmapData[0];
			RenderSettings.ambientLight = default(Color);
			AudioListener.volume = 1f;
			Screen.width = 960;
			Screen.height = 640;
		}
	}
}
