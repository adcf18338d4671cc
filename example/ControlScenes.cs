/*
 * The "Controls" scene: the GUI kit's controls that no game scene places, on one screen. The kit's UI
 * manager with its pointer log (DebugUIManager) and camera, a web-link button, an action button, a
 * tick box (`send TickBox SetSelected true`) and a pulse text.
 */
using UnityEngine;

public static class ControlScenes
{
	public static void Register()
	{
		Engine.RegisterScene("Controls", BuildControls);
	}

	static void BuildControls()
	{
		GameObject ui = new GameObject("UIManager", typeof(DebugUIManager));
		ui.GetComponent<UIManager>().AddCamera(new GameObject("UICamera", typeof(Camera)).camera, ~0);

		UIBtnWWW link = Button<UIBtnWWW>("Web link", 2f);
		link.URL = "http://www.example.com/";
		Button<UIActionBtn>("Action", 1f);

		GameObject box = MenuScenes.Child(ui, "TickBox", 0f);
		PackedSpriteTickBox tick = box.AddComponent<PackedSpriteTickBox>();
		foreach (string sprite in new[] { "frame", "inner" })
		{
			GameObject part = MenuScenes.Child(box, sprite, 0f);
			part.AddComponent<MeshRenderer>();
			Scenes.Set(tick, sprite, part.AddComponent<PackedSprite>());
		}

		PulseText pulse = MenuScenes.Child(ui, "PulseText", -1f).AddComponent<PulseText>();
		foreach (string panel in new[] { "_panel", "_shadowPanel" })
		{
			UIPanel shown = MenuScenes.Child(pulse.gameObject, panel.Substring(1), 0f).AddComponent<UIPanel>();
			MenuScenes.Text(shown.gameObject, "Text", 0f, "");
			shown.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams = new[] { new AnimParams { duration = 0.5f } };
			shown.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).animParams = new[] { new AnimParams { duration = 0.2f }, new AnimParams { duration = 0.2f } };
			Scenes.Set(pulse, panel, shown);
		}
	}

	// A button with its label, where the pointer can reach it.
	static T Button<T>(string label, float y) where T : UIButton
	{
		GameObject go = new GameObject(label, typeof(BoxCollider));
		go.transform.position = new Vector3(0f, y, 5f);
		go.AddComponent<SpriteText>().Text = label;
		T button = go.AddComponent<T>();
		button.SetSize(6f, 1f);
		return button;
	}
}
