/*
 * A step that breaks under the player. The first player entry plays the warning clip and a random
 * warning sound. After timeWarn seconds, it plays the break clip, a random sound and an optional
 * effect, and removes every collider. Once the break animation stops, the object is destroyed.
 */
using UnityEngine;

public class BreakableStep : MonoBehaviour {
	bool warned							=	false;
	bool broken							=	false;
	Animation myAnimation;
	public float timeWarn;
	public AnimationClip animWarn;
	public AnimationClip animBreak;
	public AudioClip[] sfxWarn;
	public AudioClip[] sfxBreak;
	public GameObject vfxBreak;


	// Use this for initialization
	void Start () {
		this.myAnimation = (Animation) this.GetComponentInChildren(typeof(Animation));
	}
	
	// Update is called once per frame
	void Update () {
		if (this.broken == true)
		{
			if (this.myAnimation.isPlaying == false)
				GameObject.Destroy(this.gameObject);
		}
		else if(this.warned == true)
		{
			if (this.timeWarn > 0)
				this.timeWarn -= Time.deltaTime;
			else
			{
				this.broken = true;
				this.myAnimation.Play(this.animBreak.name);
				if (this.sfxBreak.Length > 0)
					AudioManager.Instance.PlaySnd(this.sfxBreak[Random.Range(0, this.sfxBreak.Length)]);
				if (this.vfxBreak != null)
					GameObject.Instantiate(vfxBreak, transform.position, transform.rotation);

				// Colliders are removed when the break starts, not when the object is destroyed,
				// so the step stops holding the player during the animation. Removing this trigger
				// also stops further entries.
				GameObject.Destroy(this.collider);
				Collider[] childCollider = this.GetComponentsInChildren<Collider>();
				foreach (Collider col in childCollider)
					GameObject.Destroy(col);
			}
		}
	}
	
	void OnTriggerEnter( Collider other ){
		if (this.warned == false && other.tag == "Player")
		{
			this.warned = true;
			this.myAnimation.Play(this.animWarn.name);
			if (this.sfxWarn.Length > 0)
				AudioManager.Instance.PlaySnd(this.sfxWarn[Random.Range(0, this.sfxWarn.Length)]);
		}
	}
}
