using UnityEngine;

/// <summary>
/// Runs the flying level's track. flightTime counts down to the end block; frequencyPeriod is the
/// stage of the level's frequency tables, moving on level.frequencyPeriods times over the flight.
/// </summary>
public class FlyingLevelManager : MonoBehaviour {
	private static FlyingLevelManager _instance;
	public static FlyingLevelManager Instance { get { if(_instance == null) _instance = (FlyingLevelManager)FindObjectOfType(typeof(FlyingLevelManager)); return _instance; } }

	public FlyingLevel level;
	public NavigationBlock startBlock;
	public GameObject endBlock;
	public float flightTime = 300.0f;
	public int visibleDepth = 4;
	public int retainDepth = 1;
	public int straightStartMin = 3;
	[HideInInspector]
	public int playerDepth;
	[HideInInspector]
	public int frequencyPeriod;
	[HideInInspector]
	public bool endStarted;
	[HideInInspector]
	public bool encounterStarted;
	[HideInInspector]
	public bool encounterActive;
	float flightTimeTotal;

	void Awake() {
		level.Init();
		flightTimeTotal = flightTime;
	}

	void Update() {
		flightTime -= Time.deltaTime;
		frequencyPeriod = Mathf.Min(level.frequencyPeriods - 1, (int)(level.frequencyPeriods * (1.0f - flightTime / flightTimeTotal)));
	}

	/// <summary>
	/// A wave starts only when none is on; EnemyBlock clears both flags when it goes.
	/// </summary>
	public void StartEncounter() {
		if(!encounterStarted) {
			GameObject encounter = level.GetRandomEncounter(frequencyPeriod);
			if(encounter != null) {
				encounterStarted = true;
				encounterActive = true;
				Transform player = LevelManager.Instance.playerTransform;
				Instantiate(encounter, player.position, player.rotation);
			}
		}
	}
}
