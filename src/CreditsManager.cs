/*
 * Runs the credits scene. It loads the credits text from Resources into a text mesh, starts
 * looping music, and scrolls the camera down until timestop runs out. When time reaches zero, it
 * fades the music and the camera over four seconds and then loads the configured level.
 */
using UnityEngine;

public class CreditsManager : MonoBehaviour {
	public AudioClip music;
	AudioSource musicPtr;
	public string level;
	public TextMesh textMesh;
	public Transform cameraTransform;
	public float musicVolume = 0.4f;
	public int speed = 1;
	public float time = 25;
	public float timestop = 20;
	public bool move = true;
	public string textFile = "Credits";

	void Start () {
		TextAsset creditsFile = (TextAsset) Resources.Load(textFile, typeof(TextAsset));
		textMesh.text = creditsFile.text;
		musicPtr = AudioManager.Instance.PlaySnd(music, true, musicVolume);
	}
	
	void Update () {
		if(move) 
			cameraTransform.Translate (Vector3.down * Time.deltaTime * speed);

		if (timestop>0)
			timestop-=Time.deltaTime;
		else
			move = false;

		if (time>0) {
			time-=Time.deltaTime;
			if (time<=0) {
				// The tween drives FadeMusic from 0.5 down to 0, whatever musicVolume was.
				iTween.ValueTo(gameObject, iTween.Hash("time", 4.0f, "from", 0.5f, "to", 0, "onupdate", "FadeMusic"));
				iTween.CameraFadeTo(iTween.Hash("time", 4, "amount", 0.75f, "onComplete", "FadeDone", "onCompleteTarget", gameObject));
			}
		}
	}
	
	void FadeMusic(float volume) {
		if (musicPtr!=null)
			musicPtr.volume = volume;
	}
	
	void FadeDone() {
		Application.LoadLevel(level);
	}
}
