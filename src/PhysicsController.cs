using UnityEngine;

/// <summary>
/// Walks the hero through its CharacterController where the joystick points, seen from the main
/// camera, at up to walkSpeed, and turns him to face the way he walks.
/// </summary>
public class PhysicsController : MonoBehaviour {
	public float walkSpeed = 4f;
	[HideInInspector]
	public Vector3 myVelocity;
	[HideInInspector]
	public float currentSpeed;
	Joystick joystick;
	CharacterController characterController;
	Transform myTransform;
	
	void Start() {
		myTransform = transform;
		characterController = GetComponent<CharacterController>();
	}
	
	void Update() {
		if (joystick == null) {
			joystick = (Joystick)FindObjectOfType(typeof(Joystick));
		}
		Vector3 input = Vector3.zero;
		if (joystick != null && !LevelManager.Instance.disableInput) {
			input = new Vector3(joystick.axisX, 0f, joystick.axisY);
			if (input.magnitude > 1f) {
				input.Normalize();
			}
		}
		if (Camera.main != null) {
			Vector3 cameraForward = Camera.main.transform.forward;
			cameraForward.y = 0f;
			input = Quaternion.LookRotation(cameraForward) * input;
		}
		currentSpeed = input.magnitude * walkSpeed;
		myVelocity = input * walkSpeed;
		if (currentSpeed > 0f) {
			myTransform.rotation = Quaternion.LookRotation(input);
		}
		characterController.Move(myVelocity * Time.deltaTime);
	}
}
