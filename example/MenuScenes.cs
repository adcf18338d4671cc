/*
 * The MainMenu scene, as its scene file would hold it: the title backdrop, the game session (with
 * the saves and quality), the kit's UI manager and a MenuManagerFactory that lasts across levels,
 * with the sound and music objects (and the music's events) in it and the menu manager prefab it
 * makes one copy of for each local player. The prefab holds the camera, selector, heading, the
 * front-end menus (main, single player, level select, split-screen, network, save slots,
 * difficulty, settings, pause, the scores with their table), the dialog, loading and buy-now
 * screens, their controllers and the GameStarter.
 */
using System;
using System.Linq;
using UnityEngine;

public static class MenuScenes
{
	/// <summary>
	/// The scene name under which Register hands BuildMainMenu to the engine.
	/// </summary>
	public const string MainMenu = "MainMenu";

	public static void Register()
	{
		// BuildMainMenu is passed, not called: the engine runs it whenever it builds the MainMenu
		// scene.
		Engine.RegisterScene(MainMenu, BuildMainMenu);
	}

	public static void BuildMainMenu()
	{
		// The session and the shared level menus come from the other scene builders; this method
		// adds only the Title object after them.
		SessionScenes.AddSession();
		LevelScenes.AddMenus();

		GameObject title = new GameObject("Title");
		Animation elevator = title.AddComponent<Animation>();
		// Each clip is added under its own name, so TitleMenu can play "EnterElevator" or
		// "EnterElevatorCoop" by name. The clips hold no curves, only a one-second length.
		foreach (string clip in new[] { "EnterElevator", "EnterElevatorCoop" })
			elevator.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
		Scenes.Set(title.AddComponent<TitleMenu>(), "_elevator", elevator);
	}

	// The menus of one player.
	public static GameObject BuildMenuManager()
	{
		// The camera sits on the root itself, so moving the root moves the menus' view with it.
		GameObject root = new GameObject("MenuManager", typeof(Camera));
		// below the levels, so that its camera sees the menus alone
		root.transform.position = new Vector3(0f, -1000f, 0f);
		MenuManager manager = root.AddComponent<MenuManager>();
		GameStarter starter = root.AddComponent<GameStarter>();
		// The starter is handed the manager that sits on the same root.
		Scenes.Set(starter, "menuManager", manager);
		MainMenuController mainController = root.AddComponent<MainMenuController>();
		SettingsMenuController settings = root.AddComponent<SettingsMenuController>();
		DialogController dialog = root.AddComponent<DialogController>();

		GameObject selector = Child(root, "Selector", 0f);
		selector.AddComponent<PackedSprite>().SetSize(1f, 1f);
		GameObject black = Child(root, "Black", 0f);
		// The black overlay starts fully transparent (alpha 0). At the end it is given to the
		// manager as _blackFade.
		black.AddComponent<PackedSprite>().Color = new Color(0f, 0f, 0f, 0f);

		// The heading sits at y 10, above the menus, which stack downward from about y 11 in
		// settings to y -1 in pause.
		MenuHeading heading = Child(root, "Heading", 10f).AddComponent<MenuHeading>();
		MenuElement logo = Element(heading.gameObject, "Logo", 0f, null, null, null);
		logo.gameObject.AddComponent<PackedSprite>().SetSize(8f, 2f);
		// Logo and heading text only show; marking them unselectable keeps the selector off them.
		Scenes.Set(logo, "_selectable", false);
		MenuElement headingText = Element(heading.gameObject, "Heading text", 0f, null, null, null);
		headingText.gameObject.AddComponent<SpriteText>();
		Scenes.Set(headingText, "_selectable", false);
		Scenes.Set(heading, "_logoElement", logo);
		Scenes.Set(heading, "_headingElement", headingText);

		GameObject menus = Child(root, "Menus", 0f);
		// The heading argument picks the title shown. "" leaves it blank, a string fixes it, and
		// null takes the name of the element that opened the menu. Opened from "Single player",
		// the single menu is headed "Single player".
		Menu main = NewMenu(menus, "Main menu", "");
		Menu single = NewMenu(menus, "Single player menu", null);
		Menu levels = NewMenu(menus, "Level select menu", null);
		Menu split = NewMenu(menus, "Split-screen menu", null);
		Menu network = NewMenu(menus, "Network menu", null);
		Menu slots = NewMenu(menus, "Slot menu", null);
		Menu difficulty = NewMenu(menus, "Difficulty menu", "Difficulty");
		Menu settingsMenu = NewMenu(menus, "Settings menu", null);
		Menu pause = NewMenu(menus, "Pause menu", "Paused");
		Menu scores = NewMenu(menus, "Score menu", "Scores");
		Menu dialogMenu = NewMenu(menus, "Dialog", "");
		Menu loading = NewMenu(menus, "Loading screen", "");
		Menu buyNow = NewMenu(menus, "Buy-now screen", "Full game");
		// Dialog and loading screens hide the logo and heading set up above.
		dialogMenu.hideLogoAndHeading = loading.hideLogoAndHeading = true;
		Text(loading.gameObject, "Loading", 0f, "Loading...");

		// The y values 4 down to 0 list the buttons top to bottom. Single player and Settings only
		// open a menu. The other three also call a mainController method, and LAN and Online both
		// lead to the same network menu.
		Element(main.gameObject, "Single player", 4f, "Single player", null, null, single);
		Element(main.gameObject, "Split-screen co-op", 3f, "Split-screen co-op", mainController, "SplitScreenPressed", split);
		Element(main.gameObject, "LAN", 2f, "LAN", mainController, "LANPressed", network);
		Element(main.gameObject, "Online", 1f, "Online", mainController, "OnlinePressed", network);
		Element(main.gameObject, "Settings", 0f, "Settings", null, null, settingsMenu);

		// New game and Load game open the same slot menu. The load buttons, this one and the
		// split-screen one, are handed to slotController below.
		MenuElement newGame = Element(single.gameObject, "New game", 1f, "New game", null, null, slots);
		MenuElement load = Element(single.gameObject, "Load game", 0f, "Load game", null, null, slots);
		Element(single.gameObject, "Level select", -1f, "Level select", null, null, levels);
		LevelSelectController levelSelect = levels.gameObject.AddComponent<LevelSelectController>();
		Scenes.Set(levelSelect, "_levelSelectMenu", levels);
		Element(levels.gameObject, "Level 1", 0f, "Level 1", levelSelect, "OnLevelSelected", null);

		// Players holds 2 to 4 without wrapping and shows texts[value - 2], so value 3 shows "3".
		MenuElement players = Value(split.gameObject, "Players", 3f, 2, 4, false, 0f, "2", "3", "4");
		Element(split.gameObject, "Split-screen new game", 2f, "New game", null, null, slots);
		MenuElement splitLoad = Element(split.gameObject, "Split-screen load game", 1f, "Load game", null, null, slots);
		Element(split.gameObject, "Quick start", 0f, "Quick start", mainController, "SplitScreenStart", null);
		Scenes.Set(mainController, "_numPlayers", players);

		// The field at y 3 gets an empty SpriteText child and is handed to mainController as
		// _playerName.
		UITextField name = Child(network.gameObject, "Player name", 3f).AddComponent<UITextField>();
		Text(name.gameObject, "Player name text", 0f, "");
		Scenes.Set(mainController, "_playerName", name);
		Element(network.gameObject, "Host game", 2f, "Host game", mainController, "NetworkGameHost", null);
		Element(network.gameObject, "Join game", 1f, "Join game", mainController, "NetworkJoinPressed", null);

		SelectSlotController slotController = slots.gameObject.AddComponent<SelectSlotController>();
		Scenes.Set(slots, "useLinkedElementNameForMenuName", true);
		SpriteText[] slotTexts = new SpriteText[3];
		AutoSpriteBase[] emptyHeads = new AutoSpriteBase[3];
		HUDFace[] heads = new HUDFace[3];
		// One set of three face materials, shared by every slot's HUDFace.
		Material[] faces = Enumerable.Range(0, 3).Select(f => new Material((Shader)null) { name = "Face " + f }).ToArray();
		for (int i = 0; i < 3; i++)
		{
			// Slot i sits at y 2 - i and calls "Slot" + i + "Selected". For i = 1 that gives "Slot
			// 2" at y 1, calling Slot1Selected.
			MenuElement slot = Element(slots.gameObject, "Slot " + (i + 1), 2 - i, "Slot " + (i + 1), slotController, "Slot" + i + "Selected", null);
			slotTexts[i] = slot.text;
			// Each slot gets an empty-head sprite and a HUDFace child. The arrays are filled in
			// slot order, so index i of each array belongs to slot i.
			GameObject empty = Child(slot.gameObject, "Empty head", 0f);
			empty.AddComponent<MeshRenderer>();
			emptyHeads[i] = empty.AddComponent<PackedSprite>();
			GameObject head = Child(slot.gameObject, "Head", 0f);
			head.AddComponent<MeshRenderer>();
			heads[i] = head.AddComponent<HUDFace>();
			Scenes.Set(heads[i], "_faces", faces);
		}
		Scenes.Set(slotController, "_gameStarter", starter);
		Scenes.Set(slotController, "_selectSlotMenu", slots);
		Scenes.Set(slotController, "difficultyMenu", difficulty);
		Scenes.Set(slotController, "_loadButton", load);
		Scenes.Set(slotController, "_splitScreenLoadButton", splitLoad);
		slotController._splitScreenMenu = split;
		Scenes.Set(slotController, "slotEmptyHeadSprites", emptyHeads);
		Scenes.Set(slotController, "slotHeadSprites", heads);
		Scenes.Set(slotController, "slotTexts", slotTexts);

		SelectDifficultyController difficultyController = difficulty.gameObject.AddComponent<SelectDifficultyController>();
		string[] names = { "Easy", "Normal", "Hard", "Nightmare" };
		MenuElement[] difficultyButtons = new MenuElement[4];
		// Difficulty i sits at y 4 - i (4 to 1) and calls SelectDifficulty0 to SelectDifficulty3.
		// Start sits below them at y 0.
		for (int i = 0; i < 4; i++)
		{
			difficultyButtons[i] = Element(difficulty.gameObject, names[i], 4 - i, names[i], difficultyController, "SelectDifficulty" + i, null);
			difficultyButtons[i].gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			difficultyButtons[i].gameObject.AddComponent<DefaultButtonHighlight>();
		}
		Element(difficulty.gameObject, "Start", 0f, "Start", difficultyController, "StartGame", null);
		// The face sprite sits at y 6, above the four buttons.
		GameObject face = Child(difficulty.gameObject, "Difficulty face", 6f);
		face.AddComponent<MeshRenderer>();
		Scenes.Set(difficultyController, "_gameStarter", starter);
		Scenes.Set(difficultyController, "difficultySprite", face.AddComponent<Sprite>());
		// One face material per difficulty, in button order: index 2 is "Hard face", matching the
		// Hard button.
		Scenes.Set(difficultyController, "difficultyFaces", names.Select(n => new Material((Shader)null) { name = n + " face" }).ToArray());
		Scenes.Set(difficultyController, "_selectDifficultyMenu", difficulty);
		Scenes.Set(difficultyController, "_slotController", slotController);
		Scenes.Set(difficultyController, "_difficultyButtons", difficultyButtons);

		StoreScenes.AddScoreTable(scores.transform);
		// The pause menu is passed in so the settings controller is given it. Pause then gets its
		// own Settings entry at y 0 and Quit at y -1.
		BuildSettings(settingsMenu, settings, pause);
		Element(pause.gameObject, "Pause settings", 0f, "Settings", null, null, settingsMenu);
		// Quit calls LoadTitleScreen on the starter.
		Element(pause.gameObject, "Quit", -1f, "Quit to title", starter, "LoadTitleScreen", null);

		Text(dialogMenu.gameObject, "Dialog text", 3f, "");
		// OK and Back start with empty labels and are marked localized together with the dialog
		// text.
		MenuElement ok = Element(dialogMenu.gameObject, "OK", 1f, "", dialog, "OkPressed", null);
		MenuElement back = Element(dialogMenu.gameObject, "Back", 0f, "", dialog, "BackPressed", null);
		ok.text.localized = back.text.localized = true;
		Scenes.Set(dialog, "_dialogMenu", dialogMenu);
		Scenes.Set(dialog, "_okButton", ok);
		Scenes.Set(dialog, "_backButton", back);
		Scenes.Set(dialog, "_okText", ok.text);
		Scenes.Set(dialog, "_backText", back.text);
		// Find looks the child up by the name Text gave it. Renaming one without the other makes
		// Find return null, and GetComponent then throws.
		Scenes.Set(dialog, "_dialogText", dialogMenu.transform.Find("Dialog text").GetComponent<SpriteText>());
		dialogMenu.transform.Find("Dialog text").GetComponent<SpriteText>().localized = true;

		// The offer through the store (none is registered on this machine: the purchase is unavailable);
		// Back is chosen first, so a player buys only by stepping up to Buy.
		BuyNowController buyNowController = buyNow.gameObject.AddComponent<BuyNowController>();
		Text(buyNow.gameObject, "Offer", 3f, "Get the full game to play every level.");
		Scenes.Set(buyNowController, "_storeText", Text(buyNow.gameObject, "Store", 2f, ""));
		Element(buyNow.gameObject, "Buy", 1f, "Buy", buyNowController, "BuyPressed", null);
		// Back calls PerformBackAction on the buy-now menu itself. It is stored as the default
		// selected element.
		Scenes.Set(buyNow, "_defaultSelectedElement", Element(buyNow.gameObject, "Buy-now back", 0f, "Back", buyNow, "PerformBackAction", null));

		Scenes.Set(manager, "_selector", selector);
		Scenes.Set(manager, "_heading", heading);
		Scenes.Set(manager, "_dialogController", dialog);
		Scenes.Set(manager, "_titleMenu", main);
		Scenes.Set(manager, "_pauseMenu", pause);
		Scenes.Set(manager, "_scoreMenu", scores);
		Scenes.Set(manager, "_loadingScreen", loading);
		Scenes.Set(manager, "_buyNowScreen", buyNow);
		// Blur is an empty child at the root's origin.
		Scenes.Set(manager, "_blur", Child(root, "Blur", 0f));
		Scenes.Set(manager, "_blackFade", black.GetComponent<PackedSprite>());
		// This must run after the network menu is filled: AddMenus finds its "Join game" element
		// by name to link the join menu.
		MultiplayerScenes.AddMenus(root, manager, network);
		return root;
	}

	// The settings rows, top to bottom, wired as SettingsMenuController expects.
	static void BuildSettings(Menu menu, SettingsMenuController settings, Menu pause)
	{
		GameObject m = menu.gameObject;
		// The strings "0" to "100" (101 entries), enough for any value row here that starts at 0
		// and ends at 100 or below.
		string[] numbers = Enumerable.Range(0, 101).Select(i => i.ToString()).ToArray();
		string[] offOn = { "Off", "On" };
		settings.pauseMenu = pause;
		Scenes.Set(settings, "_settingsMenu", menu);
		// Each row is set as "_" + field. Rows flagged true are also set under the field with
		// "Volume" and "Value" removed, plus "Element". For example, musicVolume gives
		// _musicVolume and _musicElement, qualityValue gives _qualityValue and _qualityElement,
		// and brightness gives _brightnessElement.
		Action<string, MenuElement, bool> row = (field, element, isRow) =>
		{
			Scenes.Set(settings, "_" + field, element);
			if (isRow)
				Scenes.Set(settings, "_" + field.Replace("Volume", "").Replace("Value", "") + "Element", element);
		};
		// Rows run from y 11 down to y 1. Look sensitivity spans 0 to 100 and steps 30 times a
		// second while held.
		row("lookSensitivity", Value(m, "Look sensitivity", 11f, 0, 100, false, 30f, numbers), false);
		row("invertAim", Toggle(m, "Invert aim", 10f), false);
		row("lookSpring", Toggle(m, "Look spring", 9f), false);
		row("autoAim", Toggle(m, "Auto aim", 8f), false);
		// The volumes span 0 to 10, so they take only the first 11 number strings.
		row("musicVolume", Value(m, "Music volume", 7f, 0, 10, false, 10f, numbers.Take(11).ToArray()), true);
		row("soundVolume", Value(m, "Sound volume", 6f, 0, 10, false, 10f, numbers.Take(11).ToArray()), true);
		// Quality spans -2 to names.Length - 2 with wrapping, over texts "Default" then the
		// quality names. Value -2 shows texts[0], "Default"; -1 shows names[0]. With six names the
		// range -2..4 has seven values for seven texts.
		row("qualityValue", Value(m, "Quality", 5f, -2, QualitySettings.names.Length - 2, true, 0f, new[] { "Default" }.Concat(QualitySettings.names).ToArray()), true);
		row("brightness", Value(m, "Brightness", 4f, 0, 100, false, 30f, numbers), true);
		row("useStaticMoveControlToggle", Toggle(m, "Fixed move stick", 3f), false);
		// One value per GamepadConfiguration entry, wrapping, labelled by the enum's names in
		// order.
		row("controllerConfig", Value(m, "Controller", 2f, 0, Enum.GetValues(typeof(GamepadConfiguration)).Length - 1, true, 0f,
			Enum.GetNames(typeof(GamepadConfiguration))), true);

		// The touch layout at y 1 holds the restore button and both drag areas.
		MenuListLayout layout = Child(m, "Touch layout", 1f).AddComponent<MenuListLayout>();
		Element(layout.gameObject, "Restore positions", 1f, "Restore default positions", settings, "RestoreDefaultSliderPositions", null);
		Scenes.Set(settings, "_layoutMenuElementBase", layout);
		foreach (string slider in new[] { "fireButton", "moveButton" })
		{
			// the area that the pointer drags the handle over, in front of the menus' camera, on the
			// side of the screen where the control is
			GameObject area = Child(layout.gameObject, slider + " slider", 0f);
			// The fire area sits at x 2.5 and the move area at x -2.5. Both are 5 units forward in
			// z.
			area.transform.localPosition = new Vector3(slider == "fireButton" ? 2.5f : -2.5f, 0f, 5f);
			area.layer = LayerPresets.UI;
			// The button and the box collider are both 4 by 2; the collider is 0.1 deep.
			area.AddComponent<UIButton>().SetSize(4f, 2f);
			area.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 0.1f);
			// The handle is a text child at the area's centre. Its transform is what the slider is
			// given.
			Scenes.Set(area.AddComponent<TwoDimentionalSlider>(), "_handle", Text(area, "Handle", 0f, slider == "fireButton" ? "Fire button" : "Move stick").transform);
			// GetComponent here returns the slider added just above.
			Scenes.Set(settings, "_" + slider + "Slider", area.GetComponent<TwoDimentionalSlider>());
		}
	}

	public static GameObject Child(GameObject parent, string name, float y)
	{
		GameObject go = new GameObject(name);
		// The parent is set before localPosition, so y is measured from the parent. Child keeps x
		// and z at 0.
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(0f, y, 0f);
		return go;
	}

	public static SpriteText Text(GameObject parent, string name, float y, string text)
	{
		// The label child sits at the given local height under parent and is returned for wiring.
		SpriteText spriteText = Child(parent, name, y).AddComponent<SpriteText>();
		spriteText.Text = text;
		return spriteText;
	}

	// A menu with its panel's short bring-in and dismissal; a null heading takes the name of the
	// element that opened it.
	public static Menu NewMenu(GameObject parent, string name, string heading)
	{
		GameObject go = Child(parent, name, 0f);
		UIPanel panel = go.AddComponent<UIPanel>();
		// Each transition of the new panel gets a single 0.1-second animation setting, replacing
		// whatever it held.
		foreach (EZTransition transition in panel.transitions)
			transition.animParams = new[] { new AnimParams { duration = 0.1f } };
		Menu menu = go.AddComponent<Menu>();
		// menuName is never null: a null heading stores "" and sets
		// useLinkedElementNameForMenuName.
		menu.menuName = heading ?? "";
		menu.useLinkedElementNameForMenuName = heading == null;
		return menu;
	}

	// An item with its label and button: it calls method on target and/or opens linked.
	public static MenuElement Element(GameObject parent, string name, float y, string label, MonoBehaviour target, string method, Menu linked = null)
	{
		GameObject go = Child(parent, name, y);
		// With a null label, no button or text is added, as for the logo and heading text. An
		// empty label still gets a button with blank text.
		if (label != null)
		{
			UIButton button = go.AddComponent<UIButton>();
			button.SetSize(6f, 1f);
			button.scriptWithMethodToInvoke = target;
			// A null method becomes "", and target may be null for items that only open a menu.
			button.methodToInvoke = method ?? "";
			go.AddComponent<SpriteText>().Text = label;
		}
		MenuElement element = go.AddComponent<MenuElement>();
		// linked may be null, for items that only call a method.
		Scenes.Set(element, "_linkedMenu", linked);
		return element;
	}

	// An item holding a value from min to max, shown as texts[value - min].
	static MenuElement Value(GameObject parent, string label, float y, int min, int max, bool wrap, float stepsPerSecond, params string[] texts)
	{
		// The label doubles as the object name and the button text.
		MenuElement element = Element(parent, label, y, label, null, null, null);
		Scenes.Set(element, "_hasValue", true);
		// The value starts at min, so the display shows texts[0] first.
		Scenes.Set(element, "_valueHolder", new MenuValueHolder { minValue = min, maxValue = max, intValue = min, wrap = wrap });
		Scenes.Set(element, "_continuousStepsPerSecond", stepsPerSecond);
		StringValueDisplay display = element.gameObject.AddComponent<StringValueDisplay>();
		// The value text is a child named label + " value" at the element's origin.
		Scenes.Set(display, "_text", Text(element.gameObject, label + " value", 0f, ""));
		Scenes.Set(display, "_valueTextsFromMinValue", texts);
		return element;
	}

	// An on/off item: a tick box and its text.
	static MenuElement Toggle(GameObject parent, string label, float y)
	{
		// Holds 0 or 1 with wrapping, so stepping past On returns to Off; texts[0] is "Off".
		MenuElement element = Value(parent, label, y, 0, 1, true, 0f, "Off", "On");
		ToggleValueDisplay tick = element.gameObject.AddComponent<ToggleValueDisplay>();
		Scenes.Set(tick, "onSprite", Child(element.gameObject, "Tick on", 0f).AddComponent<PackedSprite>());
		// The on and off tick sprites are separate children, both at the element's origin.
		Scenes.Set(tick, "offSprite", Child(element.gameObject, "Tick off", 0f).AddComponent<PackedSprite>());
		return element;
	}
}
