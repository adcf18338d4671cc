// Stand-in for the Unity engine: Application, the running player: its platform, scene loading,
// data folder, URLs and quitting. Here it is a Linux player, not the editor.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get; internal set; }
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
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.RequestLoad(levelName, true); }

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
