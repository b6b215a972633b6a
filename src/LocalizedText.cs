/*
 * Sets a TextMesh's text, font, material and character size for the current game language, and
 * moves the object from its starting position by that language's offset. The first entry matching
 * the language wins. With no match, or no TextMesh on the field or the object, the text stays as
 * authored. The material comes from the current font, so the glyph texture matches the new font.
 */
using UnityEngine;

public class LocalizedText : MonoBehaviour
{
	bool initialized = false;
	Vector3 spawnPos;
	
	[System.Serializable]
	public class LocalizedTextItem
	{
		public SystemLanguage language;
		public float characterSize;
		public Vector3 offset;
		public string text;
	}
	
	public TextMesh textMesh;
	public LocalizedTextItem[] languages;
	
	void Start()
	{
		if(!initialized)
		{
			initialized = true;
			spawnPos = transform.position;
		}
		
		SystemLanguage currentLang = GameManager.Instance.currentLanguage;
		
		if(textMesh == null)
		{
			textMesh = this.GetComponent<TextMesh>();
		}
		
		if(textMesh != null)
		{
			foreach(LocalizedTextItem text in languages)
			{
				if(text.language == currentLang)
				{
					textMesh.text = text.text;
					textMesh.font = GameManager.Instance.currentFont.font;
					textMesh.renderer.material = textMesh.font.material;
					textMesh.characterSize = text.characterSize;
					transform.position = spawnPos + text.offset;
					break;
				}
			}
		}
	}
}
