/*
 * The engine's legacy networking as the game's channels use it (UnityMultiplayerChannel,
 * UnityMatchmaker): a host in a child process (this assembly started in its "net-host" mode) and the
 * test as a client on 127.0.0.1, found through the local master server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class NetworkEngineTests : EngineTest
{
	static List<string> events = new List<string>();

	internal static void Note(string text)
	{
		events.Add(text);
		Console.WriteLine("net: " + text);
	}

	// Shaped like the game's channel: observes its view, announces itself with a buffered RPC from
	// its owner and streams bytes as chars.
	public class Peer : MonoBehaviour
	{
		public int initValue = -1;
		public byte[] received;

		void Start()
		{
			networkView.observed = this;
			if (networkView.isMine)
				networkView.RPC("Init", RPCMode.AllBuffered, 40 + int.Parse(Network.player.ToString()));
		}

		[RPC] void Init(int value, NetworkMessageInfo info)
		{
			initValue = value;
			Note("init " + value + " from " + info.sender);
		}

		[RPC] void Hello(string text, NetworkMessageInfo info) { Note("hello " + text + " from " + info.sender); }

		void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
		{
			char[] sent = { '\0', '\x80', '\xff' };
			int count = sent.Length;
			stream.Serialize(ref count);
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++)
			{
				char c = sent[i % sent.Length];
				stream.Serialize(ref c);
				bytes[i] = (byte)c;
			}
			if (stream.isReading)
			{
				received = bytes;
				Note("state " + string.Join(",", bytes) + " from " + info.sender);
			}
		}
	}

	public class Listener : MonoBehaviour
	{
		void OnPlayerConnected(NetworkPlayer player) { Note("joined " + player); }
		void OnPlayerDisconnected(NetworkPlayer player) { Note("left " + player); }
		void OnConnectedToServer() { Note("connected as " + Network.player); }
		void OnFailedToConnect(NetworkConnectionError error) { Note("failed " + error); }
		void OnDisconnectedFromServer(NetworkDisconnection how) { Note("disconnected " + how); }
		void OnMasterServerEvent(MasterServerEvent e) { Note(e.ToString()); }
	}

	internal static GameObject BuildScene()
	{
		events.Clear();
		new GameObject("Listener", typeof(Listener));
		return Engine.BuildAsset(() => new GameObject("NetPeer", typeof(NetworkView), typeof(Peer)));
	}

	static int FreePort()
	{
		TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
		socket.Start();
		int port = ((IPEndPoint)socket.LocalEndpoint).Port;
		socket.Stop();
		return port;
	}

	static void RunUntil(Func<bool> done, string what)
	{
		for (Stopwatch clock = Stopwatch.StartNew(); !done(); Thread.Sleep(5))
		{
			Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out waiting for " + what);
			Engine.Step();
		}
	}

	[Fact]
	public void LateJoinersGetBufferedObjectsCallsAndStateThroughTheHost()
	{
		int port = FreePort();
		MasterServer.port = FreePort();
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(NetworkEngineTests).Assembly.Location + "\" net-host " + port)
		{
			RedirectStandardOutput = true,
			UseShellExecute = false
		};
		start.Environment["GAME_MASTER_SERVER_PORT"] = MasterServer.port.ToString();
		ConcurrentQueue<string> hostSaid = new ConcurrentQueue<string>();
		using Process host = Process.Start(start);
		host.OutputDataReceived += (sender, e) => { if (e.Data != null) hostSaid.Enqueue(e.Data); };
		host.BeginOutputReadLine();
		try
		{
			GameObject prefab = BuildScene();
			RunUntil(() => hostSaid.Contains("net: ready"), "the host");
			MasterServer.RequestHostList("NetTest");
			RunUntil(() => events.Contains("HostListReceived"), "the host list");
			HostData game = MasterServer.PollHostList().Single();
			Assert.Equal(new object[] { port, 1, 5 }, new object[] { game.port, game.connectedPlayers, game.playerLimit });

			// joining late: the host's object, its buffered call and then its state
			events.Clear();
			Network.Connect(game);
			RunUntil(() => Object.FindObjectOfType<Peer>()?.received != null, "the host's object");
			Peer hostObject = Object.FindObjectOfType<Peer>();
			Assert.Equal(new[] { "connected as 1", "init 40 from 0" }, events.Take(2));
			Assert.False(hostObject.networkView.isMine);
			Assert.Equal(new byte[] { 0, 0x80, 0xff }, hostObject.received);
			RunUntil(() => hostSaid.Contains("net: joined 1"), "the host to see the client");

			// the host hears the client's calls, its object and its state
			hostObject.networkView.RPC("Hello", RPCMode.Server, "hi");
			Network.Instantiate(prefab, Vector3.zero, Quaternion.identity, 0);
			RunUntil(() => hostSaid.Contains("net: state 0,128,255 from 1"), "the client's state");
			Assert.Contains("net: hello hi from 1", hostSaid);
			Assert.Contains("net: init 41 from 1", hostSaid);

			// a later joiner gets the first client's object and call too, relayed by the host
			Network.Disconnect();
			Assert.Equal("disconnected Disconnected", events.Last());
			foreach (Peer peer in Object.FindObjectsOfType<Peer>())
				Object.Destroy(peer.gameObject);
			Engine.Step();
			RunUntil(() => hostSaid.Contains("net: left 1"), "the host to see the client leave");
			events.Clear();
			Network.Connect(game.ip, port);
			RunUntil(() => Object.FindObjectsOfType<Peer>().Count(p => p.initValue >= 0) == 2, "both objects");
			Assert.Equal(new[] { 40, 41 }, Object.FindObjectsOfType<Peer>().Select(p => p.initValue).OrderBy(v => v));
			Assert.Equal("connected as 2", events[0]);
			Assert.DoesNotContain(Object.FindObjectsOfType<Peer>(), p => p.networkView.isMine);

			host.Kill();
			RunUntil(() => events.Contains("disconnected LostConnection"), "the lost host");
			Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
		}
		finally
		{
			if (!host.HasExited)
				host.Kill();
		}
	}

	[Fact]
	public void ConnectingWhereNobodyListensFails()
	{
		BuildScene();
		Assert.Equal(NetworkConnectionError.NoError, Network.Connect("127.0.0.1", FreePort()));
		RunUntil(() => events.Count > 0, "the failure");
		Assert.Equal(new[] { "failed ConnectionFailed" }, events);
		Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
	}
}

// The child's mode: host a game, register it, make a networked object, run until killed.
public static class NetworkTestHost
{
	static void Main(string[] args)
	{
		if (args.Length < 2 || args[0] != "net-host")
			return;
		Engine.Reset();
		GameObject prefab = NetworkEngineTests.BuildScene();
		Network.InitializeServer(4, int.Parse(args[1]), false);
		MasterServer.RegisterHost("NetTest", "Test game");
		Network.Instantiate(prefab, Vector3.one, Quaternion.identity, 0);
		Engine.Step();
		NetworkEngineTests.Note("ready");
		for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 60; Thread.Sleep(5))
			Engine.Step();
	}
}
