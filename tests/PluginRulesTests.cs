using UnityEngine;
using Xunit;

// The iTween rules the game's fades rest on.
public class PluginRulesTests
{
	public class Listener : MonoBehaviour
	{
		public int done;
		void Done() { done++; }
	}

	[Fact]
	public void ITween_OnCompleteReachesItsTargetAndADuplicateFadeIsDropped()
	{
		EngineHost.Reset();
		GameObject sign = new GameObject("Sign");
		Material material = new Material(Shader.Find("Transparent/Diffuse"));
		material.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		sign.AddComponent<Renderer>().material = material;
		Listener target = new GameObject("Target").AddComponent<Listener>();
		// Started every frame, as DestroyWhenDone does: the first fade runs on, the others are dropped.
		for(int frame = 0; frame < 25; frame++)
		{
			iTween.FadeTo(sign, iTween.Hash("time", 1, "alpha", 0, "onComplete", "Done", "onCompleteTarget", target.gameObject));
			EngineHost.Step();
		}
		Assert.InRange(sign.renderer.material.color.a, 0.45f, 0.55f);
		EngineHost.Step(26);
		Assert.Equal(1, target.done);
		Assert.Equal(0f, sign.renderer.material.color.a);
		Assert.True(sign.GetComponent<iTween>() == null);

		// A camera fade runs without CameraFadeAdd.
		iTween.CameraFadeTo(iTween.Hash("time", 0.5, "amount", 1, "oncomplete", "Done", "oncompletetarget", target.gameObject));
		EngineHost.Step(30);
		Assert.Equal(2, target.done);
		Assert.Equal(1f, GameObject.Find("iTween Camera Fade").renderer.material.color.a);
		Assert.Empty(EngineHost.Exceptions);
	}
}
