using UnityEngine;

/// <summary>
/// Button for one consumable; the consumable field must be set before Initialize or the first
/// Update runs.
/// </summary>
public class ConsumableButton : MonoBehaviour {

	public SpriteText title;
	public SpriteText quantity;
	public UIButton button;

	public Transform iconParent;
	public GameObject _iconPrefab;
	public GameObject _expandPrefab;

	[HideInInspector]
	public PackedSprite iconSprite;
	[HideInInspector]
	public ConsumableItem consumable;

	void  Awake (){
		// Create the consumable icon
		GameObject icon = Instantiate(_iconPrefab, iconParent.position, Quaternion.identity) as GameObject;
		// Parent after spawning so the icon follows the button; local scale is reset to one so the
		// parent's scale does not distort it.
		icon.transform.parent = iconParent;
		icon.transform.localScale = Vector3.one;
		
		iconSprite = icon.GetComponent<PackedSprite>();
		button.SetValueChangedDelegate(ButtonPressed);
	}
	
	public void  Initialize (){
		title.Text = consumable.name;
		// Runs the same refresh immediately so title, count and state are right on the first
		// frame.
		Update();
	}
	
	void  Update (){
		// Play the idle animation if we're not already animating
		if(iconSprite.GetAnim(consumable.animName) != null && !iconSprite.IsAnimating())
		{
			iconSprite.PlayAnim(consumable.animName);
		}

		// Only show the quantity if we have any and hide animations of items we don't have
		if(consumable.quantity > 0)
		{
			quantity.Text = consumable.quantity.ToString();
			quantity.gameObject.SetActive(true);
			iconSprite.gameObject.SetActive(true);
			button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		else
		{
			quantity.gameObject.SetActive(false);
			iconSprite.gameObject.SetActive(false);
			button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}

	/// <summary>
	/// Selects the consumable.
	/// </summary>
	/// <param name="obj">Object.</param>
	void ButtonPressed(IUIObject obj)
	{
		LevelManager.Instance.PlayButtonPress();

		// Create expand buttons (if they don't already exist)
		if(ConsumableExpand.Instance == null)
		{
			// Create the expand consumable pane at the pause manager's position (which is the pivot point)
			Vector3 expandPos = PauseManager.Instance.transform.position;
			// Pulls the pane 110 units toward the camera so it draws in front of the menu buttons.
			expandPos.z -= 110f;
			GameObject objExpand = Instantiate(_expandPrefab, expandPos, Quaternion.identity) as GameObject;
			objExpand.transform.parent = PauseManager.Instance.transform;
			ConsumableExpand expand = objExpand.GetComponent<ConsumableExpand>();
			expand.consumable = consumable;
			expand.Initialize();
		}
	}
}
