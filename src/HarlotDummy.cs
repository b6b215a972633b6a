using UnityEngine;

public class HarlotDummy : MonoBehaviour 
{
	public int lockNumber;

	public string chainedAnim;
	public string breakChainsAnim;

	public GameObject harlotBossIntro;

	public GameObject harlotBody;
	public GameObject harlotBoss;
	public GameObject harlotController;
	public GameObject teleportEffect;
    public Transform bossTransform;

    public GameObject dialogIntro;
    public GameObject dialogAttack;
    public Transform playerMoveTo;

    public GameObject[] followTargets;
    public GameObject[] lookTargets;
    public float[] lookTimes;

    public AudioClip introMusic;

    public enum State 
	{
		NONE,
		CHAINED,
        DIALOG,
        UNCHAINED,
		DONE
	}

	private Animation myAnimation;

	private KeyLock keyLock;

	private State state;

	void Start () 
	{
		myAnimation = GetComponentInChildren<Animation>();
		keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		state = State.NONE;
	}

	void Update () 
	{
		// Any frame with exactly one key required forces CHAINED, so OnReset setting required to 1
		// restarts the sequence from any state.
		if (keyLock.required == 1 && state != State.CHAINED) 
		{
			state = State.CHAINED;
			myAnimation.Play(chainedAnim);
		}

		if (state == State.CHAINED) 
		{
			if (keyLock.required == 0) 
			{
                state = State.DIALOG;
                if (followTargets.Length > 0)
                {
                    PlayerCamera.Instance.targetsFollow = followTargets;
                    PlayerCamera.Instance.targetsLook = lookTargets;
                    PlayerCamera.Instance.targetsTime = lookTimes;
                    if (playerMoveTo != null) 
                    {
                        LevelManager.Instance.playerTransform.position = playerMoveTo.position;
                        playerMoveTo.LookAt(transform);
                        // Clearing x and z keeps the yaw part of the look rotation, so the player
                        // turns toward this object on the ground plane.
                        Quaternion rot = playerMoveTo.rotation;
                        rot.x = 0;
                        rot.z = 0;
                        LevelManager.Instance.playerTransform.rotation = rot;
                    }
                }
                LevelManager.Instance.PlayMinibossMusic(introMusic);
                dialogAttack.SetActive(true);
			}
		}
        else if (state == State.DIALOG) 
        {
            if (!dialogAttack.activeSelf) 
            {
                state = State.UNCHAINED;
                myAnimation.CrossFade(breakChainsAnim);
                LevelManager.Instance.PlayBossMusic();
                Instantiate(harlotBossIntro, bossTransform.position, bossTransform.rotation);
            }
        }
		else if (state == State.UNCHAINED) 
		{
			// No clip name is checked here, so the sequence finishes as soon as nothing is
			// playing.
			if (!myAnimation.isPlaying) 
			{
				state = State.DONE;
				if (teleportEffect != null) 
				{
                    Instantiate(teleportEffect, bossTransform.position, bossTransform.rotation);
				}
                harlotController.SetActive(true);
				harlotBody.SetActive(false);
			}
		}
	}

    void IntroDialog ()
    {
        dialogIntro.SetActive(true);
    }

	void OnReset ()
	{
		keyLock.required = 1;
		harlotBody.SetActive(true);
	}
}
