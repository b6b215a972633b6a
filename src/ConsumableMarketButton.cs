/*
 * Market list button for one consumable. Awake creates the icon and hooks the click handler, and
 * each enable refreshes the title, sold-out overlay and icon animation. Update keeps the overlay
 * current. The consumable field must be assigned before the object is enabled, because OnEnable
 * reads it.
 */
using UnityEngine;

public class ConsumableMarketButton : MonoBehaviour 
{
	public SpriteText	title;
	public UIButton		button;
	public Transform	iconParent;
	public GameObject	soldout;
	
	public GameObject	_iconPrefab;
	public GameObject	_expandPrefab;
	
	[HideInInspector]
	public PackedSprite iconSprite;
	
	[HideInInspector]
	public ConsumableItem	consumable;

	void Awake()
	{
		GameObject icon = Instantiate (_iconPrefab, iconParent.position, Quaternion.identity) as GameObject;
		
		icon.transform.parent = iconParent;
		// Reset the scale after reparenting so the icon takes on the parent's scale.
		icon.transform.localScale = Vector3.one;
		
		iconSprite = icon.GetComponent<PackedSprite>();		
		
		button.SetValueChangedDelegate(ButtonPressed);
	}
	
	void OnEnable()
	{
		Initialize ();
	}
		
	public void Initialize()
	{
		title.Text = consumable.name;
		
		// Check for sold out and hide if so
		soldout.SetActive(!consumable.available || consumable.quantity >= consumable.capacity);
		
		// Play out consumable animation in the icon
		if (iconSprite.GetAnim (consumable.animName) != null) iconSprite.PlayAnim (consumable.animName);	
	}
	
	/// <summary>
	/// This is re-checked every frame so a change made elsewhere, such as quantity reaching
	/// capacity (5 of 5), shows the overlay without re-enabling the button.
	/// </summary>
	void Update()
	{
		// Check for sold out
		soldout.SetActive(!consumable.available || consumable.quantity >= consumable.capacity);	
	}

	void ButtonPressed( IUIObject obj )
	{
		LevelManager.Instance.PlayButtonPress();
		
		// Only one expand panel opens at a time, and unavailable items ignore the click. A full
		// but available consumable still opens the panel.
		if (ConsumableMarketExpand.Instance == null && consumable.available) 
		{					
			Vector3 lPos = MarketManager.Instance.transform.position;
			// Place the panel at the market's position but 110 lower on z, so z 0 becomes -110.
			lPos.z -= 110f;
			
			GameObject expand = Instantiate (_expandPrefab, lPos, Quaternion.identity) as GameObject;
			
			expand.transform.parent = MarketManager.Instance.transform;
			
			ConsumableMarketExpand marketExpand = expand.GetComponent<ConsumableMarketExpand>();
			marketExpand.consumable = consumable;
			marketExpand.Initialize();
		}
	}
}
