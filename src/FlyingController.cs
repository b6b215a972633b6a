using UnityEngine;

/// <summary>
/// On the flying hero: he rides moveParent, which flies along the track at speed from startBlock
/// on. On a block with branches the joystick, as the block is entered, picks left or right.
/// </summary>
public class FlyingController : MonoBehaviour {
	private static FlyingController _instance;
	public static FlyingController Instance { get { if(_instance == null) _instance = (FlyingController)FindObjectOfType(typeof(FlyingController)); return _instance; } }

	public float speed = 20.0f;
	[HideInInspector]
	public HealthController healthController;
	[HideInInspector]
	public Transform moveParent;
	NavigationBlock block;
	NavigationBlock.Direction direction;
	UniPath path;
	float t;
	Joystick joystick;

	void Awake() {
		healthController = GetComponent<HealthController>();
		moveParent = new GameObject("MoveParent").transform;
	}

	void Start() {
		joystick = (Joystick)FindObjectOfType(typeof(Joystick));
		Enter(FlyingLevelManager.Instance.startBlock);
		transform.parent = moveParent;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	void Update() {
		t = Mathf.Min(1.0f, t + speed * Time.deltaTime / path.PathLength());
		moveParent.position = path.PointOnPath(t);
		moveParent.rotation = path.GetRotationAt(t);
		if(t >= 1.0f) {
			NavigationBlock next = block.blockNext;
			if(direction == NavigationBlock.Direction.LEFT) {
				next = block.blockNextLeft;
			}
			else if(direction == NavigationBlock.Direction.RIGHT) {
				next = block.blockNextRight;
			}
			if(next != null) {
				Enter(next);
			}
		}
	}

	/// <summary>
	/// Marking the block's path active keeps it when the blocks behind are destroyed.
	/// </summary>
	void Enter(NavigationBlock next) {
		block = next;
		block.SetActivePath();
		FlyingLevelManager.Instance.playerDepth = block.blockDepth;
		if(block.isEnemyEncounter) {
			FlyingLevelManager.Instance.StartEncounter();
		}
		float steer = joystick != null ? joystick.axisX : 0.0f;
		direction = NavigationBlock.Direction.NORMAL;
		path = block.pathLeft == null && block.pathRight == null ? block.pathNormal : block.pathContinue;
		if(block.pathLeft != null && (steer < 0.0f || path == null && (steer == 0.0f || block.pathRight == null))) {
			direction = NavigationBlock.Direction.LEFT;
			path = block.pathLeft;
		}
		else if(block.pathRight != null && (steer > 0.0f || path == null)) {
			direction = NavigationBlock.Direction.RIGHT;
			path = block.pathRight;
		}
		t = 0.0f;
	}
}
