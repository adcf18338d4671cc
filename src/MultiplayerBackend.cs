/*
 * What the multiplayer session runs over (Unity's networking, Game Center): it keeps the players and
 * the connection state, and carries packets to the players in a target mask.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MultiplayerBackend : MonoBehaviour
{
	protected List<MultiplayerPlayer> _players = new List<MultiplayerPlayer>();

	public Multiplayer.ConnectionState connectionState { get; protected set; }

	// This machine's player, once the session has given it an index.
	public MultiplayerPlayer localPlayer { get; protected set; }

	public MultiplayerPlayer hostPlayer { get; protected set; }

	public List<MultiplayerPlayer> players
	{
		get { return _players; }
	}

	public abstract void Send(int targetPlayerMask, byte[] data, bool reliable);

	public abstract void Disconnect();

	// With no session an object is only this machine's.
	public virtual GameObject NetworkInstantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return Instantiate(prefab, position, rotation) as GameObject;
	}

	public virtual void NetworkDestroy(GameObject go)
	{
		Destroy(go);
	}
}
