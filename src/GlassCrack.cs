/*
 * Cracks a glass pane when OnHit arrives while the named trigger object is inside its trigger.
 * Cracking moves the pane to layer 0, plays the crack animation and a random sound, and sends
 * OnCracked to that object. OnReset restores the saved layer and rewinds the sprite.
 */
using UnityEngine;

public class GlassCrack : MonoBehaviour 
{
	public string triggerObjectName;

	public AudioClip[] sfxCrack;

	private GameObject triggerObject;

	private bool targetInRange;

	private PackedSprite mySprite;

	private LayerMask layer;

	void Start () 
	{
		mySprite = GetComponentInChildren<PackedSprite>();
		layer = (LayerMask)gameObject.layer;
	}

	public void OnHit ()
	{
		// Layer 0 marks a cracked pane, so repeated hits do nothing until OnReset.
		if (targetInRange && gameObject.layer != 0) 
		{
			gameObject.layer = 0;
			mySprite.PlayAnim(0);
			if (sfxCrack.Length > 0) 
			{
				AudioManager.Instance.PlaySnd(sfxCrack[Random.Range(0, sfxCrack.Length)]);
			}
			if (triggerObject != null) 
			{
				triggerObject.SendMessage("OnCracked", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.name == triggerObjectName) 
		{
			targetInRange = true;
			triggerObject = other.gameObject;
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (other.name == triggerObjectName) 
		{
			targetInRange = false;
		}
	}

	void OnReset ()
	{
		targetInRange = false;
		gameObject.layer = (int)layer;
		mySprite.SetCurFrame(0);
		mySprite.PlayAnim(0, 0);
		mySprite.PauseAnim();
	}
}
