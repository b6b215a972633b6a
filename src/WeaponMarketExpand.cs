/*
 * The shop panel for one weapon. Initialize shows its localized text and cost; Buy takes the cost
 * from coins and marks the weapon owned through SetItemOwned.
 */
using UnityEngine;

public class WeaponMarketExpand : MonoBehaviour {
	private static WeaponMarketExpand _instance;
	public static WeaponMarketExpand Instance { get { if(_instance == null) _instance = (WeaponMarketExpand)FindObjectOfType(typeof(WeaponMarketExpand)); return _instance; } }

	public SpriteText title;
	public SpriteText description;
	public SpriteText cost;
	public UIButton buyButton;
	public UIButton closeButton;

	[HideInInspector] public WeaponItem weapon;

	public void Initialize() {
		LocalizedItem info = weapon.GetLocalizedItem();
		title.Text = info.name;
		description.Text = info.description;
		cost.Text = weapon.cost.ToString();
		buyButton.SetValueChangedDelegate(ButtonPressed);
		closeButton.SetValueChangedDelegate(ButtonPressed);
	}

	void ButtonPressed(IUIObject obj) {
		GameManager gm = GameManager.Instance;
		LevelManager.Instance.PlayButtonPress();
		if(obj.gameObject == buyButton.gameObject) {
			// Too few coins returns before Destroy, leaving the panel open: e.g. the Axe at 100
			// with only 80 coins.
			if(gm.coins < weapon.cost) return;
			gm.coins -= weapon.cost;
			gm.SetItemOwned(weapon.name);
		}
		Destroy(gameObject);
	}
}
