/*
 * Pairs a prefab with integer frequency values; NavigationBlock picks entries from lists of these.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class NavBlock {
	public GameObject go;
	public List<int> frequency = new List<int>();
}
