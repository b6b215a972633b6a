// A plain stand-in for the CharacterShadow shadow-map effect, written from the game's callers; not the
// vendor's code. Nothing is rendered; it counts the shadow passes its camera helper forwards.
using UnityEngine;

public class CharacterShadow : MonoBehaviour
{
	public int shadowPasses;
	bool rendering;

	public void OnPreCull()
	{
		rendering = true;
	}

	public void OnPostRender()
	{
		if(rendering)
			shadowPasses++;
		rendering = false;
	}
}
