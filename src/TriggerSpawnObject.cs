/*
 * Spawns a prefab at this transform when an object with the chosen tag enters. It spawns again
 * only after the previous one is gone, and an editor icon marks the spot.
 */
using UnityEngine;

public class TriggerSpawnObject : MonoBehaviour  {
	public GameObject objectPrefab;
	public string triggerTag;
	public string imageName;
	public Vector3 imageOffset;
	GameObject spawnedObj;
	
	void OnDrawGizmos() {
		if (imageName!=string.Empty) Gizmos.DrawIcon(transform.position + imageOffset, imageName, true);
	}
	
	void OnTriggerEnter(Collider other) {
		if (spawnedObj==null && other.tag == triggerTag) {
			spawnedObj = Instantiate(objectPrefab, transform.position, transform.rotation) as GameObject;
		}
	}
}
