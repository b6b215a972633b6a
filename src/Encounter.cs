/*
 * Pairs a GameObject with a list of integer frequency values.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Encounter {
	public GameObject go;
	public List<int> frequency = new List<int>();
}
