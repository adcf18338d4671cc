/*
 * The lobby's vote for the next map. The host offers up to three multiplayer maps; each player votes
 * for one of the offered positions (0..2) and every machine hears every vote. Once every connected
 * player has voted, the host announces the position with the most votes (the first on a tie) and
 * every machine hears the result. Votes travel as RPCs of the MultiplayerView beside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MultiplayerView))]
public class MultiplayerVotingSystem : SingletonBehaviour<MultiplayerVotingSystem>
{
	public event Action<int, int> onVoteCasted;
	public event Action<int> onVotingResults;
	public event Action<List<int>> onVotingOptionsSet;

	private List<int> _options = new List<int>();
	private Dictionary<int, int> _votes = new Dictionary<int, int>();
	private int _result = -1;
	private MultiplayerView _view;

	public override void Awake()
	{
		base.Awake();
		_view = GetComponent<MultiplayerView>();
		if (_view.observed == null)
			_view.observed = this;
	}

	void Start()
	{
		if (Multiplayer.isHost)
			SetOptions();
	}

	// A client waits for the host's options.
	void OnMultiplayerConnected()
	{
		_votes.Clear();
		_options.Clear();
		_result = -1;
		if (Multiplayer.isHost)
			SetOptions();
	}

	void SetOptions()
	{
		List<string> options = new List<string>();
		for (int i = 0; i < 3 && i < LevelMetadata.instance.multiplayerMaps.Length; i++)
			options.Add(i.ToString());
		OptionsSet(string.Join(",", options.ToArray()));
	}

	public List<int> GetVotingOptions()
	{
		return new List<int>(_options);
	}

	public Dictionary<int, int> GetVotes()
	{
		return new Dictionary<int, int>(_votes);
	}

	public void CastVote(int vote)
	{
		if (_result >= 0 || vote < 0 || vote >= _options.Count)
			return;
		if (Multiplayer.isConnected)
			_view.RPC("VoteCast", RPCMode.All, Multiplayer.player, vote);
		else
			VoteCast(Multiplayer.player, vote);
	}

	public string GetStatusString()
	{
		if (_result >= 0)
			return "Next map: " + LevelMetadata.instance.multiplayerMaps[_options[_result]].displayName;
		return "Votes: " + _votes.Count + "/" + Multiplayer.players.FindAll(p => p.isConnected).Count;
	}

	// The host tells a player who joins what is offered and who voted for what.
	void OnMultiplayerPlayerJoined(MultiplayerPlayer player)
	{
		if (!Multiplayer.isHost)
			return;
		_view.RPC("OptionsSet", player, string.Join(",", _options.ConvertAll(o => o.ToString()).ToArray()));
		foreach (KeyValuePair<int, int> vote in _votes)
			_view.RPC("VoteCast", player, Multiplayer.GetPlayerFromIndex(vote.Key), vote.Value);
	}

	void OnMultiplayerPlayerLeft(MultiplayerPlayer player)
	{
		_votes.Remove(player.playerIndex);
		CountVotes();
	}

	[RPC]
	void OptionsSet(string options)
	{
		_options = new List<string>(options.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).ConvertAll(int.Parse);
		if (onVotingOptionsSet != null)
			onVotingOptionsSet(GetVotingOptions());
	}

	[RPC]
	void VoteCast(MultiplayerPlayer player, int vote)
	{
		if (player == null)
			return;
		DebugUtils.Log("Vote: ", player.name, " for ", vote);
		_votes[player.playerIndex] = vote;
		if (onVoteCasted != null)
			onVoteCasted(player.playerIndex, vote);
		CountVotes();
	}

	void CountVotes()
	{
		if (!Multiplayer.isHost || _result >= 0 || _votes.Count == 0)
			return;
		foreach (MultiplayerPlayer player in Multiplayer.players)
			if (player.isConnected && !_votes.ContainsKey(player.playerIndex))
				return;
		int[] counts = new int[_options.Count];
		foreach (int vote in _votes.Values)
			counts[vote]++;
		int winner = Array.IndexOf(counts, System.Linq.Enumerable.Max(counts));
		if (Multiplayer.isConnected)
			_view.RPC("VotingResults", RPCMode.All, winner);
		else
			VotingResults(winner);
	}

	[RPC]
	void VotingResults(int winner)
	{
		_result = winner;
		if (onVotingResults != null)
			onVotingResults(winner);
	}
}
