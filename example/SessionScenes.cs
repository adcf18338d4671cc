/*
 * The game's persistent session object, as each scene that can start the game holds it: a "Game"
 * object kept across loads (EnforceUnique) that brings in the session. A scene builder calls
 * AddSession; a later scene's copy gives way to the first.
 */
using UnityEngine;

public static class SessionScenes
{
	static GameObject sessionPrefab;

	public static void Register()
	{
		sessionPrefab = Engine.BuildAsset(() => new GameObject("Session", typeof(GameSession)));
	}

	public static GameObject AddSession()
	{
		GameObject game = new GameObject("Game", typeof(EnforceUnique));
		Scenes.Set(game.GetComponent<EnforceUnique>(), "_dontDestroyOnLoad", true);
		Scenes.Set(game.GetComponent<EnforceUnique>(), "_prefabsToLoad", new[] { sessionPrefab });
		return game;
	}
}
