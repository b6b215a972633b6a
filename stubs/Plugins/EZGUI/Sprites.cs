// A small replacement for EZ GUI / SpriteManager 2 sprites (SpriteText, PackedSprite, UVAnimation, UIProgressBar),
// written from the game's callers; not the vendor's code. They hold their state; nothing is drawn.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string text = "";
	public float characterSize = 1f;

	public string Text
	{
		get { return text; }
		set { text = value; }
	}

	// Laid out monospaced: each character is characterSize wide; the widest line counts.
	public float TotalWidth
	{
		get
		{
			int widest = 0;
			foreach(string line in text.Split('\n'))
				widest = Mathf.Max(widest, line.Length);
			return widest * characterSize;
		}
	}
}

[System.Serializable]
public class UVAnimation
{
	public string name;
	public int frameCount = 1;
	public float framerate = 15f;
	// 0 plays once, -1 loops for ever, n plays n more times.
	public int loopCycles;
}

public class PackedSprite : MonoBehaviour
{
	public UVAnimation[] animations = new UVAnimation[0];

	UVAnimation curAnim;
	int curFrame, loopsDone;
	float frameTime;
	bool animating;

	public UVAnimation GetAnim(string name)
	{
		foreach(UVAnimation anim in animations)
			if(anim.name == name)
				return anim;
		return null;
	}

	public UVAnimation GetCurAnim() { return curAnim; }

	public int GetCurFrame() { return curFrame; }

	public bool IsAnimating() { return animating; }

	public void PlayAnim(string name)
	{
		UVAnimation anim = GetAnim(name);
		if(anim != null)
			Play(anim, 0);
	}

	public void PlayAnim(int index) { PlayAnim(index, 0); }

	public void PlayAnim(int index, int frame)
	{
		if(index >= 0 && index < animations.Length)
			Play(animations[index], frame);
	}

	public void SetCurFrame(int index) { curFrame = index; }

	public void PauseAnim() { animating = false; }

	void Play(UVAnimation anim, int frame)
	{
		curAnim = anim;
		curFrame = frame;
		frameTime = 0f;
		loopsDone = 0;
		animating = true;
	}

	void Update()
	{
		if(!animating)
			return;
		frameTime += Time.deltaTime;
		float step = 1f / curAnim.framerate;
		while(animating && frameTime >= step)
		{
			frameTime -= step;
			if(curFrame + 1 < curAnim.frameCount)
				curFrame++;
			else if(curAnim.loopCycles < 0 || loopsDone < curAnim.loopCycles)
			{
				loopsDone++;
				curFrame = 0;
			}
			else
				animating = false;
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	public Color color = Color.white;
	float value;

	public float Value
	{
		get { return value; }
		set { this.value = Mathf.Clamp01(value); }
	}

	public Color Color { get { return color; } }

	public void SetColor(Color c)
	{
		color = c;
	}
}
