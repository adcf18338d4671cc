/*
 * Plays the engine's part: registers the scenes, starts at the boot scene, runs frames and reads
 * typed commands from standard input, printing what the game logs and each level that loads.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	static string lastLevel;

	public static void Main()
	{
		Scenes.Register();
		Engine.Boot(Environment.GetEnvironmentVariable("GAME_BOOT_SCENE") ?? Scenes.Boot);
		ReportLevel();
		Frames(3);
		string line;
		while (!Engine.hasQuit && (line = Console.ReadLine()) != null)
			if (!Command(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
				break;
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count && !Engine.hasQuit; i++)
		{
			Engine.Step();
			ReportLevel();
		}
	}

	static void ReportLevel()
	{
		if (Application.loadedLevelName != lastLevel)
			Console.WriteLine("Level \"" + (lastLevel = Application.loadedLevelName) + "\" loaded");
	}

	// Carries out one command; false to quit.
	public static bool Command(string[] words)
	{
		if (words.Length == 0)
			return true;
		try
		{
			switch (words[0])
			{
			case "quit":
				return false;
			case "frames":
				Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "key":
				Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words[2]);
				break;
			case "pad":
				Pad(int.Parse(words[1], CultureInfo.InvariantCulture) - 1, (Gamepad.Button)Enum.Parse(typeof(Gamepad.Button), words[2], true), words[3]);
				break;
			case "stick":
				Stick(int.Parse(words[1], CultureInfo.InvariantCulture) - 1, words[2] == "right" ? Gamepad.AnalogStick.RightAnalog : Gamepad.AnalogStick.LeftAnalog,
					float.Parse(words[3], CultureInfo.InvariantCulture), float.Parse(words[4], CultureInfo.InvariantCulture));
				break;
			case "send":
				Send(words);
				break;
			case "click":
				Click(string.Join(" ", words, 1, words.Length - 1));
				break;
			case "pointer":
				Pointer(words);
				break;
			case "screen":
				foreach (string text in UIManager.VisibleTexts())
					Console.WriteLine(text);
				foreach (string text in Engine.GuiTexts())
					Console.WriteLine(text);
				break;
			case "list":
				foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
					Console.WriteLine(((Transform)o).name + " " + ((Transform)o).position);
				break;
			default:
				Console.WriteLine("Commands: frames N | key <KeyCode> down|up|tap | pad <player> <button> down|up|tap | stick <player> left|right <x> <y> | click <text> | pointer press|drag|release [<x> <y> | <label>] | screen | send <object> <method> [arg] | list | quit");
				break;
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
		{
			Console.WriteLine("Bad command: " + string.Join(" ", words));
		}
		return true;
	}

	// A GUI button: the kit's button with that label, else an OnGUI button drawn with that text.
	static void Click(string text)
	{
		if (!UIManager.ClickButton(text))
			Engine.ClickGui(text);
		Frames(2);
	}

	// The pointer, as a finger on the touch screen: pressed, dragged or released at a screen point
	// (pixels from the bottom left) or on the kit's control with that label, where it stays; the
	// engine's mouse carries it to the kit.
	static void Pointer(string[] words)
	{
		float x, y;
		if (words.Length == 4 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			Engine.SetMousePosition(new Vector3(x, y, 0f));
		else if (words.Length > 2)
		{
			Vector3? point = UIManager.ScreenPointOf(string.Join(" ", words, 2, words.Length - 2));
			if (point == null)
			{
				Console.WriteLine("No control on screen labelled " + string.Join(" ", words, 2, words.Length - 2));
				return;
			}
			Engine.SetMousePosition(point.Value);
		}
		if (words[1] == "press" || words[1] == "release")
			Engine.SetMouseButton(0, words[1] == "press");
		else if (words[1] != "drag")
			throw new ArgumentException(words[1]);
		Frames(1);
		Console.WriteLine("Pointer at " + Input.mousePosition);
	}

	// What a GUI button wired to a method does: the message goes to the named object's scripts, its
	// argument typed as it reads: true or false, a whole number, another number, else text.
	static void Send(string[] words)
	{
		GameObject target = GameObject.Find(words[1]);
		int whole;
		float number;
		bool flag;
		if (target == null)
			Console.WriteLine("No active object named " + words[1]);
		else if (words.Length > 3)
			target.SendMessage(words[2], bool.TryParse(words[3], out flag) ? flag
				: int.TryParse(words[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out whole) ? whole
				: float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : words[3]);
		else
			target.SendMessage(words[2]);
		Frames(1);
	}

	// Player n's pad is plugged in when first used.
	static void PlugPad(int player)
	{
		string[] names = Input.GetJoystickNames();
		if (player >= names.Length)
		{
			Array.Resize(ref names, player + 1);
			for (int i = 0; i < names.Length; i++)
				names[i] = names[i] ?? "Gamepad " + (i + 1);
			Engine.SetJoystickNames(names);
		}
	}

	static void Pad(int player, Gamepad.Button button, string action)
	{
		PlugPad(player);
		Key(JoystickGamepadBackend.GetKeyCode(button, player), action);
	}

	// The stick stays where it is put; y is positive when pushed down, as the pads report it.
	static void Stick(int player, Gamepad.AnalogStick stick, float x, float y)
	{
		PlugPad(player);
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(stick, player, false), x);
		Engine.SetAxis(JoystickGamepadBackend.GetAxisName(stick, player, true), y);
		Frames(1);
	}

	static void Key(KeyCode key, string action)
	{
		if (action != "up")
			Engine.SetKey(key, true);
		if (action == "tap")
			Frames(1);
		if (action != "down")
			Engine.SetKey(key, false);
		Frames(1);
	}
}
