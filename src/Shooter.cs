/*
 * Fires projectiles on a repeating timer, giving each one this object as owner and the set damage,
 * and plays an optional sound.
 */
using UnityEngine;

public class Shooter : MonoBehaviour {
	public float timingOffset;
	public float shootDelay;
	float shootTimer;
	public float damage;
	public Transform projectileStartPos;
	public GameObject projectilePrefab;
	public AudioClip shootSfx;
	public float shootVolume = 1;
	// Use this for initialization
	void Start () {
		// The delay is cut by the fraction of real time plus offset, so shooters with equal
		// offsets fire in phase, e.g. delay 2, offset 0.25 and time 10.5 give 2 - 0.75 = 1.25.
		shootTimer = shootDelay - (Time.realtimeSinceStartup + timingOffset) % 1f;
	}
	
	// Update is called once per frame
	void Update () {
		if (shootTimer>0)
			shootTimer-=Time.deltaTime;
		else {
			shootTimer = shootDelay - (Time.realtimeSinceStartup + timingOffset) % 1f;
			GameObject projectile = Instantiate(projectilePrefab, projectileStartPos.position, projectileStartPos.rotation) as GameObject;
			if (projectile!=null) {
				Projectile proj = projectile.GetComponent<Projectile>();
				if (proj!=null) {
					proj.Owner = gameObject;
					proj.damage = damage;
				}
			}
			if (shootSfx!=null) {
				AudioManager.Instance.PlaySnd(shootSfx, shootVolume);
			}
		}
	}
}
