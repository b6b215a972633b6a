/*
 * Shows a boss decoy that loops its idle animation and keeps turning toward the player; Hide
 * spawns the teleport effect and disables the decoy.
 */
using UnityEngine;

public class HarlotIllusion : MonoBehaviour 
{
    public GameObject teleportEffect;

    public string animIdle = "idle";

    private Transform target;
    private Transform myTransform;
    private Animation myAnimation;

    private Vector3 currentLook = Vector3.zero;

    void Start () 
    {
        myTransform = transform;
        myAnimation = GetComponentInChildren<Animation>();
        myAnimation[animIdle].wrapMode = WrapMode.Loop;
        myAnimation.Play(animIdle);
        target = LevelManager.Instance.playerTransform;
        // Damping 100 snaps the first look to the player, and Update then follows with damping 5.
        FaceTarget(100);
    }

    void Update () 
    {
        FaceTarget(5);
    }

    public void Hide ()
    {
        Instantiate (teleportEffect, transform.position, transform.rotation);
        gameObject.SetActive(false);
    }

    void FaceTarget (float dampingLook)
    {
        currentLook = Vector3.Lerp(currentLook, target.position, Time.deltaTime * dampingLook);
        myTransform.LookAt(currentLook);
    }
}
