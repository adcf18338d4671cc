// Stand-in for the Unity engine: Input. The host sets which keys and buttons are held and the axis
// values (Engine.SetKey, SetAxis, ...); a key is "down" in the first frame that sees it held and
// "up" in the first frame that sees it released.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> thisFrame = new HashSet<KeyCode>();
		static HashSet<KeyCode> lastFrame = new HashSet<KeyCode>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Vector3 mousePositionValue;
		internal static string[] joystickNames = new string[0];

		internal static void Set(KeyCode key, bool down)
		{
			if (down)
				held.Add(key);
			else
				held.Remove(key);
		}

		internal static void BeginFrame()
		{
			lastFrame = thisFrame;
			thisFrame = new HashSet<KeyCode>(held);
		}

		internal static void Reset()
		{
			held.Clear();
			thisFrame.Clear();
			lastFrame.Clear();
			axes.Clear();
			mousePositionValue = Vector3.zero;
			joystickNames = new string[0];
		}

		public static bool GetKey(KeyCode key) { return thisFrame.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return thisFrame.Contains(key) && !lastFrame.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !thisFrame.Contains(key) && lastFrame.Contains(key); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return mousePositionValue; } }

		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

		public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }
	}
}
