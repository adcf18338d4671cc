// Stand-in for the Unity engine: Debug. Every log call writes one line to standard output;
// drawing calls draw nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }

		public static void LogException(Exception exception)
		{
			string where = exception.StackTrace?.Split('\n')[0].Trim() ?? "";
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " " + where);
		}

		/// <summary>
		/// Draws nothing in this stub, while Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static void Write(string prefix, object message)
		{
			string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace('\n', ' ');
			Console.Out.WriteLine(prefix + text);
			Console.Out.Flush();
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}
}
