/*
 * Holds the data for a weapon: ownership, cost, melee and magic damage, magic usage rates, base
 * colour and prefab names. GetLocalizedItem returns the infos entry for the game's current
 * language, or the first entry if none matches.
 */
using UnityEngine;

[System.Serializable]
public class WeaponItem {
	
	public string name;
	
	public string animName;
	
	public string description;
	
	public LocalizedItem[] infos;
	
	public bool owned;
	
	public int cost;
	
	public int damageMelee;
	
	public int damageMagic;
	
	public float magicUsageRate;
	
	public float magicChargedUsageRate;
	
	public Color magicBaseColor;
	
	public string _prefabName;
		
	public string _prefabProjectileName;
		
	public string _prefabMagicName;
		
	public string _prefabMagicChargeName;

	public LocalizedItem GetLocalizedItem() {
		SystemLanguage lang = GameManager.Instance.currentLanguage;
		foreach(LocalizedItem info in infos) {
			if(info.language == lang) {
				return info;
			}
		}
		return (infos[0]);
	}

}
