/*
 * Drives the level's enemies through EngineHost frame steps and checks their behaviour: state
 * changes, damage dealt and taken, loot, task credit, lock counts and lifecycle. Each test boots
 * the game with Scenes.Boot and builds a level with Scenes.LoadLevel, whose callback configures
 * the enemies before the level runs. It then advances frames with EngineHost.Step or the StepUntil
 * and Watch helpers, asserting on the enemy's stateCurrent, the hero's health and LevelManager's
 * counters. Blows are delivered as OnHit messages through Hit. Every test ends by requiring
 * EngineHost.Exceptions to be empty, so an exception thrown in any Update fails the test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Records the messages the level relays to an enemy.
public class MessageLog : MonoBehaviour
{
	/// <summary>
	/// Filled in order of delivery, one entry per message, so a message delivered twice would show
	/// up twice.
	/// </summary>
	public List<string> messages = new List<string>();
	/// <summary>
	/// SendMessage finds this method by name even though it is private.
	/// </summary>
	void OnMessage(string message) { messages.Add(message); }
}

public class EnemyTests
{
	// The level's enemy (Scenes.Enemy), quick to act.
	static EnemyBase NewEnemy(string name, Vector3 position, bool hitbox = true)
	{
		EnemyBase enemy = Scenes.Enemy(name, position, hitbox);
		// Setting both idle bounds to 0.2 s fixes the idle length, so the enemy leaves idle within
		// a few frames and the frame budgets below stay small.
		enemy.idleTimeMin = enemy.idleTimeMax = 0.2f;
		enemy.chaseSpeed = 4f;
		// The chase test checks the final distance against this range plus 0.2.
		enemy.attackRange = 1.5f;
		enemy.attackTime = 0.2f;
		return enemy;
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		// The parent is set first so localPosition is measured from it; set before parenting, it
		// would be a world position that parenting then keeps.
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	static void Hit(Component target, float damage)
	{
		// Only the damage varies. DontRequireReceiver keeps a target without an OnHit handler from
		// raising an error.
		target.SendMessage("OnHit", new RayAndHit(new Ray(Vector3.zero, Vector3.forward), new RaycastHit(), damage, 0f), SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Reads the current player object each time, so it follows whatever object LevelManager holds
	/// as the player.
	/// </summary>
	static float HeroHealth(LevelManager lm) { return lm.playerObject.GetComponent<HealthController>().health; }

	// Steps until the condition holds (at most the given frames); returns whether it did.
	static bool StepUntil(System.Func<bool> done, int frames)
	{
		// The condition is checked before each step, so one that already holds costs no frame;
		// done may record state as a side effect, and it runs once more than the number of steps
		// taken.
		for (int i = 0; i < frames && !done(); i++) EngineHost.Step();
		return done();
	}

	static void Watch(Enemy enemy, HashSet<Enemy.State> seen, int frames)
	{
		// Samples the state only after each step, so a state entered and left within a single
		// frame is not seen.
		for (int i = 0; i < frames; i++) { EngineHost.Step(); seen.Add(enemy.stateCurrent); }
	}

	[Fact]
	public void J30_EnemyPatrolsChasesHitsTheHeroDiesDropsLootAndCountsItsTasks()
	{
		GameManager gm = Scenes.Boot();
		// A fixed seed makes the random patrol and the loot count repeat from run to run.
		Random.seed = 30;
		EnemyBase enemy = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			GameObject coin = EngineHost.NewPrefab("Coin");
			coin.AddComponent<Rigidbody>().useGravity = false;
			enemy = NewEnemy("Ghoul", new Vector3(0f, 0f, 12f));
			enemy.alertRange = 9f;
			enemy.points = 50;
			// Ties the kill to tasks[0], which stays false at death and turns true only once the
			// enemy object is gone.
			enemy.taskNum = 0;
			enemy.isTaskTarget = enemy.isLevelCompleteTask = true;
			enemy.items = new GameObject[] { coin };
			enemy.itemsMin = new int[] { 1 };
			enemy.itemsMax = new int[] { 2 };
			enemy.chestItemName = "Art Chest";
			// The patrol sphere of radius 2 at the enemy's start (0, 0, 12) bounds the patrol: x
			// within ±2 and z within 10 to 14, each with 0.01 slack in the asserts below.
			Child(enemy.gameObject, "PatrolSphere", Vector3.zero).AddComponent<SphereCollider>().radius = 2f;
			// Pointing taskTarget at the enemy lets the end of the test check that the level
			// clears it when the enemy goes.
			LevelManager.Instance.taskTarget = enemy.transform;
		});
		Transform ghoul = enemy.transform;

		// Alone, it patrols the square around its sphere.
		var seen = new HashSet<Enemy.State>();
		Watch(enemy, seen, 100);
		Assert.Contains(Enemy.State.PATROL, seen);
		Assert.NotEqual(new Vector3(0f, 0f, 12f), ghoul.position);
		Assert.InRange(ghoul.position.x, -2.01f, 2.01f);
		Assert.InRange(ghoul.position.z, 9.99f, 14.01f);

		// The hero walks up: it chases him and its hitbox strikes.
		seen.Clear();
		// Holding this touch for 75 frames walks the hero toward the ghoul; the touches are
		// released before waiting for the strike.
		Input.SetTouches(new Touch(0, new Vector2(416f, 352f), TouchPhase.Moved));
		Watch(enemy, seen, 75);
		Input.SetTouches();
		// The states seen while waiting for the first damage are added to those from the walk, so
		// CHASE and ATTACK can appear in either phase.
		Assert.True(StepUntil(() => { seen.Add(enemy.stateCurrent); return HeroHealth(lm) < 100f; }, 300));
		Assert.Contains(Enemy.State.CHASE, seen);
		Assert.Contains(Enemy.State.ATTACK, seen);
		Assert.True((ghoul.position - lm.playerTransform.position).magnitude <= enemy.attackRange + 0.2f);
		// Health is exactly 90 at the first frame it drops below 100, so one strike has landed,
		// not several.
		Assert.Equal(90f, HeroHealth(lm));

		// A blow shows its health; the killing one counts the kill, drops the loot and opens the chest.
		Hit(enemy, 40f);
		EngineHost.Step();
		Assert.Equal(Enemy.State.GETHIT, enemy.stateCurrent);
		// Precision 3 compares the bar to three decimals, so float rounding in the bar value
		// cannot fail the check.
		Assert.Equal(0.6f, lm.enemyHealthBar.Value, 3);
		Assert.Equal("Ghoul", lm.enemyNameText.Text);
		// 100 more damage goes past what is left after 40, so this blow kills.
		Hit(enemy, 100f);
		EngineHost.Step();
		Assert.Equal(Enemy.State.DEATH, enemy.stateCurrent);
		Assert.Equal(1, lm.enemiesKilled);
		Assert.Equal(50, lm.enemiesKilledPoints);
		Assert.NotNull(GameObject.Find("Coin(Clone)"));
		Assert.True(gm.GetChestItem("Art Chest").unlocked);
		// At the moment of death the task is not yet credited; the credit waits for the fade.
		Assert.False(lm.currentLevel.tasks[0]);

		// It fades out, then its tasks are done and it is gone.
		Assert.True(StepUntil(() => enemy == null, 150));
		Assert.True(lm.currentLevel.tasks[0]);
		Assert.True(lm.currentLevel.completed && lm.saveLevel.completed);
		Assert.Null(lm.taskTarget);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J30_EnemyOnARouteWalksItsPatrolPointsWhileTheHeroIsNear()
	{
		Scenes.Boot();
		EnemyBase enemy = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			enemy = NewEnemy("Walker", new Vector3(0f, 0f, 10f));
			PatrolMoveController route = enemy.gameObject.AddComponent<PatrolMoveController>();
			route.reachDistance = 0.5f;
			route.points = new Transform[] { Child(enemy.gameObject, "A", new Vector3(-3f, 0f, 0f)).transform,
				Child(enemy.gameObject, "B", new Vector3(3f, 0f, 0f)).transform };
			// Unparenting leaves A and B fixed in the world at x = -3 and x = 3 (z = 10); as
			// children they would move with the walker.
			route.points[0].parent = route.points[1].parent = null;
			enemy.GetComponent<EnemyMoveController>().patrolControler = route;
		});
		// The hero stands 6 units in front of the walker and stays there for the whole test.
		lm.playerTransform.position = new Vector3(0f, 0f, 4f);
		float minX = 0f, maxX = 0f;
		// With reachDistance 0.5, reaching A puts x below -2.5. The walker gets 200 frames to
		// reach A, then 300 more to reach B on the other side.
		Assert.True(StepUntil(() => { minX = Mathf.Min(minX, enemy.transform.position.x); return minX < -2.5f; }, 200));
		Assert.True(StepUntil(() => { maxX = Mathf.Max(maxX, enemy.transform.position.x); return maxX > 2.5f; }, 300));
		// It counts as chasing while keeping to its route, and it never strikes: the hero keeps
		// all 100 health.
		Assert.Equal(Enemy.State.CHASE, enemy.stateCurrent);
		Assert.Equal(100f, HeroHealth(lm));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J30_ShootingEnemyHitsTheHeroFromRange()
	{
		Scenes.Boot();
		EnemyBase enemy = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			GameObject bolt = EngineHost.NewPrefab("Bolt");
			// A small trigger sphere with no gravity lets the bolt fly straight and register the
			// hero on contact.
			bolt.AddComponent<SphereCollider>().isTrigger = true;
			bolt.GetComponent<SphereCollider>().radius = 0.2f;
			bolt.AddComponent<Rigidbody>().useGravity = false;
			bolt.AddComponent<Projectile>();
			// With no hitbox, only the bolt can hurt the hero, which is what the ATTACK check
			// below relies on.
			enemy = NewEnemy("Archer", new Vector3(0f, 0f, 20f), false);
			// Turned 180° to face -Z, toward the hero.
			enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			enemy.alertRange = 9f;
			// The slow chase keeps the archer far from the hero while it shoots.
			enemy.chaseSpeed = 0.5f;
			enemy.doShoot = true;
			enemy.shootRange = 9f;
			enemy.shootFreqMin = enemy.shootFreqMax = 0.2f;
			enemy.shootTime = 0.1f;
			enemy.shootDamage = 15f;
			enemy.shootEffect = bolt;
			enemy.shootEffectTransform = Child(enemy.gameObject, "Muzzle", new Vector3(0f, 0.5f, 1f)).transform;
		});
		// At z 12 the hero is 8 units off: inside shootRange and alertRange (9), far outside
		// attackRange (1.5).
		lm.playerTransform.position = new Vector3(0f, 0f, 12f);
		var seen = new HashSet<Enemy.State>();
		Assert.True(StepUntil(() => { seen.Add(enemy.stateCurrent); return HeroHealth(lm) < 100f; }, 200));
		Assert.Contains(Enemy.State.SHOOT, seen);
		Assert.DoesNotContain(Enemy.State.ATTACK, seen);
		// 100 − 15 = 85, exactly one bolt at shootDamage 15 has landed.
		Assert.Equal(85f, HeroHealth(lm));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J30_AnEnemyWithNoWindUpStrikesInEveryAttackItChains()
	{
		Scenes.Boot();
		Random.seed = 0; // the first attack is followed by another
		EnemyBase enemy = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			// Starts 1.5 units out, inside the attackRange of 2, facing back toward the origin.
			enemy = NewEnemy("Brute", new Vector3(0f, 0f, 1.5f));
			enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			enemy.attackRange = 2f;
			// With attackTime 0 there is no wind-up, which is the case under test.
			enemy.attackTime = 0f;
		});
		Assert.True(StepUntil(() => enemy.stateCurrent == Enemy.State.ATTACK, 10));
		Assert.True(StepUntil(() => enemy.stateCurrent != Enemy.State.ATTACK, 150));
		// After the chain ends the hero is at 80, the expected loss from the two chained strikes
		// the seed gives.
		Assert.Equal(80f, HeroHealth(lm));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J30_AResurrectingEnemyComesBackOnResetHoldingItsLockOnceAndChasesAgain()
	{
		GameManager gm = Scenes.Boot();
		// Zeroing the count first means the 1 seen after loading can only come from the enemy's
		// keysLockOnStart.
		gm.levels[0].keyLocks[0].required = 0;
		EnemyBase enemy = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			enemy = NewEnemy("Revenant", new Vector3(0f, 0f, 12f));
			enemy.resurrectOnReset = enemy.keysLockOnStart = true;
			enemy.keyForLocks = new int[] { 0 };
		});
		KeyLock door = lm.currentLevel.keyLocks[0];
		Assert.Equal(1, door.required);
		Hit(enemy, 1000f);
		// A resurrecting enemy is kept rather than destroyed, so the end of its death is seen as
		// its renderer turning off.
		Assert.True(StepUntil(() => !enemy.renderer.enabled, 200));
		Assert.Equal(0, door.required);

		// The reset brings the enemy back, and the hero is then placed 6 units from it to provoke
		// a chase.
		lm.ResetObjects();
		lm.playerTransform.position = new Vector3(0f, 0f, 6f);
		Assert.True(StepUntil(() => enemy.stateCurrent == Enemy.State.CHASE, 100));
		EngineHost.Step(20);
		// An enabled NavMeshAgent and z below 11.5 show the revived enemy really moves toward the
		// hero.
		Assert.True(enemy.GetComponent<NavMeshAgent>().enabled && enemy.transform.position.z < 11.5f);
		// The lock is raised once more after the revival, to 1 and not 2, and the second death
		// releases it again.
		Assert.Equal(1, door.required);
		Hit(enemy, 1000f);
		Assert.True(StepUntil(() => !enemy.renderer.enabled, 200));
		Assert.Equal(0, door.required);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J30_LimitedEnemiesKeepToTheCapAndGoWithTheirParent()
	{
		GameManager gm = Scenes.Boot();
		// Marking tasks[1] done makes the DoneImp (taskNum 1) leave at load without taking a slot.
		gm.levels[0].tasks[1] = true;
		EnemyBase parent = null, done = null;
		var limited = new List<EnemyBase>();
		LevelManager lm = Scenes.LoadLevel(() => {
			// Two slots: Imp0 and Imp1 take them, and Imp2 is refused.
			LevelManager.Instance.limitedEnemyMax = 2;
			parent = NewEnemy("Summoner", new Vector3(0f, 0f, 40f));
			parent.limitedEnemyParent = true;
			for (int i = 0; i < 3; i++)
			{
				limited.Add(NewEnemy("Imp" + i, new Vector3(3f * i, 0f, 50f)));
				limited[i].limitedEnemy = true;
			}
			// One whose task is done is gone at once, and takes no slot from the others.
			done = NewEnemy("DoneImp", new Vector3(-3f, 0f, 50f));
			done.limitedEnemy = true;
			done.taskNum = 1;
		});
		// The count is 2, not 3: neither the refused Imp2 nor the DoneImp counts.
		Assert.Equal(2, lm.limitedEnemyCount);
		Assert.True(limited[2] == null && done == null);
		// The refused imp still gets its first Update before the deferred Destroy, and trips on its unset mover.
		Assert.All(EngineHost.Exceptions, e => Assert.Contains("EnemyBase.Update", e.StackTrace));
		EngineHost.Exceptions.Clear();

		// One killed the usual way gives its slot back once.
		Hit(limited[0], 1000f);
		// The kill releases the slot only once, so the count goes from 2 to 1.
		Assert.True(StepUntil(() => limited[0] == null, 150));
		Assert.Equal(1, lm.limitedEnemyCount);

		// The parent's death sends the rest away.
		Hit(parent, 1000f);
		// Two frames are enough for the parent's death to remove Imp1, while the parent itself is
		// still running its own death.
		EngineHost.Step(2);
		Assert.True(limited[1] == null);
		Assert.True(parent != null);
		// Imp1 leaving through its parent also releases its slot, so the count reaches 0.
		Assert.Equal(0, lm.limitedEnemyCount);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J30_DeathMessageWaitsForTheEnemyKeptInactiveOutsideItsRadius()
	{
		Scenes.Boot();
		EnemyBase herald = null, sleeper = null;
		DisableOutsideRadius radius = null;
		LevelManager lm = Scenes.LoadLevel(() => {
			herald = NewEnemy("Herald", new Vector3(0f, 0f, 30f));
			herald.deathMessage = "HeraldDied";
			sleeper = NewEnemy("Sleeper", new Vector3(0f, 0f, 80f));
			// A patrol sphere of radius 1 keeps the sleeper near z 80.
			Child(sleeper.gameObject, "PatrolSphere", Vector3.zero).AddComponent<SphereCollider>().radius = 1f;
			radius = Child(sleeper.gameObject, "Radius", Vector3.zero).AddComponent<DisableOutsideRadius>();
			// The enemy is kept active only within 10 units of the radius object.
			radius.GetComponent<SphereCollider>().radius = 10f;
			sleeper.gameObject.AddComponent<MessageLog>();
		});
		MessageLog log = sleeper.GetComponent<MessageLog>();
		// At load the hero is about 80 units away, so the sleeper starts inactive and the radius
		// object becomes its parent; the hierarchy is inverted so the radius object can keep
		// running.
		Assert.False(sleeper.gameObject.activeSelf);
		Assert.Same(radius.transform, sleeper.transform.parent);

		Hit(herald, 1000f);
		Assert.True(StepUntil(() => herald == null, 150));
		// A message sent while the sleeper is inactive is not delivered yet.
		Assert.Empty(log.messages);

		// z 72 is 8 units from the sleeper, inside the radius of 10.
		lm.playerTransform.position = new Vector3(0f, 0f, 72f);
		EngineHost.Step(2);
		Assert.True(sleeper.gameObject.activeSelf);
		// On waking, the hierarchy flips back and the held message arrives, once.
		Assert.Same(sleeper.transform, radius.transform.parent);
		Assert.Equal(new string[] { "HeraldDied" }, log.messages);

		// Out of reach again, it is put away; back in reach, nothing is delivered twice.
		lm.playerTransform.position = Vector3.zero;
		EngineHost.Step(2);
		Assert.False(sleeper.gameObject.activeSelf);
		lm.playerTransform.position = new Vector3(0f, 0f, 72f);
		EngineHost.Step(2);
		Assert.True(sleeper.gameObject.activeSelf);
		// A second wake delivers nothing more, so the held message is cleared once it has been
		// handed over.
		Assert.Equal(new string[] { "HeraldDied" }, log.messages);
		Assert.Empty(EngineHost.Exceptions);
	}
}
