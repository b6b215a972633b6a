/*
 * Serializable record of one item: names, description, weapon, ownership.
 */
using UnityEngine;

[System.Serializable]
public class PlayerItem
{
	public string name;
	public string animName;
	public string description;
	public string weapon;
	public bool owned;

	public string _prefabName;
	public string _prefabFlyingName;
}
