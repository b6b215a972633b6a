/*
 * Runs the level's exit portal, which offers a popup to return to the map. The portal becomes
 * active when the level is completed during play or checkReturn is set. An alwaysVisible portal
 * also becomes active once the player is beyond activeRadius. The sigil fades in, and the smoke
 * follows levelManager.portalActive. While the portal is active, a player entry opens the
 * ENTER_PORTAL popup, and pressing RIGHT disables input and fades to the map scene.
 * ignorePlayerOnce skips one entry.
 */
using UnityEngine;

public class PortalEntrance : MonoBehaviour 
{
	public bool ignorePlayerOnce = false;
	public float activeRadius = 2f;
	public float fadeDuration = 1f;
	public float ignoreTime = 6f;
	public bool alwaysVisible = false;
	public bool isActive = false;
	public GameObject sigil;
	public GameObject smoke;
	
	float ignoreTimer = 0f;
	bool visible;
	bool startedCompleted;
	LevelManager levelManager;
	
	void Start () {
		levelManager = LevelManager.Instance;
		
		// The sigil starts hidden unless the portal is both alwaysVisible and already active.
		if(!alwaysVisible || !isActive)
		{
			Visible(false);
		}
		
		// A level already completed at load makes the portal alwaysVisible and skips its first
		// entry. startedCompleted keeps Update's completed-level branch from firing.
		if(levelManager.currentLevel.completed)
		{
			alwaysVisible = true;
			ignorePlayerOnce = true;
			startedCompleted = true;
		}
				
		if(GameManager.Instance.checkReturn)
		{
			isActive = true;
			levelManager.portalActive = true;
		}
	}
	
	void Update () {
		if(ignoreTimer > 0f)
		{
			ignoreTimer -= Time.deltaTime;
			
			if(ignoreTimer <= 0f)
			{
				ignorePlayerOnce = false;
			}
		}
		
		if(alwaysVisible && !isActive)
		{
			// An alwaysVisible portal arms only after the player moves farther than activeRadius,
			// and the sigil then snaps to full alpha with zero tween time.
			if((levelManager.playerTransform.position - transform.position).magnitude > activeRadius)
			{
				isActive = true;
				visible = true;
				ignorePlayerOnce = false;
				levelManager.portalActive = true;
				iTween.FadeTo(sigil, iTween.Hash("delay", 0, "alpha", 1, "time", 0));	
			}
		}
		
		if(!visible)
		{
			if((levelManager.currentLevel.completed && !startedCompleted) || (alwaysVisible && isActive))
			{
				isActive = true;
				ignorePlayerOnce = false;
				levelManager.portalActive = true;
				Visible(true);
			}
		}
		
		smoke.SetActive(levelManager.portalActive);
	}
	
	void OnTriggerEnter (Collider other) 
	{	
		if(!ignorePlayerOnce)
		{
			if((levelManager.currentLevel.completed && isActive) || (alwaysVisible && isActive))
			{
				if(other.CompareTag("Player"))
				{
					PopupPanel.Instance.OnButtonPressed += OnButtonPressed;
					PopupPanel.Instance.DoPopup("ENTER_PORTAL");
				}
			}
		}
		
		// Any collider's entry clears the skip flag and its timer, not only the player's.
		ignorePlayerOnce = false;
		ignoreTimer = 0f;
	}
	
	void OnTriggerExit (Collider other) 
	{
		// Any collider leaving the trigger activates the portal.
		isActive = true;
		
		if(other.CompareTag("Player"))
		{
			if(PopupPanel.Instance != null && PopupPanel.Instance.isOpen)
			{		
				PopupPanel.Instance.OnButtonPressed -= OnButtonPressed;
				PopupPanel.Instance.Close();
			}
		}
	}
	
	void Visible(bool state)
	{
		visible = state;
	
		if(visible)
		{
			iTween.FadeTo(sigil, iTween.Hash("delay", 0.1f, "alpha", 1, "time", fadeDuration));	
		}
		else
		{
			iTween.FadeTo(sigil, iTween.Hash("delay", 0, "alpha", 0, "time", 0));	
		}
	}
	
	void OnButtonPressed(PopupPanel.PRESSED value)
	{
		PopupPanel.Instance.Close();
		
		if(value == PopupPanel.PRESSED.RIGHT)
		{
			LevelManager.Instance.disableInput = true;
			LevelManager.Instance.FadeToLevel(GameManager.Instance.mapSceneName);	
		}
	}
	
	void OnReset()
	{
		if(visible)
		{
			// A reset within activeRadius of a visible portal skips the next entry, for at most
			// ignoreTime seconds as counted in Update.
			if((levelManager.playerTransform.position - transform.position).magnitude <= activeRadius)
			{
				ignorePlayerOnce = true;
				ignoreTimer = ignoreTime;
			}
		}
	}
}
