/*
 * The multiplayer scenes: the networking systems that every menu and map scene holds (kept once across
 * scenes by EnforceUnique), the network session scene that the main menu's host button loads (the
 * debug session menu) and the deathmatch map.
 */
using UnityEngine;

public static class MultiplayerScenes
{
	public const string Deathmatch = "DeathmatchMap";

	// The prefab of the networking systems: backend, automatch, the lobby's vote and the menus' side.
	static GameObject systems;

	public static void Register()
	{
		GameObject reliable = Engine.BuildAsset(() => Channel("ReliableChannel", NetworkStateSynchronization.ReliableDeltaCompressed));
		GameObject unreliable = Engine.BuildAsset(() => Channel("UnreliableChannel", NetworkStateSynchronization.Unreliable));
		systems = Engine.BuildAsset(() =>
		{
			GameObject go = new GameObject("MultiplayerSystems", typeof(NetworkView), typeof(UnityMultiplayerBackend), typeof(UnityMatchmaker),
				typeof(MultiplayerView), typeof(MultiplayerVotingSystem), typeof(MultiplayMenuController), typeof(GameSession));
			go.GetComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
			UnityMultiplayerBackend backend = go.GetComponent<UnityMultiplayerBackend>();
			backend.reliableChannelPrefab = reliable;
			backend.unreliableChannelPrefab = unreliable;
			Scenes.Set(go.GetComponent<MultiplayerView>(), "_viewID", 1);
			return go;
		});
		Engine.RegisterScene("playertest", BuildSession);
		Engine.RegisterScene(Deathmatch, BuildDeathmatch);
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

	static void BuildSession()
	{
		AddMultiplayer();
		GameObject menu = new GameObject("DebugSessionMenu", typeof(DebugSessionMenu));
		menu.GetComponent<DebugSessionMenu>().debugScenes = new[] { Deathmatch };
	}

	// A floor with four spawn points facing its middle.
	static void BuildDeathmatch()
	{
		AddMultiplayer();
		GameObject floor = new GameObject("Floor", typeof(BoxCollider));
		floor.layer = LayerMask.NameToLayer("World");
		floor.transform.localScale = new Vector3(40f, 1f, 40f);
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		for (int i = 0; i < 4; i++)
		{
			GameObject spawn = new GameObject("SpawnPoint" + i);
			spawn.tag = "SpawnPoint";
			spawn.transform.position = Quaternion.AngleAxis(90f * i, Vector3.up) * new Vector3(0f, 1f, 15f);
			spawn.transform.rotation = Quaternion.LookRotation(-spawn.transform.position.normalized);
		}
	}
}
