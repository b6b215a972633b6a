/*
 * Fills a scroll list with one entry per chest that is both artwork and owned, then shows that
 * list and blocks player input while something is inside the trigger. Leaving the trigger or
 * pressing the exit button hides the list and restores input and the GUI. The triggered flag keeps
 * repeated enters or exits from toggling twice.
 */
using UnityEngine;

public class ArtworkManager : MonoBehaviour {
	public GameObject _GUI;
	public UIButton buttonExit;
	public GameObject textEmpty;
	public GameObject artScrollList;
	public GameObject _artPrefab;
	bool triggered;
	GameManager gameManager;
	
	void Start () {
		// Stays true when no chest qualifies or no item gets created, which shows the empty-text
		// object.
		bool empty = true;
		gameManager = GameManager.Instance;
		for (int i=0;i<gameManager.chests.Length;i++) {
			if (gameManager.chests[i].artwork && gameManager.chests[i].owned) {
				UIScrollList scrollList = artScrollList.GetComponentInChildren(typeof(UIScrollList)) as UIScrollList;
				UIListItemContainer item = scrollList.CreateItem(_artPrefab) as UIListItemContainer;
				if (item!=null) {
					empty = false;
					item.gameObject.SetActive(true);
					Artwork art = item.GetComponent<Artwork>();
					
					// Each entry gets its own material, so each can show its own texture, loaded
					// from Resources under the chest's name.
					art.artImage.renderer.material = new Material(Shader.Find("Mobile/Diffuse"));
					art.artImage.renderer.material.mainTexture = (Texture2D)Resources.Load(gameManager.chests[i].name, typeof(Texture2D));
					
					art.artImage.renderer.material.SetTextureOffset("_MainTex", new Vector2(-1,-1));
					art.artName.Text = gameManager.chests[i].name;
					// Numbers count among all chests rather than only the owned ones, e.g. the
					// third chest of ten reads "3 of 10".
					art.artNumber.Text = (i+1).ToString() + " of " + gameManager.chests.Length.ToString();
				}
			}
		}
		textEmpty.SetActive(empty);
		artScrollList.SetActive(false);
		
		buttonExit.SetValueChangedDelegate(ExitPressed);
	}
	
	void OnTriggerEnter(Collider other) {
		if (!triggered) {
			triggered = true;
			
			artScrollList.SetActive(true);
			LevelManager.Instance.disableInput = true;
			_GUI.SetActive(false);
		}
	}
	void OnTriggerExit(Collider other) {
		if (triggered) {
			triggered = false;
			
			artScrollList.SetActive(false);
			LevelManager.Instance.disableInput = false;
			_GUI.SetActive(true);
		}
	}
	void ExitPressed(IUIObject obj) {
		triggered = false;
		
		artScrollList.SetActive(false);
		LevelManager.Instance.disableInput = false;
		_GUI.SetActive(true);
	}
}
