/*
 * Runs when the loading scene starts. It either sends play to a movie scene or shows a loading
 * prefab, frees unused assets and then loads the target level.
 */
using UnityEngine;

public class LoadingManager : MonoBehaviour
{	
	void Start ()
	{
		GameManager gm = GameManager.Instance;
		
		if (gm.playMovieName != string.Empty) 
		{
			// The movie scene loads nextSceneName once it finishes, which carries play on to the
			// level.
			gm.nextSceneName = gm.levelToLoad;
			
			// Play movie and load scene
			if (gm.playMovieName.Contains("Intro")) {				
				// Movie names containing "Intro" go to movieSceneName, and all others go to
				// movieMobileSceneName.
				Application.LoadLevel(gm.movieSceneName);
			}
			else {
				Application.LoadLevel(gm.movieMobileSceneName);
			}
		}
		else 
		{
			// Load appropriate loading screen
			gm.currentLevel = gm.GetLevelItem(gm.levelToLoad);
			
			// An unknown level, or one with an empty _prefabLoadingName, falls back to the shared
			// _loadingPrefabName.
			if (gm.currentLevel != null) 
			{
				if (gm.currentLevel._prefabLoadingName != string.Empty) 
				{
					Instantiate (Resources.Load(gm.currentLevel._prefabLoadingName), Vector3.zero, Quaternion.identity);
				}
				else 
				{
					Instantiate (Resources.Load(gm._loadingPrefabName), Vector3.zero, Quaternion.identity);
				}
			}
			else 
			{
				Instantiate (Resources.Load(gm._loadingPrefabName), Vector3.zero, Quaternion.identity);
			}
			
			RenderSettings.ambientLight = Color.white;
			
			// Free the previous scene's assets before loading the next one.
			Resources.UnloadUnusedAssets();
			System.GC.Collect ();
		
			Application.LoadLevel (gm.levelToLoad);
		}		
	}
}
