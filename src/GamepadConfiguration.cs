/*
 * How a player's sticks are laid out (a per-player setting, stored as an int): which stick moves and
 * which one looks. PlayerControls applies it.
 */
public enum GamepadConfiguration
{
	Default,
	SouthPaw,
	Legacy,
	LegacySouthPaw
}
