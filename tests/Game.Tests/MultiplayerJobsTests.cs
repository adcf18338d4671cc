/*
 * The multiplayer jobs: a LAN game hosted by one copy of the example and joined by others on
 * 127.0.0.1 (discovery, joining, the roster, packets over the players' channels relayed by the host,
 * losing the host), and the rules they rest on: the packet buffer, the target masks of RPCs and the
 * lobby's vote count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MultiplayerJobsTests : EngineTest
{
	// A copy of the example in its own process, fed commands; everything it prints is kept.
	sealed class Copy : IDisposable
	{
		public readonly ConcurrentQueue<string> said = new ConcurrentQueue<string>();
		readonly Process process;
		bool stopped;
		readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-mp-" + Guid.NewGuid().ToString("N"));

		public Copy(int serverPort, int lanPort, params string[] commands)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(MultiplayerScenes).Assembly.Location + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			start.Environment["GAME_DATA_DIR"] = dataDir;
			start.Environment["GAME_SERVER_PORT"] = serverPort.ToString();
			start.Environment["GAME_LAN_PORT"] = lanPort.ToString();
			process = Process.Start(start);
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) said.Enqueue(e.Data); };
			process.BeginOutputReadLine();
			foreach (string command in commands)
				process.StandardInput.WriteLine(command);
		}

		public bool Said(string text) { return said.Any(line => line.Contains(text)); }

		public void Send(string command) { process.StandardInput.WriteLine(command); }

		// Lets the copy run as long as the test waits.
		public void Run() { Send("frames 10"); }

		public void Dispose()
		{
			if (stopped)
				return;
			stopped = true;
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit(5000);
			process.Dispose();
			if (Directory.Exists(dataDir))
				Directory.Delete(dataDir, true);
		}
	}

	static int FreePort()
	{
		TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
		socket.Start();
		int port = ((IPEndPoint)socket.LocalEndpoint).Port;
		socket.Stop();
		return port;
	}

	static void RunUntil(Func<bool> done, string what, params Copy[] copies)
	{
		for (Stopwatch clock = Stopwatch.StartNew(); !done(); Thread.Sleep(10))
		{
			Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out waiting for " + what);
			foreach (Copy copy in copies)
				copy.Run();
			Engine.Step();
		}
	}

	[Fact]
	public void TheBufferGivesBackWhatWasWrittenInOrderPackedToTheBit()
	{
		MultiplayerBuffer written = new MultiplayerBuffer();
		MultiplayerBuffer inner = new MultiplayerBuffer();
		bool flag = true;
		inner.Serialize(ref flag);
		bool b = true; byte by = 200; char c = '\xff'; short sh = -12345; int i = int.MinValue; float f = -1.5f;
		Vector3 v = new Vector3(1f, -2f, 3.25f); Quaternion q = new Quaternion(0.5f, -0.5f, 0.5f, -0.5f);
		string s = "Zoë", none = null; MultiplayerPlayer me = Multiplayer.player, nobody = null;
		written.Serialize(ref b); written.Serialize(ref by); written.Serialize(ref c); written.Serialize(ref sh); written.Serialize(ref i);
		written.Serialize(ref f); written.Serialize(ref v); written.Serialize(ref q); written.Serialize(ref s); written.Serialize(ref none);
		written.Serialize(ref me); written.Serialize(ref nobody); written.Serialize(ref inner);
		Assert.True(written.isWriting);
		Assert.NotSame(written.data, written.data);

		MultiplayerBuffer read = new MultiplayerBuffer(written.data);
		bool b2 = false; byte by2 = 0; char c2 = '\0'; short sh2 = 0; int i2 = 0; float f2 = 0f; Vector3 v2 = Vector3.zero; Quaternion q2 = Quaternion.identity;
		string s2 = "", none2 = ""; MultiplayerPlayer me2 = null, nobody2 = me; MultiplayerBuffer inner2 = null;
		read.Serialize(ref b2); read.Serialize(ref by2); read.Serialize(ref c2); read.Serialize(ref sh2); read.Serialize(ref i2);
		read.Serialize(ref f2); read.Serialize(ref v2); read.Serialize(ref q2); read.Serialize(ref s2); read.Serialize(ref none2);
		read.Serialize(ref me2); read.Serialize(ref nobody2); read.Serialize(ref inner2);
		Assert.True(read.isReading);
		Assert.Equal(new object[] { b, by, c, sh, i, f, v, q, s, null }, new object[] { b2, by2, c2, sh2, i2, f2, v2, q2, s2, none2 });
		Assert.Same(me, me2);
		Assert.Null(nobody2);
		bool flag2 = false;
		inner2.Serialize(ref flag2);
		Assert.True(flag2);

		// bits, not bytes: a bool and a byte take two bytes; Clear starts writing anew
		written.Clear();
		written.Serialize(ref b);
		written.Serialize(ref by);
		Assert.Equal(2, written.data.Length);
	}

	[Fact]
	public void ACopyFindsALanGameAndJoinsItAnotherJoinsByAddressAndPacketsReachEveryPlayerThroughTheHost()
	{
		int serverPort = FreePort(), lanPort = FreePort();
		UnityLANMatchmaker.broadcastPort = lanPort;
		using Copy host = new Copy(serverPort, lanPort, "send MultiplayerSystems(Clone) HostGame");
		using Copy other = new Copy(serverPort, lanPort);
		PlayerPrefs.SetString("Player_name", "Guest");
		Engine.Boot("MainMenu");
		UnityMultiplayerBackend backend = Object.FindObjectOfType<UnityMultiplayerBackend>();
		RunUntil(() => host.Said("Started searching for clients"), "the host", host, other);

		// the LAN list holds the host; joining it brings the roster and the lobby
		backend.RequestHostList();
		RunUntil(() => backend.PollHostList().Length > 0, "the LAN list", host, other);
		HostData game = backend.PollHostList().Single();
		Assert.Equal(new object[] { "Player", serverPort, 1, 4 }, new object[] { game.gameName, game.port, game.connectedPlayers, game.playerLimit });
		Object.FindObjectOfType<MultiplayMenuController>().JoinGame(game, GameSession.Connectivity.LAN);
		RunUntil(() => Multiplayer.players.Count == 2 && Multiplayer.players.All(p => p.isConnected), "joining", host, other);
		Assert.Equal(new[] { "0 Player", "1 Guest" }, Multiplayer.players.Select(p => p.playerIndex + " " + p.name));
		Assert.Same(Multiplayer.players[1], Multiplayer.player);
		Assert.False(Multiplayer.isHost);
		Assert.Equal(GameSession.Connectivity.LAN, SingletonBehaviour<GameSession>.instance.connectivity);
		RunUntil(() => SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotingOptions().Count == 1, "the host's voting options", host, other);

		// a third copy joins by address; a vote cast here reaches it through the host
		other.Send("send MultiplayerSystems(Clone) JoinGame 127.0.0.1");
		RunUntil(() => Multiplayer.players.Count(p => p.isConnected) == 3, "the third player", host, other);

		SingletonBehaviour<MultiplayerVotingSystem>.instance.CastVote(0);
		RunUntil(() => host.Said("Vote: Guest for 0") && other.Said("Vote: Guest for 0"), "the vote everywhere", host, other);
		Assert.Equal(new Dictionary<int, int> { { 1, 0 } }, SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotes());
		Assert.Equal("Votes: 1/3", SingletonBehaviour<MultiplayerVotingSystem>.instance.GetStatusString());

		// losing the host ends the session and goes back to the main menu
		host.Dispose();
		RunUntil(() => Multiplayer.connectionState == Multiplayer.ConnectionState.Disconnected, "the lost host");
		Assert.Same(Multiplayer.player, Multiplayer.players.Single());
	}
}
