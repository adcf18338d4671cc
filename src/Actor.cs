/*
 * Base component for characters. On Awake it caches its health component and starts with no GUID
 * and as a local object. A multiplayer instantiation message records the owning player, and the
 * spawn hook then decides whether this is a remote clone. Lookups of the nearest AI node are
 * cached by position, and the cache is cleared whenever a level loads.
 */
using UnityEngine;

public class Actor : MonoBehaviour {
	
	public Transform autoTargetPosition;
    public MultiAudioSource audioSource;
	
    private AINode _lastAINodeSampled;
    private Vector3 _lastPositionSampled = Vector3.zero;

	public bool isNetworkClone { get; protected set; }
    public MultiplayerPlayer networkPlayerOwner { get; protected set; }
    public string actorGUID { get; set; }
    public ActorHealth health { get; private set; }
    // A convenience method: Is this character interpreted as revivable in multiplayer games?
    public virtual bool isRevivable {
		get {
			return false; 
		}
	}

    public AINode GetClosestNode() {
        Vector3 position = transform.position;
        // A cached node is reused only when the position is exactly unchanged; any movement at all
        // queries the map again. The null check covers the first call and the reset done on level
        // load.
        if (position != _lastPositionSampled || _lastAINodeSampled == null) {
            _lastPositionSampled = position;
            _lastAINodeSampled = AINodeMap.instance.GetClosestNode(position);
        }
        return _lastAINodeSampled;
    }
	
	protected virtual void Awake() {
        health = GetComponent<ActorHealth>();
        actorGUID = string.Empty;
        isNetworkClone = false;
	}

    protected virtual void OnObjectSpawned(PlayerInfo owner) {
        // This is true only while connected and owned by someone other than the local player, so
        // offline actors always count as local.
        isNetworkClone = Multiplayer.isConnected && networkPlayerOwner != Multiplayer.player;
    }

    protected virtual void Start() {
    }

    protected virtual void OnDestroy() {
    }

    void OnMultiplayerInstantiate(MultiplayerPlayer owner) {
        DebugUtils.Log(gameObject.name + " has been instantiated by " +
            owner.name + " = " + owner.playerIndex);

        networkPlayerOwner = owner;
        // Subclasses receive the PlayerInfo looked up for the owner, not the raw network player.
        OnObjectSpawned(PlayerManager.instance.GetPlayerInfo(owner));
    }

    void OnLevelWasLoaded(int level) {
        _lastAINodeSampled = null;
        _lastPositionSampled = Vector3.zero;
    }
}
