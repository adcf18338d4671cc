/*
 * The on-screen controls of a player's HUD: a move stick (x strafe, y forward), a look pad (a delta
 * each frame), fire and revive buttons, and the weapon switch (WeaponSwitcher writes
 * weaponSelectionDelta; PlayerControls reads and clears it). This machine has no touch screen: no
 * touch ever moves them, so they stay at rest and the pads drive the player.
 */
using UnityEngine;

public class TouchScreenInput : MonoBehaviour
{
	public Vector2 lookDelta { get; private set; }
	public Vector2 movement { get; private set; }
	public bool isTriggerPulled { get; private set; }
	public bool isRevivePressed { get; private set; }
	public int weaponSelectionDelta { get; set; }
}
