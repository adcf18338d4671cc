/*
 * Lets a Unity host announce a game over UDP on the local network and lets clients find such
 * hosts. RegisterHost stores a HostData snapshot and starts BroadcastMatch, which binds a UDP
 * socket to broadcastPort and answers each datagram naming the registered game type with ten
 * fields joined by splitChar. RequestHostList runs SearchForHosts for a fixed real-time span: it
 * sends the game type to a broadcast address and parses replies into a table keyed by sender
 * address. PollHostList and FindHost read that table. The static fields are shared state reset by
 * the surviving singleton in Awake.
 */
using System.Collections.Generic;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using System.Collections;

public class UnityLANMatchmaker : AutoSingletonBehaviour<UnityLANMatchmaker>
{
	/// <summary>
	/// Total real-time seconds a search lasts, so scaled or paused game time does not stretch it.
	/// </summary>
	private const float _hostSearchTimeout = 5.0f;
	/// <summary>
	/// Minimum real-time gap between request rounds; with the 5 second timeout this gives about ten
	/// rounds.
	/// </summary>
	private const float _hostSearchInterval = 0.5f;
	/// <summary>
	/// A game name or comment containing this character adds fields, and the client then drops the
	/// reply because it no longer has exactly ten.
	/// </summary>
	private const char splitChar = '\x7f';
	
	/// <summary>
	/// Used both as the host's bind port and as the client's destination port, so both sides must
	/// agree on it.
	/// </summary>
	public static int broadcastPort = 4321;
	public static float refreshTime = 1.0f;
	
	private static HostData _registeredHostData;
	private static bool _hostRegistered;
	private static bool _searchingForHosts;
	/// <summary>
	/// Keyed by reply source address, so repeated replies from one host overwrite its entry instead
	/// of adding another.
	/// </summary>
	private static Dictionary<IPAddress, HostData> _foundHostData;
	
	/// <summary>
	/// The broadcast loop compares this field with its own local socket to learn whether it has
	/// been replaced.
	/// </summary>
	private Socket _broadcastListenSocket;

	public override void Awake ()
	{
		base.Awake ();

		// Only the kept instance resets the statics, so a discarded duplicate does not wipe the
		// host list or registration.
		if (instance == this)
		{
			_foundHostData = new Dictionary<IPAddress, HostData>();
			_registeredHostData = null;
			_hostRegistered = false;
			_instance = this;
		}
	}

	public override void OnDestroy ()
	{
		// Closing and nulling the field also ends a running broadcast loop, whose condition
		// requires the field to still hold its socket.
		if (_broadcastListenSocket != null)
		{
			_broadcastListenSocket.Close();
			_broadcastListenSocket = null;	
		}
	}

	public static void RegisterHost (string gameType, string gameName, string comment = "")
	{
		if(Application.isWebPlayer) //No sockets on webplayer
			return;

		// Repeated calls while registered are ignored; call UnregisterHost first to change the
		// advertised details.
		if (_hostRegistered)
			return;
		
		UnityLANMatchmaker matchmaker = instance; // made first: its Awake clears the registration
		_registeredHostData = new HostData();
		_registeredHostData.gameName = gameName;
		_registeredHostData.gameType = gameType;
		_registeredHostData.comment = comment;
		_registeredHostData.guid = Network.player.guid;
		_registeredHostData.useNat = false;
		_registeredHostData.guid = Network.player.guid;
		_registeredHostData.passwordProtected = (Network.incomingPassword != string.Empty);
		// One is added for the host itself on top of the remote connection limit; connectedPlayers
		// below adds the host the same way.
		_registeredHostData.playerLimit = Network.maxConnections + 1;
		_registeredHostData.ip = new string[] { Network.player.ipAddress };
		_registeredHostData.port = Network.player.port;
		_registeredHostData.connectedPlayers = Network.connections.Length + 1;

		// StartCoroutine runs up to the first yield at once, so on a server the socket is bound
		// and the registration flag set before this returns.
		instance.StartCoroutine(instance.BroadcastMatch());
	}

	public static void UnregisterHost ()
	{
		// Only clears the flag; the broadcast loop sees it on its next pass and closes its socket.
		_hostRegistered = false;
	}

	/// <summary>
	/// Socket.Select takes microseconds and removes sockets that are not ready, so the socket still
	/// being in the array means it is ready; an error state is only logged.
	/// </summary>
	bool IsSocketUseable (Socket socket, bool forRead, int timeOut)
	{
		Socket[] _sockets = new Socket[] { socket };
		
		if (forRead)
		{
			Socket.Select(_sockets, null, null, timeOut);
		}
		else
		{
			Socket.Select(null, _sockets, null, timeOut);
		}
		
		Socket[] _errorSockets = new Socket[] { socket };
		
		Socket.Select(null, null, _errorSockets, timeOut);
		
		if (_errorSockets[0] == socket)
		{
			DebugUtils.LogError("Error on socket");
		}
		
		return _sockets[0] == socket;
	}

	IEnumerator BroadcastMatch ()
	{
		if(!Network.isServer)
			yield break;

		Socket socket = null;
		try
		{
			// A registration ended but still waiting in its loop holds the port: its socket is closed
			// here, and its loop ends once the field holds another socket.
			if (_broadcastListenSocket != null)
				_broadcastListenSocket.Close();
			// Also kept in a local so the loop can tell when a later registration has taken over
			// the field.
			_broadcastListenSocket = socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			_broadcastListenSocket.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
		}
		catch 
		{
			DebugUtils.LogError ("Error setting up broadcast port");
			UnityMultiplayerBackend backend = FindObjectOfType (typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
			backend.SendMessage("OnFailedToBroadcastLAN");
			yield break;
		}

		Debug.Log("Started searching for clients");
		
		_hostRegistered = true;

		// The loop ends when this peer stops being server, UnregisterHost is called, or the field
		// holds a different socket.
		while (Network.isServer && _hostRegistered && _broadcastListenSocket == socket)
		{
			if (IsSocketUseable(_broadcastListenSocket, true, 1000))
			{
				byte[] _receivedData = new byte[1024];
				
				EndPoint _client = new IPEndPoint(IPAddress.Any, 0);
				
				_broadcastListenSocket.ReceiveFrom(_receivedData, ref _client);

				// Unused buffer bytes stay zero and are trimmed off the decoded text.
				string _queriedGameType = Encoding.UTF8.GetString(_receivedData).Trim('\0');
				
				Debug.Log("Found client looking for game type: " + _queriedGameType);
				
				if (_queriedGameType == _registeredHostData.gameType)
				{
					// Refreshed for each reply; three remote connections report 4.
					_registeredHostData.connectedPlayers = Network.connections.Length + 1;

					// Field order must match the indexes parsed in SearchForHosts; the bools print
					// as True or False, which bool.Parse reads back.
					string hostDetails =
						_registeredHostData.gameType + splitChar +
						_registeredHostData.gameName + splitChar +
						_registeredHostData.comment + splitChar +
						_registeredHostData.useNat.ToString () + splitChar +
						_registeredHostData.connectedPlayers.ToString () + splitChar +
						_registeredHostData.playerLimit.ToString () + splitChar +
						_registeredHostData.ip[0] + splitChar +
						_registeredHostData.port.ToString () + splitChar +
						_registeredHostData.guid + splitChar + 
						_registeredHostData.passwordProtected.ToString ();
						
					byte[] _sendData = Encoding.UTF8.GetBytes(hostDetails);

					_broadcastListenSocket.SendTo(_sendData, _client);
				}
				else
				{
					Debug.Log(_queriedGameType + " != " + _registeredHostData.gameType);
				}
			}
			
			// The wait yields every frame, so between polls the main thread only spends the short
			// Select calls.
			float _waitTime = Time.realtimeSinceStartup + refreshTime;
			
			while (Time.realtimeSinceStartup < _waitTime)
				yield return null;
		}
		
		// The socket is always closed, but shared state is cleared only if this loop still owns
		// the field, leaving a newer registration running.
		socket.Close();
		
		if (_broadcastListenSocket == socket)
		{
			_broadcastListenSocket = null;
			
			_hostRegistered = false;
		}
		
		Debug.Log("Stopped searching for clients");
	}

	IPAddress GetBroadcastAddress ()
	{
		// Without the environment variable the target is the loopback address, which reaches only
		// hosts on the same machine.
		return IPAddress.Parse(Environment.GetEnvironmentVariable("GAME_LAN_BROADCAST_ADDRESS") ?? "127.0.0.1");
	}
	
	IEnumerator SearchForHosts (string gameType)
	{
		// Set before any yield so calls to RequestHostList during the search do not start a second
		// one.
		_searchingForHosts = true;

		float _timeLeft = _hostSearchTimeout;
		
		float _lastRealTime = Time.realtimeSinceStartup;

		Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

		_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

		EndPoint _endPoint = new IPEndPoint(GetBroadcastAddress(), broadcastPort);

		// Each search starts empty, so hosts that stop answering drop out.
		_foundHostData.Clear();

		Debug.Log("Starting searching for hosts");
		
		while (_timeLeft > 0)
		{
			// Paces rounds by real time; the first round also waits one interval.
			while (_lastRealTime + _hostSearchInterval > Time.realtimeSinceStartup)
				yield return null;

			if (IsSocketUseable(_socket, false, 1000))
			{
				Debug.Log("Sending request to server");

				byte[] _sendData = Encoding.UTF8.GetBytes(gameType);
				
				_socket.SendTo(_sendData, _endPoint);
			}

			// At most one reply is read per round; others stay queued in the socket for later
			// rounds until it closes.
			if (IsSocketUseable(_socket, true, 1000))
			{
				IPEndPoint _server = new IPEndPoint(IPAddress.Any, 0);
				
				EndPoint _serverEndPoint = _server;
				
				Debug.Log("Receiving reply from server");

				byte[] _receivedData = new byte[1024];
				
				if (_socket.ReceiveFrom(_receivedData, ref _serverEndPoint) > 0)
				{
					string hostDetails = Encoding.UTF8.GetString(_receivedData).Trim ('\0');
					
					string[] details = hostDetails.Split (splitChar);

					if (details.Length == 10 && details[0] == gameType)
					{
						HostData hostData = new HostData();
	            		hostData.gameType = details[0];
	            		hostData.gameName = details[1];
	            		hostData.comment = details[2];
						hostData.useNat = bool.Parse(details[3]);
						hostData.connectedPlayers = int.Parse(details[4]);
	            		hostData.playerLimit = int.Parse(details[5]);
						hostData.ip = new string[] { details[6] };
	            		hostData.port = int.Parse(details[7]);	            		
						hostData.guid = details[8];
	            		hostData.passwordProtected = bool.Parse(details[9]);

						// Stored under the reply's source address, not the advertised ip field.
						_foundHostData[((IPEndPoint)_serverEndPoint).Address] = hostData;
					}
					else
					{
						if(details[0] != gameType)
						{
							// irrelevant packet
							Debug.Log ("Incorrect game type : " + details[0]);
						}
						else
						{
							Debug.Log ("Malformed packet with " + details.Length + " elements: " + hostDetails);
						}
					}
				}
			}
			
			// Subtracts all real time since the last round, including the pacing wait, so the
			// search ends after about five seconds at any frame rate.
			_timeLeft -= Time.realtimeSinceStartup - _lastRealTime;
			
			_lastRealTime = Time.realtimeSinceStartup;
			
			yield return null;
		}

		_socket.Close();
		
		_searchingForHosts = false;
		
		Debug.Log("Stopped searching for hosts");
	}
	
	public static void ClearHostList ()
	{
		_foundHostData.Clear();
	}

	public static void RequestHostList (string gameType)
	{
		if(Application.isWebPlayer) //No sockets on webplayer
			return;

		if (!_searchingForHosts)
		{
			instance.StartCoroutine(instance.SearchForHosts(gameType));
		}
	}

	/// <summary>
	/// Returns a new array, so later table changes do not alter it.
	/// </summary>
	public static HostData[] PollHostList ()
	{
		List<HostData> _foundGames = new List<HostData>();
		
		foreach (var _hostData in _foundHostData.Values)
		{
			_foundGames.Add(_hostData);
		}
		
		return _foundGames.ToArray();
	}

	/// <summary>
	/// First host with a matching guid wins; on no match ip is null and port is 0.
	/// </summary>
	public static bool FindHost (string guid, out string ip, out int port)
	{
		foreach (HostData hostData in _foundHostData.Values)
		{
			if (hostData.guid == guid)
			{
				ip = hostData.ip[0];
				port = hostData.port;
				return true;
			}
		}
		
		ip = null;
		
		port = 0;
		
		return false;
	}
}
