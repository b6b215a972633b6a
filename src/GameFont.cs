/*
 * Serializable per-language bundle of font, GUI skins and a word-splitting flag.
 */
using UnityEngine;

[System.Serializable]
public class GameFont
{
	public SystemLanguage language;
	public Font font;
	public GUISkin skin;
	public GUISkin skinMovie;
	public bool splitWords;
}
