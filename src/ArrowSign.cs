/*
 * Once a second, aims a dummy transform at LevelManager's task target and copies the result onto
 * this post and its optional sign.
 */
using UnityEngine;

public class ArrowSign : MonoBehaviour {
	public bool rotateSign						=	false;
	public Transform sign;
	public Transform dummy;

	Quaternion signRot;
	Quaternion postRot;

	LevelManager levelManager;

	float timer									=	0;

	// Use this for initialization
	void Start () {
		this.levelManager = LevelManager.Instance;
	}
	
	// Update is called once per frame
	void Update () {
		if (this.timer > 0)
			this.timer -= Time.deltaTime;
		else if (this.levelManager.taskTarget != null)
		{
			this.timer = 1.0f;

			this.dummy.LookAt(this.levelManager.taskTarget);
			this.postRot = this.dummy.rotation;
			this.signRot = this.dummy.localRotation;
			
			// Zeroing the quaternion's x and z leaves only a turn about y, so the post turns
			// without tilting. The sign keeps its tilt only when rotateSign is set.
			this.postRot.x = 0;
			this.postRot.z = 0;
			
			this.transform.rotation = this.postRot;
			if (this.sign != null)
			{
				if (this.rotateSign == false)
				{
					this.signRot.z = 0;
					this.signRot.x = 0;
				}
					
				this.sign.localRotation = this.signRot;
			}
		}
	}
}
