/*
 * A detail panel for one weapon. Set weapon, then call Initialize to show its localized name and
 * description; Equip makes it the active weapon.
 */
using UnityEngine;

public class WeaponExpand : MonoBehaviour {
	private static WeaponExpand _instance;
	public static WeaponExpand Instance { get { if(_instance == null) _instance = (WeaponExpand)FindObjectOfType(typeof(WeaponExpand)); return _instance; } }

	public SpriteText title;
	public SpriteText description;
	public UIButton equipButton;
	public UIButton closeButton;

	[HideInInspector] public WeaponItem weapon;

	public void Initialize() {
		LocalizedItem info = weapon.GetLocalizedItem();
		title.Text = info.name;
		description.Text = info.description;
		equipButton.SetValueChangedDelegate(ButtonPressed);
		closeButton.SetValueChangedDelegate(ButtonPressed);
	}

	void ButtonPressed(IUIObject obj) {
		LevelManager.Instance.PlayButtonPress();
		// Either button plays the click and destroys the panel; only Equip changes the weapon.
		if(obj.gameObject == equipButton.gameObject) {
			GameManager.Instance.SetActiveWeapon(weapon.name);
		}
		Destroy(gameObject);
	}
}
