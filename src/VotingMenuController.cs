/*
 * Drives the multiplayer map vote screen. While the menu is shown it listens to the
 * MultiplayerVotingSystem singleton: option changes update up to three map images and names, and
 * each cast vote records that player's map and rebuilds tick markers under the map's tick anchor.
 * Update polls the status text, the lock icons and, when not offline, the names and avatar
 * materials of four player slots. Hiding the menu destroys the ticks, drops the vote state and
 * detaches the handlers. A disconnect, chosen or caused by an error, leaves for the title screen
 * in game or the pause menu otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class VotingMenuController : MonoBehaviour
{
    [SerializeField]
    private GameObject _playerTickPrefab;
    [SerializeField]
    private GameObject _tickPrefab;

    [SerializeField]
    private Transform[] _tickTransformsOnMap;
    /// <summary>
    /// Maps each player index to the map index that player voted for; null while the menu is
    /// hidden.
    /// </summary>
    Dictionary<int, int> _playerToSelectedMap;
    /// <summary>
    /// Maps each player index to that player's tick object, created lazily in RefreshTicks.
    /// </summary>
    Dictionary<int, GameObject> _playerToTickObject;

    [SerializeField]
    MeshRenderer[] playerAvatars;

    [SerializeField]
    private SpriteText[] _playerNames;

    /// <summary>
    /// Horizontal spacing between ticks under one map, in the anchor's local units.
    /// </summary>
    [SerializeField]
    private int _tickSeparation = 60;

    [SerializeField]
    MenuManager _menuManager;

    [SerializeField]
    private SpriteText _status;

    [SerializeField]
    private MeshRenderer[] _mapImages;
    [SerializeField]
    private SpriteText[] _mapNames;

    [SerializeField]
    private MeshRenderer _leftLockIcon;
    [SerializeField]
    private MeshRenderer _rightLockIcon;


    [SerializeField]
    private Shader _defaultAvatarShader;

    [SerializeField]
    private Shader _customAvatarShader;

    [SerializeField]
    private Texture2D _defaultAvatarTexture;

    /// <summary>
    /// Gives each avatar its own material copy, so the per-player textures, shaders and colours set
    /// in Update do not spread to other renderers sharing the asset.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < playerAvatars.Length; ++i)
        {
            playerAvatars[i].sharedMaterial = new Material(playerAvatars[i].sharedMaterial);
        }
    }

    /// <summary>
    /// One tick anchor per map; this count sizes the per-map lists in RefreshTicks.
    /// </summary>
    int numberOfMaps
    {
        get
        {
            return _tickTransformsOnMap.Length;
        }
    }

    private void OnMenuShown()
    {
        DebugUtils.Log("OnMenuShown");

        // Fresh dictionaries on each show, so no ticks or votes carry over from a previous round.
        _playerToTickObject = new Dictionary<int, GameObject>();
        _playerToSelectedMap = new Dictionary<int, int>();

        // Images stay hidden until the voting options below turn on the ones in use.
        for (int i = 0; i < 3 && i < _mapImages.Length; i++)
        {
            _mapImages[i].renderer.enabled = false;
        }

        SingletonBehaviour<MultiplayerVotingSystem>.instance.onVoteCasted += OnMultiplayerVoteCast;
        SingletonBehaviour<MultiplayerVotingSystem>.instance.onVotingResults += OnMultiplayerVoteResults;

        SingletonBehaviour<MultiplayerVotingSystem>.instance.onVotingOptionsSet += OnMultiplayerVotingOptionsSet;
        OnMultiplayerVotingOptionsSet(SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotingOptions());

        // Important to do this after we set the voting options, or text will be out of sync.
        Dictionary<int, int> votes = SingletonBehaviour<MultiplayerVotingSystem>.instance.GetVotes();
        foreach (int playerIndex in votes.Keys)
        {
            // Votes cast before the menu opened are copied in so the ticks reflect them
            // immediately.
            _playerToSelectedMap[playerIndex] = votes[playerIndex];
        }
        RefreshTicks();
    }

    /// <summary>
    /// Fills the fixed three map slots. With two options, slots 0 and 1 show their map's image and
    /// name from LevelMetadata and slot 2 is hidden. _mapImages and _mapNames need at least three
    /// entries each.
    /// </summary>
    void OnMultiplayerVotingOptionsSet(List<int> votingOptions)
    {
        for (int i = 0; i < 3; ++i)
        {
            if (i < votingOptions.Count)
            {
                _mapImages[i].renderer.enabled = true;
                _mapImages[i].material = ScriptableObjectSingleton<LevelMetadata>.instance.multiplayerMaps[votingOptions[i]].mapImage;
                _mapNames[i].Text = ScriptableObjectSingleton<LevelMetadata>.instance.multiplayerMaps[votingOptions[i]].displayName;
                _mapNames[i].renderer.enabled = true;
            }
            else
            {
                _mapImages[i].renderer.enabled = false;
                _mapNames[i].renderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Does nothing for a null texture; unlike Update it goes through material, not sharedMaterial.
    /// </summary>
    void SetAvatar(int playerIndex, Texture2D texture)
    {
        if (texture != null)
        {
            playerAvatars[playerIndex].material.mainTexture = texture;
         
        }
    }

    void OnMenuHidden()
    {
        DebugUtils.Log("Voting menu hidden");
        // Null when the menu is hidden without having been shown first.
        if (_playerToTickObject != null)
        {
            foreach (GameObject gameObject in _playerToTickObject.Values)
            {
                Destroy(gameObject);
            }
        }

        // With the dictionaries cleared, MapSelectedBy ignores any vote that still arrives.
        _playerToTickObject = null;
        _playerToSelectedMap = null;

        SingletonBehaviour<MultiplayerVotingSystem>.instance.onVoteCasted -= OnMultiplayerVoteCast;
        SingletonBehaviour<MultiplayerVotingSystem>.instance.onVotingResults -= OnMultiplayerVoteResults;
        SingletonBehaviour<MultiplayerVotingSystem>.instance.onVotingOptionsSet -= OnMultiplayerVotingOptionsSet;
    }

    void MapSelectedBy(int playerIndex, int mapIndex)
    {
        if (_playerToSelectedMap != null)
        {
            _playerToSelectedMap[playerIndex] = mapIndex;
            RefreshTicks();
        }
    }

    /// <summary>
    /// Rebuilds tick placement from _playerToSelectedMap. Players are grouped per map, with the
    /// local player moved to the front so it always sits at offset zero. Each vote value must be
    /// below numberOfMaps to index the lists.
    /// </summary>
    void RefreshTicks()
    {
        List<int>[] mapIndexToPlayerList = new List<int>[numberOfMaps];
        for (int i = 0; i < numberOfMaps; i++)
        {
            mapIndexToPlayerList[i] = new List<int>();
        }

        foreach (int playerIndex in _playerToSelectedMap.Keys)
        {
            int mapIndex = _playerToSelectedMap[playerIndex];

            // Add the local player to the front of the list
            if (playerIndex == Multiplayer.player.playerIndex)
            {
                mapIndexToPlayerList[mapIndex].Insert(0, playerIndex);
            }
            else
            {
                mapIndexToPlayerList[mapIndex].Add(playerIndex);
            }
        }

        for (int mapIndex = 0; mapIndex < numberOfMaps; mapIndex++)
        {
            for (int playerPosition = 0; playerPosition < mapIndexToPlayerList[mapIndex].Count; playerPosition++)
            {
                int playerIndex = mapIndexToPlayerList[mapIndex][playerPosition];
                if (!_playerToTickObject.ContainsKey(playerIndex))
                {
                    GameObject prefab = (playerIndex == Multiplayer.player.playerIndex) ? _playerTickPrefab : _tickPrefab;
                    // Ticks are created on first placement only and reused afterwards; the local
                    // player gets the distinct prefab.
                    _playerToTickObject[playerIndex] = Instantiate(prefab) as GameObject;
                }
                DebugUtils.Log(playerIndex, " placed under ", mapIndex);
                _playerToTickObject[playerIndex].transform.parent = _tickTransformsOnMap[mapIndex];
                // Position in the group sets the offset: with the default separation of 60, the
                // third player under a map sits 120 units right of the anchor.
                _playerToTickObject[playerIndex].transform.localPosition = Vector3.right * _tickSeparation * playerPosition;
                // Reset after reparenting so the tick keeps unit scale under the anchor.
                _playerToTickObject[playerIndex].transform.localScale = Vector3.one;
            }
        }

        // Delete old ticks. 
        List<int> playersToRemove = new List<int>();
        // Ticks of players with no recorded vote are removed; the keys are collected first because
        // the dictionary cannot be changed while it is being enumerated.
        foreach (int playerIndex in _playerToTickObject.Keys)
        {
            if (!_playerToSelectedMap.ContainsKey(playerIndex))
            {
                playersToRemove.Add(playerIndex);
            }
        }

        foreach (int playerIndex in playersToRemove)
        {
            Destroy(_playerToTickObject[playerIndex]);
            _playerToTickObject.Remove(playerIndex);
        }
    }

    /// <summary>
    /// Votes for maps 0 and 2 go through only when anyClientsUnlockedGame is true; map 1 can always
    /// be voted for.
    /// </summary>
    void Map0Selected()
    {
        if (SingletonBehaviour<GameSession>.instance.anyClientsUnlockedGame)
        {
            SingletonBehaviour<MultiplayerVotingSystem>.instance.CastVote(0);
        }
    }

    void Map1Selected()
    {
        SingletonBehaviour<MultiplayerVotingSystem>.instance.CastVote(1);
    }

    void Map2Selected()
    {
        if (SingletonBehaviour<GameSession>.instance.anyClientsUnlockedGame)
        {
            SingletonBehaviour<MultiplayerVotingSystem>.instance.CastVote(2);
        }
    }

    void OnMultiplayerVoteCast(int playerIndex, int voteValue)
    {
        MapSelectedBy(playerIndex, voteValue);
    }
    void OnMultiplayerVoteResults(int result)
    {
    }

    void Update()
    {
 
        _status.Text = SingletonBehaviour<MultiplayerVotingSystem>.instance.GetStatusString();

        // Both lock icons show while anyClientsUnlockedGame is false.
        bool allClientsHaveLevel = SingletonBehaviour<GameSession>.instance.anyClientsUnlockedGame;
        _leftLockIcon.enabled = !allClientsHaveLevel;
        _rightLockIcon.enabled = !allClientsHaveLevel;

        if (SingletonBehaviour<GameSession>.instance.connectivity != GameSession.Connectivity.Offline)
        {
            // Slots 0 to 3 are refreshed every frame, so playerAvatars and _playerNames need four
            // entries each.
            for (int playerIndex = 0; playerIndex < 4; ++playerIndex)
            {
                MultiplayerPlayer player = Multiplayer.GetPlayerFromIndex(playerIndex);
                if (player != null)
                {
                    playerAvatars[playerIndex].gameObject.SetActive(true);

                    if (player.state == MultiplayerPlayer.ConnectionState.Connecting)
                    {
                        _playerNames[playerIndex].Text = "Connecting..";
                    }
                    else
                    {
                        _playerNames[playerIndex].Text = player.name;
                    }


                    Material mat = playerAvatars[playerIndex].sharedMaterial;
                    // A profile picture uses the custom shader with a mid-grey tint; otherwise the
                    // default texture is coloured with the player's three multiplayer colours.
                    if (player.profilePicture != null)
                    {
                        mat.mainTexture = player.profilePicture;
                        mat.shader = _customAvatarShader;
                        mat.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                    else
                    {
                        mat.mainTexture = _defaultAvatarTexture;
                        mat.shader = _defaultAvatarShader;
                        LevelMetadata.PlayerColours playerColour = SingletonBehaviour<GameSession>.instance.GetMultiplayerColours(player);
                        mat.SetColor("_Color", playerColour.primaryColour);
                        mat.SetColor("_SecondaryColor", playerColour.secondaryColour);
                        mat.SetColor("_IllumColor", playerColour.illuminationColour);
                    }
                }
                else
                {
                    // Empty slots are blanked and their avatar hidden.
                    _playerNames[playerIndex].Text = string.Empty;
                    playerAvatars[playerIndex].gameObject.SetActive(false);
                }
            }
        }
    }

    void DisconnectPressed()
    {
        // The disconnect runs only in the OK callback of the confirmation dialog.
        this._menuManager.dialogController.ShowDialog("UI_MULTIPLAYER_ASK_DISCONNECT", DialogController.DialogType.OkBack, delegate
        {
            Multiplayer.Disconnect();
            // Inside a game, the GameStarter under the menu manager loads the title screen;
            // otherwise history is cleared and the pause menu is shown without a history entry.
            if (SingletonBehaviour<GameController>.hasInstance)
            {
                GameStarter gameStarter = this._menuManager.GetComponentInChildren<GameStarter>();
                if (gameStarter != null)
                {
                    gameStarter.LoadTitleScreen(false);
                }
            }
            else
            {
                this._menuManager.ClearHistory(null);
                this._menuManager.Show(this._menuManager.pauseMenu, new MenuManager.MenuChangeOption[]
                {
                    MenuManager.MenuChangeOption.DoNotRecordHistory
                });
            }
        }, null, "UI_DIALOG_OK", "UI_DIALOG_BACK", SpriteText.Alignment_Type.Center, MenuManager.MenuChangeOption.None);
    }

    void OnMultiplayerDisconnected(Multiplayer.Error error)
    {
        // A disconnect without an error does nothing here; errors take the same exit path as
        // DisconnectPressed.
        if (error != Multiplayer.Error.None)
        {
            if (SingletonBehaviour<GameController>.hasInstance)
            {
                GameStarter gameStarter = this._menuManager.GetComponentInChildren<GameStarter>();
                if (gameStarter != null)
                {
                    gameStarter.LoadTitleScreen(false);
                }
            }
            else
            {
                this._menuManager.ClearHistory(null);
                this._menuManager.Show(this._menuManager.pauseMenu, new MenuManager.MenuChangeOption[]
                {
                    MenuManager.MenuChangeOption.DoNotRecordHistory
                });
            }
        }
    }

    void OnMultiplayerPlayerLeft(MultiplayerPlayer player)
    {
        // Drops the leaving player's vote and refreshes, which also destroys that player's tick.
        if (_playerToSelectedMap.ContainsKey(player.playerIndex))
        {
            _playerToSelectedMap.Remove(player.playerIndex);
            RefreshTicks();
        }
    }
}
