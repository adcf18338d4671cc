/*
 * The menus' side of a networked game: host one, join a listed game or a typed address; in the lobby
 * the players vote for the map, and the vote's result starts the deathmatch on that map on every
 * machine. A failed or lost connection goes back to the main menu.
 */
using UnityEngine;

public class MultiplayMenuController : MonoBehaviour
{
	public int fragLimit = 10;

	UnityMultiplayerBackend backend
	{
		get
		{
			UnityMultiplayerBackend unityBackend = FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
			Multiplayer.SwitchBackend(unityBackend);
			return unityBackend;
		}
	}

	void Start()
	{
		SingletonBehaviour<MultiplayerVotingSystem>.instance.onVotingResults += OnVotingResults;
	}

	void OnDestroy()
	{
		if (SingletonBehaviour<MultiplayerVotingSystem>.hasInstance)
			SingletonBehaviour<MultiplayerVotingSystem>.instance.onVotingResults -= OnVotingResults;
	}

	public void HostGame(GameSession.Connectivity connectivity)
	{
		SetupSession(connectivity);
		backend.StartServer();
	}

	public void JoinGame(HostData host, GameSession.Connectivity connectivity)
	{
		SetupSession(connectivity);
		backend.Connect(host);
	}

	public void JoinGame(string ip)
	{
		SetupSession(GameSession.Connectivity.LAN);
		backend.Connect(ip);
	}

	void SetupSession(GameSession.Connectivity connectivity)
	{
		SingletonBehaviour<GameSession>.instance.connectivity = connectivity;
		SingletonBehaviour<GameSession>.instance.numLocalPlayers = 1;
	}

	void OnMultiplayerDisconnected(Multiplayer.Error error)
	{
		SingletonBehaviour<GameSession>.instance.connectivity = GameSession.Connectivity.Offline;
		if (Application.loadedLevelName != "MainMenu")
			Application.LoadLevel("MainMenu");
	}

	void OnVotingResults(int result)
	{
		LevelMetadata.MultiplayerLevelDetails map = ScriptableObjectSingleton<LevelMetadata>.instance.multiplayerMaps[SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotingOptions()[result]];
		SingletonBehaviour<GameSession>.instance.SetupSessionForMultiplayer(GameSession.GameMode.Deathmatch, SingletonBehaviour<GameSession>.instance.connectivity, Multiplayer.players.Count, fragLimit);
		Application.LoadLevel(map.sceneName);
	}
}
