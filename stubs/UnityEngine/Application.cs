// Stand-in for the Unity engine: Application, the running player: its platform, scene loading,
// data folder, URLs and quitting. Here it is a Linux player, not the editor.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11,
		NaCl = 12, LinuxPlayer = 13, FlashPlayer = 15
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }

		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get; internal set; }
		public static int levelCount { get { return Engine.sceneOrder.Count; } }
		// A level load is asked for and not done yet.
		public static bool isLoadingLevel { get { return Engine.isLoadingLevel; } }

		// GAME_DATA_DIR when set, else a folder in the user's home.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
		public static void LoadLevel(int index) { LoadLevel(SceneName(index)); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.RequestLoad(levelName, false, true); }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(SceneName(index)); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true); }
		public static void LoadLevelAdditive(int index) { LoadLevelAdditive(SceneName(index)); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Engine.RequestLoad(levelName, true, true); }

		static string SceneName(int index)
		{
			return index >= 0 && index < Engine.sceneOrder.Count ? Engine.sceneOrder[index] : "#" + index;
		}

		// No browser here: the request is logged.
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static void Quit()
		{
			Engine.quitRequested = true;
			PlayerPrefs.Save();
		}

		internal static void Reset()
		{
			loadedLevelName = null;
			loadedLevel = -1;
		}
	}
}
