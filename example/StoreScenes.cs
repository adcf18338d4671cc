/*
 * The store and score keepers as a scene holds them, and the debug scene launcher's scene.
 */
using UnityEngine;

public static class StoreScenes
{
	public static void Register()
	{
	}

	// The product database (which offers its platform's store) and the leaderboard keeper.
	public static void AddStore()
	{
		new GameObject("PurchaseDatabase", typeof(PurchaseDatabase));
		new GameObject("LeaderboardManager", typeof(LeaderboardManager));
	}
}
