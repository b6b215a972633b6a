/*
 * A detail panel for one consumable. The caller sets consumable and then calls Initialize, which
 * fills title and description from its localized entry and hooks both buttons.
 */
using UnityEngine;

public class ConsumableExpand : MonoBehaviour {
	private static ConsumableExpand _instance;
	public static ConsumableExpand Instance { get { if(_instance == null) _instance = (ConsumableExpand)FindObjectOfType(typeof(ConsumableExpand)); return _instance; } }

	public SpriteText title;
	public SpriteText description;
	public UIButton selectButton;
	public UIButton closeButton;

	[HideInInspector] public ConsumableItem consumable;

	public void Initialize() {
		LocalizedItem info = consumable.GetLocalizedItem();
		title.Text = info.name;
		description.Text = info.description;
		selectButton.SetValueChangedDelegate(ButtonPressed);
		closeButton.SetValueChangedDelegate(ButtonPressed);
	}

	void ButtonPressed(IUIObject obj) {
		LevelManager.Instance.PlayButtonPress();
		// Both buttons share this handler. Only Select makes the item active; either one plays the
		// click and destroys the panel.
		if(obj.gameObject == selectButton.gameObject) {
			GameManager.Instance.SetActiveConsumable(consumable.name);
		}
		Destroy(gameObject);
	}
}
