// A small replacement for the Google Play OBB downloader plugin, written from the game's callers; not the
// vendor's code. Device storage is the folder "obb" under Application.persistentDataPath; nothing is downloaded.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return Path.Combine(Application.persistentDataPath, "obb");
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		if(!Directory.Exists(expansionFilePath))
			return null;
		string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
		return files.Length > 0 ? files[0] : null;
	}

	public static void FetchOBB()
	{
		Debug.Log("GooglePlayDownloader: no store to fetch the expansion file from");
	}
}
