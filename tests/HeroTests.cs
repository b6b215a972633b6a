/*
 * Exercises the hero inside a booted and loaded level. Each test boots through Scenes.Boot and may
 * change GameManager data or the Knight resource first. Scenes.LoadLevel then builds the scene.
 * The test drives touches, UI buttons or SendMessage calls and advances frames with
 * EngineHost.Step before asserting on positions, health, magic and spawned clones. The Knight
 * resource and weapon data are changed before LoadLevel so that the spawned hero picks them up.
 * Every test ends by requiring that EngineHost recorded no exceptions during its frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The hero in a level: moving, swinging and casting, taking hits, pick-ups, explosions.
public class HeroTests
{
	// Records the messages a HealthController sends to its own object.
	public class Hits : MonoBehaviour
	{
		/// <summary>
		/// Filled in arrival order, so tests can assert both which messages came and their
		/// sequence.
		/// </summary>
		public List<string> got = new List<string>();
		void OnGotHit(RayAndHit r) { got.Add("OnGotHit"); }
		void ShowHit(RayAndHit r) { got.Add("ShowHit"); }
	}

	/// <summary>
	/// Builds a hittable object at a world position. The collider lets rays and triggers find it,
	/// and the HealthController gives it health, which the tests expect to start at 100.
	/// </summary>
	static GameObject Target(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<BoxCollider>();
		go.AddComponent<HealthController>();
		return go;
	}

	/// <summary>
	/// Wraps a damage amount in a RayAndHit aimed along +z from the origin with an empty
	/// RaycastHit, the payload these tests send with OnHit.
	/// </summary>
	static RayAndHit Hit(float damage)
	{
		return new RayAndHit(new Ray(Vector3.zero, Vector3.forward), new RaycastHit(), damage, 0f);
	}

	[Fact]
	public void J16_JoystickWalksTheHeroForwardThenHeIdles()
	{
		Scenes.Boot();
		LevelManager lm = Scenes.LoadLevel();
		Transform hero = lm.playerTransform;
		Animation anim = hero.GetComponent<Animation>();
		// The hero spawns at the origin, which the later z checks measure from.
		Assert.Equal(Vector3.zero, hero.position);

		// A single touch held in the Moved phase works as a joystick push. After 50 frames the
		// hero must have gone 3 to 4.1 units along +z, with x within 0.01 and the walk clip
		// dominant.
		Input.SetTouches(new Touch(0, new Vector2(416f, 352f), TouchPhase.Moved));
		EngineHost.Step(50);
		Assert.InRange(hero.position.z, 3f, 4.1f);
		Assert.InRange(hero.position.x, -0.01f, 0.01f);
		Assert.True(anim["walk"].weight > 0.9f);

		// With all touches released, 5 frames let him come to rest. z must then stay unchanged for
		// 20 more frames while idle takes full weight.
		Input.SetTouches();
		EngineHost.Step(5);
		float z = hero.position.z;
		EngineHost.Step(20);
		Assert.Equal(z, hero.position.z);
		Assert.Equal(1f, anim["idle"].weight);
		Assert.Equal(0f, anim["walk"].weight);

		// With disableInput set, the same touch must not move him at all.
		lm.disableInput = true;
		Input.SetTouches(new Touch(0, new Vector2(416f, 352f), TouchPhase.Moved));
		EngineHost.Step(20);
		Assert.Equal(z, hero.position.z);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J16_MeleeButtonSwingsTheSwordWhichHitsOncePerSwing()
	{
		GameManager gm = Scenes.Boot();
		// Melee damage 15 makes each landed swing easy to trace: 100 to 85, then 85 to 70.
		gm.weapons[0].damageMelee = 15;
		HealthController enemy = null;
		// The enemy stands 0.8 units in front of the spawn point. It is created in the LoadLevel
		// callback so that it is part of the scene.
		LevelManager lm = Scenes.LoadLevel(() => { enemy = Target("Enemy", new Vector3(0f, 0f, 0.8f)).GetComponent<HealthController>(); });
		Assert.Equal(100f, enemy.health);
		// Ten frames without input prove the enemy takes no damage unless attacked.
		EngineHost.Step(10);
		Assert.Equal(100f, enemy.health);

		lm.meleeButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		EngineHost.Step(10);
		Assert.True(PlayerController.Instance.inMeleeAttack);
		Assert.Equal(85f, enemy.health);
		// Releasing the button and waiting 30 frames ends the swing. Health staying at 85 shows
		// that a swing hits only once however long it lasts.
		lm.meleeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		EngineHost.Step(30);
		Assert.False(PlayerController.Instance.inMeleeAttack);
		Assert.Equal(85f, enemy.health);

		// A new press starts a new swing, which lands a second hit within 3 frames.
		lm.meleeButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		EngineHost.Step(3);
		Assert.Equal(70f, enemy.health);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J16_MagicButtonCastsAProjectileAndAFullChargeReleasesChargedMagic()
	{
		GameManager gm = Scenes.Boot();
		WeaponItem sword = gm.weapons[0];
		// The sword names three prefabs that are registered below as resources under the same
		// names, so the casts can load them by name.
		sword._prefabProjectileName = "Bolt";
		sword._prefabMagicChargeName = "Charge";
		sword._prefabMagicName = "Nova";
		// A normal cast costs 10 (100 to 90), and releasing a full charge costs 30 more (90 to
		// 60).
		sword.magicUsageRate = 10;
		sword.magicChargedUsageRate = 30;
		// The bolt is a gravity-free trigger projectile marked as a player weapon.
		GameObject bolt = EngineHost.NewPrefab("Bolt");
		bolt.AddComponent<SphereCollider>().isTrigger = true;
		bolt.AddComponent<Rigidbody>().useGravity = false;
		bolt.AddComponent<Projectile>().playerWeapon = true;
		EngineHost.RegisterResource("Bolt", bolt);
		EngineHost.RegisterResource("Charge", EngineHost.NewPrefab("Charge"));
		EngineHost.RegisterResource("Nova", EngineHost.NewPrefab("Nova"));
		GameObject knight = (GameObject)Resources.Load("Knight");
		// Charge rate and magicTransform are set on the Knight resource before loading, so the
		// spawned hero carries them. The new child sits 1 unit up and 1.5 ahead.
		knight.GetComponent<PlayerController>().magicChargeRate = 2f;
		GameObject hand = new GameObject("Hand");
		hand.transform.parent = knight.transform;
		hand.transform.localPosition = new Vector3(0f, 1f, 1.5f);
		knight.GetComponent<PlayerController>().magicTransform = hand.transform;
		HealthController enemy = null;
		LevelManager lm = Scenes.LoadLevel(() => { enemy = Target("Enemy", new Vector3(0f, 1f, 6f)).GetComponent<HealthController>(); });

		// Holding the button casts a bolt within 15 frames. Holding 15 more fills chargeMagic to 1
		// and shows the charge prefab, and by then the enemy has lost 5 health.
		lm.magicButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		EngineHost.Step(15);
		Assert.Equal(90, gm.magic);
		Assert.NotNull(GameObject.Find("Bolt(Clone)"));
		EngineHost.Step(15);
		Assert.Equal(1f, lm.chargeMagic.Value);
		Assert.Equal(95f, enemy.health);
		Assert.NotNull(GameObject.Find("Charge(Clone)"));

		// Releasing at full charge empties the gauge, spawns the charged-magic prefab and spends
		// the charged rate.
		lm.magicButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		EngineHost.Step(3);
		Assert.Equal(0f, lm.chargeMagic.Value);
		Assert.NotNull(GameObject.Find("Nova(Clone)"));
		Assert.Equal(60, gm.magic);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J17_AHitLowersTheHerosHealthFlashesPopsTheDamageAndMakesHimReel()
	{
		Scenes.Boot();
		LevelManager lm = Scenes.LoadLevel();
		HealthController health = lm.playerObject.GetComponent<HealthController>();
		health.flashMaterial = new Material(Shader.Find("Flash"));
		health.popupColor = Color.red;
		Renderer sword = lm.playerObject.GetComponentInChildren<Renderer>();
		Material normal = sword.sharedMaterial;

		// RequireReceiver makes the send fail if nothing on the hero handles OnHit. A 12-point hit
		// takes health from 100 to 88, swaps the child renderer to the flash material at once and
		// pops a red "-12".
		lm.playerObject.SendMessage("OnHit", Hit(12f), SendMessageOptions.RequireReceiver);
		Assert.Equal(88f, health.health);
		Assert.Same(health.flashMaterial, sword.sharedMaterial);
		PopupValue popup = lm.playerObject.GetComponentInChildren<PopupValue>();
		Assert.Equal("-12", popup.text);
		Assert.Equal(Color.red, popup.color);
		float y = popup.transform.position.y;

		// After 5 frames the material is restored, and the popup has risen and partly faded. The
		// hero plays gethit and is invincible, so a second 12-point hit leaves health at 88.
		EngineHost.Step(5);
		Assert.Same(normal, sword.sharedMaterial);
		Assert.True(popup.transform.position.y > y);
		Assert.InRange(popup.color.a, 0.01f, 0.99f);
		Assert.True(lm.playerObject.GetComponent<Animation>().IsPlaying("gethit"));
		Assert.True(health.invincible);
		lm.playerObject.SendMessage("OnHit", Hit(12f), SendMessageOptions.RequireReceiver);
		Assert.Equal(88f, health.health);

		EngineHost.Step(60);
		// Compared with == so that Unity's destroyed-object equality applies; after 60 frames the
		// popup has gone and invincibility has ended.
		Assert.True(popup == null);
		Assert.False(health.invincible);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J17_EnemyTargetTransferHitAndAnimateOnHitPassHitsOn_AndRepeatHitsOnlyShowHit()
	{
		Scenes.Boot();
		GameObject body = null, part = null, pointer = null, prop = null;
		// Body alone has health. Part is its child with TransferHit, and Pointer is a separate
		// object whose EnemyTarget names Body. Prop has a shake clip that does not start on its
		// own, plus AnimateOnHit.
		Scenes.LoadLevel(() => {
			body = Target("Body", new Vector3(5f, 0f, 5f));
			body.AddComponent<Hits>();
			part = new GameObject("Part");
			part.transform.parent = body.transform;
			part.AddComponent<TransferHit>();
			pointer = new GameObject("Pointer");
			pointer.AddComponent<EnemyTarget>().enemyBase = body;
			prop = new GameObject("Prop");
			Animation anim = prop.AddComponent<Animation>();
			anim.AddClip(Scenes.Clip("shake", 0.5f), "shake");
			anim.clip = anim["shake"].clip;
			anim.playAutomatically = false;
			prop.AddComponent<AnimateOnHit>();
		});
		HealthController health = body.GetComponent<HealthController>();
		List<string> got = body.GetComponent<Hits>().got;

		// Both 30-point hits reach Body through different routes: 100 - 30 - 30 = 40. Body records
		// OnGotHit for the first and only ShowHit for the second.
		part.SendMessage("OnHit", Hit(30f), SendMessageOptions.RequireReceiver);
		pointer.SendMessage("OnHit", Hit(30f), SendMessageOptions.RequireReceiver);
		Assert.Equal(40f, health.health);
		Assert.Equal(new[] { "OnGotHit", "ShowHit" }, got.ToArray());
		// A 50-point hit against 40 health stops at 0 rather than -10, and this one is recorded as
		// OnGotHit.
		pointer.SendMessage("OnHit", Hit(50f), SendMessageOptions.RequireReceiver);
		Assert.Equal(0f, health.health);
		Assert.Equal("OnGotHit", got[2]);

		// Prop is not playing before the hit; OnHit starts its shake clip.
		Assert.False(prop.GetComponent<Animation>().isPlaying);
		prop.SendMessage("OnHit", Hit(1f), SendMessageOptions.RequireReceiver);
		Assert.True(prop.GetComponent<Animation>().IsPlaying("shake"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void J19_PickUpsAndConsumablesChangeTheHero()
	{
		GameManager gm = Scenes.Boot();
		GameObject shield = EngineHost.NewPrefab("Shield");
		((GameObject)Resources.Load("Knight")).GetComponent<PlayerController>().shieldPrefab = shield;
		LevelManager lm = Scenes.LoadLevel();
		GameObject hero = lm.playerObject;
		HealthController health = hero.GetComponent<HealthController>();
		// Low starting health and magic leave room for the pick-ups to show their caps.
		health.health = 30;
		gm.magic = 20;

		// The active consumable raises health from 30 to 80 and drops its quantity to 1.
		gm.UseActiveConsumable();
		Assert.Equal(80f, health.health);
		Assert.Equal("1", lm.consumableQuantity.Text);
		// Adding 50 to 80 would give 130, which is capped at 100. The 500 magic is likewise capped
		// at 100.
		hero.SendMessage("OnCollectHealth", 50f, SendMessageOptions.RequireReceiver);
		Assert.Equal(100f, health.health);
		hero.SendMessage("OnCollectMagic", 500f, SendMessageOptions.RequireReceiver);
		Assert.Equal(100, gm.magic);
		// Five coins raise both the game-wide total and this level's count.
		hero.SendMessage("OnCollectCoin", 5f, SendMessageOptions.RequireReceiver);
		Assert.Equal(155, gm.coins);
		Assert.Equal(5, lm.coinsCollected);
		hero.SendMessage("OnCollectLife", 1f, SendMessageOptions.RequireReceiver);
		Assert.Equal(4, gm.lives);
		hero.SendMessage("OnCollectGateKey", 0f, SendMessageOptions.RequireReceiver);
		Assert.Equal(1, lm.currentLevel.keyLocks[0].owned);
		// Extending health by 10 raises both maximums and fills health to 110. Extending magic
		// follows the same pattern.
		hero.SendMessage("OnExtendHealth", 10f, SendMessageOptions.RequireReceiver);
		Assert.Equal(110, gm.healthMax);
		Assert.Equal(110f, health.maxHealth);
		Assert.Equal(110f, health.health);
		hero.SendMessage("OnExtendMagic", 10f, SendMessageOptions.RequireReceiver);
		Assert.Equal(110, gm.magicMax);
		Assert.Equal(110, gm.magic);

		// The shield sets invincibleTimer to 8 and parents a shield clone to the hero, so the
		// 10-point hit that follows changes nothing.
		hero.SendMessage("OnUseShield", 1f, SendMessageOptions.RequireReceiver);
		Assert.Equal(8f, health.invincibleTimer);
		Assert.Same(hero.transform, GameObject.Find("Shield(Clone)").transform.parent);
		hero.SendMessage("OnHit", Hit(10f), SendMessageOptions.RequireReceiver);
		Assert.Equal(110f, health.health);

		// A second use spends the last consumable, clearing activeConsumable and hiding the
		// quantity label.
		gm.UseActiveConsumable();
		Assert.Null(gm.activeConsumable);
		Assert.False(lm.consumableQuantity.gameObject.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ExplosionHurtsWhatIsTaggedInRange_TheOwnerExcepted_AndAShotHitsOnce()
	{
		Scenes.Boot();
		GameObject blast = EngineHost.NewPrefab("Blast");
		blast.AddComponent<DamageRadius>().radius = 3f;
		GameObject flash = EngineHost.NewPrefab("Flash");
		GameObject owner = null, near = null, far = null, untagged = null;
		Scenes.LoadLevel(() => {
			// Measured from the shot at (10,0,10), Owner is 0 units away, Near 2, Untagged 2 and
			// Far 4. Only Owner, Near and Far are tagged Enemy.
			owner = Target("Owner", new Vector3(10f, 0f, 10f));
			near = Target("Near", new Vector3(12f, 0f, 10f));
			far = Target("Far", new Vector3(14f, 0f, 10f));
			untagged = Target("Untagged", new Vector3(10f, 0f, 12f));
			owner.tag = near.tag = far.tag = "Enemy";
			GameObject shot = new GameObject("Shot");
			shot.transform.position = new Vector3(10f, 0f, 10f);
			shot.AddComponent<BoxCollider>().isTrigger = true;
			Projectile projectile = shot.AddComponent<Projectile>();
			projectile.Owner = owner;
			projectile.damage = 25f;
			// A 0.1 lifetime makes the shot expire and explode before LoadLevel returns.
			// explosionDamageTag limits the blast to Enemy-tagged objects.
			projectile.lifetimeMax = 0.1f;
			projectile.explosion = blast;
			projectile.explosionDamageTag = "Enemy";
		});
		Assert.Null(GameObject.Find("Shot"));
		Assert.NotNull(GameObject.Find("Blast(Clone)"));
		// Only Near takes the 25: Owner is excepted although in range, Far is beyond radius 3, and
		// Untagged lacks the tag.
		Assert.Equal(100f, owner.GetComponent<HealthController>().health);
		Assert.Equal(75f, near.GetComponent<HealthController>().health);
		Assert.Equal(100f, far.GetComponent<HealthController>().health);
		Assert.Equal(100f, untagged.GetComponent<HealthController>().health);

		// A shot so fast that it passes the wall between two steps: its swept ray finds the wall and sets it back
		// against it.
		GameObject wall = null;
		EngineHost.Build(() => {
			wall = Target("Wall", new Vector3(-10f, 0f, 0f));
			wall.layer = 8;
			GameObject fast = new GameObject("Fast");
			fast.transform.position = new Vector3(-10f, 0f, 10f);
			// A yaw of 180 turns the shot to face -z, straight at the wall 10 units away.
			fast.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			fast.AddComponent<SphereCollider>().isTrigger = true;
			fast.AddComponent<Rigidbody>().useGravity = false;
			Projectile fastShot = fast.AddComponent<Projectile>();
			fastShot.Owner = fast;
			fastShot.damage = 25f;
			fastShot.speed = 10000f;
			// 1 << 8 keeps only layer 8, the wall's layer, for the shot's ray.
			fastShot.layerMask = 1 << 8;
			fastShot.explosion = flash;
		});
		// After 5 frames the shot is gone and the wall has taken exactly one 25-point hit. Exactly
		// one Flash clone exists, so the explosion fired once.
		EngineHost.Step(5);
		Assert.Null(GameObject.Find("Fast"));
		Assert.Equal(75f, wall.GetComponent<HealthController>().health);
		Assert.Single((Transform[])Object.FindObjectsOfType(typeof(Transform)), t => t.name == "Flash(Clone)");
		Assert.Empty(EngineHost.Exceptions);
	}
}
