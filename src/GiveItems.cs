/*
 * Dispenses a list of item prefabs one at a time, then destroys itself. Each tick, every
 * dispenseRate seconds, spawns one item of the current type with a small random position and
 * rotation and a random push. It moves to the next type when the current count runs out.
 */
using UnityEngine;

public class GiveItems:MonoBehaviour {
	public float dispenseRate = 0.25f;
	public GameObject[] items;
	public int[] itemsCount;
	public Vector3 velocityMin;
	public Vector3 velocityMax;

	private int index;
	private float delayTimer;

	void Awake() {
		// The velocity ranges are set in local terms and rotated once into world space, so later
		// changes to the rotation do not affect them.
		velocityMin = transform.rotation * velocityMin;
		velocityMax = transform.rotation * velocityMax;
	}
	
	void Update() {
		if(delayTimer > 0) {
			delayTimer -= Time.deltaTime;
		} else {
			delayTimer = dispenseRate;

			if(index < items.Length) {
				// itemsCount is consumed in place and needs at least as many entries as items. A
				// zero count takes one tick and spawns nothing.
				if(itemsCount[index] > 0) {
					itemsCount[index]--;

					Vector3 position = transform.position;
					position.x += Random.Range(-0.4f, 0.4f);
					position.z += Random.Range(-0.4f, 0.4f);

					GameObject item = Instantiate(items[index], position, Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up)) as GameObject;
					// The x range is widened by 200 on each side beyond the configured limits, for
					// example -200 to 200 when both are 0.
					item.rigidbody.AddForce(new Vector3(	Random.Range(velocityMin.x - 200, velocityMax.x + 200),
							                                	Random.Range(velocityMin.y, velocityMax.y),
							                                	Random.Range(velocityMin.z, velocityMax.z)));
				}
				
				if(itemsCount[index] <= 0) {
					index++;
				}
			}

			if(index >= items.Length) {
				Destroy(gameObject);
			}
		}
	}
}
