/*
 * Name and description for one language; Scenes.Info fills English only.
 */
using UnityEngine;

[System.Serializable]
public class LocalizedItem {
	public SystemLanguage language;
	public string name;
	public string description;
}
