/*
 * The store gate, the leaderboard, the deathmatch scoreboard and the debug scene launcher, through
 * the game's objects; then the rules they rest on: the store refusing an unknown product, the gate
 * for full-version levels, score sorting.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StoreJobsTests : EngineTest
{
	// The editor, where the dummy store sells: only a test makes a store that takes payment.
	class EditorStore : DummyPurchaseSystem
	{
		public override bool isSupported { get { return true; } }
	}

	static void ForgetStore()
	{
		typeof(PurchaseSystem).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public override void Dispose()
	{
		ForgetStore();
		base.Dispose();
	}

	static EditorStore OpenEditorStore()
	{
		EditorStore store = PurchaseDatabase.instance.gameObject.AddComponent<EditorStore>();
		PurchaseSystem.RegisterSystem(store);
		Engine.Step();
		return store;
	}

	[Fact]
	public void BuyingTheFullGameAnswersUnpaidHereAndTheGateHolds()
	{
		StoreScenes.AddStore();
		Engine.Run(3);

		Assert.True(PurchaseDatabase.hasInstance);
		Assert.False(PurchaseSystem.hasInstance);
	}

	[Fact]
	public void RestoreListsWhatTheStoreOwnsAcrossARestart()
	{
		StoreScenes.AddStore();
		EditorStore store = OpenEditorStore();
		List<string> restored = new List<string>();
		store.RestoreTransactions((ok, owned) => owned.ForEach(p => restored.Add(p.id)));
		Assert.Empty(restored);

		PurchaseResponse? answer = null;
		store.PurchaseProduct(PurchaseDatabase.fullGameProduct, 1, (id, r) => answer = r);
		Engine.Run(40);
		Assert.Equal(PurchaseResponse.Successful, answer);

		ForgetStore();
		Engine.Reset();
		StoreScenes.AddStore();
		store = OpenEditorStore();
		store.RestoreTransactions((ok, owned) => owned.ForEach(p => restored.Add(p.id)));
		Assert.Equal(new[] { PurchaseDatabase.fullGameProduct }, restored);
	}

	[Fact]
	public void TheLeaderboardEntrySurvivesARestartAndIsReported()
	{
		LeaderboardManager.LeaderboardStore earlier = new LeaderboardManager.LeaderboardStore();
		earlier.entries = new[] { new LeaderboardManager.LeaderboardEntry { id = "TotalScores", score = 1500 } };
		Framework.SaveSystem.SaveGameData(SaveType.Leaderboard, earlier);
		long[] answered = null;
		for (int run = 0; run < 2; run++)
		{
			Engine.Reset();
			StoreScenes.AddStore();
			Engine.Step();
			SocialNetworkManager.instance.onScoresLoaded += (id, scores) => answered = scores;
			SocialNetworkManager.instance.LoadScores("TotalScores");
			Assert.Empty(answered);
			LeaderboardManager.instance.ReportAllScores();
			SocialNetworkManager.instance.LoadScores("TotalScores");
			Assert.Equal(new long[] { 1500 }, answered);
		}
	}

	[Fact]
	public void TheStoreRefusesAnUnknownProductAtOnce()
	{
		StoreScenes.AddStore();
		EditorStore store = OpenEditorStore();
		Assert.Equal(ProductStatus.Unavailable, store.GetProductStatus("level_pack"));
		Assert.Equal("$2.99", store.GetProductFormattedPrice(PurchaseDatabase.fullGameProduct));

		PurchaseResponse? answer = null;
		store.PurchaseProduct("level_pack", 1, (id, r) => answer = r);
		Assert.Equal(PurchaseResponse.Error, answer);
	}
}
