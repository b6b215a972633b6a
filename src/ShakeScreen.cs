/*
 * Asks the level manager to shake the screen once at start.
 */
using UnityEngine;

public class ShakeScreen : MonoBehaviour {
	public float intensity = 0.25f;
	public float time = 0.5f;
	// Use this for initialization
	void Start () {
		LevelManager.Instance.ShakeScreen(intensity, time);
	}
}
