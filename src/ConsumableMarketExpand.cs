/*
 * The shop panel for one consumable. Set consumable, then call Initialize to show its localized
 * text and cost. Buy or Close plays the click and destroys the panel.
 */
using UnityEngine;

public class ConsumableMarketExpand : MonoBehaviour {
	private static ConsumableMarketExpand _instance;
	public static ConsumableMarketExpand Instance { get { if(_instance == null) _instance = (ConsumableMarketExpand)FindObjectOfType(typeof(ConsumableMarketExpand)); return _instance; } }

	public SpriteText title;
	public SpriteText description;
	public SpriteText cost;
	public UIButton buyButton;
	public UIButton closeButton;

	[HideInInspector] public ConsumableItem consumable;

	public void Initialize() {
		LocalizedItem info = consumable.GetLocalizedItem();
		title.Text = info.name;
		description.Text = info.description;
		cost.Text = consumable.cost.ToString();
		buyButton.SetValueChangedDelegate(ButtonPressed);
		closeButton.SetValueChangedDelegate(ButtonPressed);
	}

	void ButtonPressed(IUIObject obj) {
		GameManager gm = GameManager.Instance;
		LevelManager.Instance.PlayButtonPress();
		if(obj.gameObject == buyButton.gameObject) {
			// A refused buy returns before Destroy, so the panel stays open: e.g. cost 10 with
			// only 5 coins, or quantity 9 of capacity 9.
			if(gm.coins < consumable.cost || consumable.quantity >= consumable.capacity) return;
			gm.coins -= consumable.cost;
			consumable.quantity++;
			if(consumable.purchaseSfx != null) AudioManager.Instance.PlaySnd(consumable.purchaseSfx);
			// An auto-consume item is used at once. Otherwise ActiveConsumableSet is called only
			// when the bought item is the active consumable.
			if(consumable.autoConsume) gm.UseConsumable(consumable);
			else if(consumable == gm.activeConsumable) LevelManager.Instance.ActiveConsumableSet();
		}
		Destroy(gameObject);
	}
}
