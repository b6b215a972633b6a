using UnityEngine;

/// <summary>
/// On a speaker: talking while its dialog runs.
/// </summary>
public class DialogAnim : MonoBehaviour {
	public DialogTrigger dialog;
	[HideInInspector]
	public bool talking;

	void Update() {
		talking = dialog.state == 1;
	}
}
