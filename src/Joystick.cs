/*
 * Turns touches into a two-axis virtual stick each frame, read through axisX, axisY, Tapped and
 * DoubleTapped. A touch counts only when its world x has the same sign as the spawn point's x, so
 * one stick on each half of the screen can share the input. In normal mode the knob is clamped to
 * innerRadius around anchorPos and the axis grows past a dead zone. In trackball mode the axis is
 * how far the knob moved this frame. When no qualifying touch holds it, the knob returns to
 * spawnPos and the base is hidden.
 */
using UnityEngine;

public class Joystick : MonoBehaviour
{
	public Camera guiCamera;
	public bool trackball = false;
	public float deadRadius;
	public float innerRadius;
	public float outerRadius;
	public bool stationary = true;
	public float ratioX = 1f;
	public float ratioY = 1f;
	
	public bool tapped = false;
	public float axisX = 0f;
	public float axisY = 0f;
	public bool touching = false;
	public int tapCount = 0;
	public float tapTimeWindow;
	public float tapTimeDelta = 0.3f;
	
	public GameObject joystickBase;
	public Vector3 spawnPos;
	public Vector3 anchorPos;
	public Vector2 touchPos;
	
	private Transform myTransform;
	private bool initialized = false;
	private bool deactivate = false;
	private LevelManager levelManager;
	
	void Start()
	{
		levelManager = LevelManager.Instance;
		myTransform = transform;
	}
	
	public bool Tapped()
	{
		return tapped;
	}
	
	public bool DoubleTapped()
	{
		return tapped && tapCount == 2;
	}
	
	void Update() 
    {
		if(!initialized)
		{
			// The spawn point is taken once, on the first Update, and anchorPos starts there; a
			// stick spawned at exactly x = 0 never matches the side test below.
			initialized = true;
			spawnPos.x = myTransform.position.x;
			spawnPos.y = myTransform.position.y;
			anchorPos = spawnPos;
		}
		
		// tapped lasts a single frame. When tapTimeWindow has run out, tapCount returns to zero,
		// so the next touch-down starts a new sequence.
		tapped = false;
		if(tapTimeWindow > 0f)
		{
			tapTimeWindow -= Time.deltaTime;
		}
		else
		{
			tapCount = 0;
		}
		
		if(trackball)
		{
			// A trackball axis is movement within this frame, so it reads zero unless a touch
			// moves the knob below.
			axisX = 0f;
			axisY = 0f;
		}
		
		// Assume nothing holds the stick; any touch that qualifies below clears this before the
		// checks after the loop.
		deactivate = true;
		
		int touchCount = Input.touchCount;
		if(levelManager.disableInput)
		{
			touchCount = 0;
		}

		for(int i = 0; i < touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			Vector3 point = this.guiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 0f));
			touchPos.x = point.x;
			touchPos.y = point.y;

			// Side test by sign of world x. With several touches on the same side, each one moves
			// the knob in turn, so the last one in Input order sets the axis.
			if((spawnPos.x < 0f && touchPos.x < 0f) || (spawnPos.x > 0f && touchPos.x > 0f))
			{	
				if(!stationary)
				{
					deactivate = false;
					
					// A floating stick re-anchors on first contact: the knob and base jump to the
					// touch, which becomes the new centre.
					if(!touching)
					{
						Vector3 delta = myTransform.position;
						delta.x = touchPos.x - delta.x;
						delta.y = touchPos.y - delta.y;
						delta.z = 0f;
						myTransform.Translate(delta);
						anchorPos = touchPos;
						joystickBase.transform.position = anchorPos;
						joystickBase.SetActive(true);
					}
				}
				else
				{
					joystickBase.SetActive(true);
				}
				
				// Non-trackball touches must fall inside a square of half-size outerRadius around
				// the anchor, checked on each axis separately.
				if(trackball || (Mathf.Abs(touchPos.x - anchorPos.x) <= outerRadius && Mathf.Abs(touchPos.y - anchorPos.y) <= outerRadius))
				{
					if(!trackball)
					{
						Vector2 anchorDir = anchorPos;
						anchorDir.x = touchPos.x - anchorDir.x;
						anchorDir.y = touchPos.y - anchorDir.y;
						// Clamp to innerRadius. Example: anchor (0,0), innerRadius 1, touch (3,4)
						// gives magnitude 5, normalised to (0.6,0.8), so the knob sits at
						// (0.6,0.8).
						if(anchorDir.magnitude > innerRadius)
						{
							anchorDir.Normalize();
							touchPos = anchorDir * innerRadius;
							touchPos.x += anchorPos.x;
							touchPos.y += anchorPos.y;
						}
					}
					
					Vector3 delta = myTransform.position;
					delta.x = touchPos.x - delta.x;
					delta.y = touchPos.y - delta.y;
					delta.z = 0f;
					myTransform.Translate(delta);
					
					if(trackball)
					{
						axisX = delta.x * ratioX;
						axisY = delta.y * ratioY;
					}
					else
					{
						// Dead-zone scaling. Example: deadRadius 0.2, innerRadius 1, ratioX 1 and
						// an x offset of 0.6 give (0.6-0.2)/0.8 = 0.5; at the clamp the axis
						// reaches ratioX, and negative offsets mirror this.
						if(Mathf.Abs(touchPos.x - anchorPos.x) <= deadRadius)
						{
							axisX = 0f;
						}
						else if(touchPos.x >= anchorPos.x)
						{
							axisX = ((touchPos.x - anchorPos.x) - deadRadius) / (innerRadius - deadRadius) * ratioX;
						}
						else
						{
							axisX = ((touchPos.x - anchorPos.x) + deadRadius) / (innerRadius - deadRadius) * ratioX;
						}
						
						if(Mathf.Abs(touchPos.y - anchorPos.y) <= deadRadius)
						{
							axisY = 0f;
						}
						else if(touchPos.y >= anchorPos.y)
						{
							axisY = ((touchPos.y - anchorPos.y) - deadRadius) / (innerRadius - deadRadius) * ratioY;
						}
						else
						{
							axisY = ((touchPos.y - anchorPos.y) + deadRadius) / (innerRadius - deadRadius) * ratioY;
						}
					}
					
					// Only a touch-down counts as a tap. The first opens a window of tapTimeDelta
					// seconds, and each further touch-down inside it raises tapCount, so a second
					// one makes DoubleTapped true for that frame.
					if(!touching)
					{
						tapped = true;
						
						if(tapTimeWindow > 0f)
						{
							tapCount += 1;
						}
						else
						{
							tapCount = 1;
							tapTimeWindow = tapTimeDelta;
						}
					}
					
					touching = true;
					deactivate = false;
				}
			}
		}
		
		// No touches, including when input is disabled, zeroes the axis and hides the base even if
		// the knob was not released.
		if(touchCount == 0 || deactivate)
		{			
			axisX = 0f;
			axisY = 0f;
			touching = false;

			joystickBase.SetActive(false);
		}
		
		if(deactivate)
		{
			// Translate by the difference, so the knob lands back on spawnPos in x and y while z
			// is left as it is.
			Vector3 delta = myTransform.position;
			delta.x = spawnPos.x - delta.x;
			delta.y = spawnPos.y - delta.y;
			delta.z = 0f;
			myTransform.Translate(delta);
			axisX = 0f;
			axisY = 0f;
			touching = false;
			deactivate = false;
		}
	}
}
