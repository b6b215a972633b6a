/*
 * Grows this object's X and Z scale by growRate per second, starting from its starting X scale.
 * Once the size reaches growSize, it spawns _prefab at its position and destroys itself.
 */
using UnityEngine;

public class EnemyLightning : MonoBehaviour {
	public GameObject _prefab;
	float currentSize;

	Vector3 currentScale;

	public float growRate = 0.1f;
	public float growSize = 10f;
	
	// Use this for initialization
	void Start () {
		currentScale = transform.localScale;
		currentSize = currentScale.x;
	}
	
	// Update is called once per frame
	void Update () {
		currentSize += growRate*Time.deltaTime;
		
		currentScale.x = currentSize;
		currentScale.z = currentSize;
		
		transform.localScale = currentScale;
		
		if (currentSize >= growSize) {
			Instantiate(_prefab, transform.position, Quaternion.identity);
			Destroy(gameObject);
		}
	}
}
