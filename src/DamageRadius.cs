using UnityEngine;

/// <summary>
/// An explosion: on its first frame every object tagged damageTag within radius, Owner excepted,
/// gets "OnHit" with damage, pushed away from the centre.
/// </summary>
public class DamageRadius : MonoBehaviour {
	public float radius = 5f;
	public float force;
	public float damage;
	public string damageTag;
	public GameObject Owner { get; set; }
	
	void Start() {
		if (damage <= 0f || string.IsNullOrEmpty(damageTag)) {
			return;
		}
		foreach (GameObject target in GameObject.FindGameObjectsWithTag(damageTag)) {
			Vector3 delta = target.transform.position - transform.position;
			if (target != Owner && delta.magnitude <= radius) {
				RaycastHit hit = new RaycastHit();
				hit.point = target.transform.position;
				target.SendMessage("OnHit", new RayAndHit(new Ray(transform.position, delta), hit, damage, force), SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
