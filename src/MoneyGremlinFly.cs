using UnityEngine;

public class MoneyGremlinFly : MonoBehaviour {
	public string levelName = "Portal";
	public string animIdle = "fly";
	public string animGethit = "fly_gethit";
	
	private bool gothit = false;
	private Animation myAnimation; 

	// Use this for initialization
	void Start () {
		// If we are not on the level specified, destroy the game object.
		if (Application.loadedLevelName != levelName) {
			Destroy(gameObject);
		}
		
		myAnimation = GetComponentInChildren<Animation>();
		myAnimation[animIdle].wrapMode = WrapMode.Loop;
		myAnimation[animGethit].wrapMode = WrapMode.Once;
		myAnimation.CrossFade(animIdle);	
	}
	
	// Update is called once per frame
	void Update () {
		// The hit clip uses WrapMode.Once, so idle resumes once it stops playing.
		if (gothit) {
			if (!myAnimation.IsPlaying(animGethit)) {
				gothit = false;
				myAnimation.CrossFade(animIdle);
			}
		}
	}
	
	void OnGotHit(RayAndHit rayAndHit) {
		// A hit that lands while the reaction is playing does not restart it.
		if (!gothit) {
			gothit = true;
			myAnimation.CrossFade(animGethit);
		}
	}
}
