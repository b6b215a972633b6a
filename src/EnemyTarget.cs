/*
 * Forwards hits on this object to enemyBase's OnHit; a missing receiver is ignored.
 */
using UnityEngine;

public class EnemyTarget : MonoBehaviour {
	public GameObject enemyBase;
	
	void OnHit(RayAndHit rayAndHit) {
		enemyBase.SendMessage("OnHit", rayAndHit, SendMessageOptions.DontRequireReceiver);
	}
}
