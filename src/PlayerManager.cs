/*
 * Keeps one PlayerInfo record for every participant, whether a local player, a bot or a remote
 * network player, in a single list, with local players and bots also held in an array by slot
 * index. Start builds the local records first and then, when online, the remote ones, and
 * registers each with ScoreController. SpawnLocalPlayers gets a spawn point for each local record
 * and creates its object. Offline the object is linked at once; online it is linked through the
 * OnPlayerSpawned RPC, and _spawningPlayer marks which record is being spawned. Join and leave
 * callbacks keep the list current and show HUD messages, and DestroyPlayerObjects removes the
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerManager : SingletonBehaviour<PlayerManager>
{
	public static string chosenPlayerName = "Player name";//The name chosen by player in the menu.

    [SerializeField] private GameObject _playerPrefab;

    /// <summary>
    /// Every record, including the local ones also held in _localPlayerInfo.
    /// </summary>
    private List<PlayerInfo> _connectedPlayers;
    /// <summary>
    /// Local players first, then bots, indexed by local slot.
    /// </summary>
    private PlayerInfo[] _localPlayerInfo;
    private MultiplayerView _multiplayerView;
    private PlayerInfo _spawningPlayer; //The local player or bot whose object NetworkInstantiate is making

    /// <summary>
    /// Returns null when the array has not been built, the index is past its end, or that slot has
    /// no spawned object yet.
    /// </summary>
    public Player GetLocalPlayer(int index)
    {
        if (_localPlayerInfo != null && index < _localPlayerInfo.Length && _localPlayerInfo[index].playerObject != null)
        {
            return _localPlayerInfo[index].playerObject.GetComponent<Player>();
        }
        return null;
    }

    public PlayerInfo GetLocalPlayerInfo(int index)
    {
        if (_localPlayerInfo != null && index < _localPlayerInfo.Length)
        {
            return _localPlayerInfo[index];
        }
        return null;
    }

    public override void Awake()
    {
        base.Awake();

        // Only the singleton instance sets up its fields, and Start relies on _connectedPlayers
        // existing.
        if (this == instance)
        {
            _multiplayerView = GetComponent<MultiplayerView>();
            _connectedPlayers = new List<PlayerInfo>();
        }

        DebugUtils.SuppressWarning(_multiplayerView);
    }

	// Use this for initialization
	void Start ()
    {
        CreateLocalPlayersInfo();
        CreateRemotePlayersInfo();
	}

    public void SpawnLocalPlayers()
    {
        DebugUtils.Log("Spawning ", _localPlayerInfo.Length, " players");

        for (int i = 0; i < _localPlayerInfo.Length; i++)
        {
            SpawnPlayer(_localPlayerInfo[i]);
        }
    }

    /// <summary>
    /// All local records share the own multiplayer player. Slots at or above the local player count
    /// become bots: with 2 players and 2 bots, slots 0 and 1 are local and slots 2 and 3 are bots.
    /// </summary>
    private PlayerInfo CreateLocalPlayerInfo(int playerIndex)
    {
        PlayerInfo newPlayerInfo = new PlayerInfo();

        newPlayerInfo.multiplayerPlayer = Multiplayer.player;
        newPlayerInfo.playerObject = null;
        newPlayerInfo.isLocal = true;
        newPlayerInfo.localPlayerIndex = playerIndex;

        if (playerIndex >= GameSession.instance.numLocalPlayers)
        {
            newPlayerInfo.isLocal = false; //Make it a bot
        }

        return newPlayerInfo;
    }

    private void CreateLocalPlayersInfo()
    {
        _localPlayerInfo = new PlayerInfo[GameSession.instance.numLocalPlayers + GameSession.instance.numBots];

        for (int i = 0; i < GameSession.instance.numLocalPlayers + GameSession.instance.numBots; i++)
        {
            _localPlayerInfo[i] = CreateLocalPlayerInfo(i);
            _connectedPlayers.Add(_localPlayerInfo[i]);
            ScoreController.instance.PlayerJoined(_localPlayerInfo[i]);
        }

        DebugUtils.Log("Created local player info for ", _localPlayerInfo.Length, " players");
    }

    /// <summary>
    /// Runs only when not offline, and skips the own player and any player not in the Connected
    /// state.
    /// </summary>
    private void CreateRemotePlayersInfo()
    {
        if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
        {
            foreach (MultiplayerPlayer player in Multiplayer.players)
            {
                if (Multiplayer.player != player && player.state == MultiplayerPlayer.ConnectionState.Connected)
                {
                    PlayerInfo newPlayerInfo = new PlayerInfo();
                    newPlayerInfo.multiplayerPlayer = player;
                    newPlayerInfo.playerObject = null;
                    newPlayerInfo.isLocal = false;
                    newPlayerInfo.localPlayerIndex = 0; //Might want to use 0 for all remote players

                    _connectedPlayers.Add(newPlayerInfo);

                    ScoreController.instance.PlayerJoined(newPlayerInfo);
                }
            }
        }
    }

    private void SpawnPlayer(PlayerInfo player)
    {
        // The object is created in a callback once GameController supplies a spawn point.
        GameController.instance.RequestSpawnPoint(player,
            delegate(Vector3 spawnPosition, Quaternion spawnRotation)
            {
                GameObject newPlayerObject = null;

                if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
                {
                    // Set only for the duration of the network instantiate, so a GetPlayerInfo
                    // call made during it returns this record rather than the first record sharing
                    // the same multiplayer player. The online path does not set playerObject here;
                    // OnPlayerSpawned does.
                    _spawningPlayer = player;
                    newPlayerObject = Multiplayer.NetworkInstantiate(_playerPrefab, spawnPosition, spawnRotation);
                    _spawningPlayer = null;
                }
                else
                {
                    newPlayerObject = (Instantiate(_playerPrefab, spawnPosition, spawnRotation) as GameObject);
                    newPlayerObject.SendMessage("OnObjectSpawned", player, SendMessageOptions.DontRequireReceiver);
                    player.playerObject = newPlayerObject;

                    //If the player is spawned for remote player (bot), enable the Bot component
                    if (!player.isLocal)
                    {
                        // Bots use the same prefab and are driven by enabling its PlayerBot
                        // component when it has one.
                        PlayerBot bot = newPlayerObject.GetComponent<PlayerBot>();
                        if (bot != null)
                        {
                            bot.enabled = true;
                        }
                    }
                }
            }
        );
    }

    [RPC]
    private void OnPlayerSpawned(MultiplayerPlayer player, int viewId)
    {
        // Links the spawned object to its record only when both the view and the record are found.
        MultiplayerView playerView = MultiplayerView.Find(viewId);
        PlayerInfo playerInfo = GetPlayerInfo(player);
        if (playerView != null && playerInfo != null)
        {
            playerInfo.playerObject = playerView.gameObject;
            playerView.gameObject.SendMessage("OnObjectSpawned", playerInfo, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void SendGameStateToClient(MultiplayerPlayer player)
    {
    }

    [RPC]
    private void OnReceiveGameStateRequest(MultiplayerPlayer sender)
    {
        // Logs the sender and the current game state, then hands the sender to
        // SendGameStateToClient.
        DebugUtils.Log("Received game state request from ", sender.name, " and replying with ", GameController.instance.stateMachine.state);
        SendGameStateToClient(sender);
    }

    private void OnMultiplayerPlayerJoined(MultiplayerPlayer mpPlayer)
    {
        // The own player is skipped because its records are created in Start.
        if (mpPlayer != Multiplayer.player)
        {
            PlayerInfo playerInfo = new PlayerInfo();
            playerInfo.isLocal = false;
            playerInfo.multiplayerPlayer = mpPlayer;

            _connectedPlayers.Add(playerInfo);

            ScoreController.instance.PlayerJoined(playerInfo);

            //Show the "Player joined" message if local players are already connected 
            if (Multiplayer.player.isConnected)
            {
                foreach (HUD playerHUD in CameraController.instance.playerHUDs)
				    playerHUD.ShowGenericMessage(mpPlayer.name + " joined the match");
            }
        }
    }

    private void OnMultiplayerPlayerLeft(MultiplayerPlayer player)
    {
        PlayerInfo playerInfo = GetPlayerInfo(player);

        // Unknown players are ignored; GetPlayerInfo has already logged a warning for them.
        if (playerInfo != null)
        {
            _connectedPlayers.Remove(playerInfo);
            ScoreController.instance.PlayerLeft(playerInfo);

            foreach(HUD playerHUD in CameraController.instance.playerHUDs)
                playerHUD.ShowGenericMessage(player.name + " left the match");
        }
    }

    public PlayerInfo GetPlayerInfo(MultiplayerPlayer player)
    {
        //Local players and bots share one multiplayer player: the one being spawned is meant
        if (_spawningPlayer != null && _spawningPlayer.multiplayerPlayer == player)
        {
            return _spawningPlayer;
        }

        foreach (PlayerInfo info in _connectedPlayers)
        {
            if(info.multiplayerPlayer == player)
            {
                return info;
            }
        }

        // Returns null after logging when no record matches.
        DebugUtils.LogWarning("Could not find player info for ", player.name);

        return null;
    }

    //Get all the player game objects in the scene.
    public List<GameObject> GetPlayerObjects()
    {
        List<GameObject> playerObjects = new List<GameObject>();
        // Returns an empty list before Awake has built the records, and skips records without a
        // spawned object.
        if (_connectedPlayers != null)
        {
            foreach (PlayerInfo info in _connectedPlayers)
            {
                if (info.playerObject != null)
                {
                    playerObjects.Add(info.playerObject);
                }
            }
        }
        return playerObjects;
    }
    
    public List<Player> GetLocalPlayers()
    {
        List<Player> localPlayers = new List<Player>();
        if (_localPlayerInfo != null)
        {
            foreach (PlayerInfo info in _localPlayerInfo)
            {
                // Includes bots, and expects every local slot to have a spawned object, since
                // playerObject is used without a null check.
                localPlayers.Add(info.playerObject.GetComponent<Player>());
            }
        }

        return localPlayers;
    }


    /// <summary>
    /// Returns a new list, so changes by the caller do not affect the manager's list; local records
    /// are included.
    /// </summary>
    List<PlayerInfo> GetConnectedNetworkPlayers()
    {
        List<PlayerInfo> connectedNetworkPlayers = new List<PlayerInfo>();
        foreach (PlayerInfo info in _connectedPlayers)
        {
            connectedNetworkPlayers.Add(info);
        }
        return connectedNetworkPlayers;
    }

    public List<PlayerInfo> GetAllPlayerInfos()
    {
        // Returns the live list, so changes made by a caller change the manager's own records.
        return _connectedPlayers;
    }

    public void DestroyPlayerObjects()
    {
        foreach (PlayerInfo info in _localPlayerInfo)
        {
            if (info.playerObject != null)
            {
                //We can't destroy a network player if we are not connected
                if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
                {
                    Multiplayer.NetworkDestroy(info.playerObject);
                    info.playerObject = null;
                }
                else
                {
                    Object.Destroy(info.playerObject);
                }
            }
        }

        // Local records are also in this list, so this loop clears the references left by the
        // offline branch as well as those of remote players.
        foreach (PlayerInfo info in _connectedPlayers)
        {
            info.playerObject = null;
        }
    }
}
