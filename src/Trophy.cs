/*
 * Hides every child renderer at start and shows them once an item named like this object is owned,
 * after which it stops checking.
 */
using UnityEngine;

public class Trophy : MonoBehaviour {
	bool owned;
	GameManager gameManager;
	Renderer[] renderers;
	
	// Use this for initialization
	void Start () {
		gameManager = GameManager.Instance;
		renderers = transform.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers) rend.enabled = false;
	}

	void Update() {
		if (!owned) {
			owned = gameManager.ItemOwned(gameObject.name);
			if (owned) {
				foreach (Renderer rend in renderers) rend.enabled = true;
			}
		}
	}
}
