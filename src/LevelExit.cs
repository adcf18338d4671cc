/*
 * Tracks which players are inside this trigger and ends the level through the game controller once
 * every player object from the player manager is inside. Only entering rechecks this; leaving just
 * removes the player.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelExit : MonoBehaviour 
{
	/// <summary>
	/// Holds each player at most once, kept unique by the Contains checks.
	/// </summary>
	private List<Player> _playersInExit;

	private void Awake() 
	{
		_playersInExit = new List<Player>();
	}

	private void OnTriggerEnter(Collider other) 
	{
		if (other.gameObject.layer == LayerPresets.Player) {
			Player player = other.gameObject.GetComponent<Player>();
			if (player != null && !_playersInExit.Contains(player)) {
				_playersInExit.Add(player);
			}
			
			CheckForAllPlayers();
		}
	}

	private void OnTriggerExit(Collider other) 
	{
		if (other.gameObject.layer == LayerPresets.Player) {
			Player player = other.gameObject.GetComponent<Player>();
			if (player != null && _playersInExit.Contains(player)) {
				_playersInExit.Remove(player);
			}
		}
	}

	private void CheckForAllPlayers() 
	{
		bool allPlayers = true;
		foreach (GameObject playerObject in SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects()) {
			Player player = playerObject.GetComponent<Player>();
			// Objects without a Player component are skipped, and with no player objects at all
			// allPlayers stays true, so the level ends.
			if (player != null && !_playersInExit.Contains(player)) {
				allPlayers = false;
				break;
			}
		}

		if(allPlayers) {
			SingletonBehaviour<GameController>.instance.EndLevel();
		}
	}
}
