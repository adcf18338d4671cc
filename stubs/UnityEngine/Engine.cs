// Stand-in for the Unity engine: the host's controls, not part of Unity's API. The host program
// (or a test) registers scene builders and assets, sets the input, steps frames and resets the
// engine. Also the engine's own bookkeeping of the scene and of script messages in Unity's order.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		// Length of one frame when the host steps without saying.
		public static float frameTime = 1f / 30f;

		static List<GameObject> scene = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static int deferDepth;
		internal static bool buildingAsset;

		static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		internal static List<string> sceneOrder = new List<string>();
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static string pendingLevel;
		internal static bool isLoadingLevel { get { return pendingLevel != null || followingLoad != null; } }
		static bool pendingAsync;
		static Action followingLoad;
		static AsyncOperation pendingOperation;
		internal static bool quitRequested;

		// The host may refuse a scene (saying why itself): the load is then dropped and the current
		// scene stays.
		public static Func<string, bool> refuseScene;

		// ---- the host's side ----

		// A scene that Application.LoadLevel can load by name; its index is the order of registration.
		public static void RegisterScene(string name, Action build)
		{
			if (!sceneOrder.Contains(name))
				sceneOrder.Add(name);
			sceneBuilders[name] = build;
		}

		// What Resources.Load returns for this path.
		public static void RegisterAsset(string path, Object asset) { assets[path] = asset; }

		// Builds an object that is not in the scene, as a prefab: it gets no messages, Find does not
		// see it, and Instantiate copies it into the scene.
		public static GameObject BuildAsset(Func<GameObject> build)
		{
			bool outer = buildingAsset;
			buildingAsset = true;
			try { return build(); }
			finally { buildingAsset = outer; }
		}

		// Loads the first scene at once, as the player does when it starts (no OnLevelWasLoaded).
		public static void Boot(string sceneName)
		{
			LoadNow(sceneName, false);
		}

		public static bool hasQuit { get { return quitRequested; } }

		public static void SetScreenSize(int width, int height) { Screen.SetResolution(width, height, true); }

		public static void SetKey(KeyCode key, bool down) { Input.Set(key, down); }
		public static void SetMouseButton(int button, bool down) { Input.Set(KeyCode.Mouse0 + button, down); }
		public static void SetMousePosition(Vector3 position) { Input.mousePositionValue = position; }
		public static void SetAxis(string axisName, float value) { Input.axes[axisName] = value; }
		public static void SetJoystickNames(params string[] names) { Input.joystickNames = names; }

		// Presses the GUI button with this text in the next frame's OnGUI.
		public static void ClickGui(string text) { GUI.clickPending = text; }

		// The texts of the GUI labels, boxes, buttons and fields drawn in the last frame.
		public static string[] GuiTexts() { return GUI.shown.ToArray(); }

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Step();
		}

		public static void Step() { Step(frameTime); }

		public static void Step(float deltaTime)
		{
			// what was destroyed while the queue was emptied or the level loaded goes before this frame's scripts
			ProcessDestroyQueue();
			Time.BeginFrame(deltaTime);
			Input.BeginFrame();
			Network.Pump();
			CallStarts();
			while (Time.NextFixedStep())
			{
				ForEachRunning(mb => Messages.Call(mb, "FixedUpdate", null, false));
				Physics.Step();
			}
			Time.EndFixedSteps();
			ForEachRunning(mb => Messages.Call(mb, "Update", null, false));
			Scheduler.RunInvokes();
			Scheduler.Resume();
			Media.Tick();
			ForEachRunning(mb => Messages.Call(mb, "LateUpdate", null, false));
			Media.Render();
			ForEachRunning(mb => Messages.Call(mb, "OnGUI", null, false));
			ProcessDestroyQueue();
			// the following load stays asked for while the level before it gets OnLevelWasLoaded
			Action following = followingLoad;
			if (pendingLevel != null)
				LoadNow(pendingLevel, true);
			if (following != null && following == followingLoad)
			{
				followingLoad = null;
				following();
			}
		}

		// Clears every object, script, scene, asset, input and time, for a test to start afresh.
		public static void Reset()
		{
			Network.Reset();
			foreach (GameObject go in scene)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			scene.Clear();
			behaviours.Clear();
			pendingAwake.Clear();
			deferDepth = 0;
			buildingAsset = false;
			sceneBuilders.Clear();
			sceneOrder.Clear();
			assets.Clear();
			destroyQueue.Clear();
			pendingLevel = null;
			pendingOperation = null;
			followingLoad = null;
			quitRequested = false;
			refuseScene = null;
			Scheduler.Reset();
			Time.Reset();
			Input.Reset();
			Random.seed = 0;
			Screen.Reset();
			PlayerPrefs.Reload();
			Application.Reset();
			Media.Reset();
			Physics.Reset();
		}

		// ---- the engine's own bookkeeping ----

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return scene.FindAll(go => !go.destroyed);
		}

		internal static void AddToScene(GameObject go) { scene.Add(go); }

		internal static Component AttachComponent(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type.Name);
				return null;
			}
			if (go.components.Count > 0)
				foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (go.GetComponent(require.m_Type0) == null)
						AttachComponent(go, require.m_Type0);
			Component component = (Component)Activator.CreateInstance(type, true);
			component.owner = go;
			go.components.Add(component);
			if (component is MonoBehaviour mb && !go.isAsset)
			{
				behaviours.Add(mb);
				if (deferDepth > 0)
					pendingAwake.Add(mb);
				else
					Activate(mb);
			}
			return component;
		}

		// Awake once, then OnEnable, when the script's object is active.
		static void Activate(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.gameObject.activeInHierarchy)
				return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Messages.Call(mb, "Awake", null, false);
			}
			if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.enableCalled = true;
				Messages.Call(mb, "OnEnable", null, false);
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.enableCalled)
			{
				mb.enableCalled = false;
				Messages.Call(mb, "OnDisable", null, false);
			}
		}

		// Objects made between these two calls get Awake and OnEnable only when the outermost ends,
		// so a scene's or a copy's fields are all set first.
		internal static void BeginDefer() { deferDepth++; }

		internal static void EndDefer()
		{
			if (--deferDepth > 0)
				return;
			while (pendingAwake.Count > 0)
			{
				MonoBehaviour[] batch = pendingAwake.ToArray();
				pendingAwake.Clear();
				foreach (MonoBehaviour mb in batch)
					Activate(mb);
			}
		}

		internal static void OnActiveChanged(GameObject go, bool active)
		{
			if (go.isAsset || (active && deferDepth > 0))
				return;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb))
					continue;
				if (active)
					Activate(mb);
				else
				{
					Deactivate(mb);
					Scheduler.StopAll(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					OnActiveChanged(child.gameObject, active);
		}

		internal static void OnEnabledChanged(Behaviour behaviour)
		{
			if (!(behaviour is MonoBehaviour mb) || behaviour.gameObject == null || behaviour.gameObject.isAsset)
				return;
			if (behaviour.enabled && deferDepth == 0)
				Activate(mb);
			else if (!behaviour.enabled)
				Deactivate(mb);
		}

		static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		static void CallStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.started && IsRunning(mb))
				{
					mb.started = true;
					Messages.Call(mb, "Start", null, false);
				}
		}

		static void ForEachRunning(Action<MonoBehaviour> call)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && IsRunning(mb))
					call(mb);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ProcessDestroyQueue()
		{
			foreach (var entry in destroyQueue.ToArray())
				if (entry.Value <= Time.time)
				{
					destroyQueue.Remove(entry);
					DestroyNow(entry.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				foreach (Component c in go.components.ToArray())
					if (!(c is Transform))
						DestroyComponent(c);
				foreach (Transform child in go.transform.children.ToArray())
					DestroyNow(child.gameObject);
				go.transform.parent?.children.Remove(go.transform);
				go.transform.destroyed = true;
				go.destroyed = true;
				scene.Remove(go);
			}
			else if (obj is Transform t)
				Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject '" + t.name + "' instead.");
			else if (obj is Component c)
				DestroyComponent(c);
			else
				obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Deactivate(mb);
				if (mb.awoken)
					Messages.Call(mb, "OnDestroy", null, false);
				Scheduler.StopAll(mb);
				Scheduler.CancelInvoke(mb, null);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		internal static AsyncOperation RequestLoad(string name, bool async)
		{
			// A background load asked for in the frame of a LoadLevel finishes a frame after that level.
			if (async && pendingLevel != null && !pendingAsync)
			{
				AsyncOperation later = new AsyncOperation();
				followingLoad = () => { RequestLoad(name, true); pendingOperation = later; };
				return later;
			}
			pendingAsync = async;
			pendingLevel = name;
			pendingOperation = new AsyncOperation();
			return pendingOperation;
		}

		static void LoadNow(string name, bool sendLoaded)
		{
			AsyncOperation operation = pendingOperation;
			pendingLevel = null;
			pendingOperation = null;
			// A scene that is not registered, or that the host refuses, is not loaded: the current one stays.
			if (!sceneBuilders.TryGetValue(name, out Action build) || (refuseScene != null && refuseScene(name)))
			{
				if (build == null)
					Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				if (operation != null)
					operation.done = true;
				return;
			}
			foreach (GameObject go in SceneObjects())
				if (go.transform.parent == null && !go.dontDestroyOnLoad)
					DestroyNow(go);
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneOrder.IndexOf(name);
			Time.OnLevelLoaded();
			BeginDefer();
			try
			{
				build();
			}
			finally
			{
				EndDefer();
			}
			if (operation != null)
				operation.done = true;
			if (sendLoaded)
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (IsRunning(mb))
						Messages.Call(mb, "OnLevelWasLoaded", Application.loadedLevel, true);
		}
	}
}
