/*
 * One player of a multiplayer session, as every machine knows it: one object per player on each
 * machine, so players compare by reference. playerIndex is the player's bit in every target mask.
 */
using UnityEngine;

public class MultiplayerPlayer
{
	public enum ConnectionState
	{
		Connecting,
		Connected
	}

	public MultiplayerPlayer(int playerIndex, string name, string guid)
	{
		this.playerIndex = playerIndex;
		this.name = name;
		this.guid = guid;
	}

	public int playerIndex { get; private set; }

	public string name { get; set; }

	// The backend's own key for the player (NetworkPlayer.guid for Unity's networking).
	public string guid { get; set; }

	public ConnectionState state { get; set; }

	public bool isConnected
	{
		get { return state == ConnectionState.Connected; }
	}

	// A platform's avatar; none here.
	public Texture2D profilePicture { get; set; }
}
