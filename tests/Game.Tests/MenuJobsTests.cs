/*
 * The menu jobs through the example's MainMenu scene, driven by keys and pad as a player would:
 * moving through a menu, pressing and cycling items, transitions, going back, the heading, value
 * displays, button highlights, dialogs, the player's name, connectivity, split-screen and hosting,
 * the save slots (single-player and co-op), difficulty, the settings stored when their menu
 * closes, and the layout slider that places the fire button.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots the MainMenu scene fresh and drives player 0's menus with key and pad presses.
/// The properties below read that player's menu state at the moment they are called.
/// </summary>
public class MenuJobsTests : EngineTest
{
	static MenuManager Manager { get { return MenuManagerFactory.instance.GetMenuManager(0); } }
	/// <summary>
	/// This is null when no menu is current, so a test can check that the menus have closed.
	/// </summary>
	static string Current { get { return Manager.currentMenu == null ? null : Manager.currentMenu.name; } }
	/// <summary>
	/// This throws if there is no current menu.
	/// </summary>
	static string Selected { get { return Manager.currentMenu.selectedItem.name; } }

	static void Boot()
	{
		Engine.Boot(MenuScenes.MainMenu);
		// Ten frames pass before the first press, so the Main menu is current when the test starts
		// typing.
		Engine.Run(10);
	}

	// In this player's menus, shown or not.
	static T Find<T>(string name) where T : Component
	{
		// Inactive children are included so that menus not on show can be searched. First throws
		// if no child has that name.
		return Manager.GetComponentsInChildren<T>(true).First(c => c.name == name);
	}

	static bool Shows(string text)
	{
		return UIManager.VisibleTexts().Contains(text);
	}

	// A save of two players at a storage index: 60 + slot single-player, 63 + slot co-op.
	static void SaveSlot(int index, string level, GameSession.Difficulty difficulty)
	{
		// Both players share one PlayerSave with 50 health and four empty inventory entries.
		SaveGame.PlayerSave player = new SaveGame.PlayerSave { playerHealth = 50f, inventoryDetails = new SaveGame.InventorySave[4] };
		// Slots show one-based, so index 61 appears as Slot 2 and 62 as Slot 3, while co-op index
		// 63 appears as Slot 1.
		Framework.SaveSystem.SaveGameData(index, new SaveGame { currentLevel = level, difficulty = difficulty, players = new[] { player, player } });
	}

	[Fact]
	public void ArrowsMoveTheSelectionAndReturnPressesTheItem()
	{
		Boot();
		Assert.Equal("Main menu", Current);
		Assert.Equal("Single player", Selected);
		// The Main menu order this relies on is Single player at 0 and Split-screen co-op at 1.
		// Five presses down reach Settings at 5, and two up from there reach 3, the LAN item.
		Tap(KeyCode.DownArrow);
		Assert.Equal("Split-screen co-op", Selected);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
		Assert.Equal("Settings", Selected);
		Tap(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return);
		Assert.Equal("Network menu", Current);
		// Pressing the LAN item sets the session's connectivity before the Network menu opens.
		Assert.Equal(GameSession.Connectivity.LAN, GameSession.instance.connectivity);
		Assert.Equal("Host game", Selected);
	}

	[Fact]
	public void APadMovesTheSelectorWithTheSelectionAndCrossAndCircleGoInAndBack()
	{
		Boot();
		// The selector is hidden until a pad is used.
		Assert.False(Manager.selector.activeSelf);
		Engine.SetJoystickNames("Pad 1");
		Tap(JoystickGamepadBackend.GetKeyCode(Gamepad.Button.DPadDown, 0));
		Assert.Equal("Split-screen co-op", Selected);
		Assert.True(Manager.selector.activeSelf);
		// The selector's height matches the selected item's to three decimal places.
		Assert.Equal(Find<MenuElement>("Split-screen co-op").transform.position.y, Manager.selector.transform.position.y, 3);
		Tap(JoystickGamepadBackend.GetKeyCode(Gamepad.Button.Cross, 0));
		Assert.Equal("Split-screen menu", Current);
		Tap(JoystickGamepadBackend.GetKeyCode(Gamepad.Button.Circle, 0));
		Assert.Equal("Main menu", Current);
	}

	[Fact]
	public void LeftAndRightCycleAValueWithinItsRangeAndItsDisplayShowsIt()
	{
		Boot();
		Tap(KeyCode.DownArrow, KeyCode.Return);
		// The Players value starts at 2. Right raises it to 3, and two more presses stop at 4.
		// Three left presses from 4 stop at 2, so the range is 2 to 4.
		Assert.Equal("Players", Selected);
		Assert.Equal("2", Find<SpriteText>("Players value").Text);
		Tap(KeyCode.RightArrow);
		Assert.Equal("3", Find<SpriteText>("Players value").Text);
		Tap(KeyCode.RightArrow, KeyCode.RightArrow);
		Assert.Equal(4, Find<MenuElement>("Players").intValue);
		Tap(KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.LeftArrow);
		Assert.Equal("2", Find<SpriteText>("Players value").Text);

		// held: the value keeps moving at the element's rate; a toggle wraps round
		Tap(KeyCode.Escape, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		MenuElement sensitivity = Find<MenuElement>("Look sensitivity");
		int before = sensitivity.intValue;
		Engine.SetKey(KeyCode.RightArrow, true);
		// The key is held for 31 frames and the value must rise by 25 to 35, close to one step per
		// frame. The value's text must show the same number.
		Engine.Run(31);
		Engine.SetKey(KeyCode.RightArrow, false);
		Assert.InRange(sensitivity.intValue, before + 25, before + 35);
		Assert.Equal(sensitivity.intValue.ToString(), Find<SpriteText>("Look sensitivity value").Text);
		// On Invert aim, one Right press turns it on and shows the tick. A second Right press
		// wraps it back off, and its text then reads "Off".
		Tap(KeyCode.DownArrow, KeyCode.RightArrow);
		Assert.True(Find<MenuElement>("Invert aim").booleanValue);
		Assert.False(Find<PackedSprite>("Tick on").IsHidden());
		Tap(KeyCode.RightArrow);
		Assert.False(Find<MenuElement>("Invert aim").booleanValue);
		Assert.Equal("Off", Find<SpriteText>("Invert aim value").Text);
	}

	[Fact]
	public void MenusComeInAndGoOutOverTheirTransitionsAndIgnoreKeysMeanwhile()
	{
		Boot();
		// Return is held for a single step. The Single player menu is current at once, but it is
		// still inactive while the Main menu shows, which means a transition is running.
		Engine.SetKey(KeyCode.Return, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Return, false);
		Menu main = Manager.currentMenu.linkedFromMenu;
		Assert.Equal("Single player menu", Current);
		Assert.True(main.gameObject.activeSelf);
		Assert.False(Manager.currentMenu.gameObject.activeSelf);
		Tap(KeyCode.DownArrow);
		Assert.False(main.gameObject.activeSelf);
		Assert.True(Manager.currentMenu.gameObject.activeSelf);
		Assert.False(Manager.currentMenu.isTransitioning);
		// The DownArrow sent during the transition left the selection on New game.
		Assert.Equal("New game", Selected);
	}

	[Fact]
	public void EscapeGoesBackTheWayTheMenuWasReached()
	{
		Boot();
		// Return, Down and Return go through Single player menu and Load game to the Slot menu.
		// The history records both the button and the menu it came from.
		Tap(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Slot menu", Current);
		Assert.True(Manager.currentMenu.VerifyButtonPressInHistory(Find<MenuElement>("Load game")));
		Assert.True(Manager.currentMenu.VerifyLinkFromHistory(Find<Menu>("Single player menu")));
		Tap(KeyCode.Escape);
		Assert.Equal("Single player menu", Current);
		// Two more Escapes reach the Main menu, and a further Escape there would not close the
		// manager.
		Tap(KeyCode.Escape, KeyCode.Escape);
		Assert.Equal("Main menu", Current);
		Assert.True(Manager.isOpen);
	}

	[Fact]
	public void TheHeadingShowsTheLogoOnTheMainMenuAndTheMenusNameElsewhere()
	{
		Boot();
		MenuHeading heading = Find<MenuHeading>("Heading");
		Assert.True(heading.isLogoActive);
		Assert.False(heading.isHeadingActive);
		Tap(KeyCode.DownArrow, KeyCode.Return);
		Assert.True(heading.isHeadingActive);
		Assert.False(heading.isLogoActive);
		// In the Split-screen menu the heading shows that menu's name instead of the logo.
		Assert.True(Shows("Split-screen co-op"));
		Tap(KeyCode.Escape);
		Assert.True(heading.isLogoActive);
		Assert.False(heading.isHeadingActive);

		// the logo asked for again, and a dismissal with nothing in, still finish
		int finished = 0;
		// Each of the three callbacks must fire: the logo asked for with an empty string, a
		// dismissal with something shown, and a second dismissal with nothing left.
		heading.SetHeadingText(string.Empty, () => finished++);
		heading.DismissAll(() => finished++);
		Engine.Run(30);
		heading.DismissAll(() => finished++);
		Assert.Equal(3, finished);
	}

	// The heading's first change, before the menus ask for one, finishes once.
	[Fact]
	public void TheHeadingsFirstChangeFinishesOnce()
	{
		// No frames run before the change. The callback must still fire exactly once across 30
		// frames.
		Engine.Boot(MenuScenes.MainMenu);
		int finished = 0;
		Find<MenuHeading>("Heading").SetHeadingText("Settings", () => finished++);
		Engine.Run(30);
		Assert.Equal(1, finished);
	}

	// A layout that searches deep for its container finds the layout above it, not itself.
	[Fact]
	public void ANestedLayoutSearchingDeepRegistersWithTheLayoutAboveIt()
	{
		GameObject outer = new GameObject("Outer");
		outer.transform.parent = new GameObject("Menus").transform;
		MenuListLayout container = outer.AddComponent<MenuListLayout>();
		GameObject inner = new GameObject("Inner");
		// Inner stays inactive until its flag is set, so the container search that runs on
		// activation sees the flag. The container found is Outer's layout, not Inner's own.
		inner.SetActive(false);
		inner.transform.parent = outer.transform;
		Scenes.Set(inner.AddComponent<MenuListLayout>(), "doDeepSearchForParentContainer", true);
		inner.SetActive(true);
		Assert.Same(container, inner.GetComponent<MenuListLayout>().menuContainer);
	}

	[Fact]
	public void ChoosingADifficultyHighlightsItsButtonAndNightmareAsksFirst()
	{
		Boot();
		// Three presses of Return go Main menu, Single player menu, New game and then the
		// Difficulty menu, where Normal starts white.
		Tap(KeyCode.Return, KeyCode.Return, KeyCode.Return);
		Assert.Equal("Difficulty menu", Current);
		Assert.Equal(Color.white, Find<Renderer>("Normal").material.color);
		// Down three times and Return choose Nightmare. The white highlight moves to it, Normal
		// turns grey, and the face material changes.
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal(Color.white, Find<Renderer>("Nightmare").material.color);
		Assert.Equal(Color.grey, Find<Renderer>("Normal").material.color);
		Assert.Equal("Nightmare face", Find<Renderer>("Difficulty face").sharedMaterial.name);

		// Pressing the next item with Nightmare chosen asks for confirmation.
		Tap(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Dialog", Current);
		Assert.True(Shows(Language.Get("UI_ARE_YOU_SURE_NIGHTMARE")));
		// Down and Return decline. The Difficulty menu comes back with the selection reset to
		// Easy, so four presses down reach the same item again before Return and the dialog's
		// Return start the game.
		Tap(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Difficulty menu", Current);
		Assert.Equal("Easy", Selected);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
		Engine.Run(90);
		Assert.Equal(GameSession.Difficulty.Nightmare, GameSession.instance.difficulty);
		Assert.Equal(GameSession.GameMode.SinglePlayer, GameSession.instance.gameMode);
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.False(Manager.isOpen);
	}

	[Fact]
	public void TheNameFieldShowsTheStoredPlayerNameOrAnonymous()
	{
		Boot();
		// With no stored name, "Anonymous" is written to PlayerPrefs and shown in the field.
		Assert.Equal("Anonymous", PlayerPrefs.GetString("Player_name"));
		Assert.Equal("Anonymous", Find<UITextField>("Player name").Text);
		// After the reset the scenes are registered again before the next boot. "Zed" is stored
		// before the menus read it.
		Engine.Reset();
		Scenes.Register();
		PlayerPrefs.SetString("Player_name", "Zed");
		Boot();
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.True(Shows("Zed"));
		Tap(KeyCode.Return);
		// Starting from this menu takes the typed name, one local player and the playertest scene.
		Assert.Equal("Zed", PlayerManager.chosenPlayerName);
		Assert.Equal(1, GameSession.instance.numLocalPlayers);
		Assert.Equal("playertest", Application.loadedLevelName);
	}

	[Fact]
	public void SplitScreenStartsWithTheChosenNumberOfPlayers()
	{
		Boot();
		// Down and Return open the Split-screen menu. Right raises the player count from 2 to 3,
		// and three presses down with Return start the game offline.
		Tap(KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Engine.Run(5);
		Assert.Equal(GameSession.Connectivity.Offline, GameSession.instance.connectivity);
		Assert.Equal(3, GameSession.instance.numLocalPlayers);
		Assert.Equal("playertest", Application.loadedLevelName);
		// the front-end menu goes with the scene it was in
		Assert.False(Manager.isOpen);
	}

	[Fact]
	public void TheSlotsShowTheirSavesAndASlotLoadsItsGame()
	{
		SaveSlot(61, "Level2", GameSession.Difficulty.Hard);
		SaveSlot(62, "Level1", GameSession.Difficulty.Easy);
		Boot();
		Tap(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Empty slot", Find<SpriteText>("Slot 1").Text);
		// Level2 is shown as "Episode 1, level 1" and Level1 as "Episode 1, level 0".
		Assert.Equal("Slot 2\nHard\nEpisode 1, level 1", Find<SpriteText>("Slot 2").Text);
		Assert.Equal("Slot 3\nEasy\nEpisode 1, level 0", Find<SpriteText>("Slot 3").Text);

		// Return on the empty Slot 1 leaves the Slot menu where it is. Two presses down reach Slot
		// 3, which loads Level1 at Easy.
		Tap(KeyCode.Return);
		Assert.Equal("Slot menu", Current);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Engine.Run(90);
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.Equal(GameSession.Difficulty.Easy, GameSession.instance.difficulty);
	}

	[Fact]
	public void SplitScreenGamesStartAndLoadInTheCoopSlots()
	{
		SaveSlot(60, "Level1", GameSession.Difficulty.Easy);
		SaveSlot(63, "Level2", GameSession.Difficulty.Hard);
		// the split-screen menus show the co-op slots and start and load co-op games
		Boot();
		// This path goes to Split-screen, then its load item, then the Slot menu. Slot 1 there
		// shows the co-op save at index 63, not the single-player one at 60.
		Tap(KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Slot menu", Current);
		Assert.Equal("Slot 1\nHard\nEpisode 1, level 1", Find<SpriteText>("Slot 1").Text);
		Tap(KeyCode.Return);
		Engine.Run(90);
		Assert.Equal("Level2", Application.loadedLevelName);
		Assert.Equal(GameSession.GameMode.Coop, GameSession.instance.gameMode);
		Assert.Equal(GameSession.Difficulty.Hard, GameSession.instance.difficulty);
		// The loaded co-op game keeps the save's two players and its Hard difficulty.
		Assert.Equal(2, GameSession.instance.numLocalPlayers);

		Engine.Reset();
		Scenes.Register();
		Boot();
		// This path takes the new-game route of the split-screen menus to the Difficulty menu.
		// Four presses down and Return start at Medium in co-op.
		Tap(KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Difficulty menu", Current);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Engine.Run(90);
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.Equal(GameSession.GameMode.Coop, GameSession.instance.gameMode);
		Assert.Equal(GameSession.Difficulty.Medium, GameSession.instance.difficulty);
	}

	[Fact]
	public void StartingInAFilledSlotAsksBeforeOverwritingIt()
	{
		SaveSlot(60, "Level2", GameSession.Difficulty.Hard);
		Boot();
		// Slot 1 holds a save, so pressing it asks before overwriting. OK is selected first.
		Tap(KeyCode.Return, KeyCode.Return, KeyCode.Return);
		Assert.Equal("Dialog", Current);
		Assert.True(Shows(Language.Get("UI_OVERWRITE")));
		Assert.Equal("OK", Selected);
		// Declining returns to the Slot menu. Return and then OK go on to the Difficulty menu,
		// which is linked from the Slot menu.
		Tap(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Slot menu", Current);
		Tap(KeyCode.Return, KeyCode.Return);
		Assert.Equal("Difficulty menu", Current);
		Assert.Equal("Slot menu", Manager.currentMenu.linkedFromMenu.name);
	}

	[Fact]
	public void SettingsAreStoredAndQualityAppliedWhenTheirMenuCloses()
	{
		Boot();
		// The offset is set before Settings opens so the slider can be seen to read it.
		SaveGameManager.instance.globalSaveData[0].fireButtonOffset = new Vector3(1f, 2f, 0f);
		// Up at the first item does not wrap round.
		Tap(KeyCode.UpArrow);
		Assert.Equal("Single player", Selected);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Settings menu", Current);
		Assert.Equal("10", Find<SpriteText>("Music volume value").Text);
		// Two presses left from 10 put the music level at 0.8, which is one tenth per step, and it
		// takes effect at once.
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow);
		Assert.Equal(0.8f, SoundManager.instance.MusicLevel, 3);
		Assert.Equal("Default", Find<SpriteText>("Quality value").Text);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.RightArrow);
		Assert.Equal("Low", Find<SpriteText>("Quality value").Text);
		// The stored settings at index 59 still hold 1 while the menu is open.
		Assert.Equal(1f, Framework.SaveSystem.LoadGameData<GlobalSaveData>(59).musicVolume);
		Assert.Equal(new Vector3(1f, 2f, 0f), Find<TwoDimentionalSlider>("fireButton slider").SliderPosition);
		Tap(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
		Assert.Equal("Restore positions", Selected);
		// Restore positions sets the fire button offset back to zero.
		Tap(KeyCode.Return);

		// Escape stores the settings: music 0.8, quality 0, a zero offset, and quality level 1
		// applied.
		Tap(KeyCode.Escape);
		Assert.Equal("Main menu", Current);
		GlobalSaveData saved = Framework.SaveSystem.LoadGameData<GlobalSaveData>(59);
		Assert.Equal(0.8f, saved.musicVolume, 3);
		Assert.Equal(0, saved.quality);
		Assert.Equal(Vector3.zero, saved.fireButtonOffset);
		Assert.Equal(1, QualitySettings.GetQualityLevel());
	}

	[Fact]
	public void TheLayoutSliderDraggedMovesTheFireButtonInTheNextLevel()
	{
		Boot();
		// Up stays on Single player, and four presses down reach Settings.
		Tap(KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		// A 100-unit horizontal drag moves the stored offset more than 0.5 to the right.
		Press("Fire button", 100f, 0f);
		Vector3 offset = SaveGameManager.instance.globalSaveData[0].fireButtonOffset;
		Assert.True(offset.x > 0.5f);
		Tap(KeyCode.Escape);
		Manager.gameStarter.StartNewSinglePlayerGame(0, GameSession.Difficulty.Medium);
		Assert.True(RunUntil(() => GameObject.Find("Fire") != null));
		Engine.Run(2);
		// The level's Fire button sits at the HUD prefab's position plus the stored offset.
		Vector3 place = PlayerScenes.hudPrefab.transform.Find("TouchControls/Fire").localPosition;
		Assert.Equal(place + offset, GameObject.Find("Fire").transform.localPosition);
	}
}
