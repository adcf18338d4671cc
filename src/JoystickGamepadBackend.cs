/*
 * The gamepad backend for this machine: reads the engine's joystick input. Player p's pad is joystick
 * p+1; it is available while the engine lists a joystick name for it. Its buttons are
 * KeyCode.Joystick{p+1}Button{m}, m being the Gamepad.Button's number (Cross 0, Circle 1, Square 2,
 * Triangle 3, LeftShoulder 4, RightShoulder 5, LeftTrigger 6, RightTrigger 7, Start 8, DPadUp 9,
 * DPadDown 10, DPadLeft 11, DPadRight 12). Its sticks are the axes "Joystick{p+1} Axis1" (left x),
 * "Axis2" (left y), "Axis3" (right x) and "Axis4" (right y), from -1 to 1, y positive when pushed down,
 * with GamepadUtils' dead zone.
 */
using UnityEngine;

public class JoystickGamepadBackend : IGamepadBackend
{
	public static KeyCode GetKeyCode(Gamepad.Button button, int playerNumber)
	{
		return KeyCode.Joystick1Button0 + 20 * playerNumber + (int)button;
	}

	public static string GetAxisName(Gamepad.AnalogStick stick, int playerNumber, bool y)
	{
		return "Joystick" + (playerNumber + 1) + " Axis" + ((int)stick * 2 + (y ? 2 : 1));
	}

	public bool IsGamepadAvailable(int playerNumber)
	{
		string[] names = Input.GetJoystickNames();
		return playerNumber >= 0 && playerNumber < names.Length && !string.IsNullOrEmpty(names[playerNumber]);
	}

	public string GetGamepadName(int playerNumber)
	{
		return IsGamepadAvailable(playerNumber) ? Input.GetJoystickNames()[playerNumber] : null;
	}

	public Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber)
	{
		return new Vector2(GamepadUtils.ApplyDeadZone(Input.GetAxis(GetAxisName(analogStick, playerNumber, false))),
			GamepadUtils.ApplyDeadZone(Input.GetAxis(GetAxisName(analogStick, playerNumber, true))));
	}

	public bool GetButton(Gamepad.Button button, int playerNumber) { return playerNumber >= 0 && Input.GetKey(GetKeyCode(button, playerNumber)); }
	public bool GetButtonUp(Gamepad.Button button, int playerNumber) { return playerNumber >= 0 && Input.GetKeyUp(GetKeyCode(button, playerNumber)); }
	public bool GetButtonDown(Gamepad.Button button, int playerNumber) { return playerNumber >= 0 && Input.GetKeyDown(GetKeyCode(button, playerNumber)); }
}
