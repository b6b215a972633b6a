/*
 * Serializable settings for moving along a path and choosing where to look.
 */
using UnityEngine;

[System.Serializable]
public class EnemyPath {
	public UniPath movePath;
	public float velocity;
	public ORLookMode lookMode;
	public UniPath lookPath;
	public Vector3 lookPoint;
	public Transform lookTarget;
}
