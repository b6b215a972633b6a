/*
 * Shows the level-name title only on the first visit. It marks the save as visited, fades the
 * title in after one second and out again after showTime. On later visits it destroys its own
 * object.
 */
using UnityEngine;

public class LevelIntro : MonoBehaviour {

	public GameObject levelName;
	public float fadeTime = 2f;
	public float showTime = 6f;
	
	void Start()
	{
		if(!LevelManager.Instance.currentLevel.visited)
		{
			LevelManager.Instance.saveLevel.visited = true;
			
			if(levelName != null)
			{
				levelName.SetActive(true);
				iTween.FadeFrom(levelName, iTween.Hash("delay", 1, "time", fadeTime, "alpha", 0));
				iTween.FadeTo(levelName, iTween.Hash("delay", showTime, "time", fadeTime, "alpha", 0));
			}
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
}
