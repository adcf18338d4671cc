/*
 * The player's jobs through the example's PlayerRange level: spawning through PlayerManager, the
 * pad's sticks and buttons, firing at the target, pickups, damage and death, switching weapons, the
 * HUD's numbers, and the player's part of a save.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerJobsTests : EngineTest
{
	Player player;

	void StartRange()
	{
		Engine.Boot("PlayerRange");
		Engine.Run(5);
		player = PlayerManager.instance.GetLocalPlayer(0);
		Engine.SetJoystickNames("Pad 1");
	}

	void Stick(Gamepad.AnalogStick stick, float x, float y)
	{
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(stick, 0, false), x);
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(stick, 0, true), y);
	}

	void Hold(Gamepad.Button button, bool down)
	{
		Engine.SetKey(JoystickGamepadBackend.GetKeyCode(button, 0), down);
	}

	List<string> Screen() { return UIManager.VisibleTexts(); }

	[Fact]
	public void ASpawnedPlayerWalksAndTurnsWithTheSticks()
	{
		StartRange();
		Assert.NotNull(player);
		Assert.Same(player, player.playerHUD.player);
		Vector3 start = player.transform.position;
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, -1f);
		Engine.Run(30);
		Assert.True(player.transform.position.z - start.z > 3f);
		Assert.Equal(start.y, player.transform.position.y, 1);
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, 0f);
		Stick(Gamepad.AnalogStick.RightAnalog, 1f, 0f);
		Engine.Run(10);
		Assert.True(player.transform.eulerAngles.y > 10f);
	}

	[Fact]
	public void TheTriggerFiresBoltsThatHurtTheTargetAndSpendAmmo()
	{
		StartRange();
		ActorHealth target = GameObject.Find("Target").GetComponent<ActorHealth>();
		int ammo = player.inventory.GetAmmoCount(player.currentWeapon);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(10);
		Hold(Gamepad.Button.RightTrigger, false);
		Engine.Run(1);
		Assert.True(player.inventory.GetAmmoCount(player.currentWeapon) < ammo);
		Assert.Contains(player.inventory.GetAmmoCount(player.currentWeapon).ToString(), Screen());
		Engine.Run(10);
		Assert.True(target.health < 100f);
	}

	void Hurt(float damage)
	{
		Actor target = GameObject.Find("Target").GetComponent<Actor>();
		player.actorHealth.InflictDamage(new DamageInfo(player.collider, target, damage, target.transform.position, player.transform.position, Vector3.forward, false));
	}

	[Fact]
	public void PickupsGiveAWeaponAndHealthButNotWhatThePlayerIsFullOf()
	{
		StartRange();
		Stick(Gamepad.AnalogStick.RightAnalog, 0f, 0f);
		// Walk right over the health and ammo pickups, full of both, to the rifle.
		Stick(Gamepad.AnalogStick.LeftAnalog, 1f, 0f);
		Engine.Run(45);
		Stick(Gamepad.AnalogStick.LeftAnalog, 0f, 0f);
		Engine.Run(5);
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
		Assert.Equal(Mathf.Min(100f, hurt + 25f), player.actorHealth.health, 3);
		Assert.False(GameObject.Find("HealthPickup").GetComponent<Pickup>().canPickup);
	}

	[Fact]
	public void APlayerAloneDiesOfDamageAndTheDeathIsScored()
	{
		StartRange();
		Hurt(10f);
		Engine.Run(1);
		float afterOneHit = player.actorHealth.health;
		Assert.True(afterOneHit < 100f);
		Assert.Contains(Mathf.FloorToInt(afterOneHit + 0.999f).ToString(), Screen());
		for (int i = 0; i < 100 && !player.actorHealth.isDead; i++)
			Hurt(50f);
		Assert.True(player.actorHealth.isDead);
		Assert.False(player.actorHealth.isDowned);
		Assert.Equal(1, ScoreController.instance.GetSortedScores()[0].deaths);
	}

	[Fact]
	public void TheDPadCyclesThroughTheWeaponsThatHaveAmmo()
	{
		StartRange();
		Weapon rifle = player.inventory.GetWeaponFromIndex(1), launcher = player.inventory.GetWeaponFromIndex(2);
		player.inventory.UnlockWeapon(launcher);
		player.inventory.GiveAmmo(launcher, 5);
		player.inventory.UnlockWeapon(rifle);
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
		Assert.Equal("Blaster", player.currentWeapon.name);
	}

	[Fact]
	public void AnEmptyWeaponGivesWayToTheBestAndTheBlasterRecharges()
	{
		StartRange();
		Weapon blaster = player.inventory.GetWeaponFromIndex(0), launcher = player.inventory.GetWeaponFromIndex(2);
		player.inventory.UnlockWeapon(launcher);
		player.inventory.GiveAmmo(launcher, 1);
		player.playerWeapon.SwitchToWeapon(launcher);
		Hold(Gamepad.Button.RightTrigger, true);
		Engine.Run(3);
		Hold(Gamepad.Button.RightTrigger, false);
		Engine.Run(2);
		Assert.Equal("Blaster", player.currentWeapon.name);
		player.inventory.SetAmmoCount(blaster, 0);
		Engine.Run(16);
		Assert.Equal(1, player.inventory.GetAmmoCount(blaster));
	}

	[Fact]
	public void ThePlayersStateGoesIntoTheSaveAndComesBackOnTheNextSpawn()
	{
		StartRange();
		player.inventory.UnlockWeapon(player.inventory.GetWeaponFromIndex(1));
		player.inventory.GiveAmmo(player.inventory.GetWeaponFromIndex(1), 7);
		player.playerWeapon.SwitchToWeapon(player.inventory.GetWeaponFromIndex(1));
		Hurt(30f);
		float health = player.actorHealth.health;
		SaveGame.PlayerSave save = new SaveGame.PlayerSave();
		player.PopulateSaveData(save);
		Assert.Equal(1, save.currentWeaponIndex);
		Assert.Equal(health, save.playerHealth);
		Assert.Equal(7, save.inventoryDetails[1].ammoCount);

		SaveGameManager.instance.SelectSlot(false, 0);
		SaveGameManager.instance.Save(ScriptableObjectSingleton<LevelMetadata>.instance.episodes[0].levels[0]);
		// The level again, from the save.
		Object.Destroy(player.gameObject);
		Engine.Run(1);
		Engine.Boot("PlayerRange");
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
		GameSession.instance.gameMode = GameSession.GameMode.Coop;
		for (int i = 0; i < 100 && !player.actorHealth.isDowned; i++)
			Hurt(50f);
		Assert.True(player.actorHealth.isDowned);
		Assert.False(player.actorHealth.isDead);
		Engine.Run(14 * 30);
		Assert.False(player.actorHealth.isDead);
		Engine.Run(2 * 30);
		Assert.True(player.actorHealth.isDead);
	}
}
