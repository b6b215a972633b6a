/*
 * Every frame, centres an object and the SpriteText beside it as one group on the object's
 * starting position, so the pair stays centred as the text width changes. The object's size is
 * measured once, from its renderer bounds at Start.
 */
using UnityEngine;

public class ObjectTextOffset : MonoBehaviour {

	public Transform theObject;
	public Transform theText;
	
	public Vector3 offset;
	
	Vector3 thePos;
	Vector2 objectSize;
	SpriteText textSpriteText;
	
	// Use this for initialization
	void Start () {
		objectSize.x = theObject.gameObject.GetComponent<Renderer>().bounds.size.x;
		objectSize.y = theObject.gameObject.GetComponent<Renderer>().bounds.size.y;
		thePos = theObject.position;
		textSpriteText = theText.gameObject.GetComponent<SpriteText>();
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 newPos;
		
		float totalWidth = textSpriteText.TotalWidth + objectSize.x + offset.x;
		newPos = thePos;
		// Example: object width 1, text width 3, offset.x 0.5 give a total of 4.5. The object
		// centre goes to x0-1.75 and the text to x0-0.75, the object's right edge plus offset.x.
		newPos.x = newPos.x - (totalWidth/2) + objectSize.x/2;
		theObject.position = newPos;
		newPos.x = newPos.x + objectSize.x/2 + offset.x;
		theText.position = newPos;
	
	}
}
