/*
 * Drives the opening tutorial and later returns to this level. On a first run it steps through
 * TUTORIAL1 to TUTORIAL5, and each step waits for a player action: melee input, magic input,
 * reaching the charged state, clearing the registered enemies, and entering this trigger. Each
 * step shows one dialog and adjusts two key-lock requirements. At the end it marks the tutorial
 * done and unlocks levels. On later runs it removes the hag, clears the locks, unlocks levels, and
 * either shows a return dialog or destroys itself. Summon, GiveSword, GiveItems and ReturnDone
 * have no caller in this class.
 */
using UnityEngine;
using System.Collections.Generic;

public class HagTutorial : MonoBehaviour {
	public string[] unlockLevels;
	public int keyForLocks;
	
	public GameObject hagObj;
	
	public GameObject dialogTutorial1;
	public GameObject dialogTutorial2;
	public GameObject dialogTutorial3;
	public GameObject dialogTutorial4;
	public GameObject dialogTutorial5;
	public GameObject dialogTutorial6;
	
	public GameObject dialogReturn;
	public GameObject dialogReturnHeaven;
	public GameObject dialogReturnNightmare;
	
	// 1st cam
	public Transform playerTransform1;
	public GameObject[] followTargets1;
	public GameObject[] lookTargets1;
	public float[] lookTimes1;
	
	// 2nd cam
	public Transform playerTransform2;
	public GameObject[] followTargets2;
	public GameObject[] lookTargets2;
	public float[] lookTimes2;
	
	bool triggered;
	
	public enum State {
		NONE,
		TUTORIAL1,
		TUTORIAL2,
		TUTORIAL3,
		TUTORIAL4,
		TUTORIAL5,
		DONE,
		RETURN,
	}
	State stateCurrent;
	
	GameManager gameManager;
	LevelManager levelManager;
	
	public int keyForSideLocks = 5;
	
	public float cullDistance = 25;
	
	public List<GameObject> enemyObjects = new List<GameObject>();
	
	void Start () {
		
		gameManager = GameManager.Instance;
		levelManager = LevelManager.Instance;
		
		UIManager.instance.blockInput = false;
		
		// Enemies start hidden; Summon later activates them and points them at the player.
		for (int i = 0; i < enemyObjects.Count; i++) { 
			if (enemyObjects[i] != null) { 
				enemyObjects[i].SetActive(false);
			}
		}
		
		if (!gameManager.didTutorial) {
			levelManager.disablePause = true;
			
			dialogTutorial1.SetActive(true);
			
			stateCurrent = State.TUTORIAL1;
			
			// During the tutorial both locks require 1. Summon clears the side lock, and clearing
			// the enemies clears the main lock.
			levelManager.currentLevel.keyLocks[keyForSideLocks].required = 1;
			levelManager.currentLevel.keyLocks[keyForLocks].required = 1;
		}
		else {
			Destroy(hagObj);
			
			levelManager.currentLevel.keyLocks[keyForSideLocks].required = 0;
			levelManager.currentLevel.keyLocks[keyForLocks].required = 0;
			
			gameManager.UnlockLevels(unlockLevels);
			
			// heavenDefeated is reset here, so the heaven return dialog shows only once per
			// defeat.
			if (gameManager.heavenDefeated) { 
				
				gameManager.heavenDefeated = false;
				levelManager.portalActive = true;
				
				DialogOpen2();
		
				dialogReturnHeaven.SetActive(true);
		
				stateCurrent = State.DONE;
			}
			else if (gameManager.checkReturn) {
				
				levelManager.portalActive = true;
				
				DialogOpen2();
				
				// The nightmare dialog is used only while nightmare mode is on and the "Nightmare"
				// level item is not completed.
				if (gameManager.nightmareModeActive && !gameManager.GetLevelItem("Nightmare").completed) {
					dialogReturnNightmare.SetActive(true);
				}
				else {
					dialogReturn.SetActive(true);
				}
				
				stateCurrent = State.DONE;
			}
			else {
				// With the tutorial done and no return to announce, this object is not needed.
				Destroy(gameObject);
			}
		}
	}
	
	void Update () {
		
		// moveInstantly is set again every frame for as long as this object exists.
		PlayerCamera.Instance.moveInstantly = true;
		
		// Process enemies:
		for (int i = 0; i < enemyObjects.Count; i++) { 
			// Destroyed enemies compare equal to null and are dropped, so TUTORIAL4 can wait for
			// the count to reach zero.
			if (enemyObjects[i] == null) { 
				enemyObjects.RemoveAt(i);
			}
		}
		
		switch (stateCurrent) {
			case State.TUTORIAL1:
				if (levelManager.inputMelee) {					
					dialogTutorial2.SetActive(true);
					
					stateCurrent = State.TUTORIAL2;
				}
				break;
			case State.TUTORIAL2:
				if (levelManager.inputMagic) {					
					dialogTutorial3.SetActive(true);
					
					stateCurrent = State.TUTORIAL3;
				}
				break;
			case State.TUTORIAL3:
				// Checking stateNext advances the step as soon as the player is about to enter
				// CHARGED.
				if (PlayerController.Instance.stateNext == PlayerController.State.CHARGED) {
					dialogTutorial4.SetActive(true);
					
					stateCurrent = State.TUTORIAL4;
				}
				break;
			case State.TUTORIAL4:	
				
				if (hagObj != null) {
					// The hag is removed once the player is at least cullDistance away (25 by
					// default), or once the enemies are cleared.
					if ((hagObj.transform.position - levelManager.playerTransform.position).magnitude >= cullDistance) {
						Destroy(hagObj);
						hagObj = null;
					}
				}
				
				if (enemyObjects.Count == 0) {
					
					if (hagObj != null) {
						Destroy(hagObj);
						hagObj = null;
					}
					
					levelManager.currentLevel.keyLocks[keyForLocks].required = 0;
					
					dialogTutorial5.SetActive(true);
					
					stateCurrent = State.TUTORIAL5;
				}
				break;
			case State.TUTORIAL5:
				// triggered is set when a collider tagged Player enters this trigger, and only
				// this step reads it.
				if (triggered) { 
					
					levelManager.currentLevel.completed = true;
					
					gameManager.didTutorial = true;
					gameManager.UnlockLevels(unlockLevels);
					
					DialogOpen2();
					dialogTutorial6.SetActive(true);
					
					stateCurrent = State.DONE;
					
					gameManager.DidTutorial();
				}
				break;
		}
	}
	
	public void AddEnemy(GameObject go) { 
		enemyObjects.Add(go);
	}
	
	public void FadeIn() {
		levelManager.FadeIn();
	}
	
	public void Summon() {
		levelManager.currentLevel.keyLocks[keyForSideLocks].required = 0;
		
		// Each enemy chases the player as it becomes active, and null entries are skipped.
		for (int i = 0; i < enemyObjects.Count; i++) { 
			if (enemyObjects[i] != null) { 
				enemyObjects[i].GetComponent<EnemyBase>().target = levelManager.playerTransform;
				enemyObjects[i].SetActive(true);
			}
		}
		
		DialogClosed();
	}
	
	void ReturnDone() {
		levelManager.currentLevel.completed = true;
		
		gameManager.checkReturn = false;
		
		Destroy(gameObject);
	}
	
	void DialogOpen1() {
		LevelManager.Instance.playerTransform.position = playerTransform1.position;
		LevelManager.Instance.playerTransform.rotation = playerTransform1.rotation;
				
		PlayerCamera.Instance.targetsFollow = followTargets1;
		PlayerCamera.Instance.targetsLook = lookTargets1;
		PlayerCamera.Instance.targetsTime = lookTimes1;
	}
	
	void DialogOpen2() {
		LevelManager.Instance.playerTransform.position = playerTransform2.position;
		LevelManager.Instance.playerTransform.rotation = playerTransform2.rotation;
				
		PlayerCamera.Instance.targetsFollow = followTargets2;
		PlayerCamera.Instance.targetsLook = lookTargets2;
		PlayerCamera.Instance.targetsTime = lookTimes2; 
	}
	
	void DialogClosed() {
		levelManager.disableInput = false;
		levelManager.disableEnemies = false;
	}
	
	void EnableUI() {
		levelManager.disablePause = false;
	}
	
	void GiveSword() {
		levelManager.weaponIconSprite.gameObject.SetActive(true);		
	}
	
	void GiveItems() {	
		// Give at least one of every consumable
		foreach (ConsumableItem item in gameManager.consumables) {
			// Only empty stacks are raised to one; larger quantities stay unchanged.
			if (item.quantity < 1) {
				item.quantity = 1;
			}
		}
		
		gameManager.SetActiveConsumable("Small Health");
	}
	
	void OnTriggerEnter(Collider other) { 
		if (other.transform.tag == "Player") {
			triggered = true;	
		}
	}
}
