/*
 * Steers an enemy's rigidbody each physics step toward a point taken from a patrol controller, a
 * mirrored repulse point or the target transform. When a FlyingLevelManager instance exists, Awake
 * disables the NavMeshAgent and adds a SimpleMoveController that supplies directions instead.
 * Otherwise the enabled agent's velocity does. FixedUpdate ramps currentSpeed toward moveSpeed and
 * sets destinations. It then applies an acceleration toward the wanted velocity and an angular
 * velocity about up toward the facing direction.
 */
using UnityEngine;

///////\\\\\\\
// ENEMYMOVECONTROLLER
// Move enemy logic, uses either the base simple move controller, or the pathfinding (navmesh) controller
///////\\\\\\\

public class EnemyMoveController : MonoBehaviour {
	public bool stationary = false;
	public bool rotate = true;
	public float moveSpeed = 0;
	public float smoothSpeed = .1f;
	[HideInInspector] public float currentSpeed = 0;
	public float turningSmoothing = .3f;
	public float walkingSnappyness = 50;
	[HideInInspector] public bool strafeEnabled = false;
	public bool repulse;
	
	private Transform myTransform;
	public Transform target;
	private Vector3 targetPosition;
	public Vector3 patrolCenter;
	public Vector3 patrolPosition;
	
	public Vector3 facingDirection;
	public Vector3 movementDirection;
	
	private Enemy enemyController;
	private SimpleMoveController simple;
	public NavMeshAgent pathfinder;
	public PatrolMoveController patrolControler;
	
	
	
	void Awake () {
		myTransform = transform;
		
		enemyController = GetComponent<Enemy>();
		pathfinder = GetComponent<NavMeshAgent>();
		
		if ( FlyingLevelManager.Instance != null ) {			
			pathfinder.enabled = false;
			// A runtime SimpleMoveController takes over from the disabled agent.
			gameObject.AddComponent( "SimpleMoveController" );
			simple = GetComponent<SimpleMoveController>();
			
			if ( simple != null ) {
				simple.enabled = true;
				simple.strafeEnabled = strafeEnabled;
			}
		}
	}
	

	void FixedUpdate () {
		
		if( moveSpeed == 0 ) {
			currentSpeed = 0;
		}
		else if ( currentSpeed < moveSpeed ) {
			// Speed ramps by smoothSpeed per physics step without overshooting, so smoothSpeed .1
			// takes 30 steps from 0 to 3. A moveSpeed of 0 stops at once.
			currentSpeed = Mathf.Min( currentSpeed + smoothSpeed, moveSpeed);
		}
		else if ( currentSpeed > moveSpeed ) {
			currentSpeed = Mathf.Max( currentSpeed - smoothSpeed, moveSpeed);
		}
		
		if ( patrolControler != null ) {
			targetPosition = patrolControler.targetPosition;
		}		
		else if ( repulse ) {
			Vector3 delta = target.position - myTransform.position;
			// Turning the offset 180° about Y mirrors the target through the enemy: enemy at
			// origin and target at (2,0,5) give (-2,0,-5). This branch needs target set.
			delta = (Quaternion.Euler (0, 180, 0)) * delta;
			targetPosition = delta + myTransform.position;
		}
		else if ( target != null ) { 
			targetPosition = target.position;
		}
		
			if ( simple != null ) {
				simple.target = target;
				simple.enabled = ( moveSpeed == 0 ) ? false : true;
				simple.strafeEnabled = strafeEnabled;
			}
			else if ( pathfinder.enabled ) {
				// Agent rotation is off; turning comes from the rigidbody's angular velocity
				// below.
				pathfinder.angularSpeed = 0;
				pathfinder.speed = moveSpeed;
					if ( pathfinder.pathStatus != NavMeshPathStatus.PathInvalid ) {
						if ( enemyController.stateCurrent == Enemy.State.PATROL || target == null ) {
							pathfinder.SetDestination( patrolPosition );
						}
						else {
							pathfinder.SetDestination( targetPosition );
						}
						
						// If the new destination gives an invalid path, the agent heads back to
						// patrolCenter.
						if ( pathfinder.pathStatus == NavMeshPathStatus.PathInvalid ) {
							pathfinder.SetDestination( patrolCenter );
						}
					}
			}
	
		if ( rigidbody != null) {
			if ( stationary ) {
				movementDirection = Vector3.zero;
				
				if ( !rigidbody.isKinematic ) {
					rigidbody.velocity = Vector3.zero;
				}					
			}
			else if ( currentSpeed == 0 ) {
				movementDirection = Vector3.zero;
				//turning while she remains still.
				if ( enemyController.stateCurrent == Enemy.State.PATROL || target == null ) {
					facingDirection = patrolPosition - myTransform.position;
				}
				else if ( enemyController.chasing ) {
					facingDirection = targetPosition - myTransform.position;
				}
			}
			else {
				if ( rotate ) {
					if ( simple != null ) {
						facingDirection = simple.facingDirection;
						movementDirection = simple.movementDirection;
					}
					else if ( pathfinder.enabled ) {
						// Facing takes the movement direction from the previous step before
						// movement is refreshed from the agent's velocity.
						facingDirection = movementDirection;
						movementDirection = pathfinder.velocity.normalized;
					}
					else {
						movementDirection = facingDirection.normalized;
						facingDirection = movementDirection;
					}
				}
				else {
					movementDirection = myTransform.forward;
					facingDirection = movementDirection;
				}
				
				Vector3 velocity = movementDirection * currentSpeed;
				
				// This is the gap between wanted and current velocity, scaled by walkingSnappyness
				// as an acceleration: wanting 3 forward while moving 1 forward, with 50, gives
				// 100.
				Vector3 neededAccel = ( velocity - rigidbody.velocity );
				
				if ( rigidbody.useGravity ) {
					// With gravity on, vertical speed is left to gravity.
					neededAccel.y = 0;
				}
				
				rigidbody.AddForce( neededAccel * walkingSnappyness, ForceMode.Acceleration );
			}
			
			if ( rotate ) {
				Vector3 facing = facingDirection;
				
				if ( facing == Vector3.zero ) {
					facing = movementDirection;
				}
				
				if ( !rigidbody.isKinematic ) {
					if( facing == Vector3.zero ) {
						rigidbody.angularVelocity = Vector3.zero;
					}
					else {						
						float angle = AngleAroundAxis( myTransform.forward, facing, Vector3.up );
						// The signed angle in degrees times turningSmoothing becomes the spin, so
						// 90° with .3 gives 27 around up.
						rigidbody.angularVelocity = Vector3.up * angle * turningSmoothing;
					}
				}
			}
		}
	}
		
	//signed angle between two directions around an axis
	static float AngleAroundAxis (Vector3 dirA, Vector3 dirB, Vector3 axis) {
		// Project A and B onto the plane orthogonal target axis
		dirA = dirA - Vector3.Project (dirA, axis);
		// Both directions are flattened onto the plane normal to axis, and the sign comes from the
		// cross product. Forward to right gives +90 around up, and forward to left gives -90.
		dirB = dirB - Vector3.Project (dirB, axis);
		
		// Find (positive) angle between A and B
		float angle = Vector3.Angle (dirA, dirB);
		
		// Return angle multiplied with 1 or -1
		return angle * (Vector3.Dot (axis, Vector3.Cross (dirA, dirB)) < 0 ? -1 : 1);
	}
}
