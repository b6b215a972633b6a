/*
 * Removes this whole object whenever it receives OnReset.
 */
using UnityEngine;

public class DestroyOnReset:MonoBehaviour {
	void OnReset() {
		Destroy(gameObject);
	}
}
