/*
 * The settings saved for the whole game rather than a slot: controls, volumes, brightness, quality
 * and the touch-control layout, plus the player's name. quality is the engine level minus one;
 * -2 means no preference.
 */
using System;
using UnityEngine;

[Serializable]
public class GlobalSaveData
{
	public string playerName = "";

	public int lookSensitivity = 50;

	public bool invertAim;

	public bool lookSpring;

	public bool autoAim = true;

	public bool useStaticMoveStick;

	public GamepadConfiguration gamepadConfiguration;

	public float musicVolume = 1f;

	public float soundVolume = 1f;

	public float brightness = 0.5f;

	public int quality = -2;

	public Vector3 fireButtonOffset;

	public Vector3 moveStickOffset;
}
