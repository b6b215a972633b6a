// Part of the engine stand-in: audio (AudioSource, AudioClip, AudioListener).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		bool playing;
		float time, lastRealtime;

		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			playing = clip != null;
			time = 0f;
			lastRealtime = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			playing = false;
			time = 0f;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = (AudioSource)go.AddComponent(typeof(AudioSource));
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Destroy(go, clip.length * Mathf.Max(Time.timeScale, 0.01f));
		}

		/// <summary>
		/// No sound is produced: the play position advances by real time multiplied by pitch, and
		/// isPlaying turns false once a non-looping clip's length has passed.
		/// </summary>
		internal override void EngineUpdate()
		{
			float now = Time.realtimeSinceStartup;
			if(!playing) { lastRealtime = now; return; }
			time += (now - lastRealtime) * pitch;
			lastRealtime = now;
			if(clip == null) playing = false;
			else if(time >= clip.length)
			{
				if(!loop) Stop();
				else if(clip.length > 0f) time %= clip.length;
			}
		}
	}
}
