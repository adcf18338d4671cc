/*
 * Saved records kept apart from the numbered save slots.
 */
public enum SaveType
{
	Leaderboard
}
