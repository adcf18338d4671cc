/*
 * The store gate, the leaderboard, the deathmatch scoreboard and the debug scene launcher, through
 * the game's objects; then the rules they rest on: the store refusing an unknown product, the gate
 * for full-version levels, score sorting.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class StoreJobsTests : EngineTest
{
	// The editor, where the dummy store sells: only a test makes a store that takes payment.
	class EditorStore : DummyPurchaseSystem
	{
		/// <summary>
		/// Reporting support is what lets the dummy store take a payment, so only a store made here
		/// can sell.
		/// </summary>
		public override bool isSupported { get { return true; } }
	}

	static void ForgetStore()
	{
		// Clears the private static instance by reflection, so a store registered in one test or
		// run does not leak into the next. Dispose does the same after every test.
		typeof(PurchaseSystem).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public override void Dispose()
	{
		ForgetStore();
		base.Dispose();
	}

	static EditorStore OpenEditorStore()
	{
		// The store lives on the purchase database's object. One step lets it start after being
		// registered.
		EditorStore store = PurchaseDatabase.instance.gameObject.AddComponent<EditorStore>();
		PurchaseSystem.RegisterSystem(store);
		Engine.Step();
		return store;
	}

	// The main menu with a single-player save in the second slot, in a full-version level.
	static void BootWithLockedSaves()
	{
		SaveGame.PlayerSave player = new SaveGame.PlayerSave { playerHealth = 50f, inventoryDetails = new SaveGame.InventorySave[4] };
		// The null second player makes this a single-player save. Level2 is a full-game level, so
		// continuing it runs into the gate.
		Framework.SaveSystem.SaveGameData(61, new SaveGame { currentLevel = "Level2", difficulty = GameSession.Difficulty.Hard, players = new[] { player, null } });
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
	}

	static string Current { get { return MenuManagerFactory.instance.GetMenuManager(0).currentMenu.name; } }

	[Fact]
	public void BuyingTheFullGameAnswersUnpaidHereAndTheGateHolds()
	{
		BootWithLockedSaves();
		Assert.True(PurchaseDatabase.hasInstance);
		Assert.False(PurchaseSystem.hasInstance);
		// The taps lead into the saved Level2 game, which opens the buy-now screen instead of
		// loading it.
		Tap(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Buy-now screen", Current);
		// With no store registered, buying shows the unavailable message, leaves the game locked
		// and stays on MainMenu.
		Tap(KeyCode.UpArrow, KeyCode.Return);
		Engine.Run(40);
		Assert.Contains("The store is not available.", UIManager.VisibleTexts());
		Assert.False(GameSession.isGameUnlocked);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void APaidStoreSellsTheFullGameAndRestoresItAfterARestart()
	{
		BootWithLockedSaves();
		EditorStore store = OpenEditorStore();
		List<string> restored = new List<string>();
		// Before any purchase the restore reports nothing owned. The success flag is ignored here
		// and later.
		store.RestoreTransactions((ok, owned) => owned.ForEach(p => restored.Add(p.id)));
		Assert.Empty(restored);
		Tap(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Contains("The full game: every episode: $2.99", UIManager.VisibleTexts());
		Tap(KeyCode.UpArrow, KeyCode.Return);
		Engine.Run(40);
		Assert.Contains("The full game is unlocked.", UIManager.VisibleTexts());
		Assert.True(GameSession.isGameUnlocked);

		// After forgetting the store and rebooting, the game is locked again. The new store's
		// restore returns the full-game product, and the same taps then load Level2.
		ForgetStore();
		BootWithLockedSaves();
		Assert.False(GameSession.isGameUnlocked);
		store = OpenEditorStore();
		store.RestoreTransactions((ok, owned) => owned.ForEach(p => restored.Add(p.id)));
		Assert.Equal(new[] { PurchaseDatabase.fullGameProduct }, restored);
		Tap(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Engine.Run(90);
		Assert.Equal("Level2", Application.loadedLevelName);
	}

	[Fact]
	public void WithTheFullGameOwnedTheExitLeadsIntoTheNextLevel()
	{
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(10);
		// Buys directly without the menus; the callback is ignored and forty frames let the
		// purchase complete.
		OpenEditorStore().PurchaseProduct(PurchaseDatabase.fullGameProduct, 1, (id, response) => { });
		Engine.Run(40);
		Assert.True(GameSession.isGameUnlocked);
		MenuManagerFactory.instance.GetMenuManager().gameStarter.StartNewSinglePlayerGame(0, GameSession.Difficulty.Medium);
		// The loop is bounded to 600 frames so a game that never reaches Playing fails on the
		// assertions instead of hanging.
		for (int i = 0; i < 600 && !(GameController.hasInstance && GameController.instance.stateMachine.state == GameController.State.Playing); i++)
			Engine.Step();
		// Moving the first player onto the exit triggers it. The level change it starts is also
		// recorded in the current save.
		PlayerManager.instance.GetPlayerObjects()[0].transform.position = UnityEngine.Object.FindObjectOfType<LevelExit>().transform.position;
		for (int i = 0; i < 600 && Application.loadedLevelName != "Level2"; i++)
			Engine.Step();
		Assert.Equal("Level2", Application.loadedLevelName);
		Assert.Equal("Level2", SaveGameManager.instance.currentSave.currentLevel);
	}

	[Fact]
	public void TheLeaderboardEntrySurvivesARestartAndIsReported()
	{
		LeaderboardManager.LeaderboardStore earlier = new LeaderboardManager.LeaderboardStore();
		// One stored entry written before the first boot. Two runs, each after a reset, show that
		// booting never reports it and reporting still finds it after the previous run has
		// reported.
		earlier.entries = new[] { new LeaderboardManager.LeaderboardEntry { id = "TotalScores", score = 1500 } };
		Framework.SaveSystem.SaveGameData(SaveType.Leaderboard, earlier);
		for (int run = 0; run < 2; run++)
		{
			Engine.Reset();
			Scenes.Register();
			Assert.DoesNotContain("Score reported", Output(() => { Engine.Boot(MenuScenes.MainMenu); Engine.Run(2); }));
			Assert.Contains("Score reported to TotalScores: 1500", Output(LeaderboardManager.instance.ReportAllScores));
		}
	}

	// The deathmatch scoreboard as the example builds it, beside the level's scores.
	static ScoreTable BuildScoreTable(out SpriteText names, out SpriteText kills)
	{
		// The score controller is created before the table, which the table's rows are built from.
		new GameObject("ScoreController", typeof(ScoreController));
		ScoreTable table = StoreScenes.AddScoreTable(null);
		names = table.transform.Find("_playerNames").GetComponent<SpriteText>();
		kills = table.transform.Find("_playerKills").GetComponent<SpriteText>();
		Engine.Step();
		return table;
	}

	static PlayerInfo Join(int index, bool local)
	{
		PlayerInfo info = new PlayerInfo { localPlayerIndex = index, isLocal = local };
		ScoreController.instance.PlayerJoined(info);
		return info;
	}

	[Fact]
	public void TheScoreboardListsPlayersSortedMarksTheLocalRowAndRefreshesOnAFrag()
	{
		ScoreTable table = BuildScoreTable(out SpriteText names, out SpriteText kills);
		Assert.False(table.gameObject.activeSelf);
		PlayerInfo me = Join(0, true), bot = Join(1, false);
		// The victim is passed first and the killer second, so this gives the bot one kill.
		ScoreController.instance.ScoreDeath(me, bot);
		table.Show();
		// The rows come after the header, sorted by kills. Names count from index 1, and non-local
		// players are marked as bots.
		Assert.Equal("Name\nPlayer 2 (bot)\nPlayer 1\n", names.PlainText);
		Assert.Equal("Kills\n1\n0\n", kills.PlainText);
		int row = names.PlainText.IndexOf("Player 1");
		// The local row is cyan, other rows white and the header red, checked at the first
		// character of each.
		Assert.Equal(Color.cyan, names.CharacterColors[row]);
		Assert.Equal(Color.white, names.CharacterColors[names.PlainText.IndexOf("Player 2")]);
		Assert.Equal(Color.red, names.CharacterColors[0]);

		// Two kills for the local player re-sort the rows without another Show.
		ScoreController.instance.ScoreDeath(bot, me);
		ScoreController.instance.ScoreDeath(bot, me);
		Assert.Equal("Name\nPlayer 1\nPlayer 2 (bot)\n", names.PlainText);
		Assert.Equal("Kills\n2\n1\n", kills.PlainText);
	}

	[Fact]
	public void AmongEqualFragsTheFewerDeathsComeFirst()
	{
		ScoreTable table = BuildScoreTable(out SpriteText names, out SpriteText kills);
		PlayerInfo first = Join(0, true), second = Join(1, false), third = Join(2, false);
		// Players 2 and 3 have one kill each. Player 3 has no deaths and player 2 one, so player 3
		// leads and player 1, with no kills, comes last.
		ScoreController.instance.ScoreDeath(first, second);
		ScoreController.instance.ScoreDeath(second, third);
		table.Show();
		Assert.Equal("Name\nPlayer 3 (bot)\nPlayer 2 (bot)\nPlayer 1\n", names.PlainText);
	}

	// Serves the scene list and the scene bundles on this machine, as the scenes' server would.
	static HttpListener ServeScenes()
	{
		int port = FreePort();
		HttpListener server = new HttpListener();
		// Listens on a free loopback port; the environment variable points the debug launcher at
		// it.
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		Environment.SetEnvironmentVariable("GAME_DEBUG_SCENES_URL", "http://127.0.0.1:" + port);
		// A pool thread answers each request in turn. The list path returns two scene names
		// separated by semicolons, other /Projects/ paths return a placeholder body, and anything
		// else gets 404. Once the listener is disposed, GetContext throws and the empty catch ends
		// the loop.
		ThreadPool.QueueUserWorkItem(_ =>
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = server.GetContext();
					string path = context.Request.Url.PathAndQuery;
					byte[] body = Encoding.UTF8.GetBytes(path == "/Projects/list.php" ? "Arena.unity;Level2.unity;" : "bundle of " + path);
					context.Response.StatusCode = path.StartsWith("/Projects/") ? 200 : 404;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}
			catch (Exception) { }
		});
		return server;
	}

	static void StepUntil(Func<bool> done)
	{
		// At most 300 steps, sleeping between them so the server thread and downloads can
		// progress. A timeout returns silently and leaves the failure to the assertions that
		// follow.
		for (int i = 0; i < 300 && !done(); i++)
		{
			Engine.Step();
			Thread.Sleep(10);
		}
	}

	[Fact]
	public void TheDebugLauncherSetsQualityAndPlayersAndLoadsLocalAndServedScenesButNoLockedLevel()
	{
		using HttpListener server = ServeScenes();
		try
		{
			// Arena is known locally as well as listed by the server; its scene only creates a
			// floor object.
			Engine.RegisterScene("Arena", () => new GameObject("Arena floor"));
			Engine.Boot("DebugMenu");
			// The served list has arrived once its Arena button shows.
			StepUntil(() => Array.IndexOf(Engine.GuiTexts(), "Arena") >= 0);

			Engine.ClickGui("Medium");
			Engine.Run(2);
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Engine.ClickGui("+");
			Engine.Run(2);
			Assert.Contains("Players: 2", Engine.GuiTexts());
			Assert.Equal(GameSession.GameMode.Versus, GameSession.instance.gameMode);

			// a served level of the full game is refused while it is locked: the launcher stays
			string log = Output(() =>
			{
				Engine.ClickGui("Level2");
				// The quality heading disappears while the launcher tries the level and reappears
				// when it stays.
				StepUntil(() => Array.IndexOf(Engine.GuiTexts(), "-- Quality --") < 0);
				StepUntil(() => Array.IndexOf(Engine.GuiTexts(), "-- Quality --") >= 0);
			});
			Assert.Contains("Level2 is a level of the full game, which is locked: not loaded", log);
			Assert.Equal("DebugMenu", Application.loadedLevelName);

			// the session, with its players, goes on into the scene it loads
			Engine.ClickGui("Arena");
			StepUntil(() => Application.loadedLevelName == "Arena");
			Assert.NotNull(GameObject.Find("Arena floor"));
			Assert.Equal(2, GameSession.instance.numLocalPlayers);

			// The launcher is booted again to check its MainMenu button.
			Engine.Boot("DebugMenu");
			Engine.Run(2);
			Engine.ClickGui("MainMenu");
			StepUntil(() => Application.loadedLevelName == "MainMenu");
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}
		finally
		{
			// Cleared even on failure, so later tests do not reach the server.
			Environment.SetEnvironmentVariable("GAME_DEBUG_SCENES_URL", null);
		}
	}

	[Fact]
	public void TheStoreRefusesAnUnknownProductAtOnce()
	{
		Engine.Boot(MenuScenes.MainMenu);
		Engine.Run(2);
		EditorStore store = OpenEditorStore();
		// An unknown id is unavailable, while the full-game product has a price.
		Assert.Equal(ProductStatus.Unavailable, store.GetProductStatus("level_pack"));
		Assert.Equal("$2.99", store.GetProductFormattedPrice(PurchaseDatabase.fullGameProduct));

		PurchaseResponse? answer = null;
		store.PurchaseProduct("level_pack", 1, (id, r) => answer = r);
		// The answer is read right after the call, so the refusal must reach the callback before
		// PurchaseProduct returns.
		Assert.Equal(PurchaseResponse.Error, answer);
	}
}
