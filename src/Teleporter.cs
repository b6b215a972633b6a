/*
 * Teleports the player on entering the trigger. It starts a fade, then two Updates later moves and
 * turns the player to the destination and tells the player's components to clear colliders.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour {
	public Transform teleportTo;
	public Vector3 offset;
	int doTeleport;
	
	void Update () {
		if (doTeleport>0) {
			doTeleport--;
			if (doTeleport == 0) {
				LevelManager.Instance.playerTransform.position = teleportTo.position + teleportTo.rotation * offset;
				LevelManager.Instance.playerTransform.rotation = teleportTo.rotation;
				LevelManager.Instance.playerObject.BroadcastMessage("ClearAllColliders", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	void OnTriggerEnter (Collider other) {
		if (other.CompareTag("Player") && teleportTo != null) {
			//teleport
			LevelManager.Instance.FadeOutIn();
			doTeleport = 2;
		}
	}
}
