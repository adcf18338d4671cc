/*
 * The jobs of the files that the GUI kit's stand-in brings in: action and web-link buttons pressed
 * by their text, the pulsing text popup and the blob shadow.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class KitJobsTests : EngineTest
{
	class Receiver : MonoBehaviour
	{
		public int presses;
		void Pressed() { presses++; }
	}

	static T Button<T>(string label) where T : UIButton
	{
		GameObject go = new GameObject(label);
		T button = go.AddComponent<T>();
		GameObject text = new GameObject(label + " label", typeof(SpriteText));
		text.transform.parent = go.transform;
		text.GetComponent<SpriteText>().Text = label;
		return button;
	}

	static string Output(Action act)
	{
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { act(); }
		finally { Console.SetOut(old); }
		return log.ToString();
	}

	[Fact]
	public void ActionButtonSetsMomentaryRayThenInvokesItsMethod()
	{
		UIManager manager = new GameObject("UI", typeof(UIManager)).GetComponent<UIManager>();
		UIActionBtn fire = Button<UIActionBtn>("FIRE");
		Receiver receiver = fire.gameObject.AddComponent<Receiver>();
		fire.scriptWithMethodToInvoke = receiver;
		fire.methodToInvoke = "Pressed";
		Engine.Step();

		Assert.True(UIManager.ClickButton("FIRE"));
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Momentary, manager.RayActive);
		Engine.Step();
		Assert.Equal(1, receiver.presses);

		// hidden: the ray state stays, and the base button ignores the press
		manager.RayActive = UIManager.RAY_ACTIVE_STATE.Inactive;
		fire.Hide(true);
		POINTER_INFO tap = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
		fire.OnInput(ref tap);
		Engine.Step();
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Inactive, manager.RayActive);
		Assert.Equal(1, receiver.presses);
		Assert.False(UIManager.ClickButton("FIRE"));
	}

	[Fact]
	public void RepeatingActionButtonKeepsTheRayWhileHeld()
	{
		UIManager manager = new GameObject("UI", typeof(UIManager)).GetComponent<UIManager>();
		UIActionBtn fire = Button<UIActionBtn>("FIRE");
		fire.repeat = true;
		Engine.Step();

		POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
		fire.OnInput(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		fire.OnInput(ref ptr);
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Constant, manager.RayActive);
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		fire.OnInput(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE;
		fire.OnInput(ref ptr);
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Inactive, manager.RayActive);
	}

	[Fact]
	public void WebButtonOpensItsUrlAfterTheDelayOnlyOnItsEvent()
	{
		UIBtnWWW link = Button<UIBtnWWW>("SITE");
		link.URL = "http://localhost/site";
		link.delay = 1f;
		Engine.Step();

		POINTER_INFO press = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
		Assert.DoesNotContain("OpenURL", Output(() => { link.OnInput(ref press); Engine.Run(40); }));
		Assert.DoesNotContain("OpenURL", Output(() => { Assert.True(UIManager.ClickButton("SITE")); Engine.Run(25); }));
		Assert.Contains("OpenURL: http://localhost/site", Output(() => Engine.Run(10)));

		// Copy takes the address only from another web button, and only with its settings
		UIBtnWWW copy = Button<UIBtnWWW>("COPY");
		copy.Copy(Button<UIButton>("PLAIN"));
		Assert.Null(copy.URL);
		copy.Copy(link, ControlCopyFlags.Appearance);
		Assert.Null(copy.URL);
		copy.Copy(link);
		Assert.Equal(link.URL, copy.URL);
		Assert.Equal(1f, copy.delay);
	}

	static UIPanel Panel(string name)
	{
		UIPanel panel = new GameObject(name, typeof(UIPanel)).GetComponent<UIPanel>();
		new GameObject(name + " text", typeof(SpriteText)).transform.parent = panel.transform;
		panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams = new[] { new AnimParams { duration = 0.5f } };
		panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).animParams = new[] { new AnimParams { duration = 0.2f }, new AnimParams { duration = 0.2f } };
		return panel;
	}

	[Fact]
	public void PulseGrowsTheTextThenFadesItOutAndRestartsOnANewPulse()
	{
		UIPanel main = null, shadow = null;
		PulseText pulse = null;
		Engine.RegisterScene("Pulse", () =>
		{
			main = Panel("Main");
			shadow = Panel("Shadow");
			pulse = new GameObject("PulseText").AddComponent<PulseText>();
			Scenes.Set(pulse, "_panel", main);
			Scenes.Set(pulse, "_shadowPanel", shadow);
		});
		Engine.Boot("Pulse");
		Engine.Step();
		Assert.Empty(UIManager.VisibleTexts());

		pulse.Pulse("x3 COMBO", 0.5f, 1f);
		Assert.Equal(Vector3.one, main.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].vec2);
		Assert.Equal(new[] { "x3 COMBO", "x3 COMBO" }, UIManager.VisibleTexts().ToArray());
		Engine.Run(14);
		Assert.True(main.IsTransitioning && main.gameObject.activeSelf);
		Engine.Run(2);
		// grown: both dismiss, the main one over fadeTime, the shadow over its own 0.2 s
		Assert.True(main.IsTransitioning && main.gameObject.activeSelf);
		Engine.Run(8);
		Assert.False(shadow.gameObject.activeSelf);
		Assert.True(main.gameObject.activeSelf);

		// a new pulse in the middle of the fade starts again from the bring-in
		pulse.Pulse("x4 COMBO", 0.5f, 1f);
		Assert.True(main.gameObject.activeSelf && shadow.gameObject.activeSelf);
		Assert.Equal(new[] { "x4 COMBO", "x4 COMBO" }, UIManager.VisibleTexts().ToArray());
		Engine.Run(50);
		Assert.False(main.gameObject.activeSelf || main.IsTransitioning);
		Assert.Empty(UIManager.VisibleTexts());
	}

	[Fact]
	public void BlobShadowLiesOnTheFloorFadingWithTheHeightOfItsSample()
	{
		Sprite high = null, sunk = null;
		Engine.RegisterScene("Shadows", () =>
		{
			high = Shadow(new Vector3(1f, 5f, 2f), 2.01f);
			sunk = Shadow(new Vector3(0f, 5f, 0f), -1f);
		});
		Engine.Boot("Shadows");
		Engine.Step();

		Assert.Equal(new Vector3(1f, 0.01f, 2f), high.transform.position);
		Assert.Equal(0.5f, high.Color.a, 4);
		Assert.Equal(0f, sunk.Color.a);
	}

	static Sprite Shadow(Vector3 position, float sampleHeight)
	{
		GameObject go = new GameObject("Shadow", typeof(Sprite));
		go.transform.position = position;
		GameObject sample = new GameObject("Sample");
		sample.transform.position = new Vector3(0f, sampleHeight, 0f);
		BlobShadow shadow = go.AddComponent<BlobShadow>();
		Scenes.Set(shadow, "_samplePosition", sample.transform);
		Scenes.Set(shadow, "_fallOff", 0.5f);
		return go.GetComponent<Sprite>();
	}
}
