/*
 * The clip bank: its clips in order, wrapping round, or one by index.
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
}
