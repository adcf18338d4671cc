/*
 * The player's jobs through the example's PlayerRange and PlayerCourse levels: spawning through
 * PlayerManager, the pad's sticks and buttons, aim assist, firing at the target, splash damage,
 * pickups, damage, death and revival, the touch controls, switching weapons with the pad or the
 * on-screen arrows, the HUD's numbers, split screen, the bot, the navigation arrow, the visibility
 * queries, and the player's part of a save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class PlayerJobsTests : EngineTest
{
	/// <summary>
	/// Set to local player 0 by StartRange and by tests that boot on their own. Hurt and Equip act
	/// on it by default.
	/// </summary>
	Player player;

	/// <summary>
	/// Boots the scene. For more than one player it sets up a coop session at Medium before the 5
	/// frames in which PlayerManager spawns the players. Only then does it plug the pads, with "Pad
	/// 1" when none are given. The tests for the touch controls pass "" as the only pad.
	/// </summary>
	void StartRange(string scene = "PlayerRange", int players = 1, params string[] pads)
	{
		Engine.Boot(scene);
		if (players > 1)
			GameSession.instance.SetupSessionForCoop(GameSession.Difficulty.Medium);
		Engine.Run(5);
		player = PlayerManager.instance.GetLocalPlayer(0);
		Engine.SetJoystickNames(pads.Length > 0 ? pads : new[] { "Pad 1" });
	}

	/// <summary>
	/// The axis name asked for with false is set to x, and the one asked for with true is set to y.
	/// Both stay set until the next call.
	/// </summary>
	void Stick(Gamepad.AnalogStick stick, float x, float y, int pad = 0)
	{
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(stick, pad, false), x);
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(stick, pad, true), y);
	}

	/// <summary>
	/// The key stays held or released until the next call, so a press and a release need a frame
	/// between them.
	/// </summary>
	void Hold(Gamepad.Button button, bool down, int pad = 0)
	{
		Engine.SetKey(JoystickGamepadBackend.GetKeyCode(button, pad), down);
	}

	/// <summary>
	/// The texts the UI shows, so a test can look for a number on the HUD.
	/// </summary>
	List<string> Screen() { return UIManager.VisibleTexts(); }

	// Unlocks the weapon at index, gives it ammo and switches to it.
	Weapon Equip(int index, int ammo)
	{
		// Judging by the tests, index 0 is the Blaster, 1 the Rifle and 2 the Launcher.
		Weapon weapon = player.inventory.GetWeaponFromIndex(index);
		player.inventory.UnlockWeapon(weapon);
		player.inventory.GiveAmmo(weapon, ammo);
		player.playerWeapon.SwitchToWeapon(weapon);
		return weapon;
	}

	[Fact]
	public void ASpawnedPlayerWalksAndTurnsWithTheSticks()
	{
		StartRange();
		Assert.NotNull(player);
		Assert.Same(player, player.playerHUD.player);
		Vector3 start = player.transform.position;
		// A y of -1 on the left stick walks the player toward +z: more than 3 units in 30 frames,
		// with the height kept to within one decimal.
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, -1f);
		Engine.Run(30);
		Assert.True(player.transform.position.z - start.z > 3f);
		Assert.Equal(start.y, player.transform.position.y, 1);
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, 0f);
		// The left stick is released first, so only the turn from the right stick acts.
		Stick(Gamepad.AnalogStick.RightAnalog, 1f, 0f);
		Engine.Run(10);
		Assert.True(player.transform.eulerAngles.y > 10f);
	}

	[Fact]
	public void TheTriggerFiresBoltsThatHurtTheTargetAndSpendAmmo()
	{
		StartRange();
		ActorHealth target = GameObject.Find("Target").GetComponent<ActorHealth>();
		int ammo = player.inventory.GetAmmoCount(player.currentWeapon), shots = 0;
		// Shots are counted through the fire callback, so the expected health follows the bolts
		// actually fired, not the frames the trigger was held.
		player.currentWeapon.onWeaponFire = () => shots++;
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(20);
		Hold(Gamepad.Button.RightTrigger, false);
		Engine.Run(1);
		Assert.True(player.inventory.GetAmmoCount(player.currentWeapon) < ammo);
		Assert.Contains(player.inventory.GetAmmoCount(player.currentWeapon).ToString(), Screen());
		// These frames let the bolts still in flight reach the target. At 10 each from 100, three
		// shots leave 70.
		Engine.Run(15);
		// each bolt hits once, also when it hits in the first of a frame's two physics steps
		Assert.Equal(100f - 10f * shots, target.health);
	}

	/// <summary>
	/// The damage comes from the Target actor at its own position. That is why the hit counts as
	/// coming from ahead in the indicator test.
	/// </summary>
	void Hurt(float damage, Player victim = null)
	{
		victim = victim ?? player;
		Actor target = GameObject.Find("Target").GetComponent<Actor>();
		victim.actorHealth.InflictDamage(new DamageInfo(victim.collider, target, damage, target.transform.position, victim.transform.position, Vector3.forward, false));
	}

	// Two players (their pads plugged in as given); the second steps forward, in front of the first.
	Player StartWithBuddyAhead(params string[] pads)
	{
		StartRange("PlayerRange", 2, pads);
		// Pad index 1 drives the second player, who walks forward for 15 frames and then stops.
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, -1f, 1);
		Engine.Run(15);
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, 0f, 1);
		return PlayerManager.instance.GetLocalPlayer(1);
	}

	// Two players, the second walked ahead and hurt until downed.
	Player DownBuddy(params string[] pads)
	{
		Player buddy = StartWithBuddyAhead(pads);
		// Hits of 50 are dealt until the buddy is downed, with at most 100 of them. The assert
		// after the loop catches the cap running out.
		for (int i = 0; i < 100 && !buddy.actorHealth.isDowned; i++)
			Hurt(50f, buddy);
		Assert.True(buddy.actorHealth.isDowned);
		return buddy;
	}

	[Fact]
	public void PickupsGiveAWeaponAndHealthButNotWhatThePlayerIsFullOf()
	{
		StartRange();
		// The right stick is zeroed so the walk to the right does not turn the player.
		Stick(Gamepad.AnalogStick.RightAnalog, 0f, 0f);
		// Walk right over the health and ammo pickups, full of both, to the rifle.
		Stick(Gamepad.AnalogStick.LeftAnalog, 1f, 0f);
		Engine.Run(45);
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, 0f);
		Engine.Run(5);
		// The health and ammo pickups can still be taken because the player walked over them while
		// full of both. The rifle's pickup has been used.
		Assert.True(GameObject.Find("HealthPickup").GetComponent<Pickup>().canPickup);
		Assert.True(GameObject.Find("AmmoPickup").GetComponent<Pickup>().canPickup);
		Assert.False(GameObject.Find("WeaponPickup").GetComponent<Pickup>().canPickup);
		Assert.Equal("Rifle", player.currentWeapon.name);
		Assert.True(player.inventory.IsWeaponAvailable(1));

		// Hurt, back over the health pickup.
		Hurt(40f);
		float hurt = player.actorHealth.health;
		Assert.True(hurt < 100f);
		Stick(Gamepad.AnalogStick.LeftAnalog, -1f, 0f);
		Engine.Run(45);
		// The pickup gives 25, capped at 100. For example, 60 health becomes 85, and 90 would
		// become 100.
		Assert.Equal(Mathf.Min(100f, hurt + 25f), player.actorHealth.health, 3);
		Assert.False(GameObject.Find("HealthPickup").GetComponent<Pickup>().canPickup);
	}

	[Fact]
	public void APlayerAloneDiesOfDamageAndTheDeathIsScored()
	{
		StartRange();
		Hurt(10f);
		Engine.Run(1);
		// hit from ahead: only the top indicator lights
		foreach (string side in new[] { "_topIndicator", "_bottomIndicator", "_leftIndicator", "_rightIndicator" })
			Assert.Equal(side == "_topIndicator", GameObject.Find(side).renderer.enabled);
		float afterOneHit = player.actorHealth.health;
		Assert.True(afterOneHit < 100f);
		// The HUD shows the health rounded up. For example, 91.2 gives FloorToInt(92.199), which
		// is 92.
		Assert.Contains(Mathf.FloorToInt(afterOneHit + 0.999f).ToString(), Screen());
		for (int i = 0; i < 100 && !player.actorHealth.isDead; i++)
			Hurt(50f);
		Assert.True(player.actorHealth.isDead);
		Assert.False(player.actorHealth.isDowned);
		// The first entry of the sorted scores carries the one death.
		Assert.Equal(1, ScoreController.instance.GetSortedScores()[0].deaths);
	}

	[Fact]
	public void TheDPadCyclesThroughTheWeaponsThatHaveAmmo()
	{
		StartRange();
		// The launcher gets 5 rockets, and the rifle is unlocked with none.
		Weapon rifle = player.inventory.GetWeaponFromIndex(1), launcher = player.inventory.GetWeaponFromIndex(2);
		player.inventory.UnlockWeapon(launcher);
		player.inventory.GiveAmmo(launcher, 5);
		player.inventory.UnlockWeapon(rifle);
		// A press on one frame and a release on the next make one step through the weapons.
		Hold(Gamepad.Button.DPadRight, true);
		Engine.Run(1);
		Hold(Gamepad.Button.DPadRight, false);
		Engine.Run(1);
		// The rifle has no ammo: skipped.
		Assert.Equal("Launcher", player.currentWeapon.name);
		Hold(Gamepad.Button.DPadRight, true);
		Engine.Run(1);
		Hold(Gamepad.Button.DPadRight, false);
		Engine.Run(1);
		// After the launcher, the cycle wraps around to the Blaster at index 0.
		Assert.Equal("Blaster", player.currentWeapon.name);
		// No ammo anywhere: the first weapon stays, the search ends.
		player.inventory.SetAmmoCount(player.currentWeapon, 0);
		player.inventory.SetAmmoCount(launcher, 0);
		// The search runs on another thread with a 5-second wait. If it never ended, Wait would
		// return false and the test would fail instead of hanging.
		Task<Weapon> next = Task.Run(() => player.inventory.GetNextWeapon());
		Assert.True(next.Wait(5000));
		Assert.Equal("Blaster", next.Result.name);
	}

	[Fact]
	public void AnEmptyWeaponGivesWayToTheBestAndTheBlasterRecharges()
	{
		StartRange();
		Weapon blaster = player.inventory.GetWeaponFromIndex(0);
		// The launcher gets a single rocket, so the first shot empties it.
		Equip(2, 1);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(3);
		Hold(Gamepad.Button.RightTrigger, false);
		Engine.Run(2);
		Assert.Equal("Blaster", player.currentWeapon.name);
		player.inventory.SetAmmoCount(blaster, 0);
		// The Blaster is set to 0 and must hold 1 again within 16 frames.
		Engine.Run(16);
		Assert.Equal(1, player.inventory.GetAmmoCount(blaster));
	}

	[Fact]
	public void ThePlayersStateGoesIntoTheSaveAndComesBackOnTheNextSpawn()
	{
		StartRange();
		Equip(1, 7);
		Hurt(30f);
		float health = player.actorHealth.health;
		SaveGame.PlayerSave save = new SaveGame.PlayerSave();
		// The weapon index, the health and each weapon's ammo are copied into the save. The
		// rifle's 7 rounds are in entry 1.
		player.PopulateSaveData(save);
		Assert.Equal(1, save.currentWeaponIndex);
		Assert.Equal(health, save.playerHealth);
		Assert.Equal(7, save.inventoryDetails[1].ammoCount);

		SaveGameManager.instance.SelectSlot(false, 0);
		// The slot is chosen first, and Save then writes the first level of the first episode to
		// it.
		SaveGameManager.instance.Save(ScriptableObjectSingleton<LevelMetadata>.instance.episodes[0].levels[0]);
		// The level again, from the save.
		Object.Destroy(player.gameObject);
		Engine.Run(1);
		Engine.Boot("PlayerRange");
		// The slot is selected before the spawn frames, so the new player is built from the save.
		SaveGameManager.instance.SelectSlot(false, 0);
		Engine.Run(5);
		player = PlayerManager.instance.GetLocalPlayer(0);
		Assert.Equal("Rifle", player.currentWeapon.name);
		Assert.Equal(7, player.inventory.GetAmmoCount(player.currentWeapon));
		Assert.Equal(health, player.actorHealth.health);
	}

	[Fact]
	public void InCoopAPlayerIsDownedNotKilledAndBleedsOutAfterFifteenSeconds()
	{
		StartRange();
		// Coop is set after the spawn. From then on, lethal damage downs the player instead of
		// killing them.
		GameSession.instance.gameMode = GameSession.GameMode.Coop;
		for (int i = 0; i < 100 && !player.actorHealth.isDowned; i++)
			Hurt(50f);
		Assert.True(player.actorHealth.isDowned);
		Assert.False(player.actorHealth.isDead);
		// At 30 frames a second, as these counts assume, 14 seconds leave the player alive, and 2
		// more pass the 15-second bleed-out.
		Engine.Run(14 * 30);
		Assert.False(player.actorHealth.isDead);
		Engine.Run(2 * 30);
		Assert.True(player.actorHealth.isDead);
	}

	[Fact]
	public void AimAssistPullsTheViewOntoTheTargetWhileFiringOnlyWhenSwitchedOn()
	{
		// Each pass boots its own range, and Reset and Register prepare the engine for the next
		// boot.
		foreach (bool autoAim in new[] { true, false })
		{
			StartRange();
			SaveGameManager.instance.globalSaveData[0].autoAim = autoAim;
			// The view starts 6 degrees off. With aim assist on, firing pulls it to within 2
			// degrees of 0; with it off, it stays at 6 within 0.01.
			player.transform.rotation = Quaternion.Euler(0f, 6f, 0f);
			Hold(Gamepad.Button.RightTrigger, true);
			Engine.Run(30);
			float yaw = Mathf.DeltaAngle(0f, player.transform.eulerAngles.y);
			Assert.Equal(autoAim ? 0f : 6f, yaw, autoAim ? 2f : 0.01f);
			Engine.Reset();
			Scenes.Register();
		}
	}

	[Fact]
	public void TheOnScreenArrowsSwitchWeaponsWhenNoPadIsPlugged()
	{
		// No joystick names are set here, so the on-screen arrows are the way to switch weapons.
		Engine.Boot("PlayerRange");
		Engine.Run(5);
		player = PlayerManager.instance.GetLocalPlayer(0);
		player.inventory.UnlockWeapon(player.inventory.GetWeaponFromIndex(1));
		player.inventory.GiveAmmo(player.inventory.GetWeaponFromIndex(1), 5);
		// The assert requires that a button labelled ">" was there to click.
		Assert.True(UIManager.ClickButton(">"));
		Engine.Run(1);
		Assert.Equal("Rifle", player.currentWeapon.name);
		Assert.True(UIManager.ClickButton("<"));
		Engine.Run(1);
		Assert.Equal("Blaster", player.currentWeapon.name);
	}

	[Fact]
	public void WithNoPadTheMoveStickDraggedUpWalksThePlayerForward()
	{
		StartRange("PlayerRange", 1, "");
		// The Move control is dragged 100 up and held for 30 frames. The player must go forward in
		// z without drifting in x.
		Press("Move", 0f, 100f, 30);
		Assert.True(player.transform.position.z > 3f);
		Assert.Equal(0f, player.transform.position.x, 1);
	}

	[Fact]
	public void AFixedMoveStickIsMeasuredFromItsPlaceNotFromThePress()
	{
		StartRange("PlayerRange", 1, "");
		// The press goes 100 above the Move control's place. With a floating stick the press point
		// becomes the centre, so the player does not move. With the fixed stick the press is 100
		// above the centre and walks the player. The position carries over from the first pass, so
		// that pass must leave z at 3 or below.
		Vector3 above = UIManager.ScreenPointOf("Move").Value + new Vector3(0f, 100f, 0f);
		foreach (bool fixedStick in new[] { false, true })
		{
			SaveGameManager.instance.globalSaveData[0].useStaticMoveStick = fixedStick;
			Engine.SetMousePosition(above);
			Engine.SetMouseButton(0, true);
			Engine.Run(30);
			Engine.SetMouseButton(0, false);
			// One step after the release lets the touch end before the next pass.
			Engine.Step();
			Assert.Equal(fixedStick, player.transform.position.z > 3f);
		}
	}

	[Fact]
	public void ADragAcrossTheLookAreaTurnsThePlayer()
	{
		StartRange("PlayerRange", 1, "");
		Press("Look", 300f, 0f, 3);
		// A drag of 300 to the right over three frames must turn the player by between 10 and 90
		// degrees.
		Assert.InRange(player.transform.eulerAngles.y, 10f, 90f);
	}

	[Fact]
	public void TheFireButtonFiresWhileItIsHeld()
	{
		StartRange("PlayerRange", 1, "");
		int ammo = player.inventory.GetAmmoCount(player.currentWeapon);
		Press("Fire", 0f, 0f, 10);
		Assert.True(player.inventory.GetAmmoCount(player.currentWeapon) < ammo);
		// Once the press ends, the trigger must be released again.
		Assert.False(player.currentWeapon.isTriggerPulled);
	}

	[Fact]
	public void ASwipeOnTheWeaponArrowsSwitchesOneWeaponItsWay()
	{
		StartRange("PlayerRange", 1, "");
		player.inventory.UnlockWeapon(player.inventory.GetWeaponFromIndex(2));
		player.inventory.GiveAmmo(player.inventory.GetWeaponFromIndex(2), 5);
		// The rifle stays locked, so a short swipe right skips it and goes to the Launcher. A long
		// swipe left goes back one weapon, to the Blaster.
		Press(">", 20f, 0f);
		Assert.Equal("Launcher", player.currentWeapon.name);
		Press(">", -200f, 0f);
		Assert.Equal("Blaster", player.currentWeapon.name);
	}

	[Fact]
	public void TheReviveButtonHeldFacingADownedBuddyRevivesHim()
	{
		// The first player has only the "" pad and so revives with the touch button, while the
		// buddy has "Pad 2".
		Player buddy = DownBuddy("", "Pad 2");
		Engine.Run(3 * 30);
		Press("Revive", 0f, 0f, 40);
		Assert.False(buddy.actorHealth.isDowned);
	}

	[Fact]
	public void ARocketsBlastHurtsWhatIsNearLessTheFartherItIs()
	{
		StartRange();
		Equip(2, 1);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(2);
		Hold(Gamepad.Button.RightTrigger, false);
		// These frames let the rocket fly and go off.
		Engine.Run(35);
		// 60 at the centre, falling off over 5 m: the rocket goes off 1.5 m before the target's face,
		// about 2 m from its centre.
		float lost = 100f - GameObject.Find("Target").GetComponent<ActorHealth>().health;
		// If the fall-off were linear, 2 m of 5 would give 60 × (1 − 2/5) = 36, inside this range.
		// The shooter's full health shows the blast did not reach them.
		Assert.InRange(lost, 33f, 42f);
		Assert.Equal(100f, player.actorHealth.health);
	}

	[Fact]
	public void ADownedBuddyIsRevivedByTheOtherHoldingCrossFacingThem()
	{
		Player buddy = DownBuddy("Pad 1", "Pad 2");
		// Three seconds of bleeding leave a fifth of the meter for the revive to refill, one second.
		Engine.Run(3 * 30);
		Hold(Gamepad.Button.Cross, true);
		// After 20 frames the revive is under way and the buddy is still down. After 20 more the
		// buddy is up at 25 health and the revive has ended.
		Engine.Run(20);
		Assert.True(player.isReviving);
		Assert.True(buddy.actorHealth.isDowned);
		Engine.Run(20);
		Assert.False(buddy.actorHealth.isDowned);
		Assert.Equal(25f, buddy.actorHealth.health);
		Assert.False(player.isReviving);
	}

	[Fact]
	public void TwoPadsDriveTwoPlayersEachWithItsOwnCameraAndHUD()
	{
		StartRange("PlayerRange", 2, "Pad 1", "Pad 2");
		Player second = PlayerManager.instance.GetLocalPlayer(1);
		Assert.NotSame(player, second);
		CameraController cameras = CameraController.instance;
		// There is one HUD per player, in player order. Each camera has half the height at a
		// different y, and the second camera hangs from the second player's eye.
		Assert.Equal(2, cameras.playerHUDs.Count);
		Assert.Same(player, cameras.playerHUDs[0].player);
		Assert.Same(second, cameras.playerHUDs[1].player);
		Assert.Equal(0.5f, cameras.GetPlayerCamera(0).rect.height, 3);
		Assert.NotEqual(cameras.GetPlayerCamera(0).rect.y, cameras.GetPlayerCamera(1).rect.y);
		Assert.Same(second.eyePosition, cameras.GetPlayerCamera(1).transform.parent);
		Vector3 first = player.transform.position;
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, -1f, 1);
		Engine.Run(20);
		Assert.True(second.transform.position.z > 2f);
		// Pad index 1 moves only the second player, so the first one's x and z stay exactly the
		// same.
		Assert.Equal(first.x, player.transform.position.x);
		Assert.Equal(first.z, player.transform.position.z);
	}

	[Fact]
	public void ABotFightsTheTargetFollowsThePathAndPressesTheEndSwitch()
	{
		StartRange("PlayerCourse");
		// a target with no auto-target transform: the bot aims at its body
		GameObject.Find("Target").GetComponent<Actor>().autoTargetPosition = null;
		// Z is held for a single frame, and then only frames run until the switch is pressed.
		Engine.SetKey(KeyCode.Z, true);
		Engine.Run(1);
		Engine.SetKey(KeyCode.Z, false);
		EndSwitch endSwitch = Object.FindObjectOfType<EndSwitch>();
		ActorHealth target = GameObject.Find("Target").GetComponent<ActorHealth>();
		// The test waits at most 90 seconds at 30 frames a second, checking the switch after every
		// frame.
		for (int i = 0; i < 90 * 30 && !endSwitch.isPressed; i++)
			Engine.Run(1);
		Assert.True(target.isDead);
		Assert.True(endSwitch.isPressed);
	}

	[Fact]
	public void TheArrowPointsAlongThePathAndHidesWithoutOne()
	{
		StartRange("PlayerCourse");
		NavigationArrow arrow = Object.FindObjectOfType<NavigationArrow>();
		Engine.Run(10);
		Assert.True(arrow.renderer.enabled);
		AINode node = LevelManager.instance.GetCurrentPath().GetBestVisibleTargetNode(player.GetClosestNode());
		// The direction to the node is taken in the player's local space and flattened, then
		// compared with the arrow's local forward. A dot above 0.95 means within about 18 degrees.
		Vector3 toNode = player.transform.InverseTransformDirection(node.position - player.transform.position);
		toNode.y = 0f;
		Assert.True(Vector3.Dot(arrow.transform.localRotation * Vector3.forward, toNode.normalized) > 0.95f);
		Engine.Reset();
		Scenes.Register();
		// The arrow must be hidden in the range, which the test expects to have no path.
		StartRange();
		Engine.Run(2);
		Assert.False(Object.FindObjectOfType<NavigationArrow>().renderer.enabled);
	}

	[Fact]
	public void PlayersSeeWhatNoWallHidesAndTheDeadSeeNothing()
	{
		StartRange("PlayerCourse");
		// The partition hides the second point, so only the first is visible.
		Vector3 open = new Vector3(6f, 1f, 6f), behindPartition = new Vector3(18f, 1f, 6f);
		Assert.True(PlayerUtils.IsVisibleToPlayers(open));
		Assert.False(PlayerUtils.IsVisibleToPlayers(behindPartition));
		// The distance is measured from the player's eye.
		Assert.Equal(Vector3.Distance(player.eyePosition.position, open), PlayerUtils.GetDistanceToClosestPlayer(open), 3);
		player.actorHealth.KillImmediate();
		Assert.False(PlayerUtils.IsVisibleToPlayers(open));
		// With no living player, the distance comes back as 1000.
		Assert.Equal(1000f, PlayerUtils.GetDistanceToClosestPlayer(open));
	}

	[Fact]
	public void TheRifleFlashesItsMuzzleDrawsATracerAndHitsAtOnce()
	{
		StartRange();
		Equip(1, 5);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(1);
		Hold(Gamepad.Button.RightTrigger, false);
		Assert.True(player.currentWeapon.GetComponentInChildren<WeaponModel>().muzzleFlash.renderer.enabled);
		Assert.NotNull(Object.FindObjectOfType<Tracer>());
		// The rifle's hit lands in the same frame as the shot, taking 20 from 100. The muzzle
		// flash is gone one frame later.
		Assert.Equal(80f, GameObject.Find("Target").GetComponent<ActorHealth>().health);
		Engine.Run(1);
		Assert.False(player.currentWeapon.GetComponentInChildren<WeaponModel>().muzzleFlash.renderer.enabled);
	}

	[Fact]
	public void TheChargersOrbThrowsLightningAtTheTargetItPassesButNotAtItsOwner()
	{
		StartRange();
		Equip(3, 5);
		// a target with no auto-target transform: the lightning aims at its body
		GameObject.Find("Target").GetComponent<Actor>().autoTargetPosition = null;
		Engine.Run(30);
		// The 14-degree turn aims the orb past the target, so only the lightning can hurt it.
		player.transform.Rotate(0f, -14f, 0f);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(40);
		Hold(Gamepad.Button.RightTrigger, false);
		ActorHealth target = GameObject.Find("Target").GetComponent<ActorHealth>();
		Lightning lightning = null;
		// Single steps run until the target's health changes, at most 60 of them, and the loop
		// keeps the first Lightning found while it exists.
		for (int i = 0; i < 60 && target.health == 100f; i++)
		{
			Engine.Step();
			lightning = lightning ?? Object.FindObjectOfType<Lightning>();
		}
		Projectile orb = lightning.GetComponentInParent<Projectile>();
		// a tenth of the orb's damage, by a strobe line drawn to the target
		Assert.Equal(100f - orb.damage * 0.1f, target.health, 3);
		Assert.Contains(lightning.GetComponentsInChildren<LineRenderer>(), l => l.enabled);
		Assert.Equal(100f, player.actorHealth.health);
	}

	[Fact]
	public void InCoopABuddysBoltsHurtALittleAndTheDifficultyScalesWhatPlayersTake()
	{
		Player buddy = StartWithBuddyAhead("Pad 1", "Pad 2");
		GameSession.instance.difficulty = GameSession.Difficulty.Hard;
		Engine.Run(30);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(4);
		Hold(Gamepad.Button.RightTrigger, false);
		Engine.Run(10);
		// A bolt's 10, times 0.08 between buddies, times 1.5 received on Hard.
		float lost = 100f - buddy.actorHealth.health;
		Assert.InRange(lost, 1f, 5f);
		// Each bolt costs 10 × 0.08 × 1.5 = 1.2, so the loss must be a multiple of 1.2.
		// Repeat(lost + 0.6, 1.2) − 0.6 is the distance to the nearest multiple; for example, 2.4
		// gives Repeat(3.0, 1.2) − 0.6 = 0.
		Assert.Equal(0f, Mathf.Repeat(lost + 0.6f, 1.2f) - 0.6f, 3);
		Hurt(10f, buddy);
		// Direct damage of 10 becomes 15 on Hard.
		Assert.Equal(lost + 15f, 100f - buddy.actorHealth.health, 3);
	}

	[Fact]
	public void InTheFirstLevelThePlayerWalksAndTheStartButtonPausesAndHoldsHim()
	{
		Engine.Boot("Boot");
		// The boot gets 200 frames, and the new game gets 300 to load its first level.
		Engine.Run(200);
		MenuManagerFactory.instance.GetMenuManager(0).gameStarter.StartNewSinglePlayerGame(0, GameSession.Difficulty.Medium);
		Engine.Run(300);
		Engine.SetJoystickNames("Pad 1");
		player = PlayerManager.instance.GetLocalPlayer(0);
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, -1f);
		Engine.Run(10);
		Assert.True(player.transform.position.z > 1f);
		Hold(Gamepad.Button.Start, true);
		Engine.Run(1);
		Hold(Gamepad.Button.Start, false);
		// A press and release of Start, then 30 frames for the pause menu to open. Over the next
		// 10 frames the player must not move more than 0.01.
		Engine.Run(30);
		Assert.Same(player.playerMenu.pauseMenu, player.playerMenu.currentMenu);
		Vector3 paused = player.transform.position;
		Engine.Run(10);
		Assert.True(Vector3.Distance(paused, player.transform.position) < 0.01f);
	}

	[Fact]
	public void ACoopGameFromTheMenusGivesEachPlayerHisOwnMenu()
	{
		Engine.Boot("Boot");
		Engine.Run(200);
		MenuManagerFactory.instance.GetMenuManager(0).gameStarter.StartNewCoopGame(0, GameSession.Difficulty.Medium);
		Engine.Run(300);
		MenuManager first = PlayerManager.instance.GetLocalPlayer(0).playerMenu, second = PlayerManager.instance.GetLocalPlayer(1).playerMenu;
		Assert.NotNull(second);
		Assert.NotSame(first, second);
		// The second player has a menu of their own, and it is closed.
		Assert.False(second.isOpen);
	}

	[Fact]
	public void AMapLoadedStraightFromAMenuClosesItAndGivesEachLocalPlayerHisMenus()
	{
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
		MenuJobsTests.Tap(KeyCode.Return);
		// as the debug session menu loads its map for two players
		GameSession.instance.numLocalPlayers = 2;
		Application.LoadLevel(MultiplayerScenes.Deathmatch);
		// RunUntil returns true once the second local player exists.
		Assert.True(RunUntil(() => PlayerManager.hasInstance && PlayerManager.instance.GetLocalPlayer(1) != null));
		Assert.Same(MenuManagerFactory.instance.GetMenuManager(1), PlayerManager.instance.GetLocalPlayer(1).playerMenu);
		// The load gave menu manager 1 to the second player and closed menu 0.
		Assert.False(MenuManagerFactory.instance.GetMenuManager(0).isOpen);
		player = PlayerManager.instance.GetLocalPlayer(0);
		Vector3 start = player.transform.position;
		Engine.SetJoystickNames("Pad 1");
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, -1f);
		Engine.Run(10);
		Assert.True(Vector3.Distance(start, player.transform.position) > 1f);
	}
}
