/*
 * Flies the camera from a start framing around the player to a final framing, then keeps following
 * the player. Start turns off level input and starts five iTween value tweens that run after
 * transitionDelay for transitionTime seconds. They ease the sideways offset, height, distance, yaw
 * around the player and vertical aim offset. Each tween's onupdate callback writes into a Temp
 * field, and LateUpdate copies those fields each frame to place and aim the camera. When the
 * rotation tween finishes, TransitionComplete turns input back on. LateUpdate also sets the flying
 * level manager's retainDepth from the current rotation.
 */
using UnityEngine;

public class FlyingCamera : MonoBehaviour {

    public Transform target;

    public float transitionDelay;
    public float transitionTime = 4;

    public float offsetStart;
    public float offsetVertStart;
    public float heightStart = 16;
    public float distanceStart = 30;
    public float rotationStart = 230;

    public float offsetFinal;
    public float heightFinal = 16;
    public float distanceFinal = 70;
    public float offsetVertFinal = 10;
    public float rotationFinal;

    public float damping = 5;
    public bool smoothRotation = true;
    public float rotationDamping = 10;

    private float offset;
    private float height;
    private float distance;
    private float rotation;
    private float offsetVert;

    private float offsetTemp;
    private float heightTemp;
    private float distanceTemp;
    private float rotationTemp;
    private float offsetVertTemp;

    private bool transitionStarted = false;
    private int savedRetainDepth;

    private FlyingLevelManager flyingLevelManager;


    // Use this for initialization
    void Start () {
        target = LevelManager.Instance.playerTransform;
        flyingLevelManager = FlyingLevelManager.Instance;
        // Stored here so LateUpdate can put it back once rotation drops below 90.
        savedRetainDepth = flyingLevelManager.retainDepth;

        // The Temp fields start at the start values, so during the delay, before any tween calls
        // back, LateUpdate already uses the start framing.
        offsetTemp = offsetStart;
        heightTemp = heightStart;
        distanceTemp = distanceStart;
        rotationTemp = rotationStart;
        offsetVertTemp = offsetVertStart;

        LevelManager.Instance.disableInput = true;
        iTween.ValueTo(gameObject, iTween.Hash ("delay", transitionDelay, "time", transitionTime, "from", offsetStart, "to", offsetFinal, 
            "onupdate", "UpdateOffset", "easetype", iTween.EaseType.easeInOutQuad));
        iTween.ValueTo(gameObject, iTween.Hash ("delay", transitionDelay, "time", transitionTime, "from", heightStart, "to", heightFinal, 
            "onupdate", "UpdateHeight", "easetype", iTween.EaseType.easeInOutQuad));
        iTween.ValueTo(gameObject, iTween.Hash ("delay", transitionDelay, "time", transitionTime, "from", distanceStart, "to", distanceFinal,
            "onupdate", "UpdateDistance", "easetype", iTween.EaseType.easeInOutQuad));
        // Only this tween has an onComplete callback, so input comes back when the rotation tween
        // ends. It uses easeInOutSine, while the others use easeInOutQuad.
        iTween.ValueTo(gameObject, iTween.Hash ("delay", transitionDelay, "time", transitionTime, "from", rotationStart, "to", rotationFinal,
            "onupdate", "UpdateRotation", "easetype", iTween.EaseType.easeInOutSine, "onComplete", "TransitionComplete", "onCompleteTarget", gameObject));
        iTween.ValueTo(gameObject, iTween.Hash ("delay", transitionDelay, "time", transitionTime, "from", offsetVertStart, "to", offsetVertFinal,
            "onupdate", "UpdateOffsetVert", "easetype", iTween.EaseType.easeInOutQuad));
    }

    void TransitionComplete() {
        UIManager.instance.blockInput = false;
        LevelManager.Instance.disableInput = false;
    }

    void UpdateOffset(float newValue) {
        offsetTemp = newValue;
    }

    void UpdateHeight(float newValue) {
        heightTemp = newValue;
    }

    void UpdateDistance(float newValue) {
        distanceTemp = newValue;
    }

    void UpdateRotation(float newValue) {
        rotationTemp = newValue;
    }

    void UpdateOffsetVert(float newValue) {
        offsetVertTemp = newValue;
    }

    void LateUpdate() {
        offset = offsetTemp;
        height = heightTemp;
        distance = distanceTemp;
        rotation = rotationTemp;
        offsetVert = offsetVertTemp;

        // The rounded rotation is compared with both end values. With the defaults 230 and 0, a
        // rotation of 115.4 rounds to 115, so it counts as mid-transition and the camera snaps
        // with no smoothing.
        bool inTransition = Mathf.RoundToInt(rotation) != rotationStart && Mathf.RoundToInt(rotation) != rotationFinal;
        if(target!=null) {
            // This is the offset in the player's local space: sideways offset, height up, and
            // distance behind. It is turned about world up by the rotation in degrees, then
            // TransformPoint moves it into the player's space. For example, offset 0, height 16,
            // distance 70 and rotation 0 give (0,16,-70).
            Vector3 wantedPosition = new Vector3 (offset, height, -distance);
            wantedPosition = Quaternion.AngleAxis(rotation, Vector3.up)*wantedPosition;
            wantedPosition = target.TransformPoint(wantedPosition);

            if(inTransition) {
                transform.position = wantedPosition;
            } else {
                // The lerp factor is deltaTime*damping. At 60 fps with damping 5, the camera
                // closes about 8% of the gap each frame.
                transform.position = Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime * damping);
            }

            if(smoothRotation) {
                Vector3 lookTarget = target.position;
                // The aim point is raised by offsetVert along world y, not along the player's up.
                lookTarget.y += offsetVert;
                Quaternion wantedRotation = Quaternion.LookRotation(lookTarget- transform.position, target.up);

                if(inTransition) {
                    transform.rotation = wantedRotation;
                } else {
                    transform.rotation = Quaternion.Slerp(transform.rotation, wantedRotation, Time.deltaTime*rotationDamping);
                }
            } else {
                transform.LookAt(target, target.up);
            }
        }

        // With the defaults, the rotation starts at 230, so visibleDepth is used, and it ends at
        // 0, which restores the saved depth.
        if(rotation<90) {
            flyingLevelManager.retainDepth = savedRetainDepth;
        } else {
            flyingLevelManager.retainDepth = flyingLevelManager.visibleDepth;
        }
    }
}
