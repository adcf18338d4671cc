// Stand-in for the Unity engine: NetworkView, an object's link to the network. It takes its ID as
// it is made (see Network.NextViewID), sends the observed script's state at Network.sendRate when
// this machine owns it, and calls [RPC] methods by name on the scripts of its object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class NetworkView : Behaviour
	{
		// the views of prefabs, which Network.Instantiate on another machine finds by name
		static List<NetworkView> prefabViews = new List<NetworkView>();

		public Component observed;
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		[NonSerialized] NetworkViewID id;

		public NetworkView()
		{
			if (Engine.buildingAsset)
			{
				prefabViews.Add(this);
				return;
			}
			id = Network.NextViewID();
			Network.Register(this);
		}

		public NetworkViewID viewID { get { return id; } }
		public bool isMine { get { return id.isMine; } }

		internal static GameObject FindPrefab(string name)
		{
			return prefabViews.Find(v => v.transform.root.name == name)?.transform.root.gameObject;
		}

		internal static void Reset() { prefabViews.Clear(); }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.Server && Network.isServer)
			{
				Invoke(name, args, Network.player);
				return;
			}
			if ((mode == RPCMode.All || mode == RPCMode.AllBuffered) && (Network.isServer || Network.isClient))
				Invoke(name, args, Network.player);
			Network.SendRPC(this, name, mode == RPCMode.Server ? 0 : -2, mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered, args);
		}

		// Calls the [RPC] method of that name, public or not, on every script of the object that has
		// one; a last NetworkMessageInfo parameter gets the sender.
		internal void Invoke(string name, object[] args, NetworkPlayer sender)
		{
			bool found = false;
			NetworkMessageInfo info = new NetworkMessageInfo { senderPlayer = sender };
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				MethodInfo method = FindRPC(mb.GetType(), name);
				if (method == null)
					continue;
				found = true;
				ParameterInfo[] parameters = method.GetParameters();
				object[] callArgs = args;
				if (parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(NetworkMessageInfo))
				{
					callArgs = new object[args.Length + 1];
					args.CopyTo(callArgs, 0);
					callArgs[args.Length] = info;
				}
				try
				{
					if (method.Invoke(mb, callArgs) is IEnumerator routine)
						mb.StartCoroutine(routine);
				}
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				catch (Exception e) when (e is ArgumentException || e is TargetParameterCountException)
				{
					Debug.LogError("Sending RPC '" + name + "' failed: the arguments do not match the function's parameters");
				}
			}
			if (!found)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}

		static MethodInfo FindRPC(Type type, string name)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.IsDefined(typeof(RPC), false))
						return m;
			return null;
		}
	}
}
