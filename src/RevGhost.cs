/*
 * Handles the player reaching a ghost. Before the tutorial is done, or once it has already spoken,
 * the ghost fades out and is replaced by a vanish effect. Otherwise it shows one of two dialog
 * objects and stages the player and camera. The second dialog wins whenever every art chest is
 * owned but the sword is not, even if the ghost spoke before. The first dialog plays once, because
 * revSpoke is set. GiveRevSword grants the sword and equips it.
 */
using UnityEngine;

public class RevGhost : MonoBehaviour {
	public float fadeTime;
	public GameObject theRevObj;
	public GameObject vanishEffect;
	public GameObject dialog1;
	public GameObject dialog2;
	public Transform playerMoveTo;
	public GameObject[] followTargets;
	public GameObject[] lookTargets;
	public float[] lookTimes;
	bool didTutorial;
	void Start () {
		if (GameManager.Instance.didTutorial) {
			didTutorial = true;
		}
	}

	void OnTriggerEnter(Collider other) {
		if (other.transform.tag == "Player") {
			
			if (!didTutorial)
				iTween.FadeTo(theRevObj, iTween.Hash("time", fadeTime, "alpha", 0, "onComplete", "FadeDone", "onCompleteTarget", gameObject));
			else if (GameManager.Instance.AllArtChestsOwned() && !GameManager.Instance.ItemOwned(GameManager.Instance.revSwordName)) {
				GameManager.Instance.revSpoke = true;
				dialog2.SetActive(true);
				DoDialog ();
			} else if (!GameManager.Instance.revSpoke) {
				GameManager.Instance.revSpoke = true;
				dialog1.SetActive(true);
				DoDialog ();
			} else {
				iTween.FadeTo(theRevObj, iTween.Hash("time", fadeTime, "alpha", 0, "onComplete", "FadeDone", "onCompleteTarget", gameObject));
			}
		}
	}

	void DoDialog() {
		LevelManager.Instance.DisableControl();
		
		if (followTargets.Length > 0) {
			PlayerCamera.Instance.targetsFollow = followTargets;
			PlayerCamera.Instance.targetsLook = lookTargets;
			PlayerCamera.Instance.targetsTime = lookTimes;
		}

		if (playerMoveTo!=null) {
			LevelManager.Instance.playerTransform.position = playerMoveTo.position;
			playerMoveTo.LookAt(transform);
			Quaternion quat = playerMoveTo.rotation;
			// Zeroing x and z of the look rotation keeps only its turn about the vertical, so the
			// player faces the ghost while staying upright.
			quat.x = 0;
			quat.z = 0;
			LevelManager.Instance.playerTransform.rotation = quat;
		}
	}

	void GiveRevSword() {
		GameManager.Instance.SetItemOwned(GameManager.Instance.revSwordName);
		GameManager.Instance.SetActiveWeapon(GameManager.Instance.revSwordName);
	}



	void FadeDone() {
		Instantiate(vanishEffect, transform.position, Quaternion.identity);
		Destroy(gameObject);
	}
}
