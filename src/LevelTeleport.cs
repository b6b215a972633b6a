/*
 * Runs a teleport pad that starts hidden, shown or already active, depending on the boss-teleport
 * flag, a finished task, or a key lock whose required count has reached zero. When the player
 * steps onto a visible, inactive pad, it activates the pad, sets the player checkpoint and records
 * progress. When the player steps onto an active pad with a link, the player moves to the linked
 * pad plus a rotated offset. Pads also activate later once their lock opens or their linked pad
 * activates.
 */
using UnityEngine;

public class LevelTeleport : MonoBehaviour {
	public bool isBossTeleport = true;
	public int lockNumber = -1;
	public int taskNum = -1;
	[HideInInspector]
	public bool ignorePlayerOnce = false;
	public bool isTheActivator;
	public bool isPermanent;
	public int[] taskNumsShow;
	public LevelTeleport linkedTeleport;
	public Vector3 offset;
	public GameObject theBase;
	public GameObject theGlow;
	public Material baseMaterialOn;
	public Material glowMaterialOn;
	public Vector3 glowScaleOn;
	public GameObject activateEffect;
	public GameObject teleportEffect;
	public AudioClip sfxActivate;
	public AudioClip sfxTeleport;
	
	bool waitToActivate;
	bool visible;
	bool activated;
	
	LevelItem levelItem;
	LevelManager levelManager;
	KeyLock keyLock;
	
	// Use this for initialization
	void Start () {
		levelManager = LevelManager.Instance;
		
		// keyLock stays null when lockNumber is negative, and every later lock check depends on
		// that.
		if(lockNumber >= 0)
			keyLock = LevelManager.Instance.currentLevel.keyLocks[lockNumber];
		
		if(isPermanent)
		{
			// A permanent pad whose lock is already open activates at once; otherwise only the
			// activator pad of a pair is shown.
			if(keyLock != null && keyLock.required <= 0)
			{
				Activate();
			}
			else
			{
				visible = isTheActivator;
				Show(visible);
			}
		} 
		else if((isBossTeleport && levelManager.currentLevel.teleportActivated) || (taskNum >= 0 && levelManager.currentLevel.tasks[taskNum]) || (keyLock != null && keyLock.required <= 0))
		{
			Activate();
		}
		else
		{
			visible = isTheActivator;
			
			// When every task listed in taskNumsShow is done, lockNumber is cleared so the lock no
			// longer hides the pad or drives Update; an empty list changes nothing.
			if(taskNumsShow.Length > 0)
			{
				int count = 0;
				for(int i = 0; i < taskNumsShow.Length; i++)
				{
					if(levelManager.currentLevel.tasks[taskNumsShow[i]])
					{
						count++;
					}
				}
				
				if(count == taskNumsShow.Length)
				{
					lockNumber = -1;
				}
			}
			
			if(lockNumber >= 0)
			{
				visible = false;
				
				if(keyLock.required == 0)
				{
					waitToActivate = true;
				}
			}
			
			Show(visible);
		}
	}
	
	void Show(bool state)
	{
		visible = state;
		theBase.SetActive(visible);
		theGlow.SetActive(visible);
	}
	
	/// <summary>
	/// Lights the pad and moves the checkpoint to the parent object. Unlike OnTriggerEnter, it
	/// writes no progress flags and plays no effect or sound.
	/// </summary>
	void Activate()
	{
		Show(true);
		activated = true;
		theBase.renderer.material = baseMaterialOn;
		theGlow.renderer.material = glowMaterialOn;
		theGlow.transform.localScale = glowScaleOn;
		PlayerController.Instance.ActivateCheckpoint(gameObject.transform.parent.gameObject);
	}
	
	void Update()
	{
		if(lockNumber >= 0)
		{
			// While waitToActivate is set, an open lock does not activate the pad. The flag clears
			// once the lock needs keys again, so activation waits for the next unlock.
			if(waitToActivate)
			{
				if(keyLock.required > 0)
				{
					waitToActivate = false;
				}
			}
			
			// A hidden pad opens by itself the frame its lock's required count drops to zero or
			// below.
			if(!visible && !waitToActivate && lockNumber >= 0 && keyLock.required <= 0)
			{
				Show(true);
				Activate();
			}
		}
		
		// A hidden pad follows its linked pad, so activating either end brings up the other.
		if(!visible && linkedTeleport != null && linkedTeleport.activated)
		{
			Activate();
		}
	}
	
	public void OnReset()
	{
		// After a reset an inactive pad must see its lock close again before it can auto-activate.
		if(!activated)
		{
			waitToActivate = true;
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player" && visible)
		{
			if(!activated)
			{
				activated = true;
				
				if(isBossTeleport)
				{
					// Set on both saveLevel and currentLevel; Start reads
					// currentLevel.teleportActivated to activate boss pads directly.
					levelManager.saveLevel.teleportActivated = true;
					levelManager.currentLevel.teleportActivated = true;
				}
				
				if(isPermanent && keyLock != null)
				{
					levelManager.UnlockPermanent(lockNumber);
				}
				
				theBase.renderer.material = baseMaterialOn;
				theGlow.renderer.material = glowMaterialOn;
				theGlow.transform.localScale = glowScaleOn;
				PlayerController.Instance.ActivateCheckpoint(gameObject.transform.parent.gameObject);
				
				if(activateEffect != null)
				{
					Instantiate(activateEffect, transform.position, Quaternion.identity);
				}
				
				if(taskNum >= 0)
				{
					// Marks the task done in currentLevel, which other pads with this taskNum
					// check in their Start.
					levelManager.currentLevel.tasks[taskNum] = true;
				}
				
				if(sfxActivate)
				{
					AudioManager.Instance.PlaySnd(sfxActivate);
				}
			}
			else
			{
				if(linkedTeleport != null && !ignorePlayerOnce)
				{
					// The player arrives inside the destination's trigger, so that pad skips its
					// next entry instead of sending the player straight back.
					linkedTeleport.ignorePlayerOnce = true;
					
					// The offset is rotated by the destination's rotation, so an offset of (0,0,2)
					// puts the player two units along that pad's forward.
					levelManager.playerTransform.position = linkedTeleport.transform.position + linkedTeleport.transform.rotation * offset;
					levelManager.playerTransform.rotation = linkedTeleport.transform.rotation;
					// DontRequireReceiver keeps the broadcast from failing when no child script
					// handles ClearAllColliders.
					levelManager.playerObject.BroadcastMessage("ClearAllColliders", SendMessageOptions.DontRequireReceiver);
					
					if(teleportEffect != null)
					{
						Instantiate(teleportEffect, linkedTeleport.transform.position, Quaternion.identity);
					}
					
					if(sfxTeleport)
					{
						AudioManager.Instance.PlaySnd(sfxTeleport);
					}
				}
				
				// The skip flag is used up by any player entry to an active pad, whether or not a
				// teleport happened.
				ignorePlayerOnce = false;
			}
		}
	}
}
