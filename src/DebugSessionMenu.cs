/*
 * Draws an immediate-mode debug menu where a tester picks a networking backend, hosts or joins a
 * game, adjusts GameSession settings, or loads a scene directly. The currentMenu delegate holds
 * the screen drawn on each OnGUI pass. Each menu method both draws its controls and reassigns
 * currentMenu when a button is pressed, so a switch shows from the next GUI pass. Start finds the
 * backends in the scene, makes the Unity backend active and requests the host list that UnityMenu
 * later polls. Once LoadLevel starts an async load, OnGUI draws only a progress bar.
 */
using UnityEngine;

public class DebugSessionMenu : MonoBehaviour {
	private const string gameType = "DebugSession";
	private const string gameName = "Debug game";
	private const string gameComment = "Debug comment";

	public string[] debugScenes;

	private AsyncOperation loadOperation;
	
	/// <summary>
	/// Buttons are at least 5% of the screen height, e.g. 40 px on an 800 px tall screen.
	/// </summary>
	private float minButtonHeight {
		get { return Screen.height * 0.05f; }
	}
	
	/// <summary>
	/// Awake sets this to LobbyMenu, so the first OnGUI pass has a screen to draw.
	/// </summary>
	private System.Action currentMenu;

	private UnityMultiplayerBackend _unityBackend;
	private GameCenterMultiplayerBackend _gameCenterBackend;

	private string _debugIP = "127.0.0.1";
	
	private void Awake(){
		currentMenu = LobbyMenu;
	}

	private void Start () {
		// The `as` casts leave the field null when no such component exists in the scene.
		_unityBackend = FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
		_gameCenterBackend = FindObjectOfType(typeof(GameCenterMultiplayerBackend)) as GameCenterMultiplayerBackend;

		Multiplayer.SwitchBackend(_unityBackend);

		MasterServer.ipAddress = "netgame.game-server.example";
		Network.natFacilitatorIP = "netgame.game-server.example";

		// Asked for early, so PollHostList in UnityMenu may already have results when that screen
		// opens.
		MasterServer.RequestHostList(gameType);
	}

	/// <summary>
	/// Draws the current value and one button per enum member, returning the clicked member or the
	/// unchanged value; callers must assign the result back on each pass.
	/// </summary>
	private T SelectEnum<T>(string label, T current) where T: struct, System.IConvertible {
		GUILayout.BeginHorizontal();
		GUILayout.Label(label + ": " + current.ToString());
		foreach (var value in System.Enum.GetValues(typeof(T))) {
			if (GUILayout.Button(value.ToString(), GUILayout.MinHeight(minButtonHeight)))
				current = (T)value;
		}
		GUILayout.EndHorizontal();

		return current;
	}

	private void OnGUI() {
		// While a load runs, the menus are skipped entirely.
		if (loadOperation != null) {
			GUI.Label(new Rect(Screen.width  * 0.45f, Screen.height * 0.4f, 500, 50), "Loading...");

			var loadingRect = new Rect(Screen.width * 0.25f, Screen.height * 0.45f, Screen.width * 0.5f, Screen.height * 0.1f);
			GUI.Box(loadingRect, Mathf.RoundToInt(loadOperation.progress * 100f) + "%");
			// The second box is scaled to the progress: at 0.5 on a 1000 px wide screen the outer
			// box is 500 px and the fill 250 px.
			loadingRect.width *= loadOperation.progress;
			GUI.Box(loadingRect, string.Empty);
			
			return;
		}
	
		GUILayout.BeginArea(new Rect(Screen.width * 0.25f, Screen.height * 0.25f, Screen.width * 0.5f, Screen.height * 0.5f));

		if (currentMenu != null)
			currentMenu();

		GUILayout.EndArea();
	}
	
	private void LoadLevel(string sceneName) {
		
		loadOperation = Application.LoadLevelAsync(sceneName);
	}
	
	private void ConnectingMenu() {
		GUILayout.Label("Connection state:" + Multiplayer.connectionState + " Player state: " + Multiplayer.player.state);
		foreach (var player in Multiplayer.players) {
			GUILayout.Label(player.playerIndex + " : " + player.name + " = " + player.state);
		}
		
		// Checked on every pass: the host loads at once, while a client waits until the host
		// player reports Connected. Setting loadOperation then stops OnGUI from calling the menus.
		if (Multiplayer.isConnected) {
			if (Multiplayer.isHost || Multiplayer.hostPlayer.state == MultiplayerPlayer.ConnectionState.Connected) {
				LoadLevel("D1M2");
			}
		}
	
		if (GUILayout.Button("Disconnect", GUILayout.MinHeight(minButtonHeight))) {
			Multiplayer.Disconnect();
			currentMenu = LobbyMenu;
		}
		
		// Returns to the lobby when the connection drops without the Disconnect button being
		// pressed.
		if (Multiplayer.connectionState == Multiplayer.ConnectionState.Disconnected) {
			currentMenu = LobbyMenu;
		}
	}
	
	private void UnityMenu() {
		if (GUILayout.Button("Start Server", GUILayout.MinHeight(minButtonHeight))) {
			GameSession.instance.numLocalPlayers = 1;
			GameSession.instance.connectivity = GameSession.Connectivity.Online;

			currentMenu = ConnectingMenu;
			
			_unityBackend.StartServer();
			// Registers under the same gameType that Start and the refresh button request, so
			// other clients can list this host.
			MasterServer.RegisterHost(gameType, gameName);
		}
		
		foreach (var host in MasterServer.PollHostList()) {
			if (GUILayout.Button(host.gameName + " - " + host.connectedPlayers + " / " + host.playerLimit, GUILayout.MinHeight(minButtonHeight))) {
				// Full hosts are still listed, but clicking them does nothing.
				if (host.connectedPlayers < host.playerLimit) {
					GameSession.instance.numLocalPlayers = 1;
					GameSession.instance.connectivity = GameSession.Connectivity.Online;

					_unityBackend.Connect(host);
					currentMenu = ConnectingMenu;
				}
			}
		}
		
		if (GUILayout.Button("Refresh game list", GUILayout.MinHeight(minButtonHeight))) {
			MasterServer.RequestHostList(gameType);
		}
		
		if (GUILayout.Button("Back", GUILayout.MinHeight(minButtonHeight))) {
			currentMenu = LobbyMenu;
		}
	}

	private void GameCenterMenu() {
		if (GUILayout.Button("Find Match", GUILayout.MinHeight(minButtonHeight))) {
			GameSession.instance.connectivity = GameSession.Connectivity.Online;
			GameSession.instance.numLocalPlayers = 1;
			GameSession.instance.gameMode = GameSession.GameMode.Deathmatch;
			// Both matchmaking buttons set the same session state and differ only in the last
			// FindMatch argument.
			_gameCenterBackend.FindMatch(2, 4, false);
			currentMenu = ConnectingMenu;
		}

		if (GUILayout.Button("Find Match With Matchmaker", GUILayout.MinHeight(minButtonHeight))) {
			GameSession.instance.connectivity = GameSession.Connectivity.Online;
			GameSession.instance.numLocalPlayers = 1;
			GameSession.instance.gameMode = GameSession.GameMode.Deathmatch;
			_gameCenterBackend.FindMatch(2, 4, true);
			currentMenu = ConnectingMenu;
		}

		if (GUILayout.Button("Back", GUILayout.MinHeight(minButtonHeight))) {
			currentMenu = LobbyMenu;
		}
	}
	
	private void LobbyMenu() {
		if (GUILayout.Button("Unity backend", GUILayout.MinHeight(minButtonHeight))) {
			Multiplayer.SwitchBackend(_unityBackend);
			currentMenu = UnityMenu;
		}

		if (GUILayout.Button("Advanced stuff", GUILayout.MinHeight(minButtonHeight))) {
			currentMenu = AdvancedMenu;
		}
	}
	
	private void AdvancedMenu() {
		if (GUILayout.Button("Go back", GUILayout.MinHeight(minButtonHeight))) {
			currentMenu = LobbyMenu;
		}

		// Each row writes straight back to GameSession, so a click takes effect immediately.
		GameSession.instance.gameMode = SelectEnum("Game Mode", GameSession.instance.gameMode);
		GameSession.instance.connectivity = SelectEnum("Connectivity", GameSession.instance.connectivity);
		GameSession.instance.difficulty = SelectEnum("Difficulty", GameSession.instance.difficulty);

		GUILayout.BeginHorizontal();
		GUILayout.Label("Number of players: " + GameSession.instance.numLocalPlayers);
		// The buttons limit the local player count to 1 through 4.
		for (int i = 1; i <= 4; i++) {
			if (GUILayout.Button(i.ToString(), GUILayout.MinHeight(minButtonHeight))) {
				GameSession.instance.numLocalPlayers = i;
			}
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Debug IP:");
		_debugIP = GUILayout.TextField(_debugIP, GUILayout.MinHeight(minButtonHeight));
		if (GUILayout.Button("Connect")) {
			Multiplayer.SwitchBackend(_unityBackend);
			// A direct IP connect forces LAN connectivity, overriding the Connectivity row above.
			GameSession.instance.connectivity = GameSession.Connectivity.LAN;
			_unityBackend.Connect(_debugIP);
			currentMenu = ConnectingMenu;
		}
		GUILayout.EndHorizontal();
		
		// The clicked scene is remembered and loaded after the loop, so every scene button is
		// still drawn on this pass.
		string sceneToLoad = null;
		GUILayout.Label("Scene select:");
		foreach (var leScene in debugScenes) {
		    if (GUILayout.Button(leScene, GUILayout.MinHeight(minButtonHeight))) {
		        sceneToLoad = leScene;
		    }
		}

		if (sceneToLoad != null) {
		    LoadLevel(sceneToLoad);
		}
	}
	
	private void OnMultiplayerConnected() {
	}
}
