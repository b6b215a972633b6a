/*
 * Records the start position and rotation of each entry in objects. On OnReset, any entry that has
 * been destroyed is re-created from the prefab at the same index and placed at that recorded pose.
 * The prefabs array is indexed in parallel with objects.
 */
using UnityEngine;

public class RespawnOnRestart : MonoBehaviour {

	public GameObject[] objects;
	public GameObject[] prefabs;
	
	Vector3[] positions;
	Quaternion[] rotations;
	
	// Use this for initialization
	void Start () {
		positions = new Vector3[objects.Length];
		rotations = new Quaternion[objects.Length];
		
		int count = 0;
		foreach(GameObject o in objects)
		{
			positions[count] = o.transform.position;
			rotations[count] = o.transform.rotation;
			count++;
		}
	}
	
	void OnReset()
	{
		int count = 0;
		foreach(GameObject o in objects)
		{
			// The Unity null check is true for destroyed objects, so only those are replaced.
			if(o == null)
			{
				// The new instance is stored back in the array so later resets track it instead of
				// the destroyed one.
				objects[count] = Instantiate(prefabs[count], positions[count], rotations[count]) as GameObject;
			}
			count++;
		}
	}
}
