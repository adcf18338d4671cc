/*
 * The multiplayer backend over Unity's networking. The host starts a server and advertises it on the
 * LAN and/or the master server; clients find it there or connect by address. The server gives each
 * player an index and shares the roster; every machine then makes its two channels (reliable and
 * unreliable, UnityMultiplayerChannel) through which game packets travel, the host relaying what
 * clients send to each other. A player counts as connected once its channels are known to the host.
 * NetworkInstantiate makes an object on every machine, on the others once they are in the level where
 * it was made; a player who leaves takes the objects he made with him.
 * Settings: GAME_SERVER_PORT (the game server's port, default 25000) and GAME_LAN_PORT (LAN discovery,
 * default 4321).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A connection runs in steps: Begin only starts it, and Unity's callbacks finish it. The host
/// takes index 0 at once, while a client sends Join and waits for the server's Roster to learn its
/// index. Each machine then network-instantiates its own two channels, which come back through
/// RegisterChannel. When the server holds both channels of a player, it marks that player Connected
/// and sends the roster again. Spawn and Despawn requests from other machines wait in _waiting
/// until Update finds this machine indexed and in the matching level.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class UnityMultiplayerBackend : MultiplayerBackend
{
	/// <summary>
	/// The host fills one slot, so InitializeServer accepts maxPlayers - 1 = 3 connections.
	/// </summary>
	public const int maxPlayers = 4;
	public const string gameType = "MultiplayerGame";

	public bool useLANMatchmaker = true;
	public bool useMasterServer;

	public float debugSimulatedLatency;
	public float debugSimulatedPacketJitter;
	public float debugSimulatedPacketLoss;

	// The channel prefabs, one a sync mode, and every prefab that NetworkInstantiate may make.
	public GameObject reliableChannelPrefab;
	public GameObject unreliableChannelPrefab;
	public GameObject[] networkPrefabs = new GameObject[0];

	public static int serverPort = Setting("GAME_SERVER_PORT", 25000);

	/// <summary>
	/// Indexed by player index; each dictionary maps a channel's sync mode, as an int, to that
	/// player's channel.
	/// </summary>
	private Dictionary<int, UnityMultiplayerChannel>[] _channels = new Dictionary<int, UnityMultiplayerChannel>[8];
	// Objects made or removed elsewhere wait until this machine has its index and is in their level.
	private List<KeyValuePair<string, Action>> _waiting = new List<KeyValuePair<string, Action>>();
	private bool _leaving;
	private int _lastViewNumber;

	/// <summary>
	/// An unset or non-numeric variable falls back to the default: "26000" gives 26000, while "abc"
	/// gives 25000.
	/// </summary>
	static int Setting(string name, int value)
	{
		int set;
		return int.TryParse(Environment.GetEnvironmentVariable(name), out set) ? set : value;
	}

	void Awake()
	{
		UnityLANMatchmaker.broadcastPort = Setting("GAME_LAN_PORT", UnityLANMatchmaker.broadcastPort);
	}

	string localName
	{
		get { return PlayerManager.chosenPlayerName; }
	}

	/// <summary>
	/// An entry is removed before it runs, and i-- keeps the next entry from being skipped. Entries
	/// for other levels stay queued.
	/// </summary>
	void Update()
	{
		for (int i = 0; i < _waiting.Count && localPlayer != null; i++)
			if (_waiting[i].Key == Application.loadedLevelName)
			{
				Action waiting = _waiting[i].Value;
				_waiting.RemoveAt(i--);
				waiting();
			}
	}

	// ---- finding, hosting and joining ----

	public void RequestHostList()
	{
		if (useLANMatchmaker)
			UnityLANMatchmaker.RequestHostList(gameType);
		if (useMasterServer)
			MasterServer.RequestHostList(gameType);
	}

	// Online games are listed by the master server, LAN games by LAN discovery.
	public void UseMatchmakerFor(GameSession.Connectivity connectivity)
	{
		// Only one matchmaker is used at a time: Online uses the master server, and every other
		// connectivity uses LAN discovery.
		useMasterServer = connectivity == GameSession.Connectivity.Online;
		useLANMatchmaker = !useMasterServer;
	}

	public HostData[] PollHostList()
	{
		List<HostData> hosts = new List<HostData>();
		if (useLANMatchmaker)
			hosts.AddRange(UnityLANMatchmaker.PollHostList());
		if (useMasterServer)
			hosts.AddRange(MasterServer.PollHostList());
		return hosts.ToArray();
	}

	public void StartServer()
	{
		Begin(Network.InitializeServer(maxPlayers - 1, serverPort, false));
	}

	public void Connect(HostData host)
	{
		string ip;
		int port;
		// An address found by LAN discovery for the host's guid is used directly; otherwise Unity
		// connects through the HostData.
		if (useLANMatchmaker && UnityLANMatchmaker.hasInstance && UnityLANMatchmaker.FindHost(host.guid, out ip, out port))
			Begin(Network.Connect(ip, port));
		else
			Begin(Network.Connect(host));
	}

	public void Connect(string ip)
	{
		Begin(Network.Connect(ip, serverPort));
	}

	/// <summary>
	/// NoError means only that the attempt started; OnServerInitialized, OnConnectedToServer or
	/// OnFailedToConnect reports the outcome later.
	/// </summary>
	void Begin(NetworkConnectionError error)
	{
		if (error == NetworkConnectionError.NoError)
		{
			Multiplayer.SwitchBackend(this);
			_leaving = false;
			connectionState = Multiplayer.ConnectionState.Connecting;
			return;
		}
		DebugUtils.LogError("Multiplayer: " + error);
		connectionState = Multiplayer.ConnectionState.Disconnected;
		Multiplayer.SendToAll("OnMultiplayerDisconnected", Multiplayer.Error.ConnectionFailed);
	}

	public override void Disconnect()
	{
		// Marks the drop as chosen, so OnDisconnectedFromServer reports Error.None instead of
		// LostConnection. When not connected, no callback follows, so the state is set here.
		_leaving = true;
		UnityLANMatchmaker.UnregisterHost();
		if (Network.peerType != NetworkPeerType.Disconnected)
			Network.Disconnect();
		else
			connectionState = Multiplayer.ConnectionState.Disconnected;
	}

	void OnServerInitialized()
	{
		localPlayer = hostPlayer = new MultiplayerPlayer(0, localName, Network.player.guid);
		_players.Clear();
		_players.Add(localPlayer);
		Connected();
		if (useLANMatchmaker)
			UnityLANMatchmaker.RegisterHost(gameType, localName);
		if (useMasterServer)
			MasterServer.RegisterHost(gameType, localName);
	}

	void OnConnectedToServer()
	{
		// The client has no index yet; the server assigns one in Join and sends it in the roster.
		networkView.RPC("Join", RPCMode.Server, localName);
	}

	void Connected()
	{
		connectionState = Multiplayer.ConnectionState.Connected;
		// Each machine makes only its own channels, and Network.Instantiate creates them on every
		// machine.
		Network.Instantiate(reliableChannelPrefab, Vector3.zero, Quaternion.identity, 0);
		Network.Instantiate(unreliableChannelPrefab, Vector3.zero, Quaternion.identity, 0);
		Multiplayer.SendToAll("OnMultiplayerConnected", null);
	}

	void OnFailedToConnect(NetworkConnectionError error)
	{
		DebugUtils.LogWarning("Multiplayer: failed to connect: " + error);
		connectionState = Multiplayer.ConnectionState.Disconnected;
		Multiplayer.SendToAll("OnMultiplayerDisconnected", Multiplayer.Error.ConnectionFailed);
	}

	void OnDisconnectedFromServer(NetworkDisconnection how)
	{
		_players.Clear();
		localPlayer = hostPlayer = null;
		_waiting.Clear();
		connectionState = Multiplayer.ConnectionState.Disconnected;
		Multiplayer.SendToAll("OnMultiplayerDisconnected", _leaving ? Multiplayer.Error.None : Multiplayer.Error.LostConnection);
	}

	void OnFailedToBroadcastLAN()
	{
		DebugUtils.LogWarning("Multiplayer: the game can't be advertised on the LAN");
	}

	// ---- the roster: the server's to give ----

	[RPC]
	void Join(string playerName, NetworkMessageInfo info)
	{
		// Takes the lowest free index: with players 0 and 2 present, the newcomer gets 1. The
		// player stays unconnected until both of its channels register.
		int index = 0;
		while (_players.Exists(p => p.playerIndex == index))
			index++;
		_players.Add(new MultiplayerPlayer(index, playerName, info.sender.guid));
		SendRoster();
	}

	void OnPlayerDisconnected(NetworkPlayer player)
	{
		// Drops that player's buffered RPCs, so players who join later are not sent its spawns.
		Network.RemoveRPCs(player);
		MultiplayerPlayer gone = GetMultiplayerPlayer(player.guid);
		if (gone == null)
			return;
		Left(gone);
		SendRoster();
	}

	void Left(MultiplayerPlayer player)
	{
		_players.Remove(player);
		// The values are copied so the loop does not run over the live dictionary.
		if (_channels[player.playerIndex] != null)
			foreach (UnityMultiplayerChannel channel in new List<UnityMultiplayerChannel>(_channels[player.playerIndex].Values))
				Destroy(channel.gameObject);
		_channels[player.playerIndex] = null;
		foreach (MultiplayerView view in FindObjectsOfType(typeof(MultiplayerView)))
			if (view.owner == player)
				Destroy(view.gameObject);
		Multiplayer.SendToAll("OnMultiplayerPlayerLeft", player);
	}

	void SendRoster()
	{
		List<string> lines = new List<string>();
		foreach (MultiplayerPlayer p in _players)
			lines.Add(p.playerIndex + "\t" + p.guid + "\t" + (int)p.state + "\t" + p.name);
		// Sent to the others only; the server keeps its own list directly.
		networkView.RPC("Roster", RPCMode.Others, string.Join("\n", lines.ToArray()));
	}

	[RPC]
	void Roster(string roster)
	{
		List<MultiplayerPlayer> before = new List<MultiplayerPlayer>(_players);
		List<MultiplayerPlayer> joined = new List<MultiplayerPlayer>();
		_players.Clear();
		foreach (string line in roster.Split('\n'))
		{
			string[] fields = line.Split(new[] { '\t' }, 4);
			int index = int.Parse(fields[0]);
			// A player already known by index and guid keeps the same object, so references held
			// elsewhere stay valid.
			MultiplayerPlayer player = before.Find(p => p.playerIndex == index && p.guid == fields[1]) ?? new MultiplayerPlayer(index, fields[3], fields[1]);
			MultiplayerPlayer.ConnectionState state = (MultiplayerPlayer.ConnectionState)int.Parse(fields[2]);
			// Only other players who have just become Connected are announced; this machine is
			// not.
			if (state == MultiplayerPlayer.ConnectionState.Connected && !player.isConnected && player.guid != Network.player.guid)
				joined.Add(player);
			player.state = state;
			_players.Add(player);
			before.Remove(player);
		}
		hostPlayer = _players.Find(p => p.playerIndex == 0);
		// Players missing from the new roster have left; the local player is never removed this
		// way.
		foreach (MultiplayerPlayer gone in before)
			if (gone != localPlayer)
				Left(gone);
		// This runs once, when this client first finds its own guid in the roster, and it starts
		// the client's channels.
		if (localPlayer == null && (localPlayer = _players.Find(p => p.guid == Network.player.guid)) != null)
			Connected();
		foreach (MultiplayerPlayer player in joined)
			Multiplayer.SendToAll("OnMultiplayerPlayerJoined", player);
	}

	public MultiplayerPlayer GetMultiplayerPlayer(string guid)
	{
		return _players.Find(p => p.guid == guid);
	}

	// ---- channels and packets ----

	public void RegisterChannel(UnityMultiplayerChannel channel, int playerIndex)
	{
		if (_channels[playerIndex] == null)
			_channels[playerIndex] = new Dictionary<int, UnityMultiplayerChannel>();
		_channels[playerIndex][(int)channel.networkView.stateSynchronization] = channel;
		MultiplayerPlayer player = _players.Find(p => p.playerIndex == playerIndex);
		// Only the server promotes a player, and only once both of the player's channels are
		// known.
		if (!Network.isServer || player == null || player.isConnected || _channels[playerIndex].Count < 2)
			return;
		player.state = MultiplayerPlayer.ConnectionState.Connected;
		SendRoster();
		if (player != localPlayer)
			Multiplayer.SendToAll("OnMultiplayerPlayerJoined", player);
	}

	public void UnregisterChannel(UnityMultiplayerChannel channel)
	{
		// by the entry: the channel's NetworkView may be gone before it
		foreach (Dictionary<int, UnityMultiplayerChannel> playerChannels in _channels)
			if (playerChannels != null)
				foreach (KeyValuePair<int, UnityMultiplayerChannel> entry in new List<KeyValuePair<int, UnityMultiplayerChannel>>(playerChannels))
					if (ReferenceEquals(entry.Value, channel))
						playerChannels.Remove(entry.Key);
	}

	/// <summary>
	/// Sends on the local player's own channel whose sync mode matches reliable; the channel
	/// handles targetPlayerMask.
	/// </summary>
	public override void Send(int targetPlayerMask, byte[] data, bool reliable)
	{
		UnityMultiplayerChannel channel;
		NetworkStateSynchronization sync = reliable ? NetworkStateSynchronization.ReliableDeltaCompressed : NetworkStateSynchronization.Unreliable;
		if (localPlayer != null && _channels[localPlayer.playerIndex] != null && _channels[localPlayer.playerIndex].TryGetValue((int)sync, out channel))
			channel.Send(targetPlayerMask, data);
		else
			DebugUtils.LogWarning("Multiplayer: no " + sync + " channel to send on");
	}

	public void OnPacketReceived(NetworkPlayer sender, byte[] packet, bool reliable)
	{
		MultiplayerBuffer buffer = new MultiplayerBuffer(packet);
		int viewID = MultiplayerView.unallocatedID;
		// Every packet begins with the target view's ID; packets for a view that cannot be found
		// are dropped.
		buffer.Serialize(ref viewID);
		MultiplayerView view = MultiplayerView.Find(viewID);
		if (view != null)
			view.OnPacketReceived(buffer);
	}

	// ---- objects made and removed on every machine ----

	public override GameObject NetworkInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (!Multiplayer.isConnected)
			return base.NetworkInstantiate(prefab, position, rotation);
		// Each player has its own ID range, and each call reserves 100 IDs. For example, player
		// 1's third spawn gives 2 × 10000000 + 300 = 20000300.
		int firstViewID = (localPlayer.playerIndex + 1) * 10000000 + (_lastViewNumber += 100);
		// The RPC is buffered, so players who join later also make the object, once they are in
		// the level where it was made.
		networkView.RPC("Spawn", RPCMode.OthersBuffered, prefab.name, firstViewID, localPlayer.playerIndex, position, rotation, Application.loadedLevelName);
		return Spawn(prefab, firstViewID, localPlayer, position, rotation);
	}

	GameObject Spawn(GameObject prefab, int firstViewID, MultiplayerPlayer owner, Vector3 position, Quaternion rotation)
	{
		GameObject go = Instantiate(prefab, position, rotation) as GameObject;
		MultiplayerView[] views = go.GetComponentsInChildren<MultiplayerView>();
		for (int i = 0; i < views.Length; i++)
		{
			// Views get consecutive IDs in the order GetComponentsInChildren returns them.
			views[i].viewID = firstViewID + i;
			views[i].owner = owner;
		}
		go.SendMessage("OnMultiplayerInstantiate", owner, SendMessageOptions.DontRequireReceiver);
		return go;
	}

	[RPC]
	void Spawn(string prefabName, int firstViewID, int ownerIndex, Vector3 position, Quaternion rotation, string level)
	{
		// Prefabs are matched by name against networkPrefabs only.
		GameObject prefab = Array.Find(networkPrefabs, p => p != null && p.name == prefabName);
		if (prefab == null)
			DebugUtils.LogError("Multiplayer: no network prefab named " + prefabName);
		else
			_waiting.Add(new KeyValuePair<string, Action>(level, () => Spawn(prefab, firstViewID, Multiplayer.GetPlayerFromIndex(ownerIndex), position, rotation)));
	}

	public override void NetworkDestroy(GameObject go)
	{
		MultiplayerView view = go.GetComponent<MultiplayerView>();
		// Only a MultiplayerView on the object itself makes the removal reach the other machines;
		// the local object is destroyed either way.
		if (Multiplayer.isConnected && view != null)
			networkView.RPC("Despawn", RPCMode.OthersBuffered, view.viewID, Application.loadedLevelName);
		Destroy(go);
	}

	[RPC]
	void Despawn(int viewID, string level)
	{
		_waiting.Add(new KeyValuePair<string, Action>(level, () => {
			// If the view has already gone, the queued removal does nothing.
			if (MultiplayerView.Find(viewID) != null)
				Destroy(MultiplayerView.Find(viewID).gameObject);
		}));
	}
}
