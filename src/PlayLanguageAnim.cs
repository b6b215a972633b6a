/*
 * Plays the PackedSprite animation named after the current language, if the sprite has one.
 */
using UnityEngine;

public class PlayLanguageAnim : MonoBehaviour {

	// Use this for initialization
	void Start () {
		PackedSprite packedsprite = GetComponent<PackedSprite>();
		
		if(packedsprite.GetAnim(GameManager.Instance.currentLanguageName) != null)
		{
			packedsprite.PlayAnim(GameManager.Instance.currentLanguageName);
		}
	}
}
