/*
 * Each frame, points this object the same way as the main camera, using the camera's up, then
 * applies rotOffset in degrees about local x, then z, then y.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
	Camera mainCamera;
	Transform myTransform;
	public Vector3 rotOffset					=	new Vector3(0, 0, 0);
	// Use this for initialization
	void Start () {
		this.myTransform = transform;
		this.mainCamera = Camera.main;
	}
	
	// Update is called once per frame
	void Update () {
		// Aiming at position plus the camera's forward copies the camera's orientation instead of
		// pointing at the camera, so billboards stay parallel to the view.
		this.myTransform.LookAt(this.myTransform.position + this.mainCamera.transform.rotation * Vector3.forward, this.mainCamera.transform.rotation * Vector3.up);
		Quaternion rot = this.myTransform.rotation;
		rot *= Quaternion.AngleAxis(this.rotOffset.x, Vector3.right);
		rot *= Quaternion.AngleAxis(this.rotOffset.z, Vector3.forward);
		rot *= Quaternion.AngleAxis(this.rotOffset.y, Vector3.up);
		this.myTransform.rotation = rot;
	}
}
