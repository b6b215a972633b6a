/*
 * Scrolls textures on the listed materials each frame, adding rate times frame time to each offset
 * and writing it to the named texture property.
 */
using UnityEngine;

[System.Serializable]
public class AnimateUV {
	public Material material;
	public string textureName;
	public Vector2 uvAnimationRate;
	[HideInInspector]
	public Vector2 uvOffset = Vector2.zero;
}

public class AnimatedUVManager : MonoBehaviour {

	public AnimateUV[] animatedUVs;
		
	void LateUpdate() {
		foreach (AnimateUV animUv in animatedUVs) {
			animUv.uvOffset += (animUv.uvAnimationRate * Time.deltaTime);
			// Modulo keeps the offset below one in size but keeps its sign, e.g. -1.3 becomes
			// -0.3.
			animUv.uvOffset.x %= 1.0f;
			animUv.uvOffset.y %= 1.0f;
			animUv.material.SetTextureOffset(animUv.textureName, animUv.uvOffset);
		}
	}
}
