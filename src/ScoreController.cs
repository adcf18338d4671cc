/*
 * Keeps one PlayerScore a player in the match: items found and enemies killed in the campaign, frags
 * and deaths in a match. onFragScoreChange tells the score tables when the roster, frags or deaths
 * change.
 */
using System;
using System.Collections.Generic;

public class ScoreController : SingletonBehaviour<ScoreController>
{
	List<PlayerScore> _scores = new List<PlayerScore>();

	public event Action onFragScoreChange;

	public void PlayerJoined(PlayerInfo info)
	{
		_scores.Add(new PlayerScore(info));
		FragScoreChanged();
	}

	public void PlayerLeft(PlayerInfo info)
	{
		_scores.RemoveAll(score => score.playerInfo == info);
		FragScoreChanged();
	}

	public void ScoreItemFound(PlayerInfo info)
	{
		PlayerScore score = GetScore(info);
		if (score != null)
		{
			score.itemsFound++;
		}
	}

	public void ScoreEnemyKill(PlayerInfo info)
	{
		PlayerScore score = GetScore(info);
		if (score != null)
		{
			score.enemiesKilled++;
		}
	}

	// A player died; killer is the other player who killed them, or null.
	public void ScoreDeath(PlayerInfo victim, PlayerInfo killer)
	{
		PlayerScore victimScore = GetScore(victim);
		PlayerScore killerScore = GetScore(killer);
		if (victimScore != null)
		{
			victimScore.deaths++;
		}
		if (killerScore != null)
		{
			killerScore.frags++;
		}
		FragScoreChanged();
	}

	// Most frags first; fewer deaths first among equals.
	public List<PlayerScore> GetSortedScores()
	{
		List<PlayerScore> sorted = new List<PlayerScore>(_scores);
		sorted.Sort((a, b) => a.frags != b.frags ? b.frags.CompareTo(a.frags) : a.deaths.CompareTo(b.deaths));
		return sorted;
	}

	PlayerScore GetScore(PlayerInfo info)
	{
		return info == null ? null : _scores.Find(score => score.playerInfo == info);
	}

	void FragScoreChanged()
	{
		if (onFragScoreChange != null)
		{
			onFragScoreChange();
		}
	}
}
