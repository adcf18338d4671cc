/*
 * The game's persistent session object, as each scene that can start the game holds it: a "Game"
 * object kept across loads (EnforceUnique) that brings in the session, the saves and the quality
 * controller (first, as its Start comes before the others), the store and the leaderboard keeper,
 * with a draw distance and fog for each quality level. A scene builder calls AddSession; a later
 * scene's copy gives way to the first.
 */
using UnityEngine;

public static class SessionScenes
{
	static GameObject sessionPrefab;

	public static void Register()
	{
		sessionPrefab = Engine.BuildAsset(() => {
			GameObject session = new GameObject("Session", typeof(QualityController), typeof(GameSession), typeof(SaveGameManager),
				typeof(PurchaseDatabase), typeof(LeaderboardManager));
			QualityController.CustomSettings[] custom = new QualityController.CustomSettings[QualitySettings.names.Length];
			for (int i = 0; i < custom.Length; i++)
				custom[i] = new QualityController.CustomSettings { drawDistance = 100f + 50f * i, enableFog = i > 0 };
			Scenes.Set(session.GetComponent<QualityController>(), "_customSettings", custom);
			return session;
		});
	}

	public static GameObject AddSession()
	{
		GameObject game = new GameObject("Game", typeof(EnforceUnique));
		Scenes.Set(game.GetComponent<EnforceUnique>(), "_dontDestroyOnLoad", true);
		Scenes.Set(game.GetComponent<EnforceUnique>(), "_prefabsToLoad", new[] { sessionPrefab });
		return game;
	}
}
