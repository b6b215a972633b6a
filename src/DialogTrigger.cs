using UnityEngine;

/// <summary>
/// A dialog of duration seconds. It starts when the hero enters its trigger, or, with no collider,
/// whenever it is switched on. While it runs, control is off and LevelManager.dialogActive is set;
/// at the end it gives control back, sends functionName to target and switches itself off.
/// state: 0 not started, 1 running, 2 done.
/// </summary>
public class DialogTrigger : MonoBehaviour {
	public float duration = 3.0f;
	public GameObject target;
	public string functionName;
	[HideInInspector]
	public int state;
	float timer;

	void OnEnable() {
		if(collider == null) {
			Begin();
		}
	}

	void OnTriggerEnter(Collider other) {
		if(state == 0 && other.tag == "Player") {
			Begin();
		}
	}

	void Begin() {
		state = 1;
		timer = duration;
		LevelManager.Instance.dialogActive = true;
		LevelManager.Instance.DisableControl();
	}

	void Update() {
		if(state == 1) {
			timer -= Time.deltaTime;
			if(timer <= 0.0f) {
				state = 2;
				LevelManager.Instance.dialogActive = false;
				LevelManager.Instance.EnableControl();
				if(target != null) {
					target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
				}
				gameObject.SetActive(false);
			}
		}
	}
}
