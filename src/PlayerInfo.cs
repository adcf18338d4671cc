/*
 * Holds a player's scene object and network record, and derives a display name from them.
 */
using UnityEngine;

public class PlayerInfo
{

	public GameObject playerObject;
	public MultiplayerPlayer multiplayerPlayer;
	public int localPlayerIndex;
	public bool isLocal = true;

	public string name
	{ 
		get 
		{
			if(Multiplayer.connectionState != Multiplayer.ConnectionState.Offline && multiplayerPlayer != null)
			{
				return multiplayerPlayer.name;
			}
			// The network record's name is used only when online and present; otherwise index 0
			// gives "Player 1", or "Player 1 (bot)" when the player is not local.
			return isLocal ? "Player " + (localPlayerIndex + 1)
				: "Player " + (localPlayerIndex + 1) + " (bot)";
		}
	}
}
