/*
 * The game's level data: the campaign's episodes of levels, the title scene, the multiplayer maps,
 * the players' default colours, the multipliers for each difficulty and the enemies' dissolve look.
 * The data is held as serialized defaults; the later campaign levels need the full game.
 */
using System;
using UnityEngine;

public class LevelMetadata : ScriptableObjectSingleton<LevelMetadata>
{
	[Serializable]
	public class LevelDetails
	{
		public string sceneName;
		public bool fullversionLevel;
		public string musicName = string.Empty;
		public string levelIntroDialog = string.Empty;
		public NSDialogSystem.Character dialogCharacter;
	}

	[Serializable]
	public class Episode
	{
		public LevelDetails[] levels;
	}

	[Serializable]
	public class MultiplayerLevelDetails
	{
		public string sceneName;
		public string displayName;
		public Material mapImage;
	}

	[Serializable]
	public class PlayerColours
	{
		public Color primaryColour;
		public Color secondaryColour;
		public Color illuminationColour;
	}

	// Scales what the enemies and the players' damage do at one difficulty.
	[Serializable]
	public class DifficultyMultipliers
	{
		public float aimTime = 1f;
		public float rangedRateOfFire = 1f;
		public float spawnsPerSpawnPoint = 1f;
		public float playerDamageReceivedMultiplier = 1f;
		public float playerDamageSelfMultiplier = 1f;
	}

	public string titleScreenSceneName = "MainMenu";

	public Episode[] episodes = {
		new Episode { levels = new[] {
			new LevelDetails { sceneName = "Level1", musicName = "Game" },
			new LevelDetails { sceneName = "Level2", fullversionLevel = true, musicName = "Game", levelIntroDialog = "DLG_LEVEL2_INTRO", dialogCharacter = NSDialogSystem.Character.Agent },
			new LevelDetails { sceneName = "Level3", fullversionLevel = true, musicName = "Game", levelIntroDialog = "DLG_LEVEL3_INTRO", dialogCharacter = NSDialogSystem.Character.Agent }
		} }
	};

	public MultiplayerLevelDetails[] multiplayerMaps = {
		new MultiplayerLevelDetails { sceneName = "DeathmatchFoundry", displayName = "Foundry", mapImage = new Material(Shader.Find("Diffuse")) },
		new MultiplayerLevelDetails { sceneName = "DeathmatchMap", displayName = "Deathmatch", mapImage = new Material(Shader.Find("Diffuse")) },
		new MultiplayerLevelDetails { sceneName = "DeathmatchReactor", displayName = "Reactor", mapImage = new Material(Shader.Find("Diffuse")) }
	};

	public PlayerColours defaultPlayer1Colours = new PlayerColours { primaryColour = new Color(0.2f, 0.4f, 0.8f), secondaryColour = new Color(0.8f, 0.8f, 0.8f), illuminationColour = Color.cyan };

	public PlayerColours defaultPlayer2Colours = new PlayerColours { primaryColour = new Color(0.8f, 0.2f, 0.2f), secondaryColour = new Color(0.8f, 0.8f, 0.8f), illuminationColour = Color.yellow };

	// One for each GameSession.Difficulty, in its order.
	public DifficultyMultipliers[] difficultyMultipliers = {
		new DifficultyMultipliers { aimTime = 1.5f, rangedRateOfFire = 1.5f, spawnsPerSpawnPoint = 0.5f, playerDamageReceivedMultiplier = 0.5f, playerDamageSelfMultiplier = 0.5f },
		new DifficultyMultipliers(),
		new DifficultyMultipliers { aimTime = 0.75f, rangedRateOfFire = 0.75f, spawnsPerSpawnPoint = 1.5f, playerDamageReceivedMultiplier = 1.5f },
		new DifficultyMultipliers { aimTime = 0.5f, rangedRateOfFire = 0.5f, spawnsPerSpawnPoint = 2f, playerDamageReceivedMultiplier = 2f }
	};

	public Shader dissolveShader = Shader.Find("Dissolve");

	public Texture dissolveTexture;

	public float dissolveSpeed = 1f;

	public LevelDetails currentLevelDetails
	{
		get { return GetCurrentLevel(Application.loadedLevelName); }
	}

	// Null for a scene that is not a campaign level.
	public LevelDetails GetCurrentLevel(string sceneName)
	{
		int episode, level;
		GetLevelIndex(sceneName, out episode, out level);
		return episode < 0 ? null : episodes[episode].levels[level - 1];
	}

	// episode counts from 0 and level from 1 within it; both are -1 for a scene that is not a
	// campaign level.
	public void GetLevelIndex(string sceneName, out int episode, out int level)
	{
		for (episode = 0; episode < episodes.Length; episode++)
			for (level = 1; level <= episodes[episode].levels.Length; level++)
				if (episodes[episode].levels[level - 1].sceneName == sceneName)
					return;
		episode = level = -1;
	}
}
