/*
 * Swaps PlayerCamera's follow and look offsets while inside the trigger. The values captured at
 * Start are restored on exit, reset or destroy.
 */
using UnityEngine;

public class CameraOffsetTrigger : MonoBehaviour {
	public Vector3 cameraOffsetFollow;
	public Vector3 cameraOffsetLook;
	
	Vector3 saveOffsetFollow;
	Vector3 saveOffsetLook;
	
	bool activated								=	false;

	void OnDestroy () {
		OnTriggerExit();
	}

	void Start(){
		this.saveOffsetFollow = PlayerCamera.Instance.offsetFollow;
		this.saveOffsetLook = PlayerCamera.Instance.offsetLook;
	}

	void OnTriggerEnter() {
		this.activated = true;
		PlayerCamera.Instance.offsetFollow = cameraOffsetFollow;
		PlayerCamera.Instance.offsetLook = cameraOffsetLook;
	}
	
	void OnTriggerExit() {
		// The guard restores the offsets once, and only after an entry. A destroy or reset without
		// an entry leaves the camera untouched.
		if (this.activated)
		{
			this.activated = false;
			PlayerCamera.Instance.offsetFollow = this.saveOffsetFollow;
			PlayerCamera.Instance.offsetLook = this.saveOffsetLook;
		}
	}

	// tutorial reset fix
	void OnReset(){
		OnTriggerExit ();
	}
}
