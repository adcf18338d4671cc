/*
 * Starts single-player, co-op and multiplayer sessions and returns to the title screen. Each entry
 * point sets playingCoop, selects or clears a save slot, configures GameSession and then calls
 * LoadLevel. LoadLevel shows the loading screen on every menu manager and runs LoadRoutine; when
 * the title menu exists, it first hides the menu and plays the elevator animation. isLoading is
 * true only while LoadRoutine or LoadTitleScreenRoutine runs, and the single-player and load entry
 * points return early while it is set.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameStarter : MonoBehaviour {
	[SerializeField]
	MenuManager menuManager;

	bool isLoading = false;
	bool playingCoop = false;

	/// <summary>
	/// Asks for confirmation only when a PlayerManager exists and the mode is not deathmatch.
	/// Otherwise onSure runs at once; in that case it is handed to an OK/Back dialog.
	/// </summary>
	void CheckForLostSaveProgress(Action onSure) {
		if( !PlayerManager.hasInstance || GameSession.instance.gameMode == GameSession.GameMode.Deathmatch ) {
			onSure();
		} else {
			menuManager.dialogController.ShowDialog("UI_UNSAVED_PROGRESS", DialogController.DialogType.OkBack, onSure);
		}
	}

	public void StartNewSinglePlayerGame(int saveSlot, GameSession.Difficulty difficulty) {
		// This is set before the isLoading check, so it changes even when the call is ignored.
		playingCoop = false;

		DebugUtils.Log("loading ", isLoading);
		if( isLoading ) {
			return;
		}

		// Any existing save in the chosen slot is cleared, so starting a new game discards that
		// slot's progress.
		SaveGameManager.instance.SelectSlot(false, saveSlot);
		if( SaveGameManager.instance.currentSingleplayerSave != null ) {
			SaveGameManager.instance.Clear(false, saveSlot);
		}
		GameSession.instance.SetupSessionForSinglePlayer(difficulty);
		LoadFirstLevel();
	}

	public void LoadSinglePlayerGame(int saveSlot) {
		playingCoop = false;

		if( isLoading ) {
			return;
		}

		SaveGameManager.instance.SelectSlot(false, saveSlot);
		if( SaveGameManager.instance.currentSingleplayerSave != null ) {
			ContinueSinglePlayerGame();
		} else {
			DebugUtils.LogError("Trying to load a slot that doesn't exist!");
		}
	}

	/// <summary>
	/// Reads the save that SelectSlot last chose. The Load methods check it for null first; a
	/// direct call needs a save to exist.
	/// </summary>
	public void ContinueSinglePlayerGame() {
		playingCoop = false;

		GameSession.instance.SetupSessionForSinglePlayer(SaveGameManager.instance.currentSingleplayerSave.difficulty);
		LoadLevel(SaveGameManager.instance.currentSingleplayerSave.currentLevel);
	}

	public void StartNewCoopGame(int saveSlot, GameSession.Difficulty difficulty) {
		playingCoop = true;

		SaveGameManager.instance.SelectSlot(true, saveSlot);
		if( SaveGameManager.instance.currentMultiplayerSave != null ) {
			SaveGameManager.instance.Clear(true, saveSlot);
		}
		GameSession.instance.SetupSessionForCoop(difficulty);
		LoadFirstLevel();
	}

	public void LoadCoopGame(int saveSlot) {
		playingCoop = true;

		if( isLoading ) {
			return;
		}

		SaveGameManager.instance.SelectSlot(true, saveSlot);
		if( SaveGameManager.instance.currentMultiplayerSave != null ) {
			ContinueCoopGame();
		} else {
			DebugUtils.LogError("Trying to load a slot that doesn't exist!");
		}
	}

	public void ContinueCoopGame() {
		playingCoop = true;

		GameSession.instance.SetupSessionForCoop(SaveGameManager.instance.currentMultiplayerSave.difficulty);
		LoadLevel(SaveGameManager.instance.currentMultiplayerSave.currentLevel);
	}

	public void StartNewMultiplayerGame(GameSession.Connectivity connectivity, GameSession.GameMode gameMode, int numPlayers, int fragLimit = 0, LevelMetadata.MultiplayerLevelDetails multiplayLevelDetails = null) {
		CheckForLostSaveProgress(() => {
			StartNewMultiplayerGameImmediate(connectivity, gameMode, numPlayers, fragLimit, multiplayLevelDetails);
		});
	}

	void StartNewMultiplayerGameImmediate(GameSession.Connectivity connectivity, GameSession.GameMode gameMode, int numPlayers, int fragLimit, LevelMetadata.MultiplayerLevelDetails multiplayLevelDetails) {
		// LoadLevel forwards playingCoop to the title elevator animation.
		playingCoop = (gameMode == GameSession.GameMode.Coop);

		DebugUtils.Log("Starting multiplayer game ", gameMode);
		GameSession.instance.SetupSessionForMultiplayer(gameMode, connectivity, numPlayers, fragLimit);
		// Co-op always starts at the first level. Deathmatch loads the chosen map's scene, so
		// multiplayLevelDetails must be non-null there. Any other mode loads nothing.
		if( gameMode == GameSession.GameMode.Coop ) {
			LoadFirstLevel();
		} else if( gameMode == GameSession.GameMode.Deathmatch ) {
			LoadLevel(multiplayLevelDetails.sceneName);
		}
	}

	void DoLoadTitleScreen() {
		if( Multiplayer.connectionState != Multiplayer.ConnectionState.Disconnected ) {
			Multiplayer.Disconnect();
		}

		// Order matters: menus are hidden first. Then managers are rebuilt for one player, and
		// player 0's camera gets the single-player split. Only then do loading screens show and
		// the title scene load.
		StartCoroutine(HideAllMenusRoutine(() => {
			GameSession.instance.numLocalPlayers = 1;
			MenuManagerFactory.instance.RegenerateMenuManagers(-1);
			CameraController.ApplyCameraSplitScreen(MenuManagerFactory.instance.GetMenuManager(0).camera, 0);

			ShowAllLoadingScreens(() => {
				StartCoroutine(LoadTitleScreenRoutine());
			});
		}));
	}

	public void LoadTitleScreen(bool shouldCheckForLostSaveProgress = true) {
		if( shouldCheckForLostSaveProgress ) {
			CheckForLostSaveProgress(() => DoLoadTitleScreen());
		} else {
			DoLoadTitleScreen();
		}
	}

	void ShowAllLoadingScreens(Action onFinish) {
		StartCoroutine(ShowAllLoadingScreensRoutine(onFinish));
	}

	IEnumerator HideAllMenusRoutine(Action onFinish) {
		// Each open manager increments this when its dismissal fires; closed ones count at once.
		// For example, with 3 managers and 1 closed, the count is 1 after the loop and the routine
		// waits for 2 dismissals.
		int managersFinished = 0;
		MenuManagerFactory.instance.ForEachMenuManager(menuManager => {
			if(menuManager.isOpen) {
				menuManager.menuDismissedTempAction = () => { managersFinished++; };
				menuManager.Hide(MenuManager.MenuChangeOption.DoNotFadeOutBlur);
			} else {
				managersFinished++;
			}
		});

		// Polls once per frame and compares against the live Count.
		while( managersFinished < MenuManagerFactory.instance.Count ) {
			yield return null;
		}

		onFinish();
	}

	IEnumerator ShowAllLoadingScreensRoutine(Action onFinish) {
		int managersFinished = 0;
		MenuManagerFactory.instance.ForEachMenuManager(menuManager => {
			// Every manager shows its loading screen, and this counter waits for every completion
			// callback, as in HideAllMenusRoutine.
			menuManager.ShowLoadingScreen(() => { managersFinished++; }, true);
		});

		while( managersFinished < MenuManagerFactory.instance.Count ) {
			yield return null;
		}

		onFinish();
	}

	void LoadFirstLevel() {
		// The first level is level 0 of episode 0.
		LoadLevel(LevelMetadata.instance.episodes[0].levels[0].sceneName);
	}

	void LoadLevel(string levelName) {
		if( TitleMenu.hasInstance ) {
			menuManager.Hide(MenuManager.MenuChangeOption.DoNotFadeInBlur, MenuManager.MenuChangeOption.DoNotFadeOutBlur);
			TitleMenu.instance.PlayEnterElevatorAnimation(() => {
				ShowAllLoadingScreens(() => {
					StartCoroutine(LoadRoutine(levelName));
				});
			}, playingCoop);
		} else {
			ShowAllLoadingScreens(() => {
				StartCoroutine(LoadRoutine(levelName));
			});
		}
	}

	IEnumerator LoadRoutine(string levelName) {
		isLoading = true;

		DebugUtils.Log("Loading level ", levelName);

		yield return null;

		ClearLevel();

		// isLoading is cleared only after the async scene load finishes.
		yield return Application.LoadLevelAsync(levelName);

		isLoading = false;
	}

	IEnumerator LoadTitleScreenRoutine() {
		isLoading = true;

		GameSession.instance.numLocalPlayers = 1;

		ClearLevel();

		MenuManagerFactory.instance.RegenerateMenuManagers(-1);
		CameraController.ApplyCameraSplitScreen(MenuManagerFactory.instance.GetMenuManager(0).camera, 0);

		yield return Application.LoadLevelAsync(LevelMetadata.instance.titleScreenSceneName);

		isLoading = false;
	}

	void ClearLevel() {
		// Stops running routines and synchronously loads the Transition scene. It then destroys
		// the LevelCommon-tagged object if found.
		Routine.KillAllRoutines();

		Application.LoadLevel("Transition");

		GameObject levelCommon = GameObject.FindGameObjectWithTag("LevelCommon");
		if( levelCommon != null ) {
			Destroy(levelCommon);
		}

		if( QualityController.hasInstance ) {
			// Quality is reset with -1 for two or more local players and with 0 otherwise. It
			// reads numLocalPlayers as it stands, which the title-screen path has already set to
			// 1.
			if( GameSession.instance.numLocalPlayers >= 2 ) {
				QualityController.instance.SetToDefaultQuality(-1);
			} else {
				QualityController.instance.SetToDefaultQuality(0);
			}
		}
	}
}
