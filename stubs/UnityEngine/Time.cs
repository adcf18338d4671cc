// Stand-in for the Unity engine: Time. The clock is the engine's own and advances only with the
// frames that the host steps, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		static float frameTime, frameDelta, unscaledTimeValue, unscaledDelta, fixedTimeValue, levelLoadTime;
		static bool inFixedStep;
		static float fixedDelta = 0.02f;
		static float scale = 1f;
		static int frames;

		public static float time { get { return inFixedStep ? fixedTimeValue : frameTime; } }
		public static float deltaTime { get { return inFixedStep ? fixedDelta : frameDelta; } }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float fixedDeltaTime { get { return fixedDelta; } set { fixedDelta = value; } }
		public static float timeScale { get { return scale; } set { scale = value; } }
		public static int frameCount { get { return frames; } }
		public static int renderedFrameCount { get { return frames; } }
		public static float realtimeSinceStartup { get { return unscaledTimeValue; } }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

		internal static void BeginFrame(float realDelta)
		{
			frames++;
			unscaledDelta = realDelta;
			unscaledTimeValue += realDelta;
			frameDelta = realDelta * scale;
			frameTime += frameDelta;
		}

		// Moves the fixed clock one step while it is behind the frame clock.
		internal static bool NextFixedStep()
		{
			if (fixedDelta <= 0f || fixedTimeValue + fixedDelta > frameTime + 1e-5f)
				return false;
			fixedTimeValue += fixedDelta;
			inFixedStep = true;
			return true;
		}

		internal static void EndFixedSteps() { inFixedStep = false; }

		internal static void OnLevelLoaded() { levelLoadTime = frameTime; }

		internal static void Reset()
		{
			frameTime = frameDelta = unscaledTimeValue = unscaledDelta = fixedTimeValue = levelLoadTime = 0f;
			inFixedStep = false;
			fixedDelta = 0.02f;
			scale = 1f;
			frames = 0;
		}
	}
}
