// Stand-in for the Unity engine: QualitySettings, the project's quality levels and the current one
// (state only; nothing here is drawn differently). The player starts at the highest level.
namespace UnityEngine
{
	public sealed class QualitySettings : Object
	{
		static readonly string[] levelNames = { "Fastest", "Low", "Medium", "High" };
		static int level = levelNames.Length - 1;

		public static string[] names { get { return (string[])levelNames.Clone(); } }

		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, levelNames.Length - 1);
		}

		internal static void Reset() { level = levelNames.Length - 1; }
	}
}
