/*
 * The front of the multiplayer layer: the current backend, the session's connection state, this
 * machine's player, the host and everyone else, networked spawning, and the session messages that
 * scene scripts receive by name (OnMultiplayerConnected, OnMultiplayerDisconnected(Error),
 * OnMultiplayerPlayerJoined/Left(MultiplayerPlayer)).
 */
using System.Collections.Generic;
using UnityEngine;

public static class Multiplayer
{
	public enum ConnectionState
	{
		Offline,
		Disconnected,
		Connecting,
		Connected
	}

	public enum Error
	{
		None,
		ConnectionFailed,
		LostConnection
	}

	private static MultiplayerBackend _backend;
	private static MultiplayerPlayer _offlinePlayer = new MultiplayerPlayer(0, "Player", null) { state = MultiplayerPlayer.ConnectionState.Connected };
	private static List<MultiplayerPlayer> _offlinePlayers = new List<MultiplayerPlayer> { _offlinePlayer };

	public static MultiplayerBackend backend
	{
		get { return _backend; }
	}

	public static ConnectionState connectionState
	{
		get { return _backend == null ? ConnectionState.Offline : _backend.connectionState; }
	}

	public static bool isConnected
	{
		get { return connectionState == ConnectionState.Connected; }
	}

	public static bool isHost
	{
		get { return !isConnected || player == hostPlayer; }
	}

	// This machine's player; with no session, a local one.
	public static MultiplayerPlayer player
	{
		get { return _backend != null && _backend.localPlayer != null ? _backend.localPlayer : _offlinePlayer; }
	}

	public static MultiplayerPlayer hostPlayer
	{
		get { return _backend != null && _backend.hostPlayer != null ? _backend.hostPlayer : player; }
	}

	public static List<MultiplayerPlayer> players
	{
		get { return _backend != null && _backend.localPlayer != null ? _backend.players : _offlinePlayers; }
	}

	public static void SwitchBackend(MultiplayerBackend newBackend)
	{
		if (_backend == newBackend)
			return;
		if (_backend != null && isConnected)
			_backend.Disconnect();
		_backend = newBackend;
	}

	public static void Disconnect()
	{
		if (_backend != null)
			_backend.Disconnect();
	}

	public static MultiplayerPlayer GetPlayerFromIndex(int index)
	{
		return players.Find(p => p.playerIndex == index);
	}

	public static GameObject NetworkInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return _backend != null ? _backend.NetworkInstantiate(prefab, position, rotation) : Object.Instantiate(prefab, position, rotation) as GameObject;
	}

	public static void NetworkDestroy(GameObject go)
	{
		if (_backend != null)
			_backend.NetworkDestroy(go);
		else
			Object.Destroy(go);
	}

	// The receivers are private methods on unrelated objects: every active script gets it.
	public static void SendToAll(string message, object value)
	{
		HashSet<GameObject> objects = new HashSet<GameObject>();
		foreach (MonoBehaviour script in Object.FindObjectsOfType(typeof(MonoBehaviour)))
			if (objects.Add(script.gameObject))
				script.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
	}
}
