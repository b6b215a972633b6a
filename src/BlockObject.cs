/*
 * A serializable holder of a single GameObject reference.
 */
using UnityEngine;

[System.Serializable]
public class BlockObject {
	public GameObject go;
}
