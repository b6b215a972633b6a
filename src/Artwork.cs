/*
 * Holds the image renderer and the name and number labels for one artwork list entry.
 */
using UnityEngine;

public class Artwork : MonoBehaviour {
	public Renderer artImage;
	public SpriteText artName;
	public SpriteText artNumber;
}
