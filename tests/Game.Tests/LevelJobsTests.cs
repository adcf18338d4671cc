/*
 * The level jobs: a level starts (players spawned, music, entrance open), doors open on approach
 * and close after their time, locked doors buzz, the end switch raises the alarm and opens the
 * locked doors, the exit ends the level with the campaign saved (the free game then shows the title),
 * a restart puts objects back (also once the lone player is killed), props break, the tutorial and
 * its radio lines run, the cutscene plays its shots with dialog, loops and skip into the title, named
 * and external sounds play and stop, and the cinematic player wears its colours.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test boots a scene through Engine, advances it by a set number of frames or until a
/// condition holds, and then checks the scene's objects. The static helpers below keep no fields,
/// so nothing carries over from one test to the next.
/// </summary>
public class LevelJobsTests : EngineTest
{
	/// <summary>
	/// Level1 gets 120 frames before any check is made. Tests that assert
	/// GameController.State.Playing or move the spawned player depend on that count being long
	/// enough.
	/// </summary>
	static void StartLevel()
	{
		Engine.Boot("Level1");
		Engine.Run(120);
	}

	// A new campaign from the title, up to its first level in play.
	static void StartCampaign()
	{
		// The title is given 10 frames before its menu manager is asked for a game starter.
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
		// This starts slot 0 at Medium difficulty. The assertion fails the test if the controller
		// never reaches Playing within RunUntil's wait.
		MenuManagerFactory.instance.GetMenuManager().gameStarter.StartNewSinglePlayerGame(0, GameSession.Difficulty.Medium);
		Assert.True(RunUntil(() => GameController.hasInstance && GameController.instance.stateMachine.state == GameController.State.Playing));
	}

	static bool Playing(string clip)
	{
		// This matches on the clip's name, not the source's GameObject name as some checks here
		// do. Sources with no clip are skipped so their null clip is never read.
		return Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == clip && s.isPlaying);
	}

	static GameObject Player()
	{
		// This returns the first player object, which is the lone player StartLevel spawns. It
		// throws if no player has been spawned yet.
		return PlayerManager.instance.GetPlayerObjects()[0];
	}

	[Fact]
	public void ALevelStartsWithPlayersMusicAndAnOpenEntrance()
	{
		StartLevel();

		Assert.Equal(GameController.State.Playing, GameController.instance.stateMachine.state);
		Assert.Single(PlayerManager.instance.GetPlayerObjects());
		Assert.True(GameObject.FindWithTag("Entrance").GetComponent<Door>().isOpen);
		// The music is found by the AudioSource's GameObject name, Music_Game_Start, and not by
		// its clip.
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Music_Game_Start" && s.isPlaying);
	}

	[Fact]
	public void DoorsOpenOnApproachCloseAfterTheirTimeAndLockedDoorsBuzz()
	{
		StartLevel();
		Door door = GameObject.Find("Door").GetComponent<Door>();
		Door locked = GameObject.Find("LockedDoor").GetComponent<Door>();

		// Putting the player on the door counts as approaching it, and two frames are enough for
		// the door to open.
		Player().transform.position = door.transform.position;
		Engine.Run(2);
		Assert.True(door.isOpen);
		// After the player leaves, the door is still open 30 frames later and closed 120 frames
		// later. Its open time therefore lies between those two frame counts.
		Player().transform.position = Vector3.zero;
		Engine.Run(30);
		Assert.True(door.isOpen);
		Engine.Run(90);
		Assert.False(door.isOpen);

		Player().transform.position = locked.transform.position;
		Engine.Run(2);
		// The locked door stays shut, but its own AudioSource plays, and that is the buzz.
		Assert.False(locked.isOpen);
		Assert.True(locked.GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void TheEndSwitchRaisesTheAlarmAndOpensTheLockedDoors()
	{
		StartLevel();

		Player().transform.position = GameObject.Find("EndSwitch").transform.position;
		// Standing on the switch for 30 frames presses it. The alarm flag, the opened locked door,
		// the siren and AlarmMusic all follow from that one press.
		Engine.Run(30);

		Assert.True(LevelManager.instance.isAlarmTriggered);
		Assert.True(GameObject.Find("LockedDoor").GetComponent<Door>().isOpen);
		Assert.True(Object.FindObjectOfType<AlarmSiren>().isActivated);
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "AlarmMusic" && s.isPlaying);
	}

	[Fact]
	public void ARestartPutsTheLevelBack()
	{
		StartLevel();
		// The switch is pressed first so the restart has pressed and alarmed state to undo.
		Player().transform.position = GameObject.Find("EndSwitch").transform.position;
		Engine.Run(30);
		Assert.True(Object.FindObjectOfType<EndSwitch>().isPressed);

		GameController.instance.RestartLevel();
		Engine.Run(10);

		// An enabled ScreenMelt is the restart's visible transition.
		Assert.Contains(Object.FindObjectsOfType<ScreenMelt>(), melt => melt.enabled);
		Assert.False(Object.FindObjectOfType<EndSwitch>().isPressed);
		Assert.False(Object.FindObjectOfType<AlarmSiren>().isActivated);
		Assert.Equal(GameController.State.Playing, GameController.instance.stateMachine.state);
	}

	[Fact]
	public void APlayerKilledAloneSeesNoHealthLeftAndTheLevelStartsAgain()
	{
		StartLevel();
		Player player = Player().GetComponent<Player>();
		SpriteText health = player.playerHUD.transform.Find("Health").GetComponent<SpriteText>();
		// The player is moved off the spawn point, to z 10, so the distance check below can prove
		// that the respawn moved him back.
		player.transform.position = new Vector3(0f, 0f, 10f);
		// 1000 damage is far above the 100 health the HUD shows after a respawn, so this single
		// hit kills him.
		player.actorHealth.InflictDamage(new DamageInfo(player.collider, null, 1000f, Vector3.zero, player.transform.position, Vector3.forward, false));
		Engine.Run(2);
		Assert.True(player.actorHealth.isDead);
		// The HUD's Health text reads "0" while he is dead.
		Assert.Equal("0", health.Text);

		// This waits for the level to bring the same Player object back. Two more frames let the
		// position and the HUD catch up.
		Assert.True(RunUntil(() => !player.actorHealth.isDead));
		Engine.Run(2);
		Assert.True(Vector3.Distance(GameObject.FindWithTag("SpawnPoint").transform.position, player.transform.position) < 0.5f);
		Assert.Equal("100", health.Text);
	}

	[Fact]
	public void NamedSoundsStartFadeAndStop()
	{
		StartLevel();

		// The -1 is passed where no earlier event id exists. The returned id is handed back in the
		// calls that follow.
		int id = SoundController.FireEvent("Music_Game_Start", -1);
		Transform sounds = SoundManager.instance.transform;
		// The source just started is taken to be the last child under SoundManager's transform.
		AudioSource music = sounds.GetChild(sounds.childCount - 1).GetComponent<AudioSource>();
		Assert.Equal("Music_Game_Start", music.name);
		Assert.True(music.isPlaying);
		// A fade on a live id returns that same id. Music_Stop returns -1 and stops the source. An
		// unknown event name also returns -1.
		Assert.Equal(id, SoundController.FireEvent("Music_Game_FadeOnAlarm", id));
		Assert.Equal(-1, SoundController.FireEvent("Music_Stop", id));
		Assert.False(music.isPlaying);
		Assert.Equal(-1, SoundController.FireEvent("No_Such_Event", -1));

		// With stopLoops true, looping music stops too, so no Music_ source is left playing.
		SoundManager.instance.StopAllSounds(stopLoops: true);
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.name.StartsWith("Music_") && s.isPlaying);
	}

	static bool Shows(string text)
	{
		// This needs an exact match with one visible text, not a substring.
		return UIManager.VisibleTexts().Contains(text);
	}

	static bool ShotShown(string name)
	{
		// Shots are matched by name prefix, so "Game Intro" also finds "Game Intro_NO_CM". Only
		// active shots count.
		return Object.FindObjectsOfType<Cutscene>().Any(c => c.name.StartsWith(name) && c.gameObject.activeSelf);
	}

	// A speaker's face in the radio dialog on show.
	static bool FaceShown(string character)
	{
		// This throws if the dialog system has no child named "Face " plus the character.
		return Object.FindObjectOfType<NSDialogSystem>().transform.Find("Face " + character).gameObject.activeSelf;
	}

	static bool TitleShown()
	{
		// All three parts must hold. "Single player" alone could be visible behind a loading
		// screen that has not yet gone.
		return Application.loadedLevelName == MenuScenes.MainMenu && Shows("Single player") && !Shows("Loading...");
	}

	[Fact]
	public void TheCutscenePlaysTheChosenIntroThenItsShotsWithSoundLoopsThenTheTitle()
	{
		Engine.Boot(LevelScenes.Cutscene);
		Engine.Run(5);
		// no publisher is set in this build
		Assert.True(ShotShown("Game Intro_NO_CM"));
		CutsceneController.instance.StartSoundLoop("Music_Game");
		// StartSoundLoop("Music_Game") shows up as a playing source named Music_Game_Start.
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Music_Game_Start" && s.isPlaying);

		Engine.Run(90);
		Assert.True(ShotShown("Shot2"));
		// By Shot2 the intro shot objects are gone from the scene, not just hidden.
		Assert.DoesNotContain(Object.FindObjectsOfType<Cutscene>(), c => c.name.StartsWith("Game Intro"));
		Assert.True(RunUntil(TitleShown));
		// the cutscene's sounds stop, and the title plays the menu music
		Assert.Equal("Music_MainMenu_Start", Object.FindObjectsOfType<AudioSource>().Single(s => s.isPlaying).name);
	}

	[Fact]
	public void ACutsceneLineWaitsForAPressBeforeTheNextShotAndSkipEndsInTheTitle()
	{
		Engine.Boot(LevelScenes.Cutscene);
		// The flag is set before any frame runs, so the first shot is built to wait for a press.
		CutsceneController.instance._cutsceneShots[0].waitForContinue = true;
		Engine.Run(5);
		CutsceneController.instance.ShowDialog("DLG_BOSS_AGENT");
		Assert.True(RunUntil(() => Shows(Language.Get("DLG_BOSS_AGENT"))));
		// After 300 frames the intro shot is still on show because it waits for the press.
		Engine.Run(300);
		Assert.True(ShotShown("Game Intro"));
		Assert.True(FaceShown("Agent"));

		// The button is held for exactly one step and then released. Shot2 must then appear within
		// 60 frames.
		Engine.SetMouseButton(0, true);
		Engine.Step();
		Engine.SetMouseButton(0, false);
		Assert.True(RunUntil(() => ShotShown("Shot2"), 60));

		Assert.True(UIManager.ClickButton("Skip"));
		Engine.Run(10);
		// The Skip button object is removed within 10 frames of being clicked.
		Assert.Null(GameObject.Find("Skip"));
		Assert.True(RunUntil(TitleShown, 120));
	}

	[Fact]
	public void TheTutorialSpeaksAndShowsEachStepFromMoveToEscape()
	{
		Engine.Boot("Level1");
		// There is no StartLevel here, so the tutorial's opening transmission is caught from the
		// first frames.
		Assert.True(RunUntil(() => Shows(Language.Get("DLG_TRANSMISSION"))));
		Assert.True(FaceShown("Noise"));
		Assert.True(RunUntil(() => Shows(Language.Get("DLG_TUT_TOUCH_MOVE"))));
		Assert.True(FaceShown("Agent"));
		Assert.False(FaceShown("Noise"));
		// the line stays three seconds after it is typed, then the box goes and the instruction shows
		Assert.True(RunUntil(() => Shows(Language.Get("TUT_TOUCH_MOVE"))));
		// The dialog box is closed once the instruction is up.
		Assert.False(Player().GetComponent<Player>().playerHUD.dialogSystem.isOpen);

		// The entries come in pairs: a place to reach, then the text key that must show there. The
		// loop steps i by 2 for that reason.
		string[] steps = { "LookRoomReached", "TUT_TOUCH_LOOK", "LookRoomExited", "TUT_FINDNODE", "PowerNodeReached", "TUT_SHOOTNODE", "EndSwitch", "TUT_ESCAPE" };
		for (int i = 0; i < steps.Length; i += 2)
		{
			// Each trigger object is named with "Trigger" after the step, except EndSwitch, which
			// is looked up as it stands.
			GameObject place = GameObject.Find(steps[i] == "EndSwitch" ? steps[i] : steps[i] + "Trigger");
			Player().transform.position = place.transform.position - Vector3.up;
			// The failure message names the instruction that never showed.
			Assert.True(RunUntil(() => Shows(Language.Get(steps[i + 1]))), steps[i + 1]);
		}
		// Reaching the elevator trigger takes the escape instruction off the screen.
		Player().transform.position = GameObject.Find("ElevatorReachedTrigger").transform.position - Vector3.up;
		Engine.Run(2);
		Assert.False(Shows(Language.Get("TUT_ESCAPE")));
	}

	// The entrance holds a player who walks at once until the tutorial has listed the players, so he
	// hears the look room's line; the next level, which has no tutorial, opens with its own intro line
	// and plays its music.
	[Fact]
	public void NoTutorialLineIsLostAndTheNextLevelSaysItsIntro()
	{
		Engine.SetJoystickNames("Pad 1");
		// The axis is held at -1 until the player is past z 11.5. It is then released so the
		// player stops.
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(Gamepad.AnalogStick.LeftAnalog, 0, true), -1f);
		Engine.Boot("Level1");
		Assert.True(RunUntil(() => PlayerManager.instance.GetPlayerObjects().Count > 0 && Player().transform.position.z > 11.5f));
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(Gamepad.AnalogStick.LeftAnalog, 0, true), 0f);
		Assert.True(RunUntil(() => Shows(Language.Get("DLG_TUT_CONTROLLER_LOOK"))));
		Assert.True(RunUntil(() => Shows(Language.Get("TUT_CONTROLLER_LOOK"))));

		// Level2 is loaded straight from play. Its own intro line appears, no Tutorial object
		// exists, and GameMusic plays.
		Application.LoadLevel("Level2");
		Assert.True(RunUntil(() => Shows(Language.Get("DLG_LEVEL2_INTRO"))));
		Assert.Null(Object.FindObjectOfType<Tutorial>());
		Assert.True(Playing("GameMusic"));
	}

	[Fact]
	public void FinishingTheFreeLevelSavesTheNextAndShowsTheTitleMenus()
	{
		// the level takes down the loading screen as it starts
		StartCampaign();
		Engine.Run(2);
		// The loading screen from the title is gone two frames into the level.
		Assert.False(Shows("Loading..."));

		Player().transform.position = Object.FindObjectOfType<LevelExit>().transform.position;
		Engine.Run(10);
		// Touching the exit puts the controller in Ending with the exit door closed. The title
		// must then follow within 400 frames.
		Assert.Equal(GameController.State.Ending, GameController.instance.stateMachine.state);
		Assert.False(GameObject.FindWithTag("Exit").GetComponent<Door>().isOpen);
		Assert.True(RunUntil(TitleShown, 400));

		// The save now points to the next level, Level2.
		Assert.Equal("Level2", SaveGameManager.instance.currentSave.currentLevel);
		// the players kept across levels are gone, and the menu music takes over from the level's end
		Assert.Empty(Object.FindObjectsOfType<Player>());
		Assert.True(Playing("MenuMusic"));
		Assert.False(Playing("LevelEndMusic"));
	}

	[Fact]
	public void ThePauseMenuTurnsTheLevelMusicDownUntilBackClosesIt()
	{
		StartCampaign();
		Assert.False(Playing("MenuMusic"));
		MenuManager menus = Player().GetComponent<Player>().playerMenu;
		// Single throws unless exactly one Music_Game_Start source exists. Its volume at this
		// point is taken as the full level.
		AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(s => s.name == "Music_Game_Start");
		float full = music.volume;

		Tap(KeyCode.Escape);
		// One Escape opens the pause menu, which then becomes the current menu, and the music
		// drops below full.
		Assert.Same(menus.pauseMenu, menus.currentMenu);
		Assert.True(music.volume < full);
		Tap(KeyCode.Escape);
		Assert.False(menus.isOpen);
		// A second Escape closes the menus and puts the volume back exactly.
		Assert.Equal(full, music.volume);

		// a menu may keep the music down after it
		menus.pauseMenu.dontFadeOutMusic = true;
		// Escape twice opens and closes the pause menu. With dontFadeOutMusic set, the music stays
		// below full afterwards.
		Tap(KeyCode.Escape, KeyCode.Escape);
		Assert.False(menus.isOpen);
		Assert.True(music.volume < full);
	}

	[Fact]
	public void ThePauseMenuLeavesForTheTitleOnceTheUnsavedProgressIsAccepted()
	{
		StartCampaign();
		// The keys open the pause menu, move to its second item and press it. A confirmation
		// appears, and Level1 stays loaded until Return accepts it.
		Tap(KeyCode.Escape, KeyCode.DownArrow, KeyCode.Return);
		Assert.True(Shows(Language.Get("UI_UNSAVED_PROGRESS")));
		Assert.Equal("Level1", Application.loadedLevelName);
		Tap(KeyCode.Return);
		Assert.True(RunUntil(TitleShown));
	}

	[Fact]
	public void ShotPropsBreakIntoDebrisAndARestartBringsThemBack()
	{
		StartLevel();
		GameObject crate = GameObject.Find("Crate");
		// The player is placed facing the crate with an identity rotation. The held right trigger
		// fires until the crate deactivates, which must happen within 90 frames.
		Player().transform.position = new Vector3(5f, 0f, 6f);
		Player().transform.rotation = Quaternion.identity;
		Engine.SetJoystickNames("Pad 1");
		Engine.SetKey(JoystickGamepadBackend.GetKeyCode(Gamepad.Button.RightTrigger, 0), true);
		Assert.True(RunUntil(() => !crate.activeSelf, 90));
		Engine.SetKey(JoystickGamepadBackend.GetKeyCode(Gamepad.Button.RightTrigger, 0), false);
		// The broken crate leaves a spawned CrateDebris clone.
		Assert.NotNull(GameObject.Find("CrateDebris(Clone)"));

		GameController.instance.RestartLevel();
		Engine.Run(2);
		// The restart reactivates the same crate object and removes the debris clone within two
		// frames.
		Assert.True(crate.activeSelf);
		Assert.Null(GameObject.Find("CrateDebris(Clone)"));
	}

	[Fact]
	public void ExternalSourcesPlayAtTheSoundLevelAndStopWithAllSounds()
	{
		StartLevel();
		AudioSource hum = GameObject.Find("Generator").audio;
		Assert.True(hum.isPlaying);

		// A SoundLevel of 0.5 shows up directly as the external source's volume.
		SoundManager.instance.SoundLevel = 0.5f;
		Assert.Equal(0.5f, hum.volume);
		SoundManager.instance.StopAllSounds(stopLoops: true);
		Assert.False(hum.isPlaying);
	}

	[Fact]
	public void TheCinematicPlayerWearsItsColoursAndHoldsOneWeapon()
	{
		CinematicPlayer cinematic = null;
		GameObject[] weapons = { new GameObject("Blaster"), new GameObject("Rifle") };
		Engine.RegisterScene("Test", () =>
		{
			// The renderer's material uses the Player shader so that its _Color can be read back
			// below.
			GameObject body = new GameObject("CinematicPlayer", typeof(Animation), typeof(MeshRenderer));
			body.renderer.sharedMaterial = new Material(Shader.Find("Player"));
			cinematic = body.AddComponent<CinematicPlayer>();
			// The private fields are filled by name before the scene starts. The weapons array is
			// the same one the asserts below inspect.
			Scenes.Set(cinematic, "_playerAnim", body.animation);
			Scenes.Set(cinematic, "_characterMesh", body.renderer);
			Scenes.Set(cinematic, "_weapons", weapons);
		});
		Engine.Boot("Test");
		// One step lets the component start and apply player 1's default primary colour.
		Engine.Step();
		Assert.Equal(LevelMetadata.instance.defaultPlayer1Colours.primaryColour, cinematic.renderer.material.GetColor("_Color"));

		// SetWeapon(1) leaves only the second weapon active. SetWeapon(2) is past the end of the
		// two-weapon array, and the second weapon stays active.
		cinematic.SetWeapon(1);
		Assert.False(weapons[0].activeSelf);
		Assert.True(weapons[1].activeSelf);
		cinematic.SetWeapon(2);
		Assert.True(weapons[1].activeSelf);
	}

	[Fact]
	public void DeathmatchSpawnsAwayFromPlayersAndRecentSpawnsAndCampaignsUseTheFirst()
	{
		Engine.Boot(MultiplayerScenes.Deathmatch);
		// The mode is set before the five frames run, so the spawn is chosen as a deathmatch
		// spawn.
		GameSession.instance.gameMode = GameSession.GameMode.Deathmatch;
		Engine.Run(5);
		Vector3 me = Player().transform.position;
		Transform mine = LevelManager.instance.GetSpawnPosition(PlayerManager.instance.GetLocalPlayerInfo(0));
		Transform other = null;
		// The callback gets a position and a rotation, and the spawn point is recovered by
		// matching its exact position.
		GameController.instance.RequestSpawnPoint(new PlayerInfo { localPlayerIndex = 1 }, (p, r) => other = LevelManager.instance.spawnPoints.Find(s => s.transform.position == p).transform);
		// Both spawns chosen for new players lie more than 5 units from the existing player and
		// differ from each other.
		Assert.True(Vector3.Distance(mine.position, me) > 5f);
		Assert.True(Vector3.Distance(other.position, me) > 5f);
		Assert.NotSame(mine, other);

		GameSession.instance.gameMode = GameSession.GameMode.SinglePlayer;
		// Once the mode is single-player, the first spawn point in the list is chosen.
		Assert.Same(LevelManager.instance.spawnPoints[0].transform, LevelManager.instance.GetSpawnPosition(PlayerManager.instance.GetLocalPlayerInfo(0)));
	}

	[Fact]
	public void TheWayLeadsToTheEndSwitchThenAfterTheAlarmToTheExit()
	{
		Engine.Boot("PlayerCourse");
		Engine.Step();
		// PlayerCourse has no exit yet, so there is no path.
		Assert.Null(LevelManager.instance.GetCurrentPath());
		GameObject exit = new GameObject("LevelExit", typeof(LevelExit));
		exit.transform.position = new Vector3(3f, 0f, 9f);
		// Once a LevelExit exists, 10 frames give a path, which is the way to the end switch. The
		// alarm then swaps it for a different path object.
		Engine.Run(10);
		AINodePath toSwitch = LevelManager.instance.GetCurrentPath();
		Assert.NotNull(toSwitch);
		LevelManager.instance.TriggerAlarm();
		Assert.NotNull(LevelManager.instance.GetCurrentPath());
		Assert.NotSame(toSwitch, LevelManager.instance.GetCurrentPath());
	}
}
