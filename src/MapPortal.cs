/*
 * Sets up a world-map portal from the level entry looked up by the object's name. Unlocked levels
 * show the glow and hide the lock. Locked or unknown levels lose their UIButton3D, hide the glow
 * and, if hideIfLocked, the whole object.
 */
using UnityEngine;

public class MapPortal : MonoBehaviour {

	public bool hideIfLocked;
	public GameObject lockObj;
	public GameObject glowObj;
	public Color completedColor2 = Color.red;
	
	Material myMaterial;
	
	void Start () 
	{
		LevelItem level = GameManager.Instance.GetLevelItem(gameObject.name);
		
		if(level != null && level.unlocked)
		{
			glowObj.SetActive(true);
			lockObj.SetActive(false);
			
			if(level.completed)
			{
				Renderer[] cols = glowObj.GetComponentsInChildren<Renderer>();
				// One copy of the first renderer's material, tinted with completedColor2, is
				// shared by every glow renderer.
				myMaterial = new Material(cols[0].material);
				myMaterial.color = completedColor2;
				
				foreach(Renderer col in cols)
				{
					col.material = myMaterial;
				}
			}
		}
		else
		{
			Destroy(gameObject.GetComponent<UIButton3D>());
			gameObject.SetActive(!hideIfLocked);
			glowObj.SetActive(false);
		}
	}
}
