/*
 * Starts the mini-boss music when the walker wakes and triggers the level alarm when it dies.
 */
using UnityEngine;

public class WalkerMiniBoss : MonoBehaviour 
{
	public void OnWalkerWake ()
	{
		SingletonBehaviour<MusicManager>.instance.StartMiniBossMusic();
	}

	public void OnWalkerDeath ()
	{
		SingletonBehaviour<LevelManager>.instance.TriggerAlarm();
	}
}
