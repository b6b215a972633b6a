using UnityEngine;

/// <summary>
/// Produces facingDirection and movementDirection each frame for another component to apply; it
/// does not move the transform itself.
/// </summary>
public class SimpleMoveController : MonoBehaviour {
	
	public bool strafeEnabled;

	[HideInInspector]
	public Transform character;
	[HideInInspector]
	public Transform target;
	
	[HideInInspector]
	public Vector3 facingDirection;
	[HideInInspector]
	public Vector3 movementDirection;
	
	[HideInInspector]
	public float targetDistanceFront = 2.5f;
	[HideInInspector]
	public float targetDistanceBack = 1f;
	
	float goingRight = 1;
	
	void Awake() {
		character = transform;
	}
	
	void Update () {
		// With no target both vectors keep their last values.
		if (target == null) return;
		
		// Direction from Target
		var towardsTarget = character.position - target.position;
		// If character and target share a position this stays zero, so facing and movement are
		// zero too.
		towardsTarget.Normalize();
		
		// Facing direction is towards the Target
		facingDirection = -towardsTarget;
		
		// Angle between the direction from the target and where the target is facing
		var towardsToAngle = Vector3.Angle(towardsTarget, target.forward);
				
		// This uses Vector3.Dot to find out on which side of the Target the Transform is
		goingRight = Mathf.Sign(Vector3.Dot(-towardsTarget, target.right));
		
		// Now linearly interpolate the target distance based on the angle. When standing infront of the target (0) go to target distance front, if going straight backwards to the target (90) go out to target distance back
		var t = Mathf.InverseLerp(0, 90, towardsToAngle);			
		// Angle 45 with front 2.5 and back 1 gives t 0.5 and a distance of 1.75; angles over 90
		// clamp to back.
		var targetDistance = Mathf.Lerp(targetDistanceFront, targetDistanceBack, t);
		
		// Step 1 - Start from our own position
		var destinationPosition = character.position;
		
		// Step 2 - Destination based on target distance to strafe or a normal move
		if (!strafeEnabled) {
			destinationPosition = target.position + (towardsTarget*targetDistance);
		}
		
		// Step 3 - Strafing move: 
		if (strafeEnabled) {
			// Strafing ignores targetDistance and steps one unit sideways, on the side goingRight
			// picked.
			destinationPosition = destinationPosition + (character.right*goingRight);
		}
		
		// Step 4 - From the destination, calculate the movement distance needed towards our destination:
		var directionToTarget = destinationPosition - character.position;
		// Flattened so movement stays horizontal.
		directionToTarget.y = 0;
		
		// Only long vectors are normalized, so within one unit of the destination the step shrinks
		// and the mover eases in.
		if (directionToTarget.sqrMagnitude > 1*1) directionToTarget.Normalize();
		movementDirection = directionToTarget;
	}
}
