/*
 * In Start, gives pause-menu button i the GameManager's weapon or consumable i and then
 * initializes it. Each item array needs at least as many entries as it has buttons.
 */
using UnityEngine;

public class PauseManager : MonoBehaviour {
	private static PauseManager _instance;
	public static PauseManager Instance { get { if(_instance == null) _instance = (PauseManager)FindObjectOfType(typeof(PauseManager)); return _instance; } }

	public WeaponButton[] weaponButtons;
	public ConsumableButton[] consumableButtons;

	void Start() {
		for(int i = 0; i < weaponButtons.Length; i++) {
			weaponButtons[i].weapon = GameManager.Instance.weapons[i];
			weaponButtons[i].Initialize();
		}
		for(int i = 0; i < consumableButtons.Length; i++) {
			consumableButtons[i].consumable = GameManager.Instance.consumables[i];
			consumableButtons[i].Initialize();
		}
	}
}
