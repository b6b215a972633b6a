/*
 * Destroys this object, or its root, after its animation has played through once. It can fade to
 * transparent first. Update has to see the clip playing at least once before it will act on the
 * clip having stopped.
 */
using UnityEngine;

public class DestroyWhenDone:MonoBehaviour {
	public bool destroyRoot = true;
	public float fadeTime;

	private bool didAnimate;
	private bool doFinish;

	private Animation myAnimation;

	void Start () {
		myAnimation = GetComponentInChildren<Animation>();
		// With WrapMode.Once the clip stops at its end, which is what the isPlaying check below
		// relies on.
		myAnimation.wrapMode = WrapMode.Once;
	}
	
	void Update () {
		if(myAnimation.isPlaying) {
			didAnimate = true;
		}
		
		if(myAnimation[myAnimation.clip.name].time >= 0) {
			doFinish = true;
		}
		
		if(didAnimate && doFinish && !myAnimation.isPlaying) {
			if(fadeTime > 0) {
				// Each renderer is switched to a transparent shader and an opaque mid-grey colour
				// so that the alpha fade is visible. The fade then calls DestroyIt on this object
				// when it completes.
				Shader sTransparent = Shader.Find("Transparent/Diffuse");
				Renderer[] rList = GetComponentsInChildren<Renderer>();
				
				foreach(Renderer child in rList) {
					child.material.shader = sTransparent;
					child.material.color = new Color(0.5f, 0.5f, 0.5f, 1);
				}
				
				iTween.FadeTo(gameObject, iTween.Hash(	"time", fadeTime,
														"alpha", 0,
														"onComplete", "DestroyIt",
														"onCompleteTarget", gameObject));
				// The fade starts once; the clip has to play again before another one does.
				didAnimate = false;
			} else {
				DestroyIt();
			}
		}
	}

	/// <summary>
	/// Destroy the chosen object(s).
	/// </summary>
	private void DestroyIt() {
		// With destroyRoot set, the whole hierarchy above this object goes, not just this object.
		if(destroyRoot) {
			Destroy(transform.root.gameObject);
		} else {
			Destroy(gameObject);
		}
	}
}
