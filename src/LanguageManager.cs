/*
 * Defines serializable records that pair materials with alternate or per-language texture file
 * names, plus a language-selection screen. Start makes sure a GameManager exists, caches it, hooks
 * all nine language buttons to one handler and fades the camera in. PressedButton sets the chosen
 * language on the GameManager, locks UI input and starts a fade; iTween then calls FadeDone, which
 * unlocks input and loads the scene named in nextLevelName.
 */
using UnityEngine;

#region LocalizedResourceTypes

[System.Serializable]
public class MaterialSwap
{
	public bool swapped = false;
	public Material material;
	public string materialName;
	public string normalName;
	public string alternateName;
}

[System.Serializable]
public class LocalizedTexture
{
	public SystemLanguage language;
	public string fileName;
}

[System.Serializable]
public class LocalizedMaterial
{
	public bool swapped = false;
	public Material material;
	public string materialName;
	public LocalizedTexture[] languages;
}

#endregion

public class LanguageManager : MonoBehaviour
{
	/// <summary>
	/// Prefab spawned only when the scene has no GameManager yet.
	/// </summary>
	public GameObject _gameManager;

	private GameManager gameManager;

	/// <summary>
	/// Scene loaded by FadeDone once the fade after a language choice ends.
	/// </summary>
	public string nextLevelName;

	public UIButton english;
	public UIButton french;
	public UIButton german;
	public UIButton italian;
	public UIButton portuguese;
	public UIButton spanish;
	public UIButton chinese;
	public UIButton japanese;
	public UIButton korean;

	#region MonoBehaviour Methods

	void Start ()
	{

		// Instantiating here, before GameManager.Instance is read, puts a GameManager in the scene
		// when none was placed.
		if (FindObjectOfType(typeof (GameManager)) == null) {
			Instantiate (_gameManager);
		}

		gameManager = GameManager.Instance;

		// Register button events
		english.SetValueChangedDelegate (PressedButton);
		french.SetValueChangedDelegate (PressedButton);
		german.SetValueChangedDelegate (PressedButton);
		italian.SetValueChangedDelegate (PressedButton);
		portuguese.SetValueChangedDelegate (PressedButton);
		spanish.SetValueChangedDelegate (PressedButton);
		chinese.SetValueChangedDelegate (PressedButton);
		japanese.SetValueChangedDelegate (PressedButton);
		korean.SetValueChangedDelegate (PressedButton);

		// CameraFadeAdd creates the overlay that CameraFadeFrom and CameraFadeTo animate, so it
		// must run first.
		iTween.CameraFadeAdd ();
		// Amount 1 starts fully covered and clears over 0.5 seconds.
		iTween.CameraFadeFrom (iTween.Hash ("time", 0.5f, "amount", 1));
	}

	// A language button has been pressed
	void PressedButton (IUIObject obj)
	{
		// Each button is matched by its GameObject in a separate if; a press matching no button
		// leaves the language unchanged but still fades and loads the next level.
		if (obj.gameObject == english.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.English);
		}

		if (obj.gameObject == french.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.French);
		}

		if (obj.gameObject == german.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.German);
		}

		if (obj.gameObject == italian.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.Italian);
		}

		if (obj.gameObject == portuguese.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.Portuguese);
		}

		if (obj.gameObject == spanish.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.Spanish);
		}

		if (obj.gameObject == chinese.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.Chinese);
		}

		if (obj.gameObject == japanese.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.Japanese);
		}

		if (obj.gameObject == korean.gameObject) {
			gameManager.SetCurrentLanguage (SystemLanguage.Korean);
		}

		// Blocks further presses until FadeDone, so a second choice cannot start another fade.
		UIManager.instance.blockInput = true;

		// iTween calls FadeDone by name on this GameObject, so renaming that method breaks the
		// scene change.
		iTween.CameraFadeTo (iTween.Hash ("time", 0.5f, "amount", 0.75f, "onComplete", "FadeDone", "onCompleteTarget", gameObject));
	}
	
	void FadeDone ()
	{
		// Clears the block set in PressedButton.
		UIManager.instance.blockInput = false;

		Application.LoadLevel (nextLevelName);
	}
	#endregion
}
