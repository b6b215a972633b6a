/*
 * Market list button for one weapon. Awake creates the icon and hooks the click handler, and
 * Initialize sets the title. Update keeps the icon animating and the sold overlay matched to
 * ownership.
 */
using UnityEngine;

public class WeaponMarketButton : MonoBehaviour 
{
	public SpriteText	title;
	public UIButton		button;
	public Transform	iconParent;
	public GameObject	soldout;
	
	public GameObject	_iconPrefab;
	public GameObject	_expandPrefab;
	
	[HideInInspector]
	public PackedSprite	iconSprite;
	
	[HideInInspector]
	public WeaponItem	weapon;
	

	void Awake()
	{
		GameObject icon = Instantiate (_iconPrefab, iconParent.position, Quaternion.identity) as GameObject;
		
		icon.transform.parent = iconParent;
		icon.transform.localScale = Vector3.one;

		iconSprite = icon.GetComponent<PackedSprite>();		
		
		button.SetValueChangedDelegate(ButtonPressed);
	}
		
	public void Initialize()
	{
		title.Text = weapon.name;
		// Calling Update immediately makes the icon and overlay correct before the first frame.
		Update ();	
	}
	
	/// <summary>
	/// The animation restarts whenever it stops, so it keeps looping. It is skipped when the sprite
	/// has no animation by that name.
	/// </summary>
	void Update()
	{
		// Play out weapon animation in the icon
		if (iconSprite.GetAnim (weapon.animName) != null && !iconSprite.IsAnimating())	iconSprite.PlayAnim (weapon.animName);
		
		// Check for sold
		soldout.SetActive (weapon.owned);
	}
		
	void ButtonPressed( IUIObject obj )
	{
		LevelManager.Instance.PlayButtonPress();
		
		// An owned weapon never opens the panel. Unlike consumables, availability is not checked
		// here.
		if (WeaponMarketExpand.Instance == null && !weapon.owned) 
		{					
			Vector3 lPos = MarketManager.Instance.transform.position;
			lPos.z -= 110f;
			
			GameObject expand = Instantiate (_expandPrefab, lPos, Quaternion.identity) as GameObject;
			
			expand.transform.parent = MarketManager.Instance.transform;
			
			WeaponMarketExpand marketExpand = expand.GetComponent<WeaponMarketExpand>();
			marketExpand.weapon = weapon;
			marketExpand.Initialize();
		}		
	}
}
