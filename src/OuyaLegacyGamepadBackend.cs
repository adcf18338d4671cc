/*
 * Implements IGamepadBackend as a backend that never reports a gamepad. Every query returns false,
 * null or a zero vector for any player number or button.
 */
using UnityEngine;

public class OuyaLegacyGamepadBackend : IGamepadBackend
{
    public static float analogDeadzone = 0.35f;

    public bool IsGamepadAvailable(int playerNumber) { return false; }
    public string GetGamepadName(int playerNumber) { return null; }
    public Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber) { return Vector2.zero; }
    public bool GetButton(Gamepad.Button button, int playerNumber) { return false; }
    public bool GetButtonUp(Gamepad.Button button, int playerNumber) { return false; }
    public bool GetButtonDown(Gamepad.Button button, int playerNumber) { return false; }
}
