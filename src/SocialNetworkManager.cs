/*
 * The game's link to the platform's score service (Game Center / Google Play games). No such
 * service is on this machine: this stand-in keeps the scores reported to it, by leaderboard, and
 * LoadScores logs them, highest first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialNetworkManager : AutoSingletonBehaviour<SocialNetworkManager>
{
	Dictionary<string, List<long>> _scores = new Dictionary<string, List<long>>();

	public void ReportScore(string leaderboardId, long score)
	{
		if (!_scores.ContainsKey(leaderboardId))
			_scores[leaderboardId] = new List<long>();
		_scores[leaderboardId].Add(score);
		DebugUtils.Log("Score reported to ", leaderboardId, ": ", score);
	}

	public void LoadScores(string leaderboardId)
	{
		List<long> scores = _scores.ContainsKey(leaderboardId) ? new List<long>(_scores[leaderboardId]) : new List<long>();
		scores.Sort((a, b) => b.CompareTo(a));
		DebugUtils.Log("Scores on ", leaderboardId, ": ", string.Join(", ", scores));
	}
}
