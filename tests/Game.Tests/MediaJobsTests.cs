/*
 * The clip bank: its clips in order, wrapping round, or one by index. A played sound that does not
 * loop goes once it has played out.
 */
using UnityEngine;
using Xunit;

public class MediaJobsTests : EngineTest
{
	[Fact]
	public void SoundBankCyclesItsClipsInOrderAndGivesThemByIndex()
	{
		AudioClip a = new AudioClip { name = "a" }, b = new AudioClip { name = "b" };
		SoundBank bank = new SoundBank { _sounds = new[] { a, b } };

		Assert.Equal(new[] { a, b, a, b }, new[] { bank.GetRandomClip(), bank.GetRandomClip(), bank.GetRandomClip(), bank.GetRandomClip() });
		Assert.Same(b, bank.GetClip(1));
		Assert.Null(bank.GetClip(2));
		Assert.Null(new SoundBank { _sounds = new AudioClip[0] }.GetRandomClip());
	}

	[Fact]
	public void AFootstepsSoundGoesOnceItHasPlayedOut()
	{
		// the robot's walk plays a footstep, a clip of 0.2 s (6 frames)
		Engine.Boot(AnimationTreeScenes.AnimationTree);
		GameObject.Find("Robot").SendMessage("SendExternalRequest", "walk");
		Assert.True(RunUntil(() => GameObject.Find("Footstep") != null, 30));

		Engine.Run(8);

		Assert.Null(GameObject.Find("Footstep"));
	}
}
