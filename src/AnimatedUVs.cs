/*
 * Scrolls one texture offset each frame by rate times deltaTime and wraps it with modulo. It
 * writes to the shared material, so every renderer using that material scrolls.
 */
using UnityEngine;

public class AnimatedUVs : MonoBehaviour {
	public int materialIndex	=	0;
	public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f );
	public string textureName = "_MainTex";

	Vector2 uvOffset			= Vector2.zero;
	
	void LateUpdate()
	{
		uvOffset += (this.uvAnimationRate * Time.deltaTime);
		uvOffset.x %= 1;
		uvOffset.y %= 1;
		if(this.renderer.enabled)
		{
			this.renderer.sharedMaterials[materialIndex].SetTextureOffset( textureName, uvOffset);
		}
	}
}
