/*
 * The multiplayer scenes: the networking systems that every menu and map scene holds (kept once across
 * scenes by EnforceUnique), the menus' side (a host button in the network menu, the join menu that
 * lists the LAN's games and joins one or a typed address, and the lobby, where the players see who
 * is there, vote for the map and can leave), the network session scene that the
 * main menu's host button loads (the debug session menu) and the deathmatch maps: a walled floor
 * with its node map, four spawn points, the menus, the level's common objects and the networked
 * player.
 */
using UnityEngine;

public static class MultiplayerScenes
{
	public const string Deathmatch = "DeathmatchMap";

	// The prefab of the networking systems: backend, automatch and the lobby's vote.
	static GameObject systems;
	public static GameObject networkPlayer;

	public static void Register()
	{
		// a clone's predicted body passes through the players
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("NetworkPrediction"));
		GameObject reliable = Engine.BuildAsset(() => Channel("ReliableChannel", NetworkStateSynchronization.ReliableDeltaCompressed));
		GameObject unreliable = Engine.BuildAsset(() => Channel("UnreliableChannel", NetworkStateSynchronization.Unreliable));
		networkPlayer = Engine.BuildAsset(() =>
		{
			GameObject player = PlayerScenes.BuildPlayer();
			player.name = "NetworkPlayer";
			MultiplayerView view = player.AddComponent<MultiplayerView>();
			view.observed = player.GetComponent<Player>();
			view.stateSynchronization = NetworkStateSynchronization.Unreliable;
			return player;
		});
		systems = Engine.BuildAsset(() =>
		{
			GameObject go = new GameObject("MultiplayerSystems", typeof(NetworkView), typeof(UnityMultiplayerBackend), typeof(UnityMatchmaker),
				typeof(MultiplayerView), typeof(MultiplayerVotingSystem), typeof(GameSession));
			go.GetComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
			UnityMultiplayerBackend backend = go.GetComponent<UnityMultiplayerBackend>();
			backend.reliableChannelPrefab = reliable;
			backend.unreliableChannelPrefab = unreliable;
			backend.networkPrefabs = new[] { networkPlayer };
			Scenes.Set(go.GetComponent<MultiplayerView>(), "_viewID", 1);
			return go;
		});
		Engine.RegisterScene("playertest", BuildSession);
		foreach (LevelMetadata.MultiplayerLevelDetails map in ScriptableObjectSingleton<LevelMetadata>.instance.multiplayerMaps)
			Engine.RegisterScene(map.sceneName, BuildDeathmatch);
		// the debug session menu's own map
		Engine.RegisterScene("D1M2", BuildDeathmatch);
	}

	static GameObject Channel(string name, NetworkStateSynchronization sync)
	{
		GameObject go = new GameObject(name, typeof(NetworkView), typeof(UnityMultiplayerChannel));
		go.GetComponent<NetworkView>().stateSynchronization = sync;
		return go;
	}

	public static void AddMultiplayer()
	{
		GameObject holder = new GameObject("Multiplayer");
		holder.SetActive(false);
		EnforceUnique unique = holder.AddComponent<EnforceUnique>();
		Scenes.Set(unique, "_dontDestroyOnLoad", true);
		Scenes.Set(unique, "_prefabsToLoad", new[] { systems });
		holder.SetActive(true);
	}

	// A player's menus: a host button in the network menu and the lobby that connecting brings in.
	public static void AddMenus(GameObject root, MenuManager manager, Menu network)
	{
		MultiplayMenuController controller = root.AddComponent<MultiplayMenuController>();
		MenuScenes.Element(network.gameObject, "Host lobby", 0f, "Host lobby", controller, "HostPressed", null);
		Menu join = MenuScenes.NewMenu(network.transform.parent.gameObject, "Join menu", null);
		Scenes.Set(network.transform.Find("Join game").GetComponent<MenuElement>(), "_linkedMenu", join);
		JoinLanMenuController lan = join.gameObject.AddComponent<JoinLanMenuController>();
		UIScrollList games = MenuScenes.Child(join.gameObject, "Games", 3f).AddComponent<UIScrollList>();
		MenuElement row = MenuScenes.Element(games.gameObject, "Game", 0f, "", null, null, null);
		MenuScenes.Text(row.gameObject, "Players", 0f, "");
		Scenes.Set(row, "doDeepSearchForParentContainer", true);
		Scenes.Set(lan, "_menuManager", manager);
		Scenes.Set(lan, "_gameScrollList", games);
		Scenes.Set(lan, "_buttonPrefab", row.gameObject);
		Scenes.Set(lan, "_joinByIpPrefab", Engine.BuildAsset(() =>
		{
			GameObject byAddress = new GameObject("Join by address");
			MenuElement button = MenuScenes.Element(byAddress, "Join", 0f, "Join address", null, "JoinByIP", null);
			MenuScenes.Text(MenuScenes.Child(button.gameObject, "Address", 0f).AddComponent<UITextField>().gameObject, "Address text", 0f, "");
			return byAddress;
		}));
		Scenes.Set(lan, "_loadingIcon", MenuScenes.Child(join.gameObject, "Searching", 4f).AddComponent<MenuListLayout>());
		Scenes.Set(lan, "_refreshElement", MenuScenes.Element(join.gameObject, "Refresh", 0f, "Refresh", lan, "RefreshList", null));
		Menu lobby = MenuScenes.NewMenu(network.transform.parent.gameObject, "Lobby menu", "Lobby");
		Scenes.Set(controller, "_lobbyMenu", lobby);
		VotingMenuController voting = lobby.gameObject.AddComponent<VotingMenuController>();
		Transform[] ticks = new Transform[3];
		MeshRenderer[] images = new MeshRenderer[3];
		SpriteText[] names = new SpriteText[3];
		for (int i = 0; i < 3; i++)
		{
			MenuElement map = MenuScenes.Element(lobby.gameObject, "Map " + (i + 1), 6f - i, "", voting, "Map" + i + "Selected", null);
			map.gameObject.AddComponent<MeshRenderer>();
			names[i] = map.text;
			images[i] = MenuScenes.Child(map.gameObject, "Image", 0f).AddComponent<MeshRenderer>();
			ticks[i] = MenuScenes.Child(map.gameObject, "Ticks", 0f).transform;
		}
		MeshRenderer[] avatars = new MeshRenderer[4];
		SpriteText[] players = new SpriteText[4];
		for (int i = 0; i < 4; i++)
		{
			players[i] = MenuScenes.Text(lobby.gameObject, "Player " + (i + 1), 2.5f - 0.5f * i, "");
			avatars[i] = MenuScenes.Child(players[i].gameObject, "Avatar", 0f).AddComponent<MeshRenderer>();
			avatars[i].sharedMaterial = new Material((Shader)null);
		}
		MenuScenes.Element(lobby.gameObject, "Leave", 0f, "Leave", voting, "DisconnectPressed", null);
		Scenes.Set(voting, "_playerTickPrefab", Engine.BuildAsset(() => new GameObject("Your vote")));
		Scenes.Set(voting, "_tickPrefab", Engine.BuildAsset(() => new GameObject("Vote")));
		Scenes.Set(voting, "_tickTransformsOnMap", ticks);
		Scenes.Set(voting, "_mapImages", images);
		Scenes.Set(voting, "_mapNames", names);
		Scenes.Set(voting, "playerAvatars", avatars);
		Scenes.Set(voting, "_playerNames", players);
		Scenes.Set(voting, "_status", MenuScenes.Text(lobby.gameObject, "Status", 3f, ""));
		Scenes.Set(voting, "_leftLockIcon", MenuScenes.Child(lobby.gameObject, "Left lock", 6f).AddComponent<MeshRenderer>());
		Scenes.Set(voting, "_rightLockIcon", MenuScenes.Child(lobby.gameObject, "Right lock", 4f).AddComponent<MeshRenderer>());
		Scenes.Set(voting, "_menuManager", manager);
	}

	static void BuildSession()
	{
		AddMultiplayer();
		GameObject menu = new GameObject("DebugSessionMenu", typeof(DebugSessionMenu));
		menu.GetComponent<DebugSessionMenu>().debugScenes = new[] { Deathmatch };
	}

	// A walled floor with its node map baked (the map's nodes start at the world origin, so the floor
	// lies beyond it), four spawn points facing its middle, the menus, the level's common objects and
	// the players'.
	static void BuildDeathmatch()
	{
		SessionScenes.AddSession();
		LevelScenes.AddMenus();
		Transform level = new GameObject("Level", typeof(GameController), typeof(LevelManager), typeof(MusicManager), typeof(MultiAudioManager)).transform;
		View(level.gameObject, level.GetComponent<GameController>(), 2);
		Vector3 middle = new Vector3(20f, 0f, 20f);
		EnemyScenes.Box(level, "Floor", middle + new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f));
		EnemyScenes.Box(level, "Ceiling", middle + new Vector3(0f, 6.5f, 0f), new Vector3(40f, 1f, 40f));
		for (int i = 0; i < 4; i++)
		{
			Quaternion side = Quaternion.AngleAxis(90f * i, Vector3.up);
			EnemyScenes.Box(level, "Wall" + i, middle + side * new Vector3(0f, 3f, 20.5f), i % 2 == 0 ? new Vector3(40f, 6f, 1f) : new Vector3(1f, 6f, 40f));
			GameObject spawn = new GameObject("SpawnPoint" + i);
			spawn.tag = "SpawnPoint";
			spawn.transform.position = middle + side * new Vector3(0f, 0f, 15f);
			spawn.transform.rotation = Quaternion.LookRotation(-(side * Vector3.forward));
		}
		EnemyScenes.BakeNodeMap(level);
		GameObject mainCamera = new GameObject("Main Camera", typeof(Camera));
		mainCamera.tag = "MainCamera";
		PlayerScenes.AddPlayerObjects(level, mainCamera.camera);
		PlayerManager players = level.GetComponentInChildren<PlayerManager>();
		Scenes.Set(players, "_playerPrefab", networkPlayer);
		View(players.gameObject, players, 3);
	}

	// A scene object's view, its ID fixed in the scene.
	static void View(GameObject go, MonoBehaviour observed, int viewID)
	{
		MultiplayerView view = go.AddComponent<MultiplayerView>();
		view.observed = observed;
		Scenes.Set(view, "_viewID", viewID);
	}
}
