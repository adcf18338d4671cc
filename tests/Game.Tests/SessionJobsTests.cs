/*
 * The session jobs through the example's main menu and its game starter: starting, loading and
 * continuing a campaign, saves that survive a restart, the title screen and level select, and the
 * quality settings with the objects that strip by quality.
 */
using UnityEngine;
using Xunit;

public class SessionJobsTests : EngineTest
{
	// The example's title scene; its first menu manager holds the game starter.
	static GameStarter BootTitle()
	{
		// Ten frames give the title scene's objects time to start before the starter is read from
		// menu manager 0.
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
		return MenuManagerFactory.instance.GetMenuManager(0).gameStarter;
	}

	// Runs frames and gives the scenes loaded meanwhile, in order.
	static string Levels(int frames)
	{
		// `last` starts as the scene already loaded, so only later changes are listed. A run from
		// MainMenu through Transition to Level1 gives "Transition Level1", and a run with no
		// change gives "".
		string levels = "", last = Application.loadedLevelName;
		for (int i = 0; i < frames; i++)
		{
			Engine.Step();
			if (Application.loadedLevelName != last)
				levels += (levels == "" ? "" : " ") + (last = Application.loadedLevelName);
		}
		return levels;
	}

	/// <summary>
	/// Fills player entries only for indexes below `players`. The defaults of 80 health and 4
	/// inventory entries make a save that OnlyValidSavesCount expects to count as valid.
	/// </summary>
	static SaveGame Save(string level, GameSession.Difficulty difficulty, int players, float health = 80f, int inventory = 4)
	{
		SaveGame save = new SaveGame { currentLevel = level, difficulty = difficulty };
		for (int i = 0; i < players; i++)
			save.players[i] = new SaveGame.PlayerSave { playerHealth = health, inventoryDetails = new SaveGame.InventorySave[inventory] };
		return save;
	}

	/// <summary>
	/// Shorthands for the singletons that the assertions read after each boot.
	/// </summary>
	static GameSession session { get { return GameSession.instance; } }
	static SaveGameManager saves { get { return SaveGameManager.instance; } }

	[Fact]
	public void NewSinglePlayerGameClearsItsSlotAndLoadsTransitionThenTheFirstLevel()
	{
		// Slot 61 is what single-player slot 1 uses: starting a new game there must empty it.
		Framework.SaveSystem.SaveGameData(61, Save("Level3", GameSession.Difficulty.Easy, 1));
		GameStarter starter = BootTitle();

		starter.StartNewSinglePlayerGame(1, GameSession.Difficulty.Hard);

		// Every game start or load passes through the Transition scene before its target level.
		Assert.Equal("Transition Level1", Levels(60));
		Assert.Equal(1, PlayerPrefs.GetInt("CURRENT_SAVE_SLOT"));
		Assert.False(Framework.SaveSystem.SaveSlotUsed(61));
		Assert.Equal(GameSession.GameMode.SinglePlayer, session.gameMode);
		Assert.Equal(GameSession.Difficulty.Hard, session.difficulty);
		Assert.Equal(1, session.numLocalPlayers);
	}

	[Fact]
	public void NewCoopGameClearsTheCoopSlotAndLowersQualityForTwoPlayers()
	{
		Framework.SaveSystem.SaveGameData(63, Save("Level2", GameSession.Difficulty.Easy, 2));
		GameStarter starter = BootTitle();
		// The saved preference is set one below the current level so that the change made by
		// StartNewCoopGame can be seen.
		int quality = QualitySettings.GetQualityLevel();
		saves.globalSaveData[0].quality = quality - 1;

		starter.StartNewCoopGame(0, GameSession.Difficulty.Nightmare);

		Assert.Equal("Transition Level1", Levels(60));
		Assert.False(Framework.SaveSystem.SaveSlotUsed(63));
		Assert.Equal(GameSession.GameMode.Coop, session.gameMode);
		Assert.Equal(GameSession.Difficulty.Nightmare, session.difficulty);
		Assert.Equal(2, session.numLocalPlayers);
		Assert.Equal(quality - 1, QualitySettings.GetQualityLevel());
	}

	[Fact]
	public void LoadingASavedGameTakesItsDifficultyAndLevelAndAnEmptySlotLoadsNothing()
	{
		Framework.SaveSystem.SaveGameData(62, Save("Level2", GameSession.Difficulty.Easy, 1));
		Framework.SaveSystem.SaveGameData(64, Save("Level3", GameSession.Difficulty.Hard, 2));
		GameStarter starter = BootTitle();

		starter.LoadSinglePlayerGame(0);
		// Single-player slot 0 maps to the empty slot 60, so no scene is loaded and Levels gives
		// "".
		Assert.Equal("", Levels(60));

		starter.LoadSinglePlayerGame(2);
		Assert.Equal("Transition Level2", Levels(60));
		Assert.Equal(GameSession.Difficulty.Easy, session.difficulty);
		Assert.Equal(GameSession.GameMode.SinglePlayer, session.gameMode);

		// Coop slot 1 maps to slot 64. Its two-player save sets two local players and takes its
		// level and difficulty from the file.
		starter.LoadCoopGame(1);
		Assert.Equal("Transition Level3", Levels(60));
		Assert.Equal(GameSession.Difficulty.Hard, session.difficulty);
		Assert.Equal(2, session.numLocalPlayers);
	}

	[Fact]
	public void SavesAndSettingsSurviveARestart()
	{
		Framework.SaveSystem.SaveGameData(61, Save("Level2", GameSession.Difficulty.Hard, 1));
		BootTitle();
		// Selecting single-player slot 1 makes the save written to slot 61 current, which is what
		// the checks after the restart read.
		saves.SelectSlot(false, 1);
		saves.PlayerName = "Ann";
		saves.globalSaveData[0].invertAim = true;
		saves.SaveGlobalData();

		// Reset drops all engine state, so the scenes must be registered again. Only what was
		// written to storage can carry over.
		Engine.Reset();
		Scenes.Register();
		BootTitle();

		Assert.Equal("Ann", saves.PlayerName);
		Assert.True(saves.globalSaveData[0].invertAim);
		Assert.Equal("Level2", saves.currentSave.currentLevel);
		Assert.Equal(GameSession.Difficulty.Hard, saves.currentSave.difficulty);
	}

	[Fact]
	public void OnlyValidSavesCount()
	{
		// Single-player slots 60–62 and coop slots 63–65 hold one invalid case each, except 61. 60
		// has zero health, 62 has 3 inventory entries, 63 has one player in a coop slot, 64 has no
		// level and 65 has health above 100.
		Framework.SaveSystem.SaveGameData(60, Save("Level1", GameSession.Difficulty.Easy, 1, health: 0f));
		Framework.SaveSystem.SaveGameData(61, Save("Level1", GameSession.Difficulty.Easy, 1, health: 100f));
		Framework.SaveSystem.SaveGameData(62, Save("Level1", GameSession.Difficulty.Easy, 1, inventory: 3));
		Framework.SaveSystem.SaveGameData(63, Save("Level1", GameSession.Difficulty.Easy, 1));
		Framework.SaveSystem.SaveGameData(64, Save("", GameSession.Difficulty.Easy, 2));
		Framework.SaveSystem.SaveGameData(65, Save("Level1", GameSession.Difficulty.Easy, 2, health: 100.5f));
		// The remembered slot points at slot 60, whose save is invalid.
		PlayerPrefs.SetInt("CURRENT_SAVE_SLOT", 0);
		BootTitle();

		Assert.Null(saves.GetSingleplayerSaveGame(0));
		Assert.NotNull(saves.GetSingleplayerSaveGame(1));
		Assert.Null(saves.GetSingleplayerSaveGame(2));
		Assert.Null(saves.GetMultiplayerSaveGame(0));
		Assert.Null(saves.GetMultiplayerSaveGame(1));
		Assert.Null(saves.GetMultiplayerSaveGame(2));
		// the remembered slot holds no valid save, so the first valid one is chosen
		Assert.Equal(1, PlayerPrefs.GetInt("CURRENT_SAVE_SLOT"));
	}

	[Fact]
	public void QualityFollowsTheSavedLevelAndItsChangesAreBroadcast()
	{
		Framework.SaveSystem.SaveGameData(59, new GlobalSaveData { quality = 0 });
		GameStarter starter = BootTitle();
		// The listener is created after boot, so the quality set at startup is not counted; each
		// later change adds one.
		QualityListener listener = new GameObject("Listener", typeof(QualityListener)).GetComponent<QualityListener>();

		// Each quality level sets shader LOD, fixed time step and draw distance together, so every
		// level checked reads all three.
		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.Equal(200, Shader.globalMaximumLOD);
		Assert.Equal(1f / 30f, Time.fixedDeltaTime, 5);
		Assert.Equal(150f, QualityController.instance.customSettings.drawDistance);

		QualityController.instance.SetToDefaultQuality(-1);
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Assert.Equal(150, Shader.globalMaximumLOD);
		Assert.Equal(1, listener.changes);

		QualityController.instance.SetQuality(3);
		Assert.Equal(300, Shader.globalMaximumLOD);
		Assert.Equal(1f / 50f, Time.fixedDeltaTime, 5);
		Assert.Equal(250f, QualityController.instance.customSettings.drawDistance);
		Assert.Equal(2, listener.changes);

		// without a saved preference the level stays
		saves.globalSaveData[0].quality = -2;
		QualityController.instance.SetToDefaultQuality();
		Assert.Equal(3, QualitySettings.GetQualityLevel());
	}

	/// <summary>
	/// Counts the OnQualitySettingsChanged messages sent to every object when the quality changes.
	/// </summary>
	public class QualityListener : MonoBehaviour
	{
		public int changes;
		void OnQualitySettingsChanged() { changes++; }
	}

	[Fact]
	public void TitleScreenShowsTheTitleMenuAgainAndLevelSelectLoadsTheFirstLevelInSlotOne()
	{
		GameStarter starter = BootTitle();
		// A coop game is started first, so the title screen has two players and game menus to
		// bring back to one player and one menu manager.
		starter.StartNewCoopGame(0, GameSession.Difficulty.Easy);
		Levels(60);

		starter.LoadTitleScreen(false);
		Assert.Equal("Transition MainMenu", Levels(60));
		Assert.Equal(1, session.numLocalPlayers);
		Assert.Equal(1, MenuManagerFactory.instance.Count);
		Assert.Equal("Main menu", MenuManagerFactory.instance.GetMenuManager(0).currentMenu.name);

		saves.SelectSlot(false, 2);
		// The taps walk the title menu to level select and pick its first level. This loads Level1
		// with the menu closed and resets the remembered slot from 2 to 0.
		Tap(KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
		Engine.Run(30);
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.False(MenuManagerFactory.instance.GetMenuManager(0).isOpen);
		Assert.Equal(0, PlayerPrefs.GetInt("CURRENT_SAVE_SLOT"));
	}

	[Fact]
	public void ObjectsStripByQualityAndLightmaps()
	{
		// the first level's props, loaded at Low with baked light
		QualitySettings.SetQualityLevel(1);
		LightmapSettings.lightmaps = new LightmapData[1];
		Engine.Boot("Level1");
		Engine.Step();

		Assert.Null(GameObject.Find("HighQualityDetail"));
		Assert.Null(GameObject.Find("FillLight"));
		Assert.Equal(-0.5f, GameObject.Find("WallPanel").renderer.sharedMaterial.mainTexture.mipMapBias);
	}
}
