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
		Engine.Run(20);
		Assert.True(player.inventory.GetAmmoCount(player.currentWeapon) < ammo);
		Assert.True(target.health < 100f);
		Assert.Contains(player.inventory.GetAmmoCount(player.currentWeapon).ToString(), Screen());
	}
}
