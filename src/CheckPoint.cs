/*
 * The first player entry lights this checkpoint by swapping the base and glow materials and
 * scaling the glow. It then registers the object with PlayerController and spawns the effect and
 * sound when set.
 */
using UnityEngine;

public class CheckPoint : MonoBehaviour {
	bool activated							=	false;
	public GameObject theBase;
	public GameObject theGlow;
	public Material baseMaterialOn;
	public Material glowMaterialOn;
	public Vector3 glowScaleOn;
	public GameObject activateEffect;
	public AudioClip sfxActivate;
	void OnTriggerEnter( Collider other ){
		if (other.tag == "Player" && this.activated == false)
		{
			this.activated = true;
			
			this.theBase.renderer.material = this.baseMaterialOn;
			this.theGlow.renderer.material = this.glowMaterialOn;
			this.theGlow.transform.localScale = this.glowScaleOn;
			
			PlayerController.Instance.ActivateCheckpoint(this.gameObject);
			if( this.activateEffect != null ){
				Instantiate( this.activateEffect, transform.position, Quaternion.identity );
			}
			// The UnityEngine.Object bool check is false for a null or destroyed clip.
			if( this.sfxActivate )
			{
				AudioManager.Instance.PlaySnd(sfxActivate);
			}
		}
	}
}
