/*
 * On the first trigger entry, blocks input and hands PlayerCamera its follow targets, look targets
 * and times. After functionDelay, it sends functionName with msgParameter to functionObject. Input
 * is restored once the camera clears targetsLook to null.
 */
using UnityEngine;

public class CameraLookTrigger : MonoBehaviour {
	public float functionDelay;
	float functionTimer;
	public GameObject functionObject;
	public string functionName;
	public GameObject[] followTargets;
	public GameObject[] lookTargets;
	public float[] lookTimes;
	bool isActive = false;
	bool activated = false;

	protected object msgParameter = 1;
	
	void OnTriggerEnter () {
		if (!this.activated)
		{
			this.isActive = true;
			this.activated = true;
			
			LevelManager.Instance.disableInput = true;
			// Follow targets are replaced only when some are given; look targets and times always
			// are.
			if (this.followTargets.Length > 0) {
				PlayerCamera.Instance.targetsFollow = this.followTargets;
			}
			PlayerCamera.Instance.targetsLook = this.lookTargets;
			PlayerCamera.Instance.targetsTime = this.lookTimes;
			this.functionTimer = this.functionDelay;
		}
	}
	
	void Update () {
		// The timer runs only while positive, so a functionDelay of 0 means the message is never
		// sent.
		if (this.functionTimer > 0) {
			this.functionTimer -= Time.deltaTime;
			if (this.functionTimer <= 0 && this.functionObject != null) {
				this.functionObject.SendMessage (this.functionName, this.msgParameter,
				                                  SendMessageOptions.DontRequireReceiver);
			}
		}

		//end tutorial
		if (this.isActive && PlayerCamera.Instance.targetsLook == null) {
			this.isActive = false;
			LevelManager.Instance.disableInput = false;
		}
	}

	/// <summary>
	/// Rearms the trigger so the sequence can play again. Input is not re-enabled here.
	/// </summary>
	void OnReset(){
		if(this.activated){
			this.isActive = false;
			this.activated = false;
			this.functionTimer = 0;
		}
	}
}
