// A small replacement for the Play Game Services plugin, written from the game's callers; not the vendor's code.
// A sign-in stand-in: authenticate signs in, attemptSilentAuthentication finds no account; while signed in,
// revealed and unlocked achievement ids are recorded, as the service would keep them.
using System.Collections.Generic;
using UnityEngine;

public static class PlayGameServices
{
	public static bool signedIn;
	public static readonly List<string> revealedAchievements = new List<string>();
	public static readonly List<string> unlockedAchievements = new List<string>();

	public static void attemptSilentAuthentication()
	{
		Debug.Log("PlayGameServices: silent sign-in found no account");
	}

	public static void authenticate()
	{
		signedIn = true;
	}

	public static bool isSignedIn()
	{
		return signedIn;
	}

	public static void showAchievements()
	{
		Debug.Log("PlayGameServices achievements: unlocked [" + string.Join(", ", unlockedAchievements.ToArray()) +
			"], revealed [" + string.Join(", ", revealedAchievements.ToArray()) + "]");
	}

	public static void revealAchievement(string achievementId)
	{
		if(signedIn && !revealedAchievements.Contains(achievementId))
			revealedAchievements.Add(achievementId);
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification = true)
	{
		if(!signedIn || unlockedAchievements.Contains(achievementId))
			return;
		unlockedAchievements.Add(achievementId);
		if(showsCompletionNotification)
			Debug.Log("PlayGameServices: achievement unlocked " + achievementId);
	}
}
