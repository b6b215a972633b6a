/*
 * Links the market's buttons to GameManager items by position: button i gets weapons[i] or
 * consumables[i]. Neither item array may be shorter than its buttons.
 */
using UnityEngine;

public class MarketManager : MonoBehaviour {
	private static MarketManager _instance;
	public static MarketManager Instance { get { if(_instance == null) _instance = (MarketManager)FindObjectOfType(typeof(MarketManager)); return _instance; } }

	public WeaponMarketButton[] weaponButtons;
	public ConsumableMarketButton[] consumableButtons;
	public UIButton exitButton;

	/// <summary>
	/// Items are assigned in Awake, so they are in place before Start runs Initialize on the weapon
	/// buttons.
	/// </summary>
	void Awake() {
		for(int i = 0; i < weaponButtons.Length; i++) {
			weaponButtons[i].weapon = GameManager.Instance.weapons[i];
		}
		for(int i = 0; i < consumableButtons.Length; i++) {
			consumableButtons[i].consumable = GameManager.Instance.consumables[i];
		}
		exitButton.SetValueChangedDelegate(ExitPressed);
	}

	void Start() {
		foreach(WeaponMarketButton button in weaponButtons) {
			button.Initialize();
		}
	}

	void ExitPressed(IUIObject obj) {
		LevelManager.Instance.PlayButtonPress();
		gameObject.SetActive(false);
	}
}
