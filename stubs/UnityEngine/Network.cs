// Stand-in for the Unity engine: Network, Unity's legacy networking. Whatever address the game
// gives, peers meet on this machine only: a server listens on 127.0.0.1 at the port it is given and
// clients connect there over TCP. Every message is a length-prefixed frame; a background thread per
// socket queues what arrives, and Engine.Step pumps the queue on the main thread, so scripts run on
// one thread as in Unity. Clients talk only to the server, which runs and relays their
// instantiations and RPCs and keeps the buffered ones for players who join later. State streams go
// from the owner to the server, or from the server to every client; the server does not forward a
// client's stream (the game's channels relay what they carry themselves).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }

	public enum NetworkConnectionError
	{
		NoError = 0, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2, EmptyConnectTarget = -4
	}

	public struct NetworkPlayer
	{
		internal int index;

		internal NetworkPlayer(int index) { this.index = index; }

		public string ipAddress { get { return "127.0.0.1"; } }
		/// <summary>
		/// Here a client's port reads 0 unless it is the local player's own, whereas Unity reports
		/// each connected player's real port.
		/// </summary>
		public int port { get { return index == 0 ? Network.serverPort : index == Network.player.index ? Network.localPort : 0; } }
		public string guid { get { return index == 0 ? Network.session : Network.session + "-" + index; } }

		public override bool Equals(object other) { return other is NetworkPlayer p && p.index == index; }
		public override int GetHashCode() { return index; }
		public override string ToString() { return index.ToString(); }
	}

	// A view's ID: the player who allocated it and a number; scene views are the server's and count
	// down from -1 in the order they are made, the same on every machine that builds the same scene.
	public struct NetworkViewID
	{
		internal int ownerIndex, id;

		internal NetworkViewID(int ownerIndex, int id) { this.ownerIndex = ownerIndex; this.id = id; }

		public bool isMine { get { return ownerIndex == Network.player.index; } }

		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.ownerIndex == b.ownerIndex && a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
		public override bool Equals(object other) { return other is NetworkViewID v && v == this; }
		public override int GetHashCode() { return ownerIndex * 7919 + id; }
		public override string ToString() { return id < 0 ? "SceneID: " + -id : "AllocatedID: " + ownerIndex + "." + id; }
	}

	public struct NetworkMessageInfo
	{
		internal NetworkPlayer senderPlayer;

		public NetworkPlayer sender { get { return senderPlayer; } }
	}

	public static class Network
	{
		// One TCP connection: to the server on a client, to each client on the server.
		internal sealed class Link
		{
			public TcpClient client;
			public NetworkStream stream;
			public int index;
			public volatile bool closed;

			public void Send(byte[] message)
			{
				if (closed)
					return;
				try
				{
					stream.Write(BitConverter.GetBytes(message.Length), 0, 4);
					stream.Write(message, 0, message.Length);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			}

			// Stops sending; the reading thread closes the socket once the other side has closed too,
			// so nothing sent before is lost.
			public void Close()
			{
				closed = true;
				try { client.Client?.Shutdown(SocketShutdown.Send); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { client.Close(); }
			}
		}

		const int ToOthers = -2;
		const byte Welcome = 1, Refused = 2, Goodbye = 3, Spawn = 4, Call = 5, State = 6;

		public static int sendRate = 15;
		public static int maxConnections;
		/// <summary>
		/// This stub never reads the password, so every client is admitted. In Unity a client must
		/// give a password equal to incomingPassword to connect.
		/// </summary>
		public static string incomingPassword = "";
		public static string natFacilitatorIP = "";
		public static int natFacilitatorPort = 50005;

		static NetworkPeerType peer;
		static int myIndex, nextIndex, nextViewNumber, nextSceneNumber;
		internal static int serverPort, localPort;
		internal static string session = NewSession();
		static TcpListener listener;
		static Link server;
		static List<Link> clients = new List<Link>();
		static List<byte[]> buffered = new List<byte[]>();
		static Dictionary<NetworkViewID, NetworkView> views = new Dictionary<NetworkViewID, NetworkView>();
		static ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
		static float lastSendTime;
		// set while Network.Instantiate copies a prefab: the IDs its views take in order
		internal static NetworkViewID? spawnID;

		public static NetworkPeerType peerType { get { return peer; } }
		public static bool isServer { get { return peer == NetworkPeerType.Server; } }
		public static bool isClient { get { return peer == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(myIndex); } }

		public static NetworkPlayer[] connections
		{
			get
			{
				if (isClient)
					return new[] { new NetworkPlayer(0) };
				return clients.ConvertAll(l => new NetworkPlayer(l.index)).ToArray();
			}
		}

		static string NewSession() { return new System.Random().Next(100000000, int.MaxValue).ToString(); }

		/// <summary>
		/// useNat is ignored here and the server only listens directly. In Unity, passing true
		/// makes the server use NAT punchthrough through the facilitator.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peer != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			TcpListener socket = new TcpListener(IPAddress.Loopback, listenPort);
			try { socket.Start(); }
			catch (SocketException e)
			{
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use? " + e.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			listener = socket;
			maxConnections = connections;
			serverPort = ((IPEndPoint)socket.LocalEndpoint).Port;
			peer = NetworkPeerType.Server;
			myIndex = 0;
			nextIndex = 1;
			session = NewSession();
			StartThread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient c = socket.AcceptTcpClient();
						Post(() => Accepted(socket, c));
					}
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
			});
			Post(() => Broadcast("OnServerInitialized", null));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(HostData hostData) { return Connect(hostData.ip, hostData.port); }
		public static NetworkConnectionError Connect(string[] IPs, int remotePort) { return IPs == null || IPs.Length == 0 ? NetworkConnectionError.EmptyConnectTarget : Connect(IPs[0], remotePort); }

		// Any address is taken to be this machine.
		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			if (peer != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			if (string.IsNullOrEmpty(IP))
				return NetworkConnectionError.EmptyConnectTarget;
			peer = NetworkPeerType.Connecting;
			myIndex = -1;
			serverPort = remotePort;
			TcpClient c = new TcpClient();
			Link link = server = new Link { client = c, index = 0 };
			StartThread(() =>
			{
				try { c.Connect(IPAddress.Loopback, remotePort); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					Post(() => { if (link == server) ConnectFailed(NetworkConnectionError.ConnectionFailed); });
					return;
				}
				Read(link);
			});
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// The timeout is ignored; the goodbye is sent and the sockets closed at once. In Unity the
		/// timeout bounds how long disconnect notifications are waited for.
		/// </summary>
		public static void Disconnect(int timeout = 200)
		{
			if (peer == NetworkPeerType.Disconnected)
				return;
			bool connected = peer != NetworkPeerType.Connecting;
			Close();
			if (connected)
				Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		static void Close()
		{
			if (isServer)
			{
				MasterServer.UnregisterHost();
				foreach (Link l in clients)
				{
					l.Send(new[] { Goodbye });
					l.Close();
				}
				listener.Stop();
			}
			server?.Close();
			clients.Clear();
			buffered.Clear();
			listener = null;
			server = null;
			peer = NetworkPeerType.Disconnected;
			myIndex = 0;
		}

		// The engine's reset: closes every socket without telling the scripts, forgets every view.
		internal static void Reset()
		{
			Close();
			MasterServer.Reset();
			NetworkView.Reset();
			inbox = new ConcurrentQueue<Action>();
			views.Clear();
			nextViewNumber = nextSceneNumber = 0;
			spawnID = null;
			sendRate = 15;
			maxConnections = 0;
			incomingPassword = natFacilitatorIP = "";
			natFacilitatorPort = 50005;
			lastSendTime = 0f;
		}

		/// <summary>
		/// The group is ignored and nothing is filed under it, whereas Unity tags the instantiation
		/// with that group for its per-group sending and buffering controls.
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			GameObject root = prefab as GameObject ?? (prefab as Component)?.gameObject;
			if (root == null || root.GetComponentInChildren<NetworkView>() == null)
			{
				Debug.LogError("Network.Instantiate: the prefab has no NetworkView");
				return null;
			}
			NetworkViewID first = new NetworkViewID(myIndex, nextViewNumber + 1);
			Object made = Make(prefab, first, position, rotation, player, out nextViewNumber);
			if (peer == NetworkPeerType.Server || peer == NetworkPeerType.Client)
				Send(Message(Spawn, myIndex, ToOthers, true, w =>
				{
					w.Write(root.name);
					WriteValue(w, first);
					WriteValue(w, position);
					WriteValue(w, rotation);
				}), ToOthers, true);
			return made;
		}

		// Copies the prefab with its views numbered from the first ID, then tells its scripts.
		static Object Make(Object prefab, NetworkViewID first, Vector3 position, Quaternion rotation, NetworkPlayer sender, out int lastNumber)
		{
			spawnID = first;
			Object made = Object.Instantiate(prefab, position, rotation);
			lastNumber = spawnID.Value.id - 1;
			spawnID = null;
			GameObject go = made as GameObject ?? ((Component)made).gameObject;
			NetworkMessageInfo info = new NetworkMessageInfo { senderPlayer = sender };
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				Messages.Call(mb, "OnNetworkInstantiate", info, true);
			return made;
		}

		// The server forgets the buffered calls of a player.
		public static void RemoveRPCs(NetworkPlayer playerID)
		{
			buffered.RemoveAll(m => BitConverter.ToInt32(m, 1) == playerID.index);
		}

		// ---- views ----

		internal static NetworkViewID NextViewID()
		{
			if (spawnID is NetworkViewID id)
			{
				spawnID = new NetworkViewID(id.ownerIndex, id.id + 1);
				return id;
			}
			return new NetworkViewID(0, --nextSceneNumber);
		}

		internal static void Register(NetworkView view) { views[view.viewID] = view; }

		internal static NetworkView Find(NetworkViewID id)
		{
			if (views.TryGetValue(id, out NetworkView view) && !view.destroyed)
				return view;
			views.Remove(id);
			return null;
		}

		internal static void SendRPC(NetworkView view, string name, int target, bool buffered, object[] args)
		{
			if (peer != NetworkPeerType.Server && peer != NetworkPeerType.Client)
			{
				Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			byte[] message;
			try
			{
				message = Message(Call, myIndex, target, buffered, w =>
				{
					WriteValue(w, view.viewID);
					w.Write(name);
					w.Write(args.Length);
					foreach (object arg in args)
						WriteValue(w, arg);
				});
			}
			catch (ArgumentException e)
			{
				Debug.LogError("Sending RPC '" + name + "' failed: " + e.Message);
				return;
			}
			Send(message, target, buffered);
		}

		// ---- the engine's side: once a frame ----

		internal static void Pump()
		{
			while (inbox.TryDequeue(out Action action))
				action();
			MasterServer.Update();
			bool anyone = isClient || (isServer && clients.Count > 0);
			if (!anyone || Time.time - lastSendTime < 1f / sendRate)
				return;
			lastSendTime = Time.time;
			foreach (NetworkView view in new List<NetworkView>(views.Values))
			{
				// Views set to Unreliable and to ReliableDeltaCompressed are handled alike, each
				// sent in full at every tick that passes the rate check. Unity sends a
				// ReliableDeltaCompressed view only when its serialized data has changed.
				if (view.destroyed || !view.enabled || !view.isMine || view.stateSynchronization == NetworkStateSynchronization.Off || !(view.observed is MonoBehaviour observer))
					continue;
				BitStream stream = new BitStream(null);
				if (!Serialize(view, observer, stream, player))
					continue;
				byte[] data = stream.ToArray();
				int target = isServer ? ToOthers : 0;
				Send(Message(State, myIndex, target, false, w =>
				{
					WriteValue(w, view.viewID);
					WriteValue(w, data);
				}), target, false);
			}
		}

		static bool Serialize(NetworkView view, MonoBehaviour observer, BitStream stream, NetworkPlayer sender)
		{
			var method = Messages.Find(observer.GetType(), "OnSerializeNetworkView", 2);
			if (method == null || method.GetParameters().Length != 2)
				return false;
			NetworkMessageInfo info = new NetworkMessageInfo { senderPlayer = sender };
			try { method.Invoke(observer, new object[] { stream, info }); }
			catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static void Post(Action action) { inbox.Enqueue(action); }

		// Sends a script message to every script in the scene.
		internal static void Broadcast(string message, object value)
		{
			foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
				Messages.Call(mb, message, value, value != null);
		}

		static void StartThread(ThreadStart run) { new Thread(run) { IsBackground = true }.Start(); }

		static void Read(Link link)
		{
			try
			{
				link.stream = link.client.GetStream();
				if (link.index == 0)
					localPort = ((IPEndPoint)link.client.Client.LocalEndPoint).Port;
				BinaryReader reader = new BinaryReader(link.stream);
				while (true)
				{
					int length = reader.ReadInt32();
					byte[] message = reader.ReadBytes(length);
					// a frame cut off by the other end going away is a lost connection, not a message
					if (message.Length < length)
						break;
					Post(() => Received(link, message));
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
			link.client.Close();
			Post(() => Lost(link));
		}

		static void Accepted(TcpListener from, TcpClient c)
		{
			if (from != listener)
			{
				c.Close();
				return;
			}
			Link link = new Link { client = c, stream = c.GetStream() };
			if (clients.Count >= maxConnections)
			{
				link.Send(new[] { Refused, (byte)NetworkConnectionError.TooManyConnectedPlayers });
				c.Close();
				return;
			}
			link.index = nextIndex++;
			clients.Add(link);
			link.Send(Message(Welcome, 0, link.index, false, w => w.Write(session)));
			foreach (byte[] message in buffered)
				link.Send(message);
			StartThread(() => Read(link));
			Broadcast("OnPlayerConnected", new NetworkPlayer(link.index));
		}

		static void ConnectFailed(NetworkConnectionError error)
		{
			server?.Close();
			server = null;
			peer = NetworkPeerType.Disconnected;
			myIndex = 0;
			Broadcast("OnFailedToConnect", error);
		}

		static void Lost(Link link)
		{
			if (link.closed)
				return;
			link.Close();
			if (clients.Remove(link))
				Broadcast("OnPlayerDisconnected", new NetworkPlayer(link.index));
			else if (link == server && peer == NetworkPeerType.Connecting)
				ConnectFailed(NetworkConnectionError.ConnectionFailed);
			else if (link == server)
			{
				Close();
				Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
			}
		}

		// ---- messages: [kind][sender][target][buffered][body] ----

		static byte[] Message(byte kind, int sender, int target, bool isBuffered, Action<BinaryWriter> body)
		{
			MemoryStream data = new MemoryStream();
			BinaryWriter w = new BinaryWriter(data);
			w.Write(kind);
			w.Write(sender);
			w.Write(target);
			w.Write(isBuffered);
			body(w);
			return data.ToArray();
		}

		// From this machine: a client hands everything to the server, the server to its addressees.
		static void Send(byte[] message, int target, bool isBuffered)
		{
			if (isClient)
				server.Send(message);
			else if (isServer)
				Forward(message, target, 0, isBuffered);
		}

		static void Forward(byte[] message, int target, int sender, bool isBuffered)
		{
			if (isBuffered)
				buffered.Add(message);
			foreach (Link l in clients.ToArray())
				if (target == ToOthers ? l.index != sender : l.index == target)
					l.Send(message);
		}

		static void Received(Link link, byte[] message)
		{
			if (link.closed)
				return;
			BinaryReader r = new BinaryReader(new MemoryStream(message));
			byte kind = r.ReadByte();
			if (kind == Refused)
			{
				ConnectFailed((NetworkConnectionError)message[1]);
				return;
			}
			if (kind == Goodbye)
			{
				Close();
				Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
				return;
			}
			int sender = r.ReadInt32(), target = r.ReadInt32();
			bool isBuffered = r.ReadBoolean();
			if (kind == Welcome)
			{
				myIndex = target;
				session = r.ReadString();
				peer = NetworkPeerType.Client;
				Broadcast("OnConnectedToServer", null);
				return;
			}
			if (isServer)
			{
				// a client speaks for itself only
				sender = link.index;
				Array.Copy(BitConverter.GetBytes(sender), 0, message, 1, 4);
				if (target != 0)
					Forward(message, target, sender, isBuffered);
				if (target != ToOthers && target != 0)
					return;
			}
			try { Handle(kind, new NetworkPlayer(sender), r); }
			catch (Exception e) when (e is EndOfStreamException || e is InvalidCastException)
			{
				Debug.LogError("Bad network message from player " + sender + ": " + e.Message);
			}
		}

		static void Handle(byte kind, NetworkPlayer sender, BinaryReader r)
		{
			if (kind == Spawn)
			{
				string name = r.ReadString();
				NetworkViewID first = (NetworkViewID)ReadValue(r);
				Vector3 position = (Vector3)ReadValue(r);
				Quaternion rotation = (Quaternion)ReadValue(r);
				GameObject prefab = NetworkView.FindPrefab(name);
				if (prefab == null)
					Debug.LogError("Network.Instantiate: no prefab named " + name + " here");
				else
					Make(prefab, first, position, rotation, sender, out int last);
				return;
			}
			NetworkViewID id = (NetworkViewID)ReadValue(r);
			NetworkView view = Find(id);
			if (view == null)
			{
				Debug.LogWarning("Received a network message for a view that does not exist: " + id);
				return;
			}
			if (kind == State && view.observed is MonoBehaviour observer)
				Serialize(view, observer, new BitStream((byte[])ReadValue(r)), sender);
			else if (kind == Call)
			{
				string name = r.ReadString();
				object[] args = new object[r.ReadInt32()];
				for (int i = 0; i < args.Length; i++)
					args[i] = ReadValue(r);
				view.Invoke(name, args, sender);
			}
		}

		// ---- the values an RPC may carry ----

		static readonly Type[] valueTypes = { typeof(bool), typeof(char), typeof(short), typeof(int), typeof(float), typeof(string),
			typeof(Vector3), typeof(Quaternion), typeof(NetworkPlayer), typeof(NetworkViewID), typeof(byte[]) };

		static void WriteValue(BinaryWriter w, object value)
		{
			int type = value == null ? -1 : Array.IndexOf(valueTypes, value.GetType());
			if (type < 0)
				throw new ArgumentException("Network: can't send a value of type " + (value == null ? "null" : value.GetType().Name));
			w.Write((byte)type);
			switch (value)
			{
			case bool b: w.Write(b); break;
			case char c: w.Write((ushort)c); break;
			case short s: w.Write(s); break;
			case int i: w.Write(i); break;
			case float f: w.Write(f); break;
			case string s: w.Write(s); break;
			case Vector3 v: w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
			case Quaternion q: w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
			case NetworkPlayer p: w.Write(p.index); break;
			case NetworkViewID id: w.Write(id.ownerIndex); w.Write(id.id); break;
			case byte[] bytes: w.Write(bytes.Length); w.Write(bytes); break;
			}
		}

		static object ReadValue(BinaryReader r)
		{
			switch (r.ReadByte())
			{
			case 0: return r.ReadBoolean();
			case 1: return (char)r.ReadUInt16();
			case 2: return r.ReadInt16();
			case 3: return r.ReadInt32();
			case 4: return r.ReadSingle();
			case 5: return r.ReadString();
			case 6: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 7: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 8: return new NetworkPlayer(r.ReadInt32());
			case 9: return new NetworkViewID(r.ReadInt32(), r.ReadInt32());
			default: return r.ReadBytes(r.ReadInt32());
			}
		}
	}
}
