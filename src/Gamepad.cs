/*
 * The players' gamepads: buttons, the two analog sticks (y positive when pushed down) and the D-pad
 * of each local player's pad, read through a backend. On this machine the backend is
 * JoystickGamepadBackend (the engine's joystick input); OuyaLegacyGamepadBackend is the OUYA one.
 */
using UnityEngine;

public static class Gamepad
{
	public enum AnalogStick
	{
		LeftAnalog,
		RightAnalog
	}

	// The order gives each button's joystick button number on this machine (see JoystickGamepadBackend).
	public enum Button
	{
		Cross,
		Circle,
		Square,
		Triangle,
		LeftShoulder,
		RightShoulder,
		LeftTrigger,
		RightTrigger,
		Start,
		DPadUp,
		DPadDown,
		DPadLeft,
		DPadRight
	}

	public const int maxGamepads = 4;

	public static IGamepadBackend backend = new JoystickGamepadBackend();

	public static bool IsGamepadAvailable()
	{
		for (int i = 0; i < maxGamepads; i++)
		{
			if (backend.IsGamepadAvailable(i))
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsGamepadAvailable(int playerNumber) { return backend.IsGamepadAvailable(playerNumber); }

	public static string GetGamepadName(int playerNumber) { return backend.GetGamepadName(playerNumber); }

	public static Vector2 GetAnalogStick(AnalogStick stick, int playerNumber) { return backend.GetAnalogStick(stick, playerNumber); }

	public static bool GetButton(Button button, int playerNumber) { return backend.GetButton(button, playerNumber); }

	public static bool GetButtonDown(Button button, int playerNumber) { return backend.GetButtonDown(button, playerNumber); }

	// Pressed on any player's pad.
	public static bool GetButtonDown(Button button)
	{
		for (int i = 0; i < maxGamepads; i++)
		{
			if (backend.GetButtonDown(button, i))
			{
				return true;
			}
		}
		return false;
	}

	// The D-pad as a stick: x right, y down.
	public static Vector2 GetDPad(int playerNumber)
	{
		return new Vector2((GetButton(Button.DPadRight, playerNumber) ? 1f : 0f) - (GetButton(Button.DPadLeft, playerNumber) ? 1f : 0f),
			(GetButton(Button.DPadDown, playerNumber) ? 1f : 0f) - (GetButton(Button.DPadUp, playerNumber) ? 1f : 0f));
	}
}
