using System.Collections.Generic;
using UnityEngine;

public class LevelExit : MonoBehaviour 
{
	private List<Player> _playersInExit;

	public LevelExit() { }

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
		foreach (GameObject player in SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects()) {
			Player pl = player.GetComponent<Player>();
			if (pl != null && !_playersInExit.Contains(pl)) {
				allPlayers = false;
				break;
			}
		}

		if(allPlayers) {
			SingletonBehaviour<GameController>.instance.EndLevel();
		}
	}
}
