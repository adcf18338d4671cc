// Stand-in for the Unity engine: Screen, the size of the game's window, which the host may set.
namespace UnityEngine
{
	public static class Screen
	{
		const int DefaultWidth = 1280, DefaultHeight = 720;

		static int screenWidth = DefaultWidth, screenHeight = DefaultHeight;

		public static int width { get { return screenWidth; } }
		public static int height { get { return screenHeight; } }
		public static bool fullScreen { get; set; }
		public static bool lockCursor { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			screenWidth = width;
			screenHeight = height;
			fullScreen = fullscreen;
		}

		internal static void Reset()
		{
			SetResolution(DefaultWidth, DefaultHeight, true);
			lockCursor = false;
		}
	}
}
