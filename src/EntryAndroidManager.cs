/*
 * Loads the Entry scene as soon as the object wakes. DownloadOBB starts fetching the main
 * expansion file if it is absent. A coroutine then polls every half second until that file's path
 * exists, loads it through WWW, and loads Entry if there is no error.
 */
using UnityEngine;
using System.Collections;

public class EntryAndroidManager : MonoBehaviour {
	void Awake() {
		Application.LoadLevel("Entry");
	}
 	void DownloadOBB() {
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		// A null expansion path means external storage is unavailable, and nothing more happens.
		if (expPath == null)
			Debug.Log("External storage is not available!");
		else {
	        string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
	        if (mainPath == null)
	            GooglePlayDownloader.FetchOBB();
			StartCoroutine(CoroutineLoadLevel());
		}
	}
	protected IEnumerator CoroutineLoadLevel() {
		bool downloadStarted = false;
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		string mainPath;
		do {
			yield return new WaitForSeconds(0.5f);
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		} while (mainPath == null);
		if (!downloadStarted) {
			downloadStarted = true;
			string uri = "file://" + mainPath;
			
			WWW www = WWW.LoadFromCacheOrDownload (uri, 0);
			while (!www.isDone)
				yield return null;

			if (www.error != null)
				Debug.Log("The expansion file could not be loaded: " + www.error);
			else
				Application.LoadLevel("Entry");
		}
	}
}
