/*
 * What kind of game is being played: alone, split-screen co-op or networked, at which difficulty and
 * with how many local players and bots. The menus set it up before a level loads and the level's
 * scripts read it. Build and store facts (Ouya build, full game owned) are static.
 */
using UnityEngine;

public class GameSession : SingletonBehaviour<GameSession>
{
	// Offline is the only value that is not networked.
	public enum Connectivity
	{
		Offline,
		Online,
		LAN
	}

	public enum GameMode
	{
		SinglePlayer,
		Versus,
		Coop,
		Deathmatch
	}

	// In this order: the menus use the value as an index.
	public enum Difficulty
	{
		Easy,
		Medium,
		Hard,
		Nightmare
	}

	public static KeyCode BackButton = KeyCode.Escape;

	public static bool isOuyaBuild
	{
		get { return false; }
	}

	// The full game is owned when the registered store lists it among the products it restores. No
	// store is registered on this machine, so the full game stays locked.
	public static bool isGameUnlocked
	{
		get
		{
			bool owned = false;
			if (PurchaseSystem.hasInstance)
				PurchaseSystem.instance.RestoreTransactions((ok, products) => owned = ok && products.Exists(p => p.id == PurchaseDatabase.fullGameProduct));
			return owned;
		}
	}

	public static LevelMetadata.DifficultyMultipliers CurrentDifficultyMultipliers
	{
		get { return LevelMetadata.instance.difficultyMultipliers[(int)instance.difficulty]; }
	}

	public Connectivity connectivity;

	public GameMode gameMode;

	public Difficulty difficulty = Difficulty.Medium;

	public int numLocalPlayers = 1;

	public int numBots;

	public bool autoEnableBots;

	public int numPlayers { get; private set; }

	public int fragLimit { get; private set; }

	// Two players sharing one touch screen, each holding one side of it.
	public bool isTabletSplitScreen
	{
		get { return numLocalPlayers == 2 && !isOuyaBuild && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer); }
	}

	// Unlocked on this machine; no other machine can own the full game here either.
	public bool anyClientsUnlockedGame
	{
		get { return isGameUnlocked; }
	}

	// The players' colours alternate between the two default sets.
	public LevelMetadata.PlayerColours GetMultiplayerColours(MultiplayerPlayer player)
	{
		return player.playerIndex % 2 == 0 ? LevelMetadata.instance.defaultPlayer1Colours : LevelMetadata.instance.defaultPlayer2Colours;
	}

	public void SetupSessionForSinglePlayer(Difficulty d)
	{
		SetupLocalSession(GameMode.SinglePlayer, 1, d);
	}

	public void SetupSessionForCoop(Difficulty d)
	{
		SetupLocalSession(GameMode.Coop, 2, d);
	}

	void SetupLocalSession(GameMode mode, int localPlayers, Difficulty d)
	{
		gameMode = mode;
		connectivity = Connectivity.Offline;
		numLocalPlayers = localPlayers;
		numPlayers = localPlayers;
		numBots = 0;
		difficulty = d;
	}

	public void SetupSessionForMultiplayer(GameMode gameMode, Connectivity connectivity, int numPlayers, int fragLimit)
	{
		this.gameMode = gameMode;
		this.connectivity = connectivity;
		this.numPlayers = numPlayers;
		this.fragLimit = fragLimit;
		numLocalPlayers = 1;
		numBots = 0;
	}
}
