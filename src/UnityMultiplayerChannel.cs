/*
 * Carries one player's byte packets inside a NetworkView's state serialization. Send prefixes each
 * packet with a one-byte target mask and queues it, with simulated delay in debug builds;
 * OnSerializeNetworkView writes the queue as a count and length-prefixed packets, and on reading
 * passes packets addressed to the local player to the backend, while a server relays them to the
 * other targets. The buffered InitChannel RPC registers the channel with the backend under its
 * owner's player index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(NetworkView))]
public class UnityMultiplayerChannel : MonoBehaviour
{
	private List<byte[]> _sendQueue;
	private UnityMultiplayerBackend _backend;

	void Awake ()
	{
		_sendQueue = new List<byte[]>();
	}

	void Start ()
	{
		// Makes OnSerializeNetworkView receive this component's stream.
		networkView.observed = this;
		
		_backend = FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
		
		if (_backend != null)
		{
			transform.parent = _backend.transform;
			
			if (networkView.isMine)
			{
				// Buffered so peers joining later also run InitChannel for this channel.
				networkView.RPC("InitChannel", RPCMode.AllBuffered, Multiplayer.player.playerIndex);
			}
		}
		else
		{
			DebugUtils.LogError("Multiplayer channel exists without a backend");
		}
	}

	void OnDestroy ()
	{
		if (_backend != null)
		{
			_backend.UnregisterChannel(this);
		}
	}

	[RPC]
	void InitChannel (int playerIndex)
	{
		if (_backend == null)
		{
			_backend = FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
		}
		
		if (_backend != null)
		{
			_backend.RegisterChannel(this, playerIndex);
		}

		// For example Channel-Unreliable-2.
		string name = "Channel-" + networkView.stateSynchronization + "-" + playerIndex;
		
		gameObject.name = name;
	}

	IEnumerator LaggedSendRoutine (byte[] packet)
	{
		// Reliable delta-compressed channels get the fixed latency only; others add a random extra
		// between zero and the jitter value.
		float latency = (networkView.stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed) ?
			_backend.debugSimulatedLatency :
				Random.Range(0, _backend.debugSimulatedPacketJitter) + _backend.debugSimulatedLatency;
		
		yield return CoroutineUtils.WaitForRealSeconds(latency);
		
		_sendQueue.Add(packet);
	}

	public void Send (int targetPlayersMask, byte[] packet)
	{
		if(targetPlayersMask == 0)
			return;

		if(!Multiplayer.isConnected)
		{
			DebugUtils.LogWarning("Multiplayer network is not connected, cannot send packets!");
			return;
		}

		byte[] combinedPacket = new byte[packet.Length + 1];
		System.Array.Copy(packet, 0, combinedPacket, 1, packet.Length);
		// The mask is one byte, so only player indexes 0 to 7 can be targeted; higher bits are
		// dropped.
		combinedPacket[0] = (byte)targetPlayersMask;

		if (Debug.isDebugBuild && _backend != null && _backend.debugSimulatedLatency > .0f)
		{
			StartCoroutine(LaggedSendRoutine(combinedPacket));
		}
		else
		{
			_sendQueue.Add(combinedPacket);
		}
	}

	void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info)
	{
		if (stream.isReading)
		{
			int receivedPacketCount = 0;

			stream.Serialize(ref receivedPacketCount);
			
			for (int i = 0; i < receivedPacketCount; i++)
			{
				int packetLength = 0;
				
				stream.Serialize(ref packetLength);
				
				if (packetLength > 0)
				{
					// The first char is the mask, so the payload is one byte shorter than the
					// written length.
					char targetPlayersMask = '\0';
					stream.Serialize(ref targetPlayersMask);

					byte[] packet = new byte [packetLength - 1];

					for (int j = 0; j < packetLength - 1; j++)
					{
						char packetByte = '\0';
						
						stream.Serialize(ref packetByte);
						
						packet [j] = (byte)packetByte;
					}
					
					if (_backend != null)
					{
						// Simulated loss applies only to unreliable channels in debug builds.
						bool packetLost =
							Debug.isDebugBuild &&
								Random.Range(0.0f, 1.0f) < _backend.debugSimulatedPacketLoss &&
								networkView.stateSynchronization == NetworkStateSynchronization.Unreliable;
						
						if (!packetLost)
						{
							// Mask 5 (binary 101) reaches players 0 and 2.
							if ((targetPlayersMask & (1 << Multiplayer.player.playerIndex)) != 0)
							{
								_backend.OnPacketReceived(info.sender, packet, networkView.stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed);
							}

							if (Network.isServer)
							{
								int remainingMask = targetPlayersMask;
								MultiplayerPlayer sender = _backend.GetMultiplayerPlayer(info.sender.guid);

								if(sender != null)
								{
									// Clears the sender's bit so the packet is not echoed back:
									// mask 7 from player 1 becomes 5.
									remainingMask &= 0xFF ^ (1 << sender.playerIndex);
									_backend.Send(remainingMask, packet, networkView.stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed);
								}
							}
						}
					}
				}
			}
		}
		else
		{
			// The count lets the reader know how many packets follow; the queue is cleared
			// afterwards so each packet is written once.
			int queuedPacketCount = _sendQueue.Count;
			
			stream.Serialize(ref queuedPacketCount);
			
			foreach (byte[] packet in _sendQueue)
			{
				int packetLength = 0;
				
				packetLength = packet.Length;
				
				if (packetLength == 0)
				{
					DebugUtils.LogWarning("Sending empty packet!");
				}
				
				stream.Serialize(ref packetLength);
				
				for (int i = 0; i < packetLength; i++)
				{
					char packetByte = (char)packet [i];
					
					stream.Serialize(ref packetByte);
				}
			}
			
			_sendQueue.Clear();
		}	
	}
	
	void OnDisconnectedFromServer (NetworkDisconnection info)
	{
		// Destroying the object also unregisters the channel through OnDestroy.
		Destroy(gameObject);
	}
}
