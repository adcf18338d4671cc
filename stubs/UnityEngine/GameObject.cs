// Stand-in for the Unity engine: GameObject, a named object in the scene holding a Transform and
// other components, with its active state, tag, layer, lookups by name or tag, and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool isAsset;
		[NonSerialized] internal bool dontDestroyOnLoad;
		[NonSerialized] internal bool activeFlag = true;
		[NonSerialized] Transform cachedTransform;

		public int layer;
		public string tag = "Untagged";

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			isAsset = Engine.buildingAsset;
			cachedTransform = (Transform)Engine.AttachComponent(this, typeof(Transform));
			foreach (Type type in components)
				AddComponent(type);
			if (!isAsset)
				Engine.AddToScene(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return cachedTransform; } }

		public bool activeSelf { get { return activeFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!activeFlag || destroyed)
					return false;
				Transform parent = cachedTransform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeFlag)
				return;
			bool wasActive = activeInHierarchy;
			activeFlag = value;
			if (wasActive != activeInHierarchy)
				Engine.OnActiveChanged(this, activeInHierarchy);
		}

		public Component AddComponent(Type componentType) { return Engine.AttachComponent(this, componentType); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					found.Add(c);
			return found.ToArray();
		}

		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }

		// Depth first, this object first; inactive children only when asked for.
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			found.AddRange(GetComponents(type));
			foreach (Transform child in cachedTransform.children.ToArray())
				child.gameObject.CollectInChildren(type, includeInactive, found);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		/// <summary>
		/// This stub also searches inactive objects, while Unity returns only components on active
		/// GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = cachedTransform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null)
					return (T)(object)c;
			}
			return default(T);
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(this, methodName, value, options, Messages.Direction.Self);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Messages.Send(this, methodName, parameter, options, Messages.Direction.Children);
		}

		// Active objects only, as Unity finds them; a path "a/b" looks below the root object a.
		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (go.name != path[0] || !go.activeInHierarchy || (path.Length > 1 && go.transform.parent != null))
					continue;
				Transform found = path.Length == 1 ? go.transform : go.transform.Find(string.Join("/", path, 1, path.Length - 1));
				if (found != null && found.gameObject.activeInHierarchy)
					return found.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// An undefined tag finds nothing in this stub: this method returns an empty array, and
		/// FindGameObjectWithTag and FindWithTag return null. Unity throws an exception for such a
		/// tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.SceneObjects())
				if (go.tag == tag && go.activeInHierarchy)
					found.Add(go);
			return found.ToArray();
		}
	}
}
