/*
 * Turns this object smoothly toward the player each frame.
 */
using UnityEngine;

public class FaceTarget:MonoBehaviour {
	private LevelManager levelManager;
	public float damping = 5.0f;
	
	/// <summary>
	/// The look point starts at the world origin, so the first frames sweep from there toward the
	/// player.
	/// </summary>
	private Vector3 currentLook = Vector3.zero;
	
	void Start() {
		levelManager = LevelManager.Instance;
	}

	void Update() {
		// Each frame closes a fraction of the gap: at 60 frames per second and damping 5, about
		// 0.083 of the remaining distance.
		currentLook = Vector3.Lerp(currentLook, levelManager.playerTransform.position, Time.deltaTime * damping);
		transform.LookAt(currentLook);
	}
}
