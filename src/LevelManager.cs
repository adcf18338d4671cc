/*
 * A per-level singleton that holds the level state: spawn points, AI paths to the end switch, exit
 * and entrance, counts of content, the alarm flag and elapsed time. Reset rebuilds the spawn
 * points, paths and counts and clears the alarm. TriggerAlarm opens locked doors, starts spawners,
 * sirens and turrets and rebuilds the paths, so GetCurrentPath switches from the end-switch path
 * to the exit path. The entrance and exit coroutines drive the elevator animation and screen
 * shakes. The exit routine carries players to the entrance, keeping their offsets from the exit.
 * GetSpawnPosition picks deathmatch spawns using each player's last spawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelManager : SingletonBehaviour<LevelManager> {

    [SerializeField]
	private List<GameObject> _spawnPoints;
	
	[SerializeField]
	private Material _elevatorShaftMaterial;
	
	private float _gameTimeSinceLevelStart;
	private AINodePath _pathToLevelEntrance;
	private AINodePath _pathToLevelExit;
	private AINodePath _pathToEndSwitch;
    /// <summary>
    /// Keyed by player index (the network index online, the local index offline). Each value is the
    /// spawn transform last given to that player.
    /// </summary>
    private Dictionary<int, Transform> _lastPlayerSpawnPoints = new Dictionary<int, Transform>();
    
    public List<GameObject> spawnPoints {
		get { return _spawnPoints; }
	}

    public bool isAlarmTriggered { get; private set; }
	
	public float GameTimeSinceLevelStart {
		get { return _gameTimeSinceLevelStart; }
	}

    public int enemiesInLevel { get; private set; }
    public int itemsInLevel { get; private set; }
    public int secretsInLevel { get; private set; }

	public AINodePath pathToLevelEntrance {
		get { return _pathToLevelEntrance; }
	}
	
	/// <summary>
	/// Returns null outside the Playing state. Before the alarm it returns the end-switch path, and
	/// after the alarm it returns the exit path.
	/// </summary>
	public AINodePath GetCurrentPath()
	{
		if (GameController.instance.stateMachine.state != GameController.State.Playing) {
			return null;
		}
		
		if (isAlarmTriggered) {
			return _pathToLevelExit;
		}
		
		return _pathToEndSwitch;
	}
	
	/// <summary>
	/// Only a single object with the tag is used, so a level is expected to have one entrance door
	/// and one exit door.
	/// </summary>
	Door GetDoorWithTag(string tag) {
        GameObject doorObj = GameObject.FindWithTag(tag);
        if (doorObj != null) {
            return doorObj.GetComponent<Door>();
        }
		return null;
	}
	
	/// <summary>
	/// The speed becomes the y frame offset of the shaft material: 1 scrolls it and 0 stops it.
	/// Nothing happens if there is no UVAnimationManager or the material is not registered with it.
	/// </summary>
	void SetElevatorMovement(float speed) {
		if (UVAnimationManager.hasInstance) {
			UVAnimationManager.AnimatedMaterial animatedMaterial =
                UVAnimationManager.instance.GetAnimatedMaterial(_elevatorShaftMaterial);
			if (animatedMaterial != null) {
				animatedMaterial.frameOffset = new Vector2(0, speed);
			}
		}
	}

    public void StartEntranceSequence(bool isRestartingLevel) {
        StartCoroutine(EnterLevelRoutine(isRestartingLevel));
    }
	
	System.Collections.IEnumerator EnterLevelRoutine(bool isRestartingLevel) {
        // The elevator ride and the intro dialog are skipped on restarts and in deathmatch, but
        // the entrance door opens in every case.
        if (!isRestartingLevel && GameSession.instance.gameMode != GameSession.GameMode.Deathmatch) {
            SetElevatorMovement(1f);
            // Timeline: 2 s of ride, a shake and a stop, a 0.5 s pause, the dialog, another 0.5 s,
            // then the door opens.
            yield return new WaitForSeconds(2f);
            ShakeAllPlayers(0.1f, 0.5f);
            SetElevatorMovement(0f);

            yield return new WaitForSeconds(0.5f);

            List<Player> players = PlayerManager.instance.GetLocalPlayers();
            LevelMetadata.LevelDetails details = ScriptableObjectSingleton<LevelMetadata>.instance.currentLevelDetails;
            // An empty dialog key means no intro line. The text is translated once and shown to
            // each local player who has a HUD.
            if (details != null && details.levelIntroDialog != string.Empty) {
                string dialog = Language.Get(details.levelIntroDialog);
                foreach (Player p in players) {
                    if (p.playerHUD != null) {
                        p.playerHUD.dialogSystem.SayOneOff(dialog, details.dialogCharacter, true, false);
                    }
                }
                yield return new WaitForSeconds(0.5f);  // Give characters time to start talking
            }
        }
        
        // Always open the entrance door when spawning
		Door entranceDoor = GetDoorWithTag("Entrance");
		if (entranceDoor != null) {
			entranceDoor.Open(false);
		}
	}
	
	public void Reset()
	{
        isAlarmTriggered = false;
        // FindSpawnPoints must run before FindPaths, because the entrance path is built from the
        // first spawn point.
        FindSpawnPoints();
		FindPaths();
		_gameTimeSinceLevelStart = 0f;
		// The count includes placed enemies plus every spawner's numToSpawn; for example 5 placed
		// enemies and spawners of 3 and 2 give 10.
		enemiesInLevel = FindObjectsOfType(typeof(Enemy)).Length;
        foreach (EnemySpawner spawner in FindObjectsOfType(typeof(EnemySpawner))) {
            enemiesInLevel += spawner.numToSpawn;
        }
        itemsInLevel = FindObjectsOfType(typeof(Pickup)).Length;
        secretsInLevel = FindObjectsOfType(typeof(SecretDoor)).Length;
	}
	
	void FindPaths() {
		_pathToEndSwitch = null;
		// Each path aims at the AI node closest to its target object. It stays null if the object,
		// the node map or a node is missing.
		EndSwitch endSwitch = (EndSwitch)FindObjectOfType(typeof(EndSwitch));
		if (endSwitch != null && AINodeMap.hasInstance) {
			AINode node = AINodeMap.instance.GetClosestNode(endSwitch.transform.position);
			if (node != null) {
				_pathToEndSwitch = new AINodePath(node, false);
			}
		}
		
		_pathToLevelExit = null;
		LevelExit exit = (LevelExit)FindObjectOfType(typeof(LevelExit));
		if (exit != null && AINodeMap.hasInstance) {
			AINode node = AINodeMap.instance.GetClosestNode(exit.transform.position);
			if (node != null) {
				_pathToLevelExit = new AINodePath(node, false);
			}
		}

		_pathToLevelEntrance = null;
		// The entrance path is built from the first spawn point in the list.
		if (_spawnPoints.Count > 0 && AINodeMap.hasInstance) {
			AINode node = AINodeMap.instance.GetClosestNode(_spawnPoints[0].transform.position);
			if (node != null) {
				_pathToLevelEntrance = new AINodePath(node, true);
			}
		}
	}

    /// <summary>
    /// Snaps a direction to the nearest of four axis directions using its larger horizontal
    /// component, ignoring y. A tie goes to the x axis. For example, (3,0,-5) has |x|&lt;|z| and
    /// z&lt;0, so it faces -forward.
    /// </summary>
    Quaternion GetRightAngleRotation(Vector3 lookDirection) {
        if (Mathf.Abs(lookDirection.x) < Mathf.Abs(lookDirection.z)) {
            if (lookDirection.z < 0) {
                return Quaternion.LookRotation(-Vector3.forward, Vector3.up);
            } else {
                return Quaternion.LookRotation(Vector3.forward, Vector3.up);
            }
        } else {
            if (lookDirection.x < 0) {
                return Quaternion.LookRotation(Vector3.left, Vector3.up);
            } else {
                return Quaternion.LookRotation(Vector3.right, Vector3.up);
            }
        }
    }

	public void FindSpawnPoints()
	{
        // Rebuilding the list forgets where every player last spawned.
        _lastPlayerSpawnPoints.Clear();
		_spawnPoints = new List<GameObject>(GameObject.FindGameObjectsWithTag("SpawnPoint"));

        Door entranceDoor = GetDoorWithTag("Entrance");
        if (entranceDoor != null) {
            foreach (GameObject spawnPoint in _spawnPoints) {
                Vector3 lookDirection = entranceDoor.transform.position - spawnPoint.transform.position;
                // Each spawn point faces the entrance door, snapped to a right angle.
                spawnPoint.transform.rotation = GetRightAngleRotation(lookDirection);
            }
        }

        // In deathmatch this overwrites the rotation that faces the door.
        if (GameSession.hasInstance && GameSession.instance.gameMode == GameSession.GameMode.Deathmatch) {
            // Have each spawn point look at the longest unobstructed direction for good coverage
            int mask = LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.PropMask;

            RaycastHit hit;
            foreach (GameObject spawnPoint in _spawnPoints) {
                Vector3 castOrigin = spawnPoint.transform.position + Vector3.up;
                float bestAngle = 0;
                float bestMagnitude = 0;

                // Rays go out at 0, 90, 180 and 270 degrees from one unit above the point. With
                // hits at 4, 12, none and 7, a miss counts as infinite, so 180 wins. On ties the
                // earlier angle is kept.
                for (int i = 0; i < 4; i++) {
                    float castAngle = i * 90;
                    // A direction with nothing in it is the longest of all
                    if (!Physics.Raycast(castOrigin, Quaternion.AngleAxis(castAngle, Vector3.up) * Vector3.forward,
                        out hit, float.PositiveInfinity, mask))
                        hit.distance = float.PositiveInfinity;
                    if (hit.distance > bestMagnitude)
                    {
                        bestAngle = castAngle;
                        bestMagnitude = hit.distance;
                    }
                }

                spawnPoint.transform.rotation = Quaternion.AngleAxis(bestAngle, Vector3.up);
            }
        }
	}
	
	public Coroutine StartExitSequence() {
		// The returned coroutine ends as soon as the repositioning routine has been started, not
		// when it has finished.
		return StartCoroutine(ExitLevelRoutine());
	}
	
	System.Collections.IEnumerator RepositionPlayersRoutine() {
		Door exitDoor = GetDoorWithTag("Exit");
        LevelExit exit = (LevelExit)FindObjectOfType(typeof(LevelExit));

        List<GameObject> playerObjects = PlayerManager.instance.GetPlayerObjects();
		// These arrays run in step with the player list, which is taken once, before the wait.
		Vector3[] playerOffsetPositions = new Vector3[playerObjects.Count];
		Vector3[] playerOffsetDirections = new Vector3[playerObjects.Count];

        // Create a temporary reference transform at the exit position
        GameObject tempExitTransform = new GameObject("Temporary exit transform");
        // The helper is parented to the manager and destroyed at the end of the routine.
        tempExitTransform.transform.parent = transform;
        tempExitTransform.transform.position = exit.transform.position;
        tempExitTransform.transform.rotation = exit.transform.rotation;  // revert to the raw orientation
        if (exitDoor != null) {
            // Adjust the new rotation to account for the door orientation
            tempExitTransform.transform.rotation = GetRightAngleRotation(
                exitDoor.transform.position - tempExitTransform.transform.position
            );
        }

		// Wait for the transition to the Starting state
		while (GameController.instance.stateMachine.state != GameController.State.Starting) {
			// Offsets are sampled only after the state reaches Starting, so any movement during
			// the exit sequence is kept.
			yield return null;
		}

        // Go through each player and remember their old position/direction
        for (int i = 0; i < playerObjects.Count; i++) {
            // Positions and facings are stored in the exit's local space and then applied in the
            // spawn point's space. A player 2 units left of the exit ends up 2 units left of the
            // spawn point.
            playerOffsetPositions[i] = tempExitTransform.transform.InverseTransformPoint(playerObjects[i].transform.position); // using a Matrix4x4 would be more correct here
            playerOffsetDirections[i] = tempExitTransform.transform.InverseTransformDirection(playerObjects[i].transform.forward);
        }

        // Reposition players relative to the entrance now
        GameObject spawnPoint = GameObject.FindGameObjectWithTag("SpawnPoint");
        for (int i = 0; i < playerObjects.Count; i++) {
            Vector3 newPosition = spawnPoint.transform.TransformPoint(playerOffsetPositions[i]);

            // Snap the y value to the level mesh
            newPosition.y = 0.01f;

            playerObjects[i].transform.position = newPosition;
            playerObjects[i].transform.rotation = Quaternion.LookRotation(
                spawnPoint.transform.TransformDirection(playerOffsetDirections[i]),
                Vector3.up
            );
        }

        // Clean up
        Destroy(tempExitTransform);
	}
	
	System.Collections.IEnumerator ExitLevelRoutine() {
		// Clearing the alarm makes GetCurrentPath return the end-switch path again.
		isAlarmTriggered = false;
		
		Door exitDoor = GetDoorWithTag("Exit");
		if (exitDoor != null) {
			exitDoor.Close();
		}
		
		// Timeline: the door closes, 3 s pass, the shake and elevator start, then 2 s plus one
		// frame pass before repositioning.
		yield return new WaitForSeconds(3f);
		
		ShakeAllPlayers(0.1f, 0.5f);
		SetElevatorMovement(1f);

        yield return new WaitForSeconds(2f);
		yield return null;

        StartCoroutine(RepositionPlayersRoutine());
	}
	
    public Transform GetSpawnPosition(PlayerInfo playerInfo) {
		// Single player - return the first spawn
		if (GameSession.instance.gameMode != GameSession.GameMode.Deathmatch) {
			// This needs at least one spawn point in the list.
			return _spawnPoints[0].transform;
		}

        int playerIndex = GameSession.instance.connectivity != GameSession.Connectivity.Offline ?
            playerInfo.multiplayerPlayer.playerIndex : playerInfo.localPlayerIndex;

        // Deathmatch - Return the nearest spawn point that isn't visible to
		// any players (including recycling old positions if all others are
		// visible). This gives players a good mix of being fresh and
		// disorientated while also being careful to not give them
		// one that is occupied by a vicious enemy.
		List<Transform> candidateSpawnPoints = new List<Transform>();
		foreach (GameObject spawnPoint in _spawnPoints) {
            // Visibility is tested one unit up to match the player's height.
            Vector3 position = spawnPoint.transform.position + Vector3.up; // Account for height of player model
			// A candidate must be unseen by players, at least 5 units away from them, and not any
			// player's last spawn, the caller's own included.
			if (spawnPoint != null && !PlayerUtils.IsVisibleToPlayers(position) &&
                !PlayerUtils.IsNearToPlayers(position, 5) &&
                !_lastPlayerSpawnPoints.ContainsValue(spawnPoint.transform))
			{
                bool isValid = true;
                // It is also rejected if it can be seen from another player's last spawn. The
                // caller's own last spawn does not count here.
                foreach (int index in _lastPlayerSpawnPoints.Keys) {
                    // If the spawn point is seen by a player other than via their recent positions,
                    // then we're not valid
                    if (index != playerIndex && _lastPlayerSpawnPoints[index] != null)
                    {
                        if (PlayerUtils.IsVisible(position, _lastPlayerSpawnPoints[index].position + Vector3.up)) {
                            isValid = false;
                            break;
                        }
                    }
                }
                if (isValid) {
                    candidateSpawnPoints.Add(spawnPoint.transform);
                }
			}
		}

        Transform newSpawnPoint = null;
        if (candidateSpawnPoints.Count > 0) {
            // Random.Range with integers excludes the upper bound, so every candidate index is
            // possible.
            newSpawnPoint = candidateSpawnPoints[Random.Range(0, candidateSpawnPoints.Count)];
        } else {
            // Generally occurs if there are too many bots or players for the size of the map
            DebugUtils.Log("All spawn positions are visible or recent. Picking furthest one available");

            // Just find the furthest spawn point. It's better to be close to something
            // invisible than to be in plain sight
            GameObject bestSpawn = null;
            float bestDistance = 0;

            // The fallback keeps the spawn with the largest distance to its nearest threat. A
            // spawn 10 from the closest player but 4 from another player's last spawn scores 4.
            // One scoring 6 would beat it.
            foreach (GameObject spawnPoint in _spawnPoints) {
                float distance = PlayerUtils.GetDistanceToClosestPlayer(spawnPoint.transform.position);
                foreach (int index in _lastPlayerSpawnPoints.Keys) {
                    // As above, any spawn positions that are close to a recent position
                    // by another player are penalized here
                    if (index != playerIndex && _lastPlayerSpawnPoints[index] != null) {
                        distance = Mathf.Min(distance,
                            Vector3.Distance(_lastPlayerSpawnPoints[index].position, spawnPoint.transform.position));
                    }
                }

                if (bestSpawn == null || bestDistance < distance) {
                    bestSpawn = spawnPoint;
                    bestDistance = distance;
                }
            }

            newSpawnPoint = bestSpawn.transform;
        }

        // Mark this spawn point as used by this player
        _lastPlayerSpawnPoints[playerIndex] = newSpawnPoint;
		return newSpawnPoint;
	}
	
    void ShakeAllPlayers(float intensity, float duration) {
        foreach (GameObject playerObj in PlayerManager.instance.GetPlayerObjects()) {
            Player player = playerObj.GetComponent<Player>();
            // Every object returned by PlayerManager is expected to have a Player component.
            player.ShakeScreen(intensity, duration);
        }
    }

    public void TriggerAlarm() {
        // The alarm fires once until Reset or the exit sequence clears the flag.
        if (!isAlarmTriggered) {
            isAlarmTriggered = true;
			
			foreach (Door door in FindObjectsOfType(typeof(Door))) {
				// Only locked doors are opened; doors that are already unlocked are left as they
				// are.
				if (door.isLocked) {
					door.Open(false);
				}
			}
			
			foreach (EnemySpawner spawner in FindObjectsOfType(typeof(EnemySpawner))) {
				spawner.Unlock();
			}
			
			foreach (AlarmSiren siren in FindObjectsOfType(typeof(AlarmSiren))) {
				siren.Activate();
			}

            foreach (Turret turret in FindObjectsOfType(typeof(Turret))) {
                turret.Activate();
            }
			
            // The paths are rebuilt so that level paths follow the current scene state after the
            // alarm.
            FindPaths();

            MusicManager.instance.FadeMusicOnAlarm();
        }
    }
	
	void LateUpdate() {
		// This adds scaled frame time every frame whatever the game state, and Reset sets it back
		// to zero.
		_gameTimeSinceLevelStart += Time.deltaTime;
	}
}
