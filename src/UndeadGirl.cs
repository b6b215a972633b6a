/*
 * Runs a boss on EnemyBase whose fight starts in a dialog state. When the player comes within
 * dialogTriggerRadius, it plays the intro camera path, music and dialog; once that dialog has
 * started and enemies are not disabled, it plays its entrance and starts chasing. While chasing,
 * it uses a cooled-down special attack at close range, and that attack also calls OnHit on every
 * GlassCrack in the scene. The panes report back through OnCracked, and the boss is defeated once
 * all of them have cracked. OnReset returns the boss to the dialog state.
 */
using UnityEngine;

public class UndeadGirl : EnemyBase 
{
    public AudioClip introMusic;
    
	public string animChair = "chair_idle";
	public string animSpecial = "special";

	public float specialTime = 5;
	private float specialTimer;

	public float attackVelocity = 1;
	public float attackMoveStartTime = 1;
	public float attackMoveEndTime;
	private float attackMoveStartTimer = 2;
	private float attackMoveEndTimer;

    public AudioClip attackStartSfx;
    public AudioClip attackEndSfx;

    public float dialogTriggerRadius = 4;
    public float specialTriggerRadius = 3;

    public GameObject dialogIntro;

    public GameObject bossIntroPrefab;

    public Transform playerMoveTo;

	public GameObject[] followTargets;
	public GameObject[] lookTargets;
	public float[] lookTimes;

	public GameObject backdrop;

    private bool introDialogDone;

	private int crackCount;
	private GlassCrack[] cracks;

	void Awake () 
	{
		base.Awake();
		Show(false);
	}
	
	void Start () 
	{
		base.Start();
		// Every GlassCrack in the scene is collected once, and their count is the number of
		// OnCracked calls that ends the fight.
		cracks = FindObjectsOfType(typeof(GlassCrack)) as GlassCrack[];
		shadow.enabled = false;
		healthController.invincible = true;
		myAnimation[animChair].wrapMode = WrapMode.ClampForever;
		myAnimation[animSpecial].wrapMode = WrapMode.Once;
		specialTimer = specialTime;
		stateCurrent = Enemy.State.DIALOG;
	}

	void InitState ()
	{
		switch (stateCurrent) 
		{
	        case Enemy.State.DIALOG:
	        {
				backdrop.SetActive(true);
				levelManager.FadeMusicOut();
	            PlayAnim(animChair);
	            // keysLocked limits the raise of each listed lock's required count to a single
	            // time while it stays true.
	            if (!keysLocked) 
	            {
	                keysLocked = true;
	                for (int i = 0; i < keyForLocks.Length ; i++) 
			        {
			            LevelManager.Instance.currentLevel.keyLocks[keyForLocks[i]].required++;
			        }
	            }
	            break;
	        }
			case Enemy.State.ENTER:
			{
				PlayAnim(animEnter);
                levelManager.PlayBossMusic();
                Instantiate(bossIntroPrefab, transform.position, transform.rotation);
				break;
			}
			case Enemy.State.SPECIAL:
			{
				attackTimer = attackTime;
				attackMoveStartTimer = attackMoveStartTime;
				attackMoveEndTimer = attackMoveEndTime;
				StopVelocity();
				moveController.moveSpeed = 0;
				moveController.rotate = false;
				navMeshAgent.enabled = false;
				PlayAnim(animSpecial);
				break;
			}
			case Enemy.State.DEATH:
			{
				break;
			}
		}
	}

	void Update ()
	{
		// The special cooldown counts down in every state, so it can already be spent when CHASE
		// begins.
		if (specialTimer > 0) 
		{
			specialTimer -= Time.deltaTime;
		}
		if (statePrevious != stateCurrent) 
		{
			InitState();
		}
		
		Vector3 dir = myTransform.position - target.position;
		targetDistance = dir.magnitude;

		switch (stateCurrent) 
		{
	        case Enemy.State.DIALOG: 
			{
				if (introDialogDone && !levelManager.disableEnemies) 
				{
					ChangeState(Enemy.State.ENTER, 0);
				}
				else if (targetDistance < dialogTriggerRadius && !introDialogDone) 
				{
					introDialogDone = true;
                    if (followTargets.Length > 0)
                    {
                        PlayerCamera.Instance.targetsFollow = followTargets;
                        PlayerCamera.Instance.targetsLook = lookTargets;
                        PlayerCamera.Instance.targetsTime = lookTimes;
                        if (playerMoveTo != null) 
                        {
                            LevelManager.Instance.playerTransform.position = playerMoveTo.position;
                            playerMoveTo.LookAt(transform);
                            Quaternion rot = playerMoveTo.rotation;
                            rot.x = 0;
                            rot.z = 0;
                            LevelManager.Instance.playerTransform.rotation = rot;
                        }
                    }
                    levelManager.PlayMinibossMusic(introMusic);
                    levelManager.DisableControl();
                    dialogIntro.SetActive(true);
				}
				break;
			}
			case Enemy.State.ENTER: 
			{
				stateUpdateHandled = true;
				if (!myAnimation.IsPlaying(animEnter)) 
				{
					shadow.enabled = true;
					moveController.rotate = true;
					ChangeState(Enemy.State.CHASE, 0);
					backdrop.SetActive(false);
				}
				break;
			}
			case Enemy.State.CHASE: 
			{
				if (specialTimer <= 0 && targetDistance < specialTriggerRadius) 
				{
					ChangeState(Enemy.State.SPECIAL, 0);
				}
				break;
			}
			case Enemy.State.SPECIAL: 
			{
				// Three timers start together in InitState: move start sets the lunge speed, move
				// end stops it, and the attack timer fires the hit once. For example, with
				// attackMoveStartTime 1 and attackMoveEndTime 2, the boss moves from 1 s to 2 s
				// into the animation.
				if (attackMoveStartTimer > 0) 
				{
					attackMoveStartTimer -= Time.deltaTime;
					if (attackMoveStartTimer <= 0) 
					{
						moveController.moveSpeed = attackVelocity;
                        if (attackStartSfx != null) 
                        {
                            AudioSource.PlayClipAtPoint(attackStartSfx, myTransform.position, 1);
                        }
					}
				}
				if (attackMoveEndTimer > 0) 
				{
					attackMoveEndTimer -= Time.deltaTime;
					if (attackMoveEndTimer <= 0) 
					{
						StopVelocity();
						moveController.moveSpeed = 0;
					}
				}
				if (attackTimer > 0) 
				{
					attackTimer -= Time.deltaTime;
					if (attackTimer <= 0) 
					{
				        // The hit fires all hitboxes and tries every pane, but a pane only cracks
				        // if its trigger object is in range.
				        foreach (EnemyHitbox h in hitBoxes) 
				        {
				            h.OnTriggered();
				        }
				        for (int i = 0; i < cracks.Length ; i++) 
				        {
				            cracks[i].OnHit();
				        }
                        if (attackEndSfx != null) 
                        {
                            AudioSource.PlayClipAtPoint(attackEndSfx, myTransform.position, 1);
                        }
						if (attackEffect != null) 
						{
                            Instantiate(attackEffect, attackEffectTransform.position, myTransform.rotation);
						}
					}
				}
				// When the special clip ends, rotation and navigation come back and the cooldown
				// restarts from specialTime.
				if (!myAnimation.IsPlaying(animSpecial)) 
				{
					moveController.rotate = true;
					navMeshAgent.enabled = true;
					specialTimer = specialTime;
					ChangeState(Enemy.State.IDLE, 0);
				}
				break;
			}
		}

		// base.Update runs after this class's switch, and Show(true) undoes the Show(false) from
		// Awake.
		base.Update();
		Show(true);
    }
    
    public void OnCracked ()
    {
		crackCount++;
		// With three panes, the third OnCracked call ends the fight.
		if (crackCount >= cracks.Length ) 
		{
			PlayAnim(animIdle);
			ChangeState(Enemy.State.NONE, 0);
			// mapSceneName is set to "The Crypt" only for the BossDefeated call and then put back.
			string level = GameManager.Instance.mapSceneName;
			GameManager.Instance.mapSceneName = "The Crypt";
			GameManager.Instance.heavenDefeated = true;
			GameManager.Instance.checkReturn = true;
			levelManager.BossDefeated();
			GameManager.Instance.mapSceneName = level;
		}
    }

	void OnReset ()
	{
		// rotate is cleared both before and after base.OnReset, so it ends false whatever the base
		// reset does.
		moveController.rotate = false;
		base.OnReset();
		moveController.rotate = false;
        introDialogDone = false;
		crackCount = 0;
		shadow.enabled = false;
		// introDialogDone was cleared above, so back in DIALOG the intro can trigger again.
		ChangeState(Enemy.State.DIALOG, 0);
		backdrop.SetActive(false);
		GetComponentInChildren<DisableOutsideRadius>().Disable();
	}
}
