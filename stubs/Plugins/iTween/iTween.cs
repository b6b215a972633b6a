// A small replacement for the iTween plugin, written from the game's callers; not the vendor's code.
// Each tween is an iTween component on the object it changes, advanced in Update by Time.deltaTime.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only four ease types, unlike iTween, which offers many more, such as spring and bounce.
	/// </summary>
	public enum EaseType { linear, easeInOutQuad, easeInOutSine, easeOutExpo }

	static GameObject cameraFade;

	string type;
	Hashtable args;
	float time, startTime, elapsed;
	EaseType easeType;
	bool running, done;
	Material[] materials;
	Color[] colorsFrom, colorsTo;
	Vector3 rotationFrom, rotationTo;
	float valueFrom, valueTo;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for(int i = 0; i + 1 < args.Length; i += 2)
			hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void FadeTo(GameObject target, Hashtable args) { ColorTo(target, args); }

	public static void FadeFrom(GameObject target, Hashtable args) { ColorFrom(target, args); }

	public static void ColorTo(GameObject target, Hashtable args) { Launch(target, args, "color", EaseType.linear); }

	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", EaseType.easeOutExpo); }

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", EaseType.linear); }

	public static GameObject CameraFadeAdd()
	{
		if(cameraFade != null)
			return null;
		// A plain object with a renderer is faded here, unlike iTween, which draws the camera fade
		// as a full-screen GUITexture.
		cameraFade = new GameObject("iTween Camera Fade");
		Material material = new Material(Shader.Find("Unlit/Transparent"));
		material.mainTexture = new Texture2D(1, 1);
		material.color = new Color(0.5f, 0.5f, 0.5f, 0f);
		cameraFade.AddComponent<Renderer>().material = material;
		return cameraFade;
	}

	public static void CameraFadeTo(Hashtable args)
	{
		CameraFadeAdd();
		ColorTo(cameraFade, args);
	}

	public static void CameraFadeFrom(Hashtable args)
	{
		CameraFadeAdd();
		ColorFrom(cameraFade, args);
	}

	static void ColorFrom(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, args, "color", EaseType.linear);
		tween.colorsTo = new Color[tween.materials.Length];
		for(int i = 0; i < tween.materials.Length; i++)
		{
			tween.colorsTo[i] = tween.materials[i].color;
			tween.materials[i].color = tween.TargetColor(tween.colorsTo[i]);
		}
	}

	static iTween Launch(GameObject target, Hashtable args, string type, EaseType ease)
	{
		Hashtable clean = new Hashtable();
		foreach(DictionaryEntry entry in args)
		{
			object value = entry.Value;
			if(value is int) value = (float)(int)value;
			else if(value is double) value = (float)(double)value;
			clean[((string)entry.Key).ToLower()] = value;
		}
		iTween tween = target.AddComponent<iTween>();
		tween.type = type;
		tween.args = clean;
		tween.time = clean.Contains("time") ? (float)clean["time"] : 1f;
		tween.startTime = Time.time + (clean.Contains("delay") ? (float)clean["delay"] : 0f);
		tween.easeType = clean.Contains("easetype") ? (EaseType)clean["easetype"] : ease;
		if(type == "color")
		{
			List<Material> list = new List<Material>();
			CollectMaterials(target.transform, list);
			tween.materials = list.ToArray();
		}
		return tween;
	}

	static void CollectMaterials(Transform t, List<Material> list)
	{
		if(t.renderer != null)
			foreach(Material m in t.renderer.materials)
				if(m != null) list.Add(m);
		foreach(Transform child in t)
			CollectMaterials(child, list);
	}

	Color TargetColor(Color from)
	{
		Color c = args.Contains("color") ? (Color)args["color"] : from;
		object alpha = args["alpha"] ?? args["amount"];
		if(alpha != null) c.a = (float)alpha;
		return c;
	}

	void Update()
	{
		if(done || !running && (Time.time < startTime || !Begin()))
			return;
		elapsed += Time.deltaTime;
		float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(Ease(t));
		if(t >= 1f)
		{
			Dispose();
			if(args.Contains("oncomplete"))
				Receiver("oncompletetarget").SendMessage((string)args["oncomplete"], null, SendMessageOptions.DontRequireReceiver);
		}
	}

	bool Begin()
	{
		if(type != "value")
		{
			foreach(iTween other in GetComponentsInChildren<iTween>())
			{
				if(other == this || other.gameObject != gameObject || !other.running || other.done || other.type != type)
					continue;
				if(SameArgs(other.args))
				{
					Dispose();
					return false;
				}
				other.Dispose();
			}
		}
		running = true;
		if(type == "color")
		{
			colorsFrom = new Color[materials.Length];
			for(int i = 0; i < materials.Length; i++)
				colorsFrom[i] = materials[i].color;
			if(colorsTo == null)
			{
				colorsTo = new Color[materials.Length];
				for(int i = 0; i < materials.Length; i++)
					colorsTo[i] = TargetColor(colorsFrom[i]);
			}
		}
		else if(type == "rotate")
		{
			rotationFrom = transform.eulerAngles;
			Vector3 end = (Vector3)args["rotation"];
			rotationTo = new Vector3(rotationFrom.x + Mathf.DeltaAngle(rotationFrom.x, end.x),
				rotationFrom.y + Mathf.DeltaAngle(rotationFrom.y, end.y), rotationFrom.z + Mathf.DeltaAngle(rotationFrom.z, end.z));
		}
		else
		{
			valueFrom = (float)args["from"];
			valueTo = (float)args["to"];
		}
		return true;
	}

	bool SameArgs(Hashtable other)
	{
		if(other.Count != args.Count)
			return false;
		foreach(DictionaryEntry entry in args)
			if(!other.Contains(entry.Key) || !Equals(other[entry.Key], entry.Value))
				return false;
		return true;
	}

	float Ease(float t)
	{
		if(t >= 1f)
			return 1f;
		switch(easeType)
		{
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
		}
		return t;
	}

	void Apply(float e)
	{
		if(type == "color")
		{
			for(int i = 0; i < materials.Length; i++)
				materials[i].color = Color.Lerp(colorsFrom[i], colorsTo[i], e);
		}
		else if(type == "rotate")
			transform.eulerAngles = rotationFrom + (rotationTo - rotationFrom) * e;
		else if(args.Contains("onupdate"))
			Receiver("onupdatetarget").SendMessage((string)args["onupdate"], valueFrom + (valueTo - valueFrom) * e, SendMessageOptions.DontRequireReceiver);
	}

	GameObject Receiver(string key)
	{
		return args.Contains(key) ? (GameObject)args[key] : gameObject;
	}

	void Dispose()
	{
		done = true;
		Destroy(this);
	}
}
