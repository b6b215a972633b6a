// A small replacement for EZ GUI's controls (IUIObject, the value-changed delegate, UIButton, UIButton3D),
// written from the game's callers; not the vendor's code. There is no touch input: the host calls Press().
using UnityEngine;

public interface IUIObject
{
	GameObject gameObject { get; }
}

public delegate void EZValueChangedDelegate(IUIObject obj);

public class ControlBase : MonoBehaviour, IUIObject
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";

	EZValueChangedDelegate changeDelegate;
	CONTROL_STATE state;

	public CONTROL_STATE controlState { get { return state; } }

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	public void SetControlState(CONTROL_STATE s)
	{
		state = s;
	}

	// A tap on the control: true when it got through (active, not DISABLED, input not blocked).
	public bool Press()
	{
		if(!gameObject.activeInHierarchy || state == CONTROL_STATE.DISABLED || UIManager.instance.blockInput)
			return false;
		if(scriptWithMethodToInvoke != null && methodToInvoke != "")
			scriptWithMethodToInvoke.SendMessage(methodToInvoke, this, SendMessageOptions.DontRequireReceiver);
		if(changeDelegate != null)
			changeDelegate(this);
		return true;
	}
}

public class UIButton : ControlBase
{
}

public class UIButton3D : ControlBase
{
}
