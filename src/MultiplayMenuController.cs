/*
 * The menus' side of a networked game, beside each player's menus: host one, join a listed game or a
 * typed address. Once connected at the title screen (automatch too) the lobby shows, where the players
 * vote for the map; the vote's result starts the deathmatch on that map on every machine through the
 * GameStarter. A failed or lost connection goes back to the main menu; who leaves on his own loads it himself.
 */
using UnityEngine;

public class MultiplayMenuController : MonoBehaviour
{
	public int fragLimit = 10;

	[SerializeField]
	Menu _lobbyMenu;

	bool _inLobby;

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

	// The host button: a game of the connectivity that the main menu chose.
	void HostPressed()
	{
		HostGame(SingletonBehaviour<GameSession>.instance.connectivity);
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
		_inLobby = true;
		SingletonBehaviour<GameSession>.instance.connectivity = connectivity;
		SingletonBehaviour<GameSession>.instance.numLocalPlayers = 1;
		backend.UseMatchmakerFor(connectivity);
	}

	// A connection made at the title screen (the menus' own or automatch's) is for the lobby.
	void OnMultiplayerConnected()
	{
		if (!_inLobby && TitleMenu.hasInstance)
			SetupSession(backend.useMasterServer ? GameSession.Connectivity.Online : GameSession.Connectivity.LAN);
		if (_inLobby)
			GetComponent<MenuManager>().Show(_lobbyMenu);
	}

	void OnMultiplayerDisconnected(Multiplayer.Error error)
	{
		_inLobby = false;
		SingletonBehaviour<GameSession>.instance.connectivity = GameSession.Connectivity.Offline;
		if (error != Multiplayer.Error.None && Application.loadedLevelName != "MainMenu")
			Application.LoadLevel("MainMenu");
	}

	void OnVotingResults(int result)
	{
		if (!_inLobby)
			return;
		_inLobby = false;
		LevelMetadata.MultiplayerLevelDetails map = ScriptableObjectSingleton<LevelMetadata>.instance.multiplayerMaps[SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotingOptions()[result]];
		GetComponent<MenuManager>().gameStarter.StartNewMultiplayerGame(SingletonBehaviour<GameSession>.instance.connectivity, GameSession.GameMode.Deathmatch, Multiplayer.players.Count, fragLimit, map);
	}
}
