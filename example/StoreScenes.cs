/*
 * The store and score keepers as a scene holds them, and the debug scene launcher's scene.
 */
using UnityEngine;

public static class StoreScenes
{
	public static void Register()
	{
		Engine.RegisterScene("DebugMenu", BuildDebugMenu);
	}

	// The debug scene launcher, listing the local scenes it may load.
	static void BuildDebugMenu()
	{
		new GameObject("GameSession", typeof(GameSession));
		Scenes.Set(new GameObject("DebugMenu").AddComponent<DebugMenu>(), "_sceneNames", new[] { "MainMenu" });
	}

	// The deathmatch scoreboard: names, kills and deaths in three text columns (needs the level's
	// ScoreController; it hides itself until shown).
	public static ScoreTable AddScoreTable(Transform parent)
	{
		ScoreTable table = new GameObject("ScoreTable").AddComponent<ScoreTable>();
		table.transform.parent = parent;
		foreach (string column in new[] { "_playerNames", "_playerKills", "_playerDeaths" })
		{
			SpriteText text = new GameObject(column, typeof(SpriteText)).GetComponent<SpriteText>();
			text.transform.parent = table.transform;
			Scenes.Set(table, column, text);
		}
		return table;
	}
}
