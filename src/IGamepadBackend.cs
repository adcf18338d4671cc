/*
 * What Gamepad asks of a platform's gamepad input, per player number (0 for the first local player).
 */
using UnityEngine;

public interface IGamepadBackend
{
	bool IsGamepadAvailable(int playerNumber);
	string GetGamepadName(int playerNumber);
	Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber);
	bool GetButton(Gamepad.Button button, int playerNumber);
	bool GetButtonUp(Gamepad.Button button, int playerNumber);
	bool GetButtonDown(Gamepad.Button button, int playerNumber);
}
