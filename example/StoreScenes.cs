/*
 * The store and score keepers as a scene holds them, and the debug scene launcher's scene.
 */
using UnityEngine;

public static class StoreScenes
{
	public const string DebugMenu = "DebugMenu";

	public static void Register()
	{
		Engine.RegisterScene(DebugMenu, BuildDebugMenu);
	}

	// The debug scene launcher, listing the local scenes it may load, with the session that the scene
	// it loads keeps; its scenes' server is a setting (GAME_DEBUG_SCENES_URL), in place of the host
	// that its URLs name.
	static void BuildDebugMenu()
	{
		SessionScenes.AddSession();
		DebugMenu menu = new GameObject(DebugMenu).AddComponent<DebugMenu>();
		string server = System.Environment.GetEnvironmentVariable("GAME_DEBUG_SCENES_URL") ?? "http://127.0.0.1";
		Scenes.Set(menu, "_sceneNames", new[] { MenuScenes.MainMenu });
		Scenes.Set(menu, "_getPath", server + "/Projects/get.php?level=");
		Scenes.Set(menu, "_listPath", server + "/Projects/list.php");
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
