// A small replacement for EZ GUI's EZScreenPlacement, written from the game's callers; not the vendor's code.
// Keeps the object at screenPos (pixels from the bottom-left, z = distance) in front of renderCamera.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
	public Camera renderCamera;
	public Vector3 screenPos;

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { renderCamera = value; PositionOnScreen(); }
	}

	void Start()
	{
		if(renderCamera != null)
			PositionOnScreen();
	}

	public void PositionOnScreen()
	{
		transform.position = renderCamera.ScreenToWorldPoint(screenPos);
	}
}
