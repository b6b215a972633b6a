using UnityEngine;

public class AttachToPlayer : MonoBehaviour {
	// Use this for initialization
	Transform target;
	void Start () {
		this.target = LevelManager.Instance.playerTransform;
	}
	
	// Update is called once per frame
	void Update () {
		// Runs every frame in Update and needs the player transform to exist for the object's
		// whole life.
		this.transform.position = this.target.position;
	}
}
