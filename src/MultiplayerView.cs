using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AddComponentMenu("Multiplayer/Multiplayer View")]
[ExecuteInEditMode]
public class MultiplayerView : MonoBehaviour
{
	public MonoBehaviour observed;

	public NetworkStateSynchronization stateSynchronization;

	// Relevancy
	public int scopeMask { get; set; }

	// Serialization
	public const int unallocatedID = -1;

    [SerializeField]
	private int _viewID = unallocatedID;
	public int viewID {
		get {
			return _viewID;
		}
		set {
			Debug.Log("Changing View ID on " + gameObject.name + "\t from " + _viewID + " to " + value);

			if (viewDictionary.ContainsKey(_viewID) && viewDictionary[_viewID] == this)
				viewDictionary.Remove(_viewID);

			_viewID = value;
			viewDictionary[_viewID] = this;
		}
	}
	//Debug only
	public int __debugCurrentOwnerPlayerIndex = -1;

    public bool isMine 
    {
        get
        {
            return Multiplayer.connectionState == Multiplayer.ConnectionState.Offline || owner == Multiplayer.player;
        }
    }
	
    public MultiplayerPlayer owner
    {
        get;
        set;
    }
	
    private float _lastSerializeTime = 0.0f;

	#region Cache
	// Cache the methods to invoke via RPC to reduce reflection. Only computer the first RPC call.
	private MethodInfo[] _rpcMethodCache = null;

	private int _lastScopeMaskUsed = 0;
	private byte[] _lastReliablePacketSent = null;

	private static Dictionary<int,MultiplayerView> _viewDictionary = null;

	/// <summary>
	/// Cache what observed we use OnSerializeMultiplayerView on during serialization to not use reflection every frame.
	/// </summary>
	private MonoBehaviour _cachedObserved = null;
	/// <summary>
	/// Cache the function details to use during serialization.
	/// </summary>
	private MethodInfo _cachedMethodInfo = null;
	// Cache the buffer we will use for serialization. We can reuse the buffer by clearing it and adding new data at serialization.
	private MultiplayerBuffer _serializeBuffer = null;

	private byte _currentFrame = 0;
	private bool _receivedFrameYet = false;
	#endregion

	private static Dictionary<int, MultiplayerView> viewDictionary
	{
		get
		{
			if (_viewDictionary == null)
			{
				_viewDictionary = new Dictionary<int, MultiplayerView>();
			}

			return _viewDictionary;
		}
	}

    public static MultiplayerView Find(int viewID)
    {
        if (viewDictionary.ContainsKey(viewID) && viewDictionary[viewID] != null)
        {
            return viewDictionary[viewID];
        }
        else
        {
            DebugUtils.Log("Contents of view dictionary:");
            foreach (int id in viewDictionary.Keys)
            {
                DebugUtils.Log(id + " : " + viewDictionary[id].gameObject.name);
            }
            return null;
        }
    }

	void Awake()
	{
        scopeMask = 65535;
		owner = Multiplayer.hostPlayer;
	}

	void Start()
	{
        _lastSerializeTime = Time.time;
    }

	void OnEnable()
	{
		if (!viewDictionary.ContainsKey(_viewID) || viewDictionary[_viewID] == null)
			viewDictionary[_viewID] = this;
	}

	void OnDisable()
	{
		if (viewDictionary.ContainsKey(_viewID) && viewDictionary[_viewID] == this)
			viewDictionary.Remove(_viewID);
	}
	
	void Update()
	{
        if (Time.time - _lastSerializeTime > (1.0f / Network.sendRate))
        {
            this.PerformSerialize();
            _lastSerializeTime = Time.time;
        }



		if (this.owner != null)
			__debugCurrentOwnerPlayerIndex = this.owner.playerIndex;
    }

	private int CreateTargetPlayersMask(List<MultiplayerPlayer> targetPlayers)
	{
		int mask = 0;
		foreach (MultiplayerPlayer player in targetPlayers)
		{
			mask = mask | (1 << player.playerIndex);
		}    
		
		return mask;
	}

	/// <summary>
	/// Populate bit mask of players in lobby, except yourself pack.
	/// </summary>
	/// <returns></returns>
	private int GetOtherPlayersMask()
	{
		int mask = 0;
		
		foreach (MultiplayerPlayer player in Multiplayer.players)
		{
			if (player != Multiplayer.player && player.isConnected)
			{
                mask = mask | (1 << player.playerIndex);
			}
		}
		
		return mask;
	}

	/// <summary>
	/// Populate bit mask of all connected players in lobby, including yourself.
	/// </summary>
	/// <returns></returns>
	private int GetAllPlayersMask()
	{
		int mask = 0;
		
		foreach (MultiplayerPlayer player in Multiplayer.players)
		{
			if (player.isConnected)
				mask = mask | (1 << player.playerIndex);
		}
		
		return mask;
	}

	/// <summary>
	/// Wrapper to send buffer through backend system. Handles extra game logic as well.
	/// </summary>
	/// <param name='targetPlayerMask'>
	/// A mask of players which should receive the packet. This will also be masked with ScopeMask.
	/// </param>
    /// <param name='buffer'>
    /// The buffer data being sent.
    /// </param>
    private void SendPacket(int targetPlayerMask, MultiplayerBuffer buffer)
    {

		if ( Multiplayer.backend != null)
		{
			byte[] bufferData = buffer.data;

			
			//If this view is State Changed sent Reliably, and resend the packet if it is just a state request.
            //Scoping may also require a resned   
            if (this.stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed)
            {
                bool isPacketRedundant = true;

                //Check to see if this is a re-scope with a wider scope than last time.
                if (_lastScopeMaskUsed != (targetPlayerMask & this.scopeMask)) isPacketRedundant = false;

                //Check sizes of packets.
                if (_lastReliablePacketSent == null || _lastReliablePacketSent.Length != bufferData.Length) isPacketRedundant = false;
                else
                {
                    for (int i = 0; i < bufferData.Length; i++)
                    {
                        if (bufferData[i] != _lastReliablePacketSent[i])
                        {
                            isPacketRedundant = false;
                            break;
                        }
                    }
                }

                if (!isPacketRedundant)
                {
                    Multiplayer.backend.Send(targetPlayerMask & this.scopeMask, bufferData, true);
                    _lastReliablePacketSent = bufferData;
                    _lastScopeMaskUsed = targetPlayerMask & this.scopeMask;
                }
            }
            else
            {
                Multiplayer.backend.Send(targetPlayerMask & this.scopeMask, bufferData, false);

            }
		}

	}

	/// <summary>
	/// Sends a MultiplayerBuffer to be handled by OnMultiplayerSerializeView of
	/// any attached Components with a Multiplayer View.
	/// </summary>
	private void PerformSerialize() 
	{
        if (Multiplayer.isConnected &&
            isMine && // Is mine
            this.observed != null && // Have an observed object to serialize
            this.stateSynchronization != NetworkStateSynchronization.Off && //View state is turned off
            this.owner.state == MultiplayerPlayer.ConnectionState.Connected) // Owner is connect and allowed to send data
        {
            // Only use reflection if we haven't already established a function to use during serialization.
            if (_cachedObserved != this.observed)
            {
                _cachedObserved = this.observed;
                _cachedMethodInfo = null;

                System.Type t = observed.GetType();
                MethodInfo mi = t.GetMethod("OnSerializeMultiplayerView",
                    BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic);

                if (mi != null)
                {
                    ParameterInfo[] paramaters = mi.GetParameters();
                    if (paramaters.Length == 1 && paramaters[0].ParameterType == typeof(MultiplayerBuffer))
                    {
                        _cachedMethodInfo = mi;
                    }
                }
            }


            // Attempt Serialization on cached or new viewMethod
            if (_cachedMethodInfo != null)
            {
                //Clear Buffer or create new
                if (_serializeBuffer == null)
                {
                    _serializeBuffer = new MultiplayerBuffer();
                }
                else
                {
                    _serializeBuffer.Clear();
                }

                bool isRPC = false;
                _serializeBuffer.Serialize(ref _viewID); //Allows ownership transfers
                _serializeBuffer.Serialize(ref isRPC);

                if (this.stateSynchronization == NetworkStateSynchronization.Unreliable)
                {
                    _serializeBuffer.Serialize(ref _currentFrame);
                    _currentFrame++;
                }

                _cachedMethodInfo.Invoke(observed, new object[] { _serializeBuffer });

                this.SendPacket(GetOtherPlayersMask(), _serializeBuffer);
            }
        }
	}

	/// <summary>
	/// Find all methods a gameObject that have the RPC attribute
	/// </summary>
	/// <returns>
	/// Array of MethodInfo for each callable RPC method
	/// </returns>
	/// <param name='observedGameObject'>
	/// Observed game object.
	/// </param>
	private MethodInfo[] GetRPCMethods(GameObject observedGameObject)
	{
		if (_rpcMethodCache != null)
			return _rpcMethodCache;

		List<MethodInfo> rpcMethods = new List<MethodInfo>();

		//First pass, find all methods with [RPC] attribute and add to _rpcMethodCache
		MonoBehaviour[] behaviours = observedGameObject.GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour behaviour in behaviours)
		{
			System.Type t = behaviour.GetType();

            BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo[] methods = t.GetMethods(flag);
			foreach (MethodInfo m in methods)
			{
				object[] attributes = m.GetCustomAttributes(typeof(RPC), true);
				if (attributes.Length > 0)
				{
					rpcMethods.Add(m);
				}
			}		
		}

		_rpcMethodCache = rpcMethods.ToArray();
		return _rpcMethodCache;
	}

	/// <summary>
	/// Gets the RPC method info, based off of parameter list type match.
	/// </summary>
	/// <returns>
	/// The index of the valid method with the matching signature, or 0 if no valid index found.
	/// </returns>
	/// <param name='methodName'>
	/// Method name.
	/// </param>
	/// <param name='arguments'>
	/// Arguments.
	/// </param>
	/// <param name='methodInfo'>
	/// Method info.
	/// </param>
	private short GetRPCMethodInfo(string methodName, object[] arguments, out MethodInfo methodInfo) 
	{
		MethodInfo[] rpcMethods = GetRPCMethods(observed.gameObject);
		for (short i = 0; i < rpcMethods.Length; i++)
		{
			if (rpcMethods[i].Name == methodName) 
			{
				ParameterInfo[] parameters = rpcMethods[i].GetParameters();
				if (arguments.Length == parameters.Length) 
				{
					bool isMatchingArgumentType = true;
					for (int j = 0; j < arguments.Length; j++) 
					{
						//First, check the params for nulls.
						if (arguments[j] == null)
						{
							DebugUtils.LogError("Parameter " + j + " was null");
							isMatchingArgumentType = false;
							break;
						}
						else if (arguments[j].GetType().Equals(parameters[j].ParameterType) == false) 
						{
							isMatchingArgumentType = false;
							break;
						}
					}

					if (isMatchingArgumentType) 
					{
						methodInfo = rpcMethods[i];
						return i;
					}
				}
			}
		}
		methodInfo = null;
		return 0;
	}

    /// <summary>
    /// RPC the specified methodName and rpcMode.
    /// </summary>
    public void RPC(string methodName, MultiplayerPlayer targetPlayer, params object[] arguments)
    {
        RPC(methodName, 1 << targetPlayer.playerIndex, arguments);
    }

	/// <summary>
	/// RPC the specified methodName and rpcMode.
	/// </summary>
	public void RPC(string methodName, RPCMode rpcMode, params object[] arguments)
	{
		if ( rpcMode == RPCMode.Server)
		{
			RPC(methodName, 1 << Multiplayer.hostPlayer.playerIndex, arguments);
		}
		else if ( rpcMode == RPCMode.Others)
		{
			RPC(methodName, GetOtherPlayersMask(), arguments);
		}
		else if ( rpcMode == RPCMode.All)
		{
			RPC(methodName, GetAllPlayersMask(), arguments);
        }
        else
        {
            DebugUtils.LogError("RPC mode " + rpcMode + " not supported!");
        }
	}

	void LocalRPC(string methodName, params object[] arguments)
	{
		MethodInfo methodInfo;
		this.GetRPCMethodInfo(methodName, arguments, out methodInfo);
		if (methodInfo != null) 
		{
			methodInfo.Invoke(observed, arguments);
		}
		else 
		{
			Debug.LogError("RPC Error: " + methodName + " does not have RPC attribute");
		}
	}

	void RPC(string methodName, int targetPlayersMask, params object[] arguments)
	{
		MethodInfo methodInfo;
		short methodIndex = this.GetRPCMethodInfo(methodName, arguments, out methodInfo);
		if (methodInfo != null) 
		{
			MultiplayerBuffer buffer = new MultiplayerBuffer();

			bool isRPC = true;
			buffer.Serialize(ref _viewID);
			buffer.Serialize(ref isRPC);
			buffer.Serialize(ref methodIndex);

			foreach (var arg in arguments) 
			{
				if (arg is bool) 
				{
					bool val = (bool)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is char) 
				{
					char val = (char)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is int) 
				{
					int val = (int)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is short) 
				{
					short val = (short)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is float) 
				{
					float val = (float)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is Quaternion) 
				{
					Quaternion val = (Quaternion)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is Vector3) 
				{
					Vector3 val = (Vector3)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is MultiplayerPlayer) 
				{
					MultiplayerPlayer val = (MultiplayerPlayer)arg;
					buffer.Serialize(ref val);
				}
				else if (arg is string) 
				{
					string val = (string)arg;
					buffer.Serialize(ref val);
				}
                else if (arg is MultiplayerBuffer)
                {
                    MultiplayerBuffer val = (MultiplayerBuffer)arg;
                    buffer.Serialize(ref val);
                }
				else 
				{
					Debug.LogError("RPC Error: " + methodName + " cannot serialize type " + arg.GetType().Name);
					return;
				}
			}

			if (Multiplayer.backend != null)
			{
				Multiplayer.backend.Send(targetPlayersMask & this.scopeMask, buffer.data, true);
			}
			
            if ((targetPlayersMask & (1 << Multiplayer.player.playerIndex)) != 0) // If its to me, apply locally
			{
                foreach (var v in observed.gameObject.GetComponents(methodInfo.DeclaringType))
                {
				    methodInfo.Invoke(v, arguments);
                }
			}
		}
		else 
		{
			Debug.LogError("RPC Error: " + methodName + " does not have RPC attribute");
		}
	}

	/// <summary>
	/// Invoke an RPC method based off what is stored in the buffer. See OnPacketReceived.
	/// </summary>
	/// <param name='buffer'>
	/// Buffer containing RPC data.
	/// </param>
	private void ProcessReceivedRPC(MultiplayerBuffer buffer)
	{
		short rpcMethodIndex = 0;
		buffer.Serialize(ref rpcMethodIndex);

        MethodInfo[] rpcMethods = GetRPCMethods(observed.gameObject);
		if (rpcMethodIndex >= 0 && rpcMethodIndex < rpcMethods.Length) 
		{
			MethodInfo method = rpcMethods[rpcMethodIndex];
			ParameterInfo[] parameters = method.GetParameters();

			List<object> arguments = new List<object>();
			foreach (var param in parameters) 
			{
				if (param.ParameterType == typeof(int)) 
				{
					int arg = 0;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(bool)) 
				{
					bool arg = false;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(char)) 
				{
					char arg = (char)0;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(short)) 
				{
					short arg = 0;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(float)) 
				{
					float arg = 0;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(Quaternion)) 
				{
					Quaternion arg = Quaternion.identity;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(Vector3)) 
				{
					Vector3 arg = Vector3.zero;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(MultiplayerPlayer)) 
				{
					MultiplayerPlayer arg = null;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(string)) 
				{
					string arg = null; //Disables warning
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else if (param.ParameterType == typeof(MultiplayerBuffer)) 
				{
					MultiplayerBuffer arg = null;
					buffer.Serialize(ref arg);
					arguments.Add(arg);
				}
				else 
				{
					DebugUtils.LogError("RPC Error: Parameter type " + param.ParameterType + " unsupported");
					return;
				}
			}

            foreach (var obs in observed.gameObject.GetComponents(method.DeclaringType))
            {
                method.Invoke(obs, arguments.ToArray());
            }	
		}
		else 
		{
			DebugUtils.LogError("RPC Error: Method index " + rpcMethodIndex + " out of range");
		}
		
	}

	/// <summary>
	/// Handle incoming packets to this view. Determines if its an RPC packet, or a state update packet.
	/// </summary>
	/// <param name='buffer'>
	/// MultiplayerBuffer which contains the packet data.
	/// </param>
	public void OnPacketReceived(MultiplayerBuffer buffer)
	{
		bool isRPC = false;
		buffer.Serialize(ref isRPC);
		
		if (isRPC) 
		{
			ProcessReceivedRPC(buffer);
			return;
		}

        if (this.stateSynchronization == NetworkStateSynchronization.Unreliable)
        {
            byte frame = 0;
            buffer.Serialize(ref frame);

            if (_receivedFrameYet == false){

                _receivedFrameYet = true;//Just chop off the first frame. 

            }
            else
            {
                int deltaFrame = (sbyte)(frame - _currentFrame); // the frame byte wraps round
                if (deltaFrame <= 0 && deltaFrame > -128)
                {
                    DebugUtils.LogWarning("Out of order frame: " + _currentFrame + " -> " + frame + " = " + deltaFrame);
                    return;//Don't visit observed, known as state eater bug in Unity
                }
            }
            _currentFrame = frame;
        }

		// Process State Update
		System.Type t = observed.GetType();
        MethodInfo mi = t.GetMethod("OnSerializeMultiplayerView",
            BindingFlags.Instance | BindingFlags.Public |
            BindingFlags.NonPublic);

		if (mi != null) 
		{
			ParameterInfo[] paramaters = mi.GetParameters();
			if (paramaters.Length == 1 && paramaters[0].ParameterType == typeof(MultiplayerBuffer)) 
			{
				mi.Invoke(observed, new object[] { buffer });
			}
		}
	}

	/// <summary>
	/// Sets whether this view is relevant to player. Controlled by ScopeNetworkObjects
	/// </summary>
	/// <param name='player'>
	/// Player to set dis-/relevancy on.
	/// </param>
	/// <param name='relevancy'>
	/// If set to <c>true</c> allow updates to this player.
	/// </param>
	public void SetScope(MultiplayerPlayer player, bool relevancy)
	{   
		DebugUtils.Log("Scope of " + gameObject.name + " for " + player.playerIndex + " set to " + relevancy);

		if (relevancy == true) //Set relevant
		{
			scopeMask = scopeMask | (1 << player.playerIndex);
		}
		else
		{
			scopeMask = scopeMask & ~(1 << player.playerIndex);
		}
	}
}
