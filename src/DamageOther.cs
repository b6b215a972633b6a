using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The hero's weapon: while he swings, everything it touches, the hero excepted, gets "OnHit" with
/// the active weapon's damageMelee, once a swing. ClearAllColliders forgets what it touches.
/// </summary>
public class DamageOther : MonoBehaviour {
	public float force;
	List<Collider> colliders = new List<Collider>();
	List<Collider> hits = new List<Collider>();
	
	void Update() {
		if (!PlayerController.Instance.inMeleeAttack) {
			hits.Clear();
			return;
		}
		for (int i = 0; i < colliders.Count; i++) {
			Collider other = colliders[i];
			if (other != null && !hits.Contains(other)) {
				hits.Add(other);
				Ray ray = new Ray(transform.root.position, other.transform.position - transform.root.position);
				RaycastHit hit = new RaycastHit();
				hit.point = other.ClosestPointOnBounds(transform.position);
				other.SendMessage("OnHit", new RayAndHit(ray, hit, GameManager.Instance.activeWeapon.damageMelee, force), SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if (other.transform.root != transform.root && !colliders.Contains(other)) {
			colliders.Add(other);
		}
	}
	
	void OnTriggerExit(Collider other) {
		colliders.Remove(other);
	}
	
	void ClearAllColliders() {
		colliders.Clear();
		hits.Clear();
	}
}
