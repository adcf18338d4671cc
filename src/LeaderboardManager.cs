using UnityEngine;

using System;

/// <summary>
/// Keeps a single total-score entry, persists it through the save system, and reports scores
/// through SocialNetworkManager. On Start it seeds the entry with score 1. It then replaces that
/// score with the saved one, if any, without reporting it, and saves right away. As a result, the
/// first launch writes a save that holds score 1.
/// </summary>
public class LeaderboardManager : SingletonBehaviour<LeaderboardManager>
{
	LeaderboardStore _store = new LeaderboardStore();
	

	// types and definitions -------------
	#region Definitions
	[Serializable]
	public class LeaderboardEntry
	{
		public string id = string.Empty;
		public Int64  score = 0;
	}

	[Serializable]
	public class LeaderboardStore
	{
		public LeaderboardEntry[] entries = new LeaderboardEntry[0];
	}
	#endregion Definitions	
	
	// MonoBehaviour functions ---------------
	void Start()
	{
		// testing code
		_store.entries = new LeaderboardEntry[1];
		_store.entries[0] = new LeaderboardEntry();
		_store.entries[0].id = "TotalScores" ;
		_store.entries[0].score = 1 ;
		
		// load entry, check for high score reached
		LeaderboardStore lStore = Framework.SaveSystem.LoadGameData<LeaderboardStore>( SaveType.Leaderboard );
		if(lStore != null)
		{
			// The loaded store must hold at least one entry, since its first element is read
			// directly.
			DebugUtils.Log( "Loaded Score >> lStore.entries[0].score: " + lStore.entries[0].score );
			DebugUtils.Log( "Score in _store,  PRIOR to 'overwrite' : " + _store.entries[0].score );
			SetScore( "TotalScores", lStore.entries[0].score, true );
			DebugUtils.Log( "Score in _store,  AFTER the 'overwrite': " + _store.entries[0].score );
		}
		else
		{
			DebugUtils.Log( "No leaderboard entry saved" );
		}

		// Saving after the load means the store on disk always matches _store, including the
		// seeded entry when nothing was saved yet.
		Save();
	}
	
	void Save()
	{
		Framework.SaveSystem.SaveGameData( SaveType.Leaderboard, _store );
	}

	/// <summary>
	/// Always overwrites the first entry whatever id is passed, so the store never grows beyond the
	/// one entry created in Start.
	/// </summary>
	void SetScore( string id, Int64 leaderboardValue, bool bypassReporting = false )
	{
		_store.entries[0].id = id ;
		_store.entries[0].score = leaderboardValue ;
		
		if( bypassReporting != true )
		{
			ReportScore( _store.entries[0].id, _store.entries[0].score );
		}
	}

	// Public functions -------------------
    public void LoadScoreFromLeaderboard(string leaderboardId, Int64 score)
    {
		SocialNetworkManager.instance.LoadScores(leaderboardId);
    }

	public void ReportScore( string leaderboardId, Int64 score )
	{
		SocialNetworkManager.instance.ReportScore(leaderboardId, score);
	}

	public void ReportAllScores()
	{
		// A Unity object tests false when it is null or destroyed, so nothing is reported without
		// a live instance.
		if(!_instance)
		{
			return;
		}
		
		foreach( LeaderboardEntry entry in _store.entries )
		{
			DebugUtils.Log( "Reporting to leaderboard: " + entry.id + "  with score: " + entry.score );
			SocialNetworkManager.instance.ReportScore( entry.id, entry.score );
		}
	}

}
