/*
 * Shows a boss name sprite on the GUI camera. It reparents itself under the camera found by name,
 * zeroes its placement, swaps the sprite's texture through GameManager, then chains three fades.
 */
using UnityEngine;

public class BossIntro : MonoBehaviour {
	public string animName;
	public GameObject nameSprite;
	public GameObject dialog;

	public float delayTime						=	4;
	public float fadeTime						=	2;
	public float showTime						=	6;

	public bool enableControlWhenDone			=	false;
	// Use this for initialization
	void Start () {
		Camera cameraUI = GameObject.Find("_CameraGUI").GetComponent<Camera>();
		EZScreenPlacement screenPlacement = (EZScreenPlacement)this.GetComponentInChildren(typeof(EZScreenPlacement));

		this.transform.parent = cameraUI.transform;
		this.transform.localRotation = Quaternion.identity;
		this.transform.localPosition = Vector3.zero;

		screenPlacement.transform.localPosition = Vector3.zero;
		screenPlacement.RenderCamera = cameraUI;

		GameManager.Instance.CheckLocTextureSwap(this.nameSprite.renderer.material);

		// The instant fade hides the sprite before TurnOn enables its renderer. The second fade
		// brings it in after delayTime, over fadeTime. The third begins showTime after Start and
		// calls FadeDone. With the defaults, it fades in from 4 to 6 s and out from 6 to 8 s.
		iTween.FadeTo(this.nameSprite, iTween.Hash("delay", 0, "time", 0, "alpha", 0, "onComplete", "TurnOn", "onCompleteTarget", gameObject));
		iTween.FadeTo(this.nameSprite, iTween.Hash("delay", this.delayTime, "time", this.fadeTime, "alpha", 1));
		iTween.FadeTo(this.nameSprite, iTween.Hash("delay", this.showTime, "time", this.fadeTime, "alpha", 0, "onComplete", "FadeDone", "onCompleteTarget", gameObject));
	}

	void TurnOn()
	{
		this.nameSprite.renderer.enabled = true;
	}

	/// <summary>
	/// A dialog takes priority, and control is re-enabled only when there is none. The whole intro
	/// object is then destroyed.
	/// </summary>
	void FadeDone(){
		if (this.dialog != null)
			this.dialog.SetActive(true);
		else if (this.enableControlWhenDone)
			LevelManager.Instance.EnableControl();

		GameObject.Destroy(this.gameObject);
	}
}
