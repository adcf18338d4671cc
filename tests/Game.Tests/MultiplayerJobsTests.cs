/*
 * The multiplayer jobs: a LAN game hosted by one copy of the example and joined by others on
 * 127.0.0.1 (discovery, joining, the lobby and its vote, packets over the players' channels relayed by
 * the host, the deathmatch with its players, their sync and frags, losing the host), Online games
 * listed by the master server, the dead brought back, the scores, the frag limit, a leaver's objects
 * removed, and the rules they rest on: the packet buffer, the target masks of RPCs and the lobby's
 * vote count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
			start.Environment["GAME_MASTER_SERVER_PORT"] = MasterServer.port.ToString();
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

	// Free ports for the game server, LAN discovery and the master server, here and in the copies.
	static void UseFreePorts(out int serverPort, out int lanPort)
	{
		UnityMultiplayerBackend.serverPort = serverPort = FreePort();
		UnityLANMatchmaker.broadcastPort = lanPort = FreePort();
		MasterServer.port = FreePort();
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

	// This copy hosts an Online lobby as "Host"; another copy's Online join menu lists the game from
	// the master server and joins it; the host and then the guest vote for the free map.
	static Copy HostingAnOnlineLobbyWithAVotingGuest()
	{
		UseFreePorts(out int serverPort, out int lanPort);
		PlayerPrefs.SetString("Player_name", "Host");
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(20);
		UIManager.ClickButton("Online");
		Engine.Run(5);
		UIManager.ClickButton("Host lobby");
		RunUntil(() => Multiplayer.isConnected, "the host");
		Copy guest = new Copy(serverPort, lanPort, "frames 20", "click Online", "frames 5", "click Join game");
		try
		{
			RunUntil(() => { guest.Send("click Refresh"); guest.Send("screen"); return guest.Said("Players: 1/4"); }, "the guest's list", guest);
			guest.Send("click 127.0.0.1");
			RunUntil(() => Multiplayer.players.Count(p => p.isConnected) == 2, "the guest", guest);
			UIManager.ClickButton("Deathmatch");
			RunUntil(() => guest.Said("Vote: Host for 1"), "the guest's lobby", guest);
			guest.Send("click Deathmatch");
			return guest;
		}
		catch
		{
			guest.Dispose();
			throw;
		}
	}

	// Seats players 0..n-1 (0 hosts) as a backend would and keeps what is sent.
	public class RecordingBackend : MultiplayerBackend
	{
		public List<int> masks = new List<int>();
		public List<byte[]> packets = new List<byte[]>();

		public void Seat(int local, params MultiplayerPlayer.ConnectionState[] states)
		{
			for (int i = 0; i < states.Length; i++)
				_players.Add(new MultiplayerPlayer(i, "P" + i, null) { state = states[i] });
			hostPlayer = _players[0];
			Sit(local);
			connectionState = Multiplayer.ConnectionState.Connected;
		}

		public void Sit(int local) { localPlayer = _players[local]; }

		public override void Send(int targetPlayerMask, byte[] data, bool reliable)
		{
			masks.Add(targetPlayerMask);
			packets.Add(data);
		}

		public override void Disconnect() { }
	}

	public class Target : MonoBehaviour
	{
		public List<string> calls = new List<string>();

		[RPC] void Hit(int damage, MultiplayerPlayer by) { calls.Add(damage + " by " + by.name); }

		[RPC] void Take(MultiplayerBuffer data) { bool flag = false; data.Serialize(ref flag); calls.Add("took " + flag); }
	}

	static RecordingBackend Seat(int local, params MultiplayerPlayer.ConnectionState[] states)
	{
		RecordingBackend backend = new GameObject("Backend").AddComponent<RecordingBackend>();
		backend.Seat(local, states);
		Multiplayer.SwitchBackend(backend);
		return backend;
	}

	const MultiplayerPlayer.ConnectionState In = MultiplayerPlayer.ConnectionState.Connected, Joining = MultiplayerPlayer.ConnectionState.Connecting;

	[Fact]
	public void RpcModesAddressTheirPlayersAndTheReceiverRunsTheCall()
	{
		RecordingBackend backend = Seat(1, In, In, In, Joining);
		GameObject go = new GameObject("Target", typeof(MultiplayerView), typeof(Target));
		MultiplayerView view = go.GetComponent<MultiplayerView>();
		view.observed = go.GetComponent<Target>();
		view.viewID = 5;
		MultiplayerPlayer shooter = Multiplayer.GetPlayerFromIndex(2);

		view.RPC("Hit", RPCMode.Server, 10, shooter);
		view.RPC("Hit", RPCMode.Others, 20, shooter);
		view.RPC("Hit", RPCMode.All, 30, shooter);
		view.RPC("Hit", Multiplayer.GetPlayerFromIndex(3), 40, shooter);
		Assert.Equal(new[] { 0x1, 0x5, 0x7, 0x8 }, backend.masks);
		Assert.Equal(new[] { "30 by P2" }, go.GetComponent<Target>().calls);

		// on the receiving side the packet names the view and the call
		MultiplayerBuffer packet = new MultiplayerBuffer(backend.packets[3]);
		int viewID = 0;
		packet.Serialize(ref viewID);
		Assert.Equal(5, viewID);
		MultiplayerView.Find(viewID).OnPacketReceived(packet);
		Assert.Equal(new[] { "30 by P2", "40 by P2" }, go.GetComponent<Target>().calls);

		// a buffer argument reaches the receiver too
		MultiplayerBuffer data = new MultiplayerBuffer();
		bool set = true;
		data.Serialize(ref set);
		view.RPC("Take", RPCMode.Others, data);
		packet = new MultiplayerBuffer(backend.packets[4]);
		packet.Serialize(ref viewID);
		view.OnPacketReceived(packet);
		Assert.Equal("took True", go.GetComponent<Target>().calls.Last());
	}

	[Fact]
	public void TheHostAnnouncesTheMapWithMostVotesOnceEveryConnectedPlayerHasVoted()
	{
		RecordingBackend backend = Seat(0, In, In, In, Joining);
		MultiplayerVotingSystem voting = new GameObject("Voting", typeof(MultiplayerView), typeof(MultiplayerVotingSystem)).GetComponent<MultiplayerVotingSystem>();
		voting.GetComponent<MultiplayerView>().viewID = 1;
		List<int> results = new List<int>();
		voting.onVotingResults += results.Add;
		Engine.Step();
		Assert.Equal(new[] { 0, 1, 2 }, voting.GetVotingOptions());

		voting.CastVote(1);
		backend.Sit(1);
		voting.CastVote(2);
		backend.Sit(2);
		voting.CastVote(1);
		Assert.Equal("Votes: 3/3", voting.GetStatusString());
		Assert.Empty(results);

		// the host hears player 1's vote: everyone connected has voted, the middle map wins
		backend.Sit(0);
		MultiplayerBuffer packet = new MultiplayerBuffer(backend.packets[1]);
		int viewID = 0;
		packet.Serialize(ref viewID);
		MultiplayerView.Find(viewID).OnPacketReceived(packet);
		Assert.Equal(new[] { 1 }, results);
		voting.CastVote(0);
		Assert.Equal(new Dictionary<int, int> { { 0, 1 }, { 1, 2 }, { 2, 1 } }, voting.GetVotes());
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
	public void CopiesMeetInTheLobbyVoteForTheFreeMapAndPlayADeathmatchWhereAFragCountsOnBoth()
	{
		UseFreePorts(out int serverPort, out int lanPort);
		// the host has no saved name: its main menu names it Anonymous
		using Copy host = new Copy(serverPort, lanPort, "frames 20", "click LAN", "frames 5", "click Host lobby");
		using Copy other = new Copy(serverPort, lanPort);
		PlayerPrefs.SetString("Player_name", "Guest");
		Engine.Boot("MainMenu");
		UnityMultiplayerBackend backend = Object.FindObjectOfType<UnityMultiplayerBackend>();
		RunUntil(() => host.Said("Started searching for clients"), "the host", host, other);

		// the join menu lists the host; joining it brings the roster and the lobby
		Engine.Run(20);
		UIManager.ClickButton("LAN");
		Engine.Run(5);
		UIManager.ClickButton("Join game");
		RunUntil(() => UIManager.VisibleTexts().Contains("Players: 1/4"), "the LAN list", host, other);
		HostData game = backend.PollHostList().Single();
		Assert.Equal(new object[] { "Anonymous", serverPort }, new object[] { game.gameName, game.port });
		UIManager.ClickButton("127.0.0.1");
		RunUntil(() => UIManager.VisibleTexts().Contains("Anonymous") && UIManager.VisibleTexts().Contains("Votes: 0/2"), "the lobby", host, other);
		Assert.Equal(new[] { "0 Anonymous", "1 Guest" }, Multiplayer.players.Select(p => p.playerIndex + " " + p.name));
		Assert.Same(Multiplayer.players[1], Multiplayer.player);
		Assert.False(Multiplayer.isHost);
		Assert.Equal(GameSession.Connectivity.LAN, SingletonBehaviour<GameSession>.instance.connectivity);
		Assert.Contains("Guest", UIManager.VisibleTexts());
		Assert.True(GameObject.Find("Left lock").GetComponent<MeshRenderer>().enabled);

		// a third copy joins from its own join menu; a vote cast here reaches it through the host; the
		// full game's maps take no vote while no one has bought it
		other.Send("click LAN");
		other.Send("frames 5");
		other.Send("click Join game");
		RunUntil(() => { other.Send("screen"); return other.Said("Players: 2/4"); }, "the third's list", host, other);
		other.Send("click 127.0.0.1");
		RunUntil(() => Multiplayer.players.Count(p => p.isConnected) == 3, "the third player", host, other);
		UIManager.ClickButton("Foundry");
		UIManager.ClickButton("Deathmatch");
		RunUntil(() => host.Said("Vote: Guest for 1") && other.Said("Vote: Guest for 1"), "the vote everywhere", host, other);
		Assert.Equal(new Dictionary<int, int> { { 1, 1 } }, SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotes());
		RunUntil(() => UIManager.VisibleTexts().Contains("Votes: 1/3"), "the status", host, other);

		// once the third has left the lobby and the host votes too, both play the deathmatch on the free map
		other.Send("click Leave");
		other.Send("frames 10");
		other.Send("click OK");
		RunUntil(() => Multiplayer.players.Count == 2, "the third to leave", host, other);
		host.Send("click Deathmatch");
		RunUntil(() => Application.loadedLevelName == MultiplayerScenes.Deathmatch && Object.FindObjectsOfType<Player>().Length == 2, "the deathmatch", host);
		Player mine = Object.FindObjectsOfType<Player>().Single(p => !p.isNetworkClone);
		Player theirs = Object.FindObjectsOfType<Player>().Single(p => p.isNetworkClone);
		Assert.Equal(new[] { "Anonymous", "Guest" }, PlayerManager.instance.GetAllPlayerInfos().Select(i => i.name).OrderBy(n => n));
		Assert.Equal(2, PlayerManager.instance.GetPlayerObjects().Count);
		RunUntil(() => host.Said("NetworkPlayer(Clone) has been instantiated by Guest"), "the guest's player at the host", host);

		// the host walks forward: its clone here follows, driven by the synced stick
		Vector3 start = theirs.transform.position;
		host.Send("stick 1 left 0 -1");
		RunUntil(() => Vector3.Distance(theirs.transform.position, start) > 2f, "the host's player to move here", host);
		Assert.True(theirs.GetComponent<PlayerControls>().movement.y > 0.5f);
		host.Send("stick 1 left 0 0");

		// a hit here on the host's clone is dealt by the host to its player; its death counts everywhere
		theirs.actorHealth.InflictDamage(new DamageInfo(theirs.collider, mine, 1000f, mine.transform.position, theirs.transform.position, Vector3.forward, false));
		RunUntil(() => ScoreController.instance.GetSortedScores()[0].frags == 1, "the frag", host);
		Assert.Equal(new[] { "Guest 1 0", "Anonymous 0 1" }, ScoreController.instance.GetSortedScores().Select(s => s.playerInfo.name + " " + s.frags + " " + s.deaths));
		RunUntil(() => theirs.actorHealth.health <= 0f, "the host's health here", host);

		// losing the host ends the session and goes back to the main menu
		host.Dispose();
		RunUntil(() => Multiplayer.connectionState == Multiplayer.ConnectionState.Disconnected && Application.loadedLevelName == MenuScenes.MainMenu, "the lost host");
		Assert.Same(Multiplayer.player, Multiplayer.players.Single());
	}

	[Fact]
	public void AnOnlineGameIsListedByTheMasterServerItsDeadComeBackItsScoresShowAndALeaverTakesHisPlayer()
	{
		using Copy guest = HostingAnOnlineLobbyWithAVotingGuest();
		UnityMultiplayerBackend backend = Object.FindObjectOfType<UnityMultiplayerBackend>();
		Assert.True(backend.useMasterServer && !backend.useLANMatchmaker);
		RunUntil(() => Application.loadedLevelName == MultiplayerScenes.Deathmatch && Object.FindObjectsOfType<Player>().Length == 2, "the deathmatch", guest);
		Player mine = Object.FindObjectsOfType<Player>().Single(p => !p.isNetworkClone);
		Player theirs = Object.FindObjectsOfType<Player>().Single(p => p.isNetworkClone);

		// Escape brings in this player's scores, which a frag refreshes: his row first and marked
		RunUntil(() => guest.Said("NetworkPlayer(Clone) has been instantiated by Host"), "the host's player at the guest's", guest);
		Tap(KeyCode.Escape);
		Assert.Contains("Kills\n0\n0", UIManager.VisibleTexts());
		theirs.actorHealth.InflictDamage(new DamageInfo(theirs.collider, mine, 1000f, mine.transform.position, theirs.transform.position, Vector3.forward, false));
		RunUntil(() => UIManager.VisibleTexts().Contains("Kills\n1\n0"), "the frag", guest);
		Assert.Contains("Name\nHost\nAnonymous", UIManager.VisibleTexts());
		Assert.Contains("Deaths\n0\n1", UIManager.VisibleTexts());
		SpriteText names = mine.playerMenu.scoreMenu.GetComponentsInChildren<SpriteText>().Single(t => t.name == "_playerNames");
		Assert.Equal(Color.cyan, names.CharacterColors[names.PlainText.IndexOf("Host")]);

		// the guest's machine brings his player back at a spawn point, and his clone here follows
		RunUntil(() => !theirs.actorHealth.isDead && theirs.actorHealth.health == 100f
			&& GameObject.FindGameObjectsWithTag("SpawnPoint").Any(s => Vector3.Distance(s.transform.position, theirs.transform.position) < 0.5f), "the guest to come back", guest);
		Tap(KeyCode.Escape);
		Assert.False(mine.playerMenu.isOpen);

		// the guest quits: his player goes from here
		guest.Dispose();
		RunUntil(() => Object.FindObjectsOfType<Player>().Length == 1, "the guest's player to go");
	}

	// A networked match's end: the host that reaches its frag limit leaves and loads the main menu once.
	[Fact]
	public void AtItsFragLimitTheHostLoadsTheMainMenuOnce()
	{
		using Copy guest = HostingAnOnlineLobbyWithAVotingGuest();
		// read once every vote is in, which this copy takes in with its next frame
		MenuManagerFactory.instance.GetMenuManager(0).multiplayerMenuController.fragLimit = 1;
		RunUntil(() => Object.FindObjectsOfType<Player>().Length == 2 && guest.Said("NetworkPlayer(Clone) has been instantiated"), "the deathmatch", guest);
		Player mine = Object.FindObjectsOfType<Player>().Single(p => !p.isNetworkClone);
		Player theirs = Object.FindObjectsOfType<Player>().Single(p => p.isNetworkClone);
		theirs.actorHealth.InflictDamage(new DamageInfo(theirs.collider, mine, 1000f, mine.transform.position, theirs.transform.position, Vector3.forward, false));
		List<string> levels = new List<string> { Application.loadedLevelName };
		RunUntil(() =>
		{
			if (Application.loadedLevelName != levels.Last())
				levels.Add(Application.loadedLevelName);
			return levels.Contains("Transition") && levels.Last() == MenuScenes.MainMenu;
		}, "the main menu", guest);
		Assert.Equal(new[] { MultiplayerScenes.Deathmatch, "Transition", MenuScenes.MainMenu }, levels);
	}

	// Offline against a bot, with a frag limit of one: the first frag ends the match.
	[Fact]
	public void AMatchEndsAtItsFragLimitWithTheFinalScoresThenTheMainMenu()
	{
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
		MenuManagerFactory.instance.GetMenuManager(0).gameStarter.StartNewMultiplayerGame(GameSession.Connectivity.Offline, GameSession.GameMode.Deathmatch, 2, 1, LevelMetadata.instance.multiplayerMaps[1]);
		GameSession.instance.numBots = 1;
		RunUntil(() => Application.loadedLevelName == MultiplayerScenes.Deathmatch && PlayerManager.hasInstance && PlayerManager.instance.GetPlayerObjects().Count == 2, "the match");
		Player mine = PlayerManager.instance.GetLocalPlayer(0), bot = PlayerManager.instance.GetLocalPlayer(1);
		bot.actorHealth.InflictDamage(new DamageInfo(bot.collider, mine, 1000f, mine.transform.position, bot.transform.position, Vector3.forward, false));
		RunUntil(() => UIManager.VisibleTexts().Contains("Kills\n1\n0"), "the final scores");
		RunUntil(() => Application.loadedLevelName == MenuScenes.MainMenu && UIManager.VisibleTexts().Contains("Single player"), "the main menu");
	}

	// The debug session menu's host is listed by the master server; a copy that never searched the LAN joins it.
	[Fact]
	public void AFreshCopyJoinsAGameFromTheMasterServersList()
	{
		UseFreePorts(out int serverPort, out int lanPort);
		Engine.Boot("playertest");
		Engine.Step();
		Engine.ClickGui("Unity backend");
		Engine.Step();
		Engine.ClickGui("Start Server");
		RunUntil(() => Multiplayer.isConnected, "the host");
		using Copy other = new Copy(serverPort, lanPort, "frames 20", "click LAN", "frames 5", "click Host game", "frames 10", "click Unity backend", "frames 5", "click Refresh game list");
		RunUntil(() => { other.Send("screen"); return other.Said("Debug game - 1 / 4"); }, "the master server's list", other);
		other.Send("click Debug game - 1 / 4");
		RunUntil(() => Multiplayer.players.Count(p => p.isConnected) == 2, "the other to join", other);
	}

	// The debug session menu joins with two players on this machine: each gets his own player.
	[Fact]
	public void TwoPlayersOfOneMachineJoiningAGameEachGetTheirOwnPlayer()
	{
		UseFreePorts(out int serverPort, out int lanPort);
		using Copy host = new Copy(serverPort, lanPort, "frames 20", "click LAN", "frames 5", "click Host game", "frames 10", "click Unity backend", "frames 5", "click Start Server");
		RunUntil(() => host.Said("Started searching for clients"), "the host", host);
		Engine.Boot("playertest");
		Engine.Step();
		Engine.ClickGui("Advanced stuff");
		Engine.Step();
		Engine.ClickGui("2");
		Engine.Step();
		Engine.ClickGui("Connect");
		RunUntil(() => PlayerManager.hasInstance && PlayerManager.instance.GetLocalPlayer(1) != null, "the second player", host);
		Assert.NotSame(PlayerManager.instance.GetLocalPlayer(0), PlayerManager.instance.GetLocalPlayer(1));
	}

	[Fact]
	public void AutomatchHostsWhenNoGameIsFoundAndJoinsTheOneFoundTheDebugMenuConnectsByAddress()
	{
		UseFreePorts(out int serverPort, out int lanPort);
		using Copy host = new Copy(serverPort, lanPort, "send MultiplayerSystems(Clone) FindMatch");
		RunUntil(() => host.Said("Started searching for clients"), "automatch to host", host);

		// the debug session menu joins by the typed address and goes to its map; automatch here joins
		using Copy debug = new Copy(serverPort, lanPort, "frames 20", "click LAN", "frames 5", "click Host game", "click Advanced stuff", "click Connect");
		Engine.Boot("MainMenu");
		Engine.Step();
		UnityMatchmaker matchmaker = Object.FindObjectOfType<UnityMatchmaker>();
		matchmaker.FindMatch();
		RunUntil(() => Multiplayer.players.Count(p => p.isConnected) == 3 && debug.Said("Level \"D1M2\" loaded"), "both to join", host, debug);
		Assert.False(matchmaker.isSearching || Multiplayer.isHost);
		Assert.Equal(0, Multiplayer.hostPlayer.playerIndex);
		RunUntil(() => UIManager.VisibleTexts().Contains("Votes: 0/3"), "the lobby", host, debug);
	}

	[Fact]
	public void ANetworkedBoltIsGoneOnceItHitsAndAPlayersStateCarriesTheWeaponItHolds()
	{
		Engine.Boot("PlayerRange");
		Engine.Run(5);
		GameObject bolt = new GameObject("Bolt", typeof(MultiplayerView), typeof(Projectile));
		Scenes.Set(bolt.GetComponent<Projectile>(), "_speed", 40f);
		Scenes.Set(bolt.GetComponent<Projectile>(), "_collisionMask", (LayerMask)LayerPresets.MonsterMask);
		bolt.transform.position = new Vector3(0f, 1f, 5f);
		ActorHealth target = GameObject.Find("Target").GetComponent<ActorHealth>();
		Engine.Run(10);
		Assert.True(target.health < 100f);
		Assert.True(bolt == null);

		// the owner's state read into its clone switches the clone to the owner's weapon
		Player owner = PlayerManager.instance.GetLocalPlayer(0);
		owner.playerWeapon.SwitchToWeapon(owner.inventory.GetWeaponFromIndex(2));
		Player clone = ((GameObject)Object.Instantiate(PlayerScenes.playerPrefab)).GetComponent<Player>();
		clone.SendMessage("OnObjectSpawned", new PlayerInfo { isLocal = false });
		MultiplayerBuffer state = new MultiplayerBuffer();
		owner.OnSerializeMultiplayerView(state);
		clone.OnSerializeMultiplayerView(new MultiplayerBuffer(state.data));
		Assert.Equal("Launcher", clone.currentWeapon.name);
	}

	[Fact]
	public void AHitOnACoopBuddysCloneCostsItsOwnerTheFriendlyFireShareOnce()
	{
		Engine.Boot("PlayerRange");
		Engine.Run(5);
		GameSession.instance.gameMode = GameSession.GameMode.Coop;
		RecordingBackend backend = Seat(0, In, In);
		Player shooter = PlayerManager.instance.GetLocalPlayer(0);
		shooter.gameObject.AddComponent<MultiplayerView>().viewID = 7;
		Player buddy = ((GameObject)Object.Instantiate(MultiplayerScenes.networkPlayer)).GetComponent<Player>();
		buddy.GetComponent<MultiplayerView>().viewID = 8;
		typeof(Actor).GetProperty("networkPlayerOwner").SetValue(buddy, Multiplayer.GetPlayerFromIndex(1));
		buddy.SendMessage("OnObjectSpawned", new PlayerInfo { isLocal = false });
		Assert.True(buddy.isNetworkClone);

		// the shooter's machine hits the clone; the buddy's own machine takes the damage
		buddy.actorHealth.InflictDamage(new DamageInfo(buddy.collider, shooter, 50f, shooter.transform.position, buddy.transform.position, Vector3.forward, false));
		Assert.Equal(100f, buddy.actorHealth.health);
		backend.Sit(1);
		typeof(Actor).GetProperty("isNetworkClone").SetValue(buddy, false);
		MultiplayerBuffer packet = new MultiplayerBuffer(backend.packets.Last());
		int viewID = 0;
		packet.Serialize(ref viewID);
		MultiplayerView.Find(viewID).OnPacketReceived(packet);
		Assert.Equal(96f, buddy.actorHealth.health);
	}

	[Fact]
	public void LeavingAHostedLobbyInTheFrontEndShowsTheMainMenu()
	{
		UnityLANMatchmaker.broadcastPort = FreePort();
		UnityMultiplayerBackend.serverPort = FreePort();
		MasterServer.port = FreePort();
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(20);
		UIManager.ClickButton("LAN");
		Engine.Run(5);
		UIManager.ClickButton("Host lobby");
		RunUntil(() => UIManager.VisibleTexts().Contains("Leave"), "the lobby");
		UIManager.ClickButton("Leave");
		Engine.Run(10);
		UIManager.ClickButton("OK");
		Engine.Run(10);
		Assert.Equal("Main menu", MenuManagerFactory.instance.GetMenuManager(0).currentMenu.name);

		// a game hosted again while the last one's LAN answering still waits is advertised too
		UnityMultiplayerBackend backend = Object.FindObjectOfType<UnityMultiplayerBackend>();
		string log = Output(() => { backend.StartServer(); Engine.Run(5); backend.Disconnect(); backend.StartServer(); Engine.Run(5); });
		Assert.DoesNotContain("can't be advertised", log);
	}

	[Fact]
	public void AMultiplayerSessionStartedInALevelWarnsOfUnsavedProgressFirst()
	{
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
		GameStarter starter = MenuManagerFactory.instance.GetMenuManager(0).gameStarter;
		starter.StartNewSinglePlayerGame(0, GameSession.Difficulty.Medium);
		RunUntil(() => Application.loadedLevelName == "Level1" && PlayerManager.hasInstance, "the first level");
		Engine.Run(10);

		starter.StartNewMultiplayerGame(GameSession.Connectivity.LAN, GameSession.GameMode.Coop, 2);
		Engine.Run(10);
		Assert.Contains("Progress since the last save will be lost. Continue?", UIManager.VisibleTexts());
		Assert.Equal(GameSession.GameMode.SinglePlayer, GameSession.instance.gameMode);
		UIManager.ClickButton("OK");
		RunUntil(() => Application.loadedLevelName == "Level1" && GameSession.instance.gameMode == GameSession.GameMode.Coop, "the co-op game");
		Assert.Equal(new object[] { GameSession.Connectivity.LAN, 2 }, new object[] { GameSession.instance.connectivity, GameSession.instance.numPlayers });
	}
}
