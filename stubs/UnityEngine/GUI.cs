// Stand-in for the Unity engine: the immediate-mode GUI that OnGUI draws with. Nothing is drawn:
// the engine calls OnGUI once a frame, the texts of the labels, boxes, buttons and fields drawn in
// it are kept for the host to read (Engine.GuiTexts), and a button is pressed in the frame after the
// host clicks a control with its text (Engine.ClickGui).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUI
	{
		internal static List<string> shown = new List<string>();
		internal static string clickPending, clickNow;

		internal static void BeginFrame()
		{
			shown.Clear();
			clickNow = clickPending;
			clickPending = null;
		}

		internal static void Reset()
		{
			shown.Clear();
			clickPending = clickNow = null;
		}

		internal static void Show(string text)
		{
			if (!string.IsNullOrEmpty(text))
				shown.Add(text);
		}

		internal static bool Press(string text)
		{
			Show(text);
			if (text == null || text != clickNow)
				return false;
			clickNow = null;
			return true;
		}

		public static void Label(Rect position, string text) { Show(text); }
		public static void Box(Rect position, string text) { Show(text); }
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Show(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Press(text); }

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			GUI.Show(text);
			return text;
		}

		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
	}
}
