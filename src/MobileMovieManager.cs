/*
 * Plays the pending full-screen movie, then clears the request so it does not play again. It loads
 * nextSceneName whether or not a movie was set.
 */
using UnityEngine;

public class MobileMovieManager : MonoBehaviour
{
	void Start ()
	{
		iTween.CameraFadeAdd ();

		if (GameManager.Instance.playMovieName != string.Empty) {
			
			if (GameManager.Instance.movieCancelOnInput) {
				Handheld.PlayFullScreenMovie(GameManager.Instance.playMovieName, Color.black, FullScreenMovieControlMode.CancelOnInput);				
			}
			else {
				Handheld.PlayFullScreenMovie(GameManager.Instance.playMovieName, Color.black, FullScreenMovieControlMode.Hidden);				
			}
			
			GameManager.Instance.movieCancelOnInput = false;
			// Clearing playMovieName makes LoadingManager take the loading-screen path next time.
			GameManager.Instance.playMovieName = string.Empty;
		}

		GameManager.Instance.LoadLevel(GameManager.Instance.nextSceneName);
	}
}
