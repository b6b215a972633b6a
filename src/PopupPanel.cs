/*
 * A two-button popup. DoPopup shows only the message object whose name equals key and opens the
 * panel. Either button closes it and reports LEFT or RIGHT to OnButtonPressed.
 */
using UnityEngine;

public class PopupPanel : MonoBehaviour {
	private static PopupPanel _instance;
	public static PopupPanel Instance { get { if(_instance == null) _instance = (PopupPanel)FindObjectOfType(typeof(PopupPanel)); return _instance; } }

	public enum PRESSED { LEFT, RIGHT }
	public delegate void ButtonPressedHandler(PRESSED pressed);
	public event ButtonPressedHandler OnButtonPressed;

	public GameObject panel;
	public GameObject[] messages;
	public UIButton leftButton;
	public UIButton rightButton;

	[HideInInspector] public bool isOpen;

	void Awake() {
		leftButton.SetValueChangedDelegate(ButtonPressed);
		rightButton.SetValueChangedDelegate(ButtonPressed);
		panel.SetActive(false);
	}

	public void DoPopup(string key) {
		foreach(GameObject message in messages) {
			message.SetActive(message.name == key);
		}
		panel.SetActive(true);
		isOpen = true;
	}

	public void Close() {
		panel.SetActive(false);
		isOpen = false;
		OnButtonPressed = null;
	}

	void ButtonPressed(IUIObject obj) {
		// The handler is read before Close clears the event, so subscribers fire at most once and
		// may open a new popup from the callback.
		ButtonPressedHandler handler = OnButtonPressed;
		Close();
		if(handler != null) {
			handler(obj.gameObject == rightButton.gameObject ? PRESSED.RIGHT : PRESSED.LEFT);
		}
	}
}
