/*
 * The jobs of the game's framework classes, through the src code that rests on them: stepped
 * updates and text typed out over time.
 */
using System.Collections.Generic;
using Stepped;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks SteppedUpdateManager's scheduling and TypingText's timed reveal by recording what runs at
/// each Time.frameCount while the engine steps. Functions are registered under a type with an
/// interval. The logs show three things: how functions sharing a type and interval spread across
/// frames, how unregistering stops them, and how the game-time flag holds a function back while
/// Time.timeScale is 0.
/// </summary>
public class FrameworkJobsTests : EngineTest
{
	static SteppedUpdateManager NewManager()
	{
		// The manager is a component; registration then goes through its static instance.
		return new GameObject("SteppedUpdateManager", typeof(SteppedUpdateManager)).GetComponent<SteppedUpdateManager>();
	}

	[Fact]
	public void SteppedUpdatesRunSpreadOverFramesWhenDueUntilUnregistered()
	{
		SteppedUpdateManager manager = NewManager();
		List<string> log = new List<string>();
		SteppedUpdateFunction a = () => log.Add("a" + Time.frameCount);
		SteppedUpdateFunction b = () => log.Add("b" + Time.frameCount);
		SteppedUpdateFunction late = () => log.Add("late" + Time.frameCount);
		SteppedUpdateManager.instance.RegisterSteppedUpdate(typeof(PickupManager), a, 2);
		SteppedUpdateManager.instance.RegisterSteppedUpdate(typeof(PickupManager), b, 2);
		SteppedUpdateManager.instance.RegisterSteppedLateUpdate(typeof(Starter), late, 3);

		Engine.Run(6);
		// a and b share a type and interval 2, so they take turns: a on frames 1, 3, 5 and b on 2,
		// 4, 6. late is alone with interval 3 and runs on 1 and 4.
		Assert.Equal(new[] { "a1", "late1", "b2", "a3", "b4", "late4", "a5", "b6" }, log);

		log.Clear();
		manager.UnregisterSteppedUpdate(typeof(PickupManager), a);
		manager.UnregisterSteppedUpdate(typeof(Starter), late);
		Engine.Run(4);
		// Once a is gone, b keeps its every-other-frame slot on 8 and 10, and late stops.
		Assert.Equal(new[] { "b8", "b10" }, log);
	}

	[Fact]
	public void SteppedUpdatesOnGameTimeWaitWhileThePauseStopsTime()
	{
		NewManager();
		int frames = 0, gameFrames = 0;
		SteppedUpdateManager.instance.RegisterSteppedUpdate(typeof(PickupManager), () => frames++, 1);
		SteppedUpdateManager.instance.RegisterSteppedUpdate(typeof(PickupManager), () => gameFrames++, 1, true);

		Time.timeScale = 0f;
		Engine.Run(3);
		Time.timeScale = 1f;
		Engine.Run(2);
		Assert.Equal(5, frames);
		// The game-time function ran on only 2 of the 5 frames: the 3 frames with timeScale 0 were
		// skipped.
		Assert.Equal(2, gameFrames);
	}

	[Fact]
	public void TypingTextRevealsALineOverTimePausingAtPunctuationAndSkipShowsItAll()
	{
		TypingText typing = new GameObject("Line", typeof(SpriteText), typeof(TypingText)).GetComponent<TypingText>();
		Engine.Step();
		typing.Type("Hi, you there.");
		System.Func<string> shown = () => string.Join("", UIManager.VisibleTexts());

		Assert.Equal("", shown());
		for (int frame = 0; frame < 30 && !shown().StartsWith("Hi,"); frame++)
			Engine.Step();
		string atComma = shown();
		Assert.StartsWith("Hi,", atComma);
		// Three more steps add nothing, which is the pause at the comma.
		Engine.Run(3);
		Assert.Equal(atComma, shown());
		Engine.Run(10);
		Assert.True(shown().Length > atComma.Length);
		Assert.True(typing.isTyping);

		typing.Skip();
		Assert.False(typing.isTyping);
		Assert.Equal("Hi, you there.", shown());
	}
}
