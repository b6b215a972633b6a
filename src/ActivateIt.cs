/*
 * Switches the target onto a chosen layer while the player is inside this trigger, and restores
 * its starting layer when the player leaves.
 */
using UnityEngine;

public class ActivateIt : MonoBehaviour {

	public GameObject target;
	public LayerMask changeToLayer;

	private int saveLayer;
	private int layer;

	void Start () 
	{
		saveLayer = target.layer;
		int mask = (int) changeToLayer;
		// Picks the lowest set bit of the mask: mask 8 shifts three times before bit 0 is set,
		// giving layer 3.
		layer = 0;
		while (layer < 32) 
		{
			if (mask % 2 != 0) 
			{
				break;
			}
			layer++;
			mask = mask >> 1;
		}
	}
	
	void OnTriggerEnter (Collider other)
	{
		if (other.transform.tag == "Player" && target.layer == saveLayer) 
		{
			target.layer = layer;
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (other.transform.tag == "Player" && target.layer == layer) 
		{
			target.layer = saveLayer;
		}
	}
}
