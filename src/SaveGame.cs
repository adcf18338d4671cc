/*
 * Serializable save-slot snapshot: the level scene name, the difficulty and, for up to two
 * players, health, weapon and inventory.
 */
using System;
using UnityEngine;

[Serializable]
public class SaveGame
{
	[Serializable]
	public class InventorySave
	{
		public bool available;

		public int ammoCount;
	}

	[Serializable]
	public class PlayerSave
	{
		public InventorySave[] inventoryDetails;

		public int currentWeaponIndex;

		public float playerHealth;
	}

	public PlayerSave[] players = new PlayerSave[2];

	public string currentLevel = string.Empty;

	public GameSession.Difficulty difficulty = GameSession.Difficulty.Medium;
}
