/*
 * Automatic matchmaking over the UnityMultiplayerBackend on the same object: AutomatchRoutine
 * requests a host list, waits up to ten real seconds for it, removes full hosts, pings the rest,
 * then tries them in preference order and starts its own server when no host is left or none
 * connects. isSearching blocks overlapping runs and Cancel stops the routine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnityMatchmaker : MonoBehaviour
{
	private UnityMultiplayerBackend _backend;
	/// <summary>
	/// Cleared by the HostListReceived event or when the ten-second wait ends.
	/// </summary>
	private bool _waitingForHostList;

	public bool isSearching { get; private set; }

	void Awake ()
	{
		_backend = GetComponent<UnityMultiplayerBackend>();

		isSearching = false;
	}

	public void FindMatch ()
	{
		if (isSearching)
			return;

		StartCoroutine(AutomatchRoutine(true));
	}

	public void Cancel ()
	{
		// Stops the routine wherever it is, even while the backend is still connecting.
		StopAllCoroutines();
		
		isSearching = false;
		
		_waitingForHostList = false;
	}

	void OnMasterServerEvent (MasterServerEvent eventType)
	{
		if (eventType == MasterServerEvent.HostListReceived)
		{
			_waitingForHostList = false;
		}
	}

	IEnumerator AutomatchRoutine (bool hostServerOnTimeout)
	{
		isSearching = true;

		_backend.RequestHostList();

		_waitingForHostList = true;

		float t = 0;
		while (t < 10f && _waitingForHostList)
		{
			float realTime = Time.realtimeSinceStartup;
			
			yield return null;
			
			t += Time.realtimeSinceStartup - realTime;
		}
		
		_waitingForHostList = false;

		List<HostData> possibleHosts = new List<HostData>(_backend.PollHostList());

		// A host with 4 of 4 players is full and removed.
		possibleHosts.RemoveAll((obj) => obj.connectedPlayers >= obj.playerLimit);

		if (possibleHosts.Count == 0)
		{
			isSearching = false;

			_backend.StartServer ();
			
			yield break;
		}
		
		Dictionary<HostData, Ping> hostPings = new Dictionary<HostData, Ping>();

		for (int i = 0; i < possibleHosts.Count; i++)
		{
			hostPings.Add (possibleHosts[i], new Ping(possibleHosts[i].ip[0]));
		}
	
		float startTime = Time.realtimeSinceStartup;

		// Waits until every ping is done or ten real seconds pass; unfinished pings count as
		// unreachable in the sort.
		while (Time.realtimeSinceStartup < startTime + 10f)
		{
			bool allPingsFinished = true;

			for (int i = 0; i < possibleHosts.Count; i++)
			{
				if (!hostPings[possibleHosts[i]].isDone)
				{
					allPingsFinished = false;
					break;
				}
			}
			
			if (allPingsFinished)
				break;

			yield return null;
		}

		// Non-NAT hosts come first; inside each group answered pings sort by time, e.g. 12 ms
		// before 40 ms, and unanswered ones go last.
		possibleHosts.Sort((x, y) => 
		{
			// Leave the NAT hosts at the end
			if(!x.useNat && y.useNat)
				return -1;

			if(x.useNat && !y.useNat)
				return 1;

			// Sort LAN ping by comparing the ping times
			if (hostPings[x].isDone && hostPings[y].isDone)
				return hostPings[x].time.CompareTo(hostPings[y].time);

			// Leave the unpinnable ones at the end
			if (hostPings[x].isDone && !hostPings[y].isDone)
				return -1;

			if (!hostPings[x].isDone && hostPings[y].isDone)
				return 1;

			return 0;
		});

		if (Debug.isDebugBuild)
		{
			string hostReport = string.Empty;
			
			for (int i = 0; i < possibleHosts.Count; i++)
			{
				HostData hostData = possibleHosts[i];
				
				float pingTime = -1f;
				
				if (hostPings[hostData].isDone)
				{
					pingTime = hostPings[hostData].time;
				}
				
				hostReport += hostData.ip[0] + "(" + hostData.connectedPlayers + " / " + hostData.playerLimit + ")" + (hostData.useNat ? " [NAT] " : " [NO NAT] ") + " = " + pingTime + "ms" + '\n';
			}
			
			DebugUtils.Log(hostReport);
		}

		for (int i = 0; i < possibleHosts.Count; i++)
		{
			_backend.Connect(possibleHosts[i]);
			
			// Waits frame by frame until the backend leaves Connecting; any result other than
			// Connected moves on to the next host.
			while (_backend.connectionState == Multiplayer.ConnectionState.Connecting)
			{
				yield return null;
			}
			
			if (_backend.connectionState == Multiplayer.ConnectionState.Connected)
			{
				isSearching = false;
				
				yield break;
			}
		}
		
		isSearching = false;

		_backend.StartServer ();
	}
}
