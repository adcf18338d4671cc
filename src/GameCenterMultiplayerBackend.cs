/*
 * The Game Center backend. Game Center is not on this machine: finding a match always fails, and
 * nothing is ever connected through it.
 */
using UnityEngine;

public class GameCenterMultiplayerBackend : MultiplayerBackend
{
	public void FindMatch(int minPlayers, int maxPlayers, bool useMatchmakerUI)
	{
		DebugUtils.LogWarning("Game Center is not available");
		connectionState = Multiplayer.ConnectionState.Disconnected;
		Multiplayer.SendToAll("OnMultiplayerDisconnected", Multiplayer.Error.ConnectionFailed);
	}

	public override void Send(int targetPlayerMask, byte[] data, bool reliable)
	{
	}

	public override void Disconnect()
	{
	}
}
