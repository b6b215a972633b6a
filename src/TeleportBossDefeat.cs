/*
 * Once the player has entered the trigger, waits until every listed enemy is destroyed or at zero
 * health. After delayDefeated, it removes a teleporter, clears the lock in the saved level, moves
 * the player to the target, and may point the camera through look targets. After delayCompleted,
 * it shows the gem and plays a sound. While looking, the object destroys itself once the camera
 * settles on the last look target. At start, the gem is shown only if its lock already needs
 * nothing.
 */
using UnityEngine;

public class TeleportBossDefeat : MonoBehaviour {
	public Transform teleportTo;
	public Vector3 offset;
	public GameObject teleportEffect;
	public float delayDefeated;
	public float delayCompleted;
	public HealthController[] enemies;
	public GameObject destroyTeleporter;
	public AudioClip sfxDefeated;
	public AudioClip sfxCompleted;
	public int lockNumber = -1;
	public GameObject[] lookTargets;
	public float[] lookTimes;
	bool valid;
	bool activated;
	bool completed;
	bool looking;
	public GameObject gemObj;
	
	void Start() {
		if (gemObj==null) return;
		if (lockNumber!=-1 && LevelManager.Instance.currentLevel.keyLocks[lockNumber].required<=0)
			gemObj.SetActive(true);
		else
			gemObj.SetActive(false);
	}
	
	void Update () {
		if (valid) {
			int numEnemiesDead = 0;
			foreach (HealthController hc in enemies) {
				// A destroyed enemy counts as dead, and an empty enemies array counts as all dead
				// at once.
				if (hc==null || hc.health==0)
					numEnemiesDead++;
			}
			if (numEnemiesDead == enemies.Length) {
				if (delayDefeated>0)
					delayDefeated-=Time.deltaTime;
				else if (!activated) {
					activated = true;
					Destroy(destroyTeleporter);
					// Writing saveLevel records the lock as cleared, when there is one.
					if (lockNumber!=-1) LevelManager.Instance.saveLevel.keyLocks[lockNumber].required=0;
					// The offset is rotated by the destination's rotation, so it applies in that
					// target's local frame.
					LevelManager.Instance.playerTransform.position = teleportTo.position + teleportTo.rotation * offset;
					LevelManager.Instance.playerTransform.rotation = teleportTo.rotation;
					if (teleportEffect!=null) Instantiate(teleportEffect, LevelManager.Instance.playerTransform.position, teleportTo.rotation);
					LevelManager.Instance.playerObject.BroadcastMessage("ClearAllColliders", SendMessageOptions.DontRequireReceiver);
					if (sfxDefeated!=null) AudioManager.Instance.PlaySnd(sfxDefeated);
					
					if (lookTargets.Length > 0) {
						looking = true;
						PlayerCamera.Instance.targetsLook = lookTargets;
						PlayerCamera.Instance.targetsFollow = lookTargets;
						PlayerCamera.Instance.targetsTime = lookTimes;
					}
				}
				if (activated && !completed) {
					if (delayCompleted > 0)
						delayCompleted-=Time.deltaTime;
					else {
						completed = true;
						if (gemObj!=null) gemObj.SetActive(true);
						if (sfxCompleted!=null) AudioManager.Instance.PlaySnd(sfxCompleted);
					}
				}
				if (looking) {
					if (lookTargets.Length == 0 || (PlayerCamera.Instance.targetLook == lookTargets[lookTargets.Length-1].transform && PlayerCamera.Instance.IsSettled()))
						Destroy (gameObject);
				}
			}
		}
	}
	
	void OnTriggerEnter (Collider other) {
		if (other.tag == "Player") valid = true;
	}
}
