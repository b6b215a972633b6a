// A small replacement for EZ GUI's UIManager, written from the game's callers; not the vendor's code.
// Holds blockInput: while it is true, ControlBase.Press is ignored. Made on first use if the scene has none.
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager s_Instance;

	public bool blockInput;

	public static UIManager instance
	{
		get
		{
			if(s_Instance == null) s_Instance = (UIManager)FindObjectOfType(typeof(UIManager));
			if(s_Instance == null) s_Instance = new GameObject("UIManager").AddComponent<UIManager>();
			return s_Instance;
		}
	}
}
