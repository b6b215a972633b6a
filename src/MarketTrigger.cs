using UnityEngine;

/// <summary>
/// Opens the market object when the player enters, only after the tutorial and while checkReturn is
/// off.
/// </summary>
public class MarketTrigger : MonoBehaviour {
	public GameObject _Market;
	
	void OnTriggerEnter (Collider other) 
	{
		if(other.transform.tag == "Player" && GameManager.Instance.didTutorial && !GameManager.Instance.checkReturn)
		{			
			_Market.SetActive(true);	
		}
	}
	
	void OnTriggerExit (Collider other) {
	}
}
