/*
 * Relays each OnHit to the parent object; a missing receiver is ignored.
 */
using UnityEngine;

public class TransferHit : MonoBehaviour {

	void OnHit(RayAndHit rayAndHit) {
		
		transform.parent.SendMessage("OnHit", rayAndHit, SendMessageOptions.DontRequireReceiver);	
	}
}
