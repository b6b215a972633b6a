/*
 * Holds the data for a usable, purchasable item: stock, capacity, cost and effects.
 * GetLocalizedItem returns the infos entry whose language matches the game's current language.
 */
using UnityEngine;

[System.Serializable]
public class ConsumableItem {
	
	public string name;
	
	public string animName;
	
	public string description;
	
	public LocalizedItem[] infos;
	
	public bool available;
	
	public bool autoConsume;
	
	public int quantity;
	
	public int capacity;
	
	public int cost;
	
	public int addHealth;
	
	public int addMagic;

	public float[] functionParams;
	
	public string[] functionNames;
	
	public AudioClip purchaseSfx;
	
	public AudioClip useSfx;

	public LocalizedItem GetLocalizedItem() {
		SystemLanguage lang = GameManager.Instance.currentLanguage;
		foreach(LocalizedItem info in infos) {
			if(info.language == lang) {
				return info;
			}
		}
		// Falls back to the first entry when no language matches. An empty infos array throws
		// here.
		return (infos[0]);
	}
}
