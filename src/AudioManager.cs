/*
 * Plays sound effects and sets the master volume for the scene. Instance finds the scene's
 * AudioManager the first time it is read and caches it. OnEnable picks a camera and applies
 * globalVolume to AudioListener.volume. Every PlaySnd overload calls the five-argument form, which
 * creates a GameObject with an AudioSource, attaches it to a transform or the camera, plays the
 * clip, and removes the object when the clip ends unless it loops. Enable(false) makes PlaySnd
 * return null and create nothing.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
   
	public Camera myCamera;
	private Transform cameraTransform;
	/// <summary>
	/// Written straight to AudioListener.volume, so it is the master volume for everything the
	/// listener hears, expected to lie between 0 and 1.
	/// </summary>
	public float globalVolume = 0.5f;

	/// <summary>
	/// When false, PlaySnd returns null without playing. OnEnable sets this back to true.
	/// </summary>
	private bool enable = true;
	
	public AudioManager() { }

	private static AudioManager instance = null;
	
	/// <summary>
	/// While no instance is cached, FindObjectOfType searches the scene again. The result is null
	/// if there is no AudioManager.
	/// </summary>
	public static AudioManager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
			}
			return instance;
		}
	}
	
	/// <summary>
	/// Uses Camera.main when no camera is assigned. The cached transform is where sounds go when
	/// PlaySnd gets no parent.
	/// </summary>
	void OnEnable() {	
				
		if (myCamera == null) {
			myCamera = Camera.main;
		}
		
		enable = true;
				
		AudioListener.volume = globalVolume;
		
		cameraTransform = myCamera.transform;
		
	}
	
	public void Enable(bool value) {
		enable = value;
	}
	
	/// <summary>
	/// Clamps the value before applying it: 1.3 becomes 1.0 and -0.2 becomes 0.0.
	/// </summary>
	public void SetVolume(float value) {
		if (value < 0.0f) {
			value = 0.0f;
		} else if (value > 1.0f) {
			value = 1.0f;
		}

		globalVolume = value;

		AudioListener.volume = globalVolume;
	}

	/// <summary>
	/// Clamps only the upper end: 0.9 + 0.25 = 1.15 is stored as 1.
	/// </summary>
	public void IncVolume(float value) {;
		globalVolume += value;
		
		if (globalVolume > 1) {
			globalVolume = 1;
		}
		
		AudioListener.volume = globalVolume;
	}
	
	/// <summary>
	/// Clamps only the lower end: 0.1 - 0.25 is stored as 0.
	/// </summary>
	public void DecVolume(float value) {;
		globalVolume -= value;
		
		if (globalVolume < 0) {
			globalVolume = 0;
		}
		
		AudioListener.volume = globalVolume;
	}
	
	public AudioSource PlaySnd(AudioClip clip) {
		return PlaySnd(clip, null, false);
	}
	
	public AudioSource PlaySnd(AudioClip clip, float volume) {
		return PlaySnd(clip, null, false, volume, 1.0f);	
	}

	public AudioSource PlaySnd(AudioClip clip, bool loop) {
		return PlaySnd(clip, null, loop);	
	}
	
	public AudioSource PlaySnd(AudioClip clip, bool loop, float volume) {
		return PlaySnd(clip, null, loop, volume, 1.0f);	
	}
	
	
	public AudioSource PlaySnd(AudioClip clip, Transform parent) {
		return PlaySnd(clip, parent, false);
	}
	
	public AudioSource PlaySnd(AudioClip clip, Transform parent, bool loop) {
		return PlaySnd(clip, parent, loop, 1.0f, 1.0f);
	}
	
	public AudioSource PlaySnd(AudioClip clip, Transform parent, bool loop, float volume, float pitch) {
		
		if (!enable) {
			return null;
		}
				
		GameObject go = new GameObject("Audio: " + clip.name);
		
		// Finds the camera again if its transform is missing, for example when this runs before
		// OnEnable.
		if(cameraTransform == null) {
			if(myCamera != null) {
				cameraTransform = myCamera.transform;
			} else {
				cameraTransform = Camera.main.transform;
			}
		} 
		
		if (parent == null) {
			parent = cameraTransform;
		}
		
    	// The position is copied before parenting, so the sound starts exactly at the parent's
    	// origin and then moves with it.
    	go.transform.position = parent.position;
		go.transform.parent = parent;
 
		AudioSource source = go.AddComponent<AudioSource>();
		
		source.clip = clip;
		source.volume = volume; 
		source.pitch = pitch;
		source.loop = loop;
		
		source.Play();
		
		// A one-shot sound object is destroyed after clip.length seconds. A looping source stays
		// until the caller or its parent destroys it.
		if(!loop) {
			Destroy(go, clip.length);
		}
				
		return source;
	}
}
