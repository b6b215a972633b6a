using UnityEngine;

/// <summary>
/// Button for one weapon in the pause menu; the weapon field must be set before Initialize or the
/// first Update runs.
/// </summary>
public class WeaponButton : MonoBehaviour {

	public SpriteText title;
	public UIButton button;

	public Transform iconParent;
	public GameObject _iconPrefab;
	public GameObject _expandPrefab;

	[HideInInspector]
	public PackedSprite iconSprite;
	[HideInInspector]
	public WeaponItem weapon;

	void  Awake (){
		// Create the weapon icon
		GameObject icon = Instantiate(_iconPrefab, iconParent.position, Quaternion.identity) as GameObject;
		// Parent after spawning so the icon follows the button; local scale is reset to one so the
		// parent's scale does not shrink or grow it.
		icon.transform.parent = iconParent;
		icon.transform.localScale = Vector3.one;

		iconSprite = icon.GetComponent<PackedSprite>();
		iconSprite.gameObject.SetActive(false);

		// Starts disabled until Update finds the weapon owned.
		button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		button.SetValueChangedDelegate(ButtonPressed);
	}

	public void  Initialize (){
		title.Text = weapon.name;
		// Runs the same refresh immediately so title, icon and state are right on the first frame.
		Update();
	}

	void  Update (){
		// Play the idle animation if we're not already animating
		if(iconSprite.GetAnim(weapon.animName) != null && !iconSprite.IsAnimating())
		{
			iconSprite.PlayAnim(weapon.animName);
		}

		// Hide animations of weapons we don't own
		if(weapon.owned)
		{
			iconSprite.gameObject.SetActive(true);
			button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		else
		{
			iconSprite.gameObject.SetActive(false);
			button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}

	/// <summary>
	/// Selects the current weapon.
	/// </summary>
	/// <param name="obj">Object.</param>
	void ButtonPressed(IUIObject obj)
	{
		LevelManager.Instance.PlayButtonPress();

		// Create expand buttons (if they don't already exist)
		if(WeaponExpand.Instance == null)
		{
			// Create the expand weapon pane at the pause manager's position (which is the pivot point)
			Vector3 expandPos = PauseManager.Instance.transform.position;
			// Pulls the pane 110 units toward the camera so it draws in front of the menu buttons.
			expandPos.z -= 110f;
			GameObject objExpand = Instantiate(_expandPrefab, expandPos, Quaternion.identity) as GameObject;
			objExpand.transform.parent = PauseManager.Instance.transform;
			WeaponExpand expand = objExpand.GetComponent<WeaponExpand>();
			expand.weapon = weapon;
			expand.Initialize();
		}
	}
}
