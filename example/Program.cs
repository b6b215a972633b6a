using System;
using System.IO;
using UnityEngine;

// The start: boots the game on the engine stand-in, loads a level with a lock and an enemy, walks the hero with the
// joystick to the lock holding its key, lets the enemy come for him, and saves.
public static class Program
{
	public static void Main()
	{
		GameManager gm = Scenes.Boot();
		Console.WriteLine("defaults written: " + File.Exists(Path.Combine(Application.persistentDataPath, "defaults.txt")));
		Lock door = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			GameObject lockObject = new GameObject("Lock");
			lockObject.transform.position = new Vector3(0f, 0f, 6f);
			lockObject.AddComponent<BoxCollider>().isTrigger = true;
			Animation anim = lockObject.AddComponent<Animation>();
			anim.AddClip(Scenes.Clip("open", 0.5f), "open");
			anim.clip = anim["open"].clip;
			door = lockObject.AddComponent<Lock>();
			door.sfxOpen = new AudioClip[0];
			Scenes.Enemy("Ghoul", new Vector3(3f, 0f, 16f));
		});
		Transform hero = lm.playerTransform;
		Console.WriteLine("level " + Application.loadedLevelName + ", hero " + hero.name + " at " + hero.position);

		hero.SendMessage("OnCollectGateKey", 0f, SendMessageOptions.DontRequireReceiver);
		Console.WriteLine("key owned: " + lm.currentLevel.keyLocks[0].owned + ", lock needs " + lm.currentLevel.keyLocks[0].required);

		// A touch above the stick's anchor pushes it forward.
		Input.SetTouches(new Touch(0, new Vector2(416f, 352f), TouchPhase.Moved));
		for (int second = 1; second <= 3; second++)
		{
			EngineHost.Step(50);
			Console.WriteLine("t=" + second + "s hero at " + hero.position);
		}
		Input.SetTouches();
		EngineHost.Step(200);
		Console.WriteLine("lock open: " + (lm.currentLevel.keyLocks[0].required == 0) + ", lock gone: " + (door == null));

		EnemyBase ghoul = (EnemyBase)UnityEngine.Object.FindObjectOfType(typeof(EnemyBase));
		Console.WriteLine("the ghoul came from (3.0, 0.0, 16.0) to " + ghoul.transform.position);

		gm.SaveGame();
		Console.WriteLine("save written: " + File.Exists(Path.Combine(Application.persistentDataPath, "savegame.txt")));
		if (EngineHost.Exceptions.Count > 0)
			Console.WriteLine(EngineHost.Exceptions.Count + " exceptions, the first: " + EngineHost.Exceptions[0]);
	}
}
