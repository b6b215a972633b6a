using UnityEngine;

public class SkyDome : MonoBehaviour {
	private Transform myTransform;
	private Transform playerTransform;

	// Use this for initialization
	void Start () {
	    myTransform = transform;
	    // The player is looked up once, so a player created after Start is never followed.
	    playerTransform = LevelManager.Instance.playerTransform;
	}
	
	// Update is called once per frame
	void Update () {
		if (playerTransform != null) {
			// Only position is copied, so the dome stays centred on the player without turning
			// with it.
			myTransform.position = playerTransform.position;		
		}
	}
}
