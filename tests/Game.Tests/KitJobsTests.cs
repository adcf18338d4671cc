/*
 * The jobs of the files that the GUI kit's stand-in brings in: action and web-link buttons pressed
 * by their text, the pulsing text popup, the blob shadow, the pointer log, the tick box, the
 * Google Play start's splash screen and the scene that places the controls.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Checks GUI kit controls and scenes. Each test builds controls with their label text, feeds
/// pointer events or clicks by label through UIManager, and steps the engine. It then reads back
/// ray state, invoked methods, console output captured by Output, panel activity and sprite
/// colours. Timings fit a step of 1/30 s: a 1 s web-button delay fires between 25 and 35 frames
/// after the click, and a 0.5 s panel transition is still running at 14 frames. The last tests boot
/// the GooglePlay and Controls scenes and drive them with keys and Program.Command.
/// </summary>
public class KitJobsTests : EngineTest
{
	class Receiver : MonoBehaviour
	{
		/// <summary>
		/// Counts calls of Pressed, which the buttons invoke by name through methodToInvoke.
		/// </summary>
		public int presses;
		void Pressed() { presses++; }
	}

	static T Button<T>(string label) where T : UIButton
	{
		GameObject go = new GameObject(label);
		T button = go.AddComponent<T>();
		// The label lives on a child SpriteText; the click helpers are given this same string.
		GameObject text = new GameObject(label + " label", typeof(SpriteText));
		text.transform.parent = go.transform;
		text.GetComponent<SpriteText>().Text = label;
		return button;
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

		// The click sets a momentary ray at once, but the invoke waits for the next step.
		Assert.True(UIManager.ClickButton("FIRE"));
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Momentary, manager.RayActive);
		Engine.Step();
		Assert.Equal(1, receiver.presses);

		// hidden: the ray state stays, and the base button ignores the press
		manager.RayActive = UIManager.RAY_ACTIVE_STATE.Inactive;
		// Once hidden, the button takes the tap without changing the ray or invoking Pressed, and
		// a click by label no longer finds it.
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
		// With repeat on, a press followed by a drag holds the ray constant.
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Constant, manager.RayActive);
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		fire.OnInput(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE;
		fire.OnInput(ref ptr);
		// Release and a move drop the ray to inactive.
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
		// A press alone does not open the link, even after 40 steps.
		Assert.DoesNotContain("OpenURL", Output(() => { link.OnInput(ref press); Engine.Run(40); }));
		// After the click, 25 steps are less than the 1 s delay; the next 10 steps pass it.
		Assert.DoesNotContain("OpenURL", Output(() => { Assert.True(UIManager.ClickButton("SITE")); Engine.Run(25); }));
		Assert.Contains("OpenURL: http://localhost/site", Output(() => Engine.Run(10)));

		// Copy takes the address only from another web button, and only with its settings
		UIBtnWWW copy = Button<UIBtnWWW>("COPY");
		// Copying from a plain UIButton leaves the URL unset, and so does a copy with only the
		// appearance flags.
		copy.Copy(Button<UIButton>("PLAIN"));
		Assert.Null(copy.URL);
		copy.Copy(link, ControlCopyFlags.Appearance);
		Assert.Null(copy.URL);
		copy.Copy(link);
		Assert.Equal(link.URL, copy.URL);
		// A full copy from another web button brings over its URL and delay.
		Assert.Equal(1f, copy.delay);
	}

	static UIPanel Panel(string name)
	{
		UIPanel panel = new GameObject(name, typeof(UIPanel)).GetComponent<UIPanel>();
		new GameObject(name + " text", typeof(SpriteText)).transform.parent = panel.transform;
		// Bring-in is a single 0.5 s animation; dismiss has two animations of 0.2 s.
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
		// The pulse resets the bring-in animation's vec2 to one.
		Assert.Equal(Vector3.one, main.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].vec2);
		Assert.Equal(new[] { "x3 COMBO", "x3 COMBO" }, UIManager.VisibleTexts().ToArray());
		Engine.Run(14);
		// 14 steps are under the 0.5 s bring-in, so Main is still transitioning.
		Assert.True(main.IsTransitioning && main.gameObject.activeSelf);
		Engine.Run(2);
		// grown: both dismiss, the main one over fadeTime, the shadow over its own 0.2 s
		Assert.True(main.IsTransitioning && main.gameObject.activeSelf);
		// By 24 steps the shadow's 0.2 s dismiss is over and the shadow is inactive, while Main
		// keeps fading.
		Engine.Run(8);
		Assert.False(shadow.gameObject.activeSelf);
		Assert.True(main.gameObject.activeSelf);

		// a new pulse in the middle of the fade starts again from the bring-in
		pulse.Pulse("x4 COMBO", 0.5f, 1f);
		Assert.True(main.gameObject.activeSelf && shadow.gameObject.activeSelf);
		Assert.Equal(new[] { "x4 COMBO", "x4 COMBO" }, UIManager.VisibleTexts().ToArray());
		// 50 steps cover the bring-in and the 1 s fade, after which no text shows.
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

		// The shadow drops to height 0.01 under its own x and z, not under the sample's.
		Assert.Equal(new Vector3(1f, 0.01f, 2f), high.transform.position);
		// A sample 2.01 high with a fall-off of 0.5 gives alpha 0.5; the sunk sample gives 0.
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

	[Fact]
	public void PointerEventsAreLoggedAndReachTheButtonUnderThePointer()
	{
		GameObject ui = new GameObject("UI", typeof(DebugUIManager));
		Camera cam = new GameObject("UICamera", typeof(Camera)).GetComponent<Camera>();
		// A layer mask of ~0 lets the camera's rays hit every layer.
		ui.GetComponent<UIManager>().AddCamera(cam, ~0);
		UIButton ok = Button<UIButton>("OK");
		// Five units along z places the button in front of the camera at the screen centre.
		ok.transform.position = new Vector3(0f, 0f, 5f);
		ok.gameObject.AddComponent<BoxCollider>();
		Receiver receiver = ok.gameObject.AddComponent<Receiver>();
		ok.scriptWithMethodToInvoke = receiver;
		ok.methodToInvoke = "Pressed";
		Engine.Step();

		Engine.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
		Engine.SetMouseButton(0, true);
		// The press step's log shows the hit, the PRESS event and the collider struck.
		string pressed = Output(() => Engine.Step());
		Assert.Contains("Registered hit", pressed);
		Assert.Contains(":PRESS:", pressed);
		Assert.Contains("OK (UnityEngine.BoxCollider)", pressed);
		Assert.DoesNotContain("Non hit", pressed);
		Engine.SetMouseButton(0, false);
		Engine.Run(2);
		// Pressed runs once, after the release and two steps.
		Assert.Equal(1, receiver.presses);

		Engine.SetMousePosition(new Vector3(2f, 2f, 0f));
		// Away from the button, the log reports a non-hit with the pointer position and MOVE.
		Assert.Contains("Non hit (2.0, 2.0, 0.0):MOVE", Output(() => Engine.Step()));
	}

	[Fact]
	public void TickBoxShowsItsTickAndFadesBothSpritesKeepingTheirColours()
	{
		PackedSprite frame = new GameObject("Frame", typeof(MeshRenderer), typeof(PackedSprite)).GetComponent<PackedSprite>();
		PackedSprite inner = new GameObject("Tick", typeof(MeshRenderer), typeof(PackedSprite)).GetComponent<PackedSprite>();
		// The frame is red before the fade, to show that its colour is kept.
		frame.SetColor(Color.red);
		PackedSpriteTickBox box = new GameObject("Box").AddComponent<PackedSpriteTickBox>();
		Scenes.Set(box, "frame", frame);
		Scenes.Set(box, "inner", inner);

		// Deselecting disables the tick's renderer; selecting enables it again.
		box.SetSelected(false);
		Assert.False(inner.renderer.enabled);
		box.SetSelected(true);
		Assert.True(inner.renderer.enabled);
		box.SetAlpha(0.25f);
		// Only alpha changes: the frame stays red and the tick stays white.
		Assert.Equal(new Color(1f, 0f, 0f, 0.25f), frame.color);
		Assert.Equal(new Color(1f, 1f, 1f, 0.25f), inner.color);
	}

	[Fact]
	public void TheGooglePlayStartFitsItsSplashFindsTheDataAndLoadsTheMainMenu()
	{
		Engine.SetScreenSize(800, 300);
		Engine.Boot("GooglePlay");
		Sprite splash = GameObject.Find("Splash").GetComponent<Sprite>();

		// 1024x512 on 800x300 is limited by the height: 600x300 pixels, 10 world units high
		Assert.Equal(20f, splash.width, 3);
		Assert.Equal(10f, splash.height, 3);
		// The main menu has up to 60 frames to load, and the output of that wait is kept for the
		// log checks.
		string log = Output(() => RunUntil(() => Application.loadedLevelName == MenuScenes.MainMenu, 60));
		Assert.Contains("Not running on Android!", log);
		Assert.Contains("Expansion file was loaded", log);
		// No "Message" object is left once the menu is up.
		Assert.Null(GameObject.Find("Message"));
	}

	[Fact]
	public void EscapeOnTheSplashQuits()
	{
		Engine.Boot("GooglePlay");
		// Escape is held for one step.
		Engine.SetKey(KeyCode.Escape, true);
		Engine.Step();
		Assert.True(Engine.hasQuit);
	}

	// The controls' scene, through the program's commands: a click is logged and opens the link; the
	// action button sets the ray; send passes true/false and numbers typed.
	[Fact]
	public void TheControlsSceneLogsClicksOpensItsLinkAndTakesTypedSends()
	{
		Engine.Boot("Controls");
		Engine.Step();
		// The link's label goes in as two words; the click is logged and opens the scene's link.
		string log = Output(() => Program.Command(new[] { "click", "Web", "link" }));
		Assert.Contains("Registered hit", log);
		Assert.Contains("OpenURL: http://www.example.com/", log);
		Program.Command(new[] { "click", "Action" });
		// Clicking the action button sets a momentary ray, as with a button built by hand.
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Momentary, UIManager.instance.RayActive);

		Program.Command(new[] { "send", "TickBox", "SetSelected", "false" });
		Program.Command(new[] { "send", "TickBox", "SetAlpha", "0.5" });
		// The scene's "inner" and "frame" sprites show the sends took effect: the tick is hidden
		// and the frame is half faded.
		Assert.False(GameObject.Find("inner").renderer.enabled);
		Assert.Equal(0.5f, GameObject.Find("frame").GetComponent<PackedSprite>().color.a);
	}
}
