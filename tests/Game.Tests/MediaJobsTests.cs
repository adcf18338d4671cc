/*
 * The clip bank: each of its clips once a round in random order, or one by index. A played sound
 * that does not loop goes once it has played out. A typed line fades in with well-formed colour
 * tags in a locale that writes decimals with a comma.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class MediaJobsTests : EngineTest
{
	[Fact]
	public void SoundBankDealsEachClipOnceARoundInRandomOrderAndGivesThemByIndex()
	{
		AudioClip a = new AudioClip { name = "a" }, b = new AudioClip { name = "b" }, c = new AudioClip { name = "c" };
		SoundBank bank = new SoundBank { _sounds = new[] { a, b, c } };

		AudioClip[][] rounds = Enumerable.Range(0, 4).Select(r => new[] { bank.GetRandomClip(), bank.GetRandomClip(), bank.GetRandomClip() }).ToArray();
		Assert.All(rounds, round => Assert.Equal(new[] { a, b, c }, round.OrderBy(clip => clip.name)));
		Assert.Contains(rounds, round => round[0] != a || round[1] != b);
		Assert.Same(b, bank.GetClip(1));
		Assert.Null(bank.GetClip(3));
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

	[Fact]
	public void TypingTextFadesItsLettersInUnderACommaDecimalLocale()
	{
		TypingText typing = new GameObject("Line", typeof(SpriteText), typeof(TypingText)).GetComponent<TypingText>();
		Engine.Step();
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			typing.Type("Hi, you there.");
			for (int frame = 0; frame < 10; frame++)
			{
				Engine.Step();
				Assert.All(UIManager.VisibleTexts(), text => Assert.DoesNotContain("RGBA", text));
			}
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}
}
