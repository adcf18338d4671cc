/*
 * Provides shared targeting and steering for enemy AI on top of an EnemyMovement component.
 * Subclasses call FindTarget to pick the nearest qualifying living player, then call FollowNodes
 * each update to walk the AINodeMap graph. FollowNodes steers toward currentNode; on arrival,
 * PickNewNode scores that node's open neighbours and moves currentNode to one of the best.
 * Steering never moves the transform directly: it only writes inputTurn and inputMovement for
 * EnemyMovement to apply. The currentNode setter keeps each node's numOccupants count, so every
 * assignment, including the nulling in OnDestroy and OnRestartLevel, shifts occupancy between
 * nodes.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIBase : MonoBehaviour {
	[System.Serializable]
	public class BehaviourWeights {
		public float lineOfSightBonus = 5f;
		public float secondaryLineOfSightBonus = 1f;
		public float targetDistanceWeight = 1f;
		public float targetDistanceWeightRange = 50f;
		public float idealRange = 5f;
		public float startDistanceWeight = 1f;
		public float startDistanceWeightRange = 50f;
		public float occupantPenalty = 1f;
		public float turnPenalty = 0.1f;
		public float minAttackRange = 20f;
		public float meleeAttackRange = 3f;
		/// <summary>
		/// Fraction of the score-sorted neighbour list that PickNewNode may choose from. For
		/// example, with 8 neighbours and 0.25, Random.Range(0, 2) is rounded to index 0, 1 or 2.
		/// </summary>
		public float randomness = 0.25f;
		/// <summary>
		/// Exponent applied to the clamped facing dot product. Higher values cut forward movement
		/// harder while the enemy is still turning.
		/// </summary>
		public float turningSharpness = 1f;
	}
	
	[SerializeField]
	protected BehaviourWeights _weights;
	
	/// <summary>
	/// When set, PickNewNode skips every neighbour not flagged highCeiling.
	/// </summary>
	[SerializeField]
    private bool _highCeilingOnly;
    
    public Actor currentTarget { get; protected set; }
	/// <summary>
	/// Each assignment moves one occupant from the old node to the new one. Assigning the same node
	/// decrements and then increments, so its count is unchanged. These counts feed occupantPenalty
	/// in PickNewNode.
	/// </summary>
	public AINode currentNode {
		get {
			return _currentNode;
		}
		set {
			if( _currentNode != null ) {
				_currentNode.numOccupants--;
			}
			_currentNode = value;
			if( _currentNode != null ) {
				_currentNode.numOccupants++;
			}
		}
	}

	protected EnemyMovement _enemyMovement;
	protected Enemy _enemy;
    private AINode _currentNode;
    
    /// <summary>
    /// Index of the node left on the last pick, or -1 before any pick. That node gets a 100-point
    /// penalty so the enemy does not step straight back.
    /// </summary>
    private int _previousNodeIndex = -1;	

	protected Vector3 _startPosition;

	// Use this for initialization
	protected virtual void Awake() {
		_enemyMovement = GetComponent<EnemyMovement>();
		_enemy = GetComponent<Enemy>();
		// Writes the backing field rather than the property, so no node's occupant count is
		// touched.
		_currentNode = null;
	}

	protected virtual void Start () {
		// Spawn point, used by the start-distance score to keep the enemy roaming near home.
		_startPosition = transform.position;
	}
		
	protected void StopMovement() {
		_enemyMovement.inputTurn = 0f;
		_enemyMovement.inputMovement = Vector3.zero;
	}

	protected bool TargetIsValid() {
		// Same living, not-downed test that FindTarget applies to players.
		return currentTarget != null && currentTarget.health != null && !currentTarget.health.isDead && !currentTarget.health.isDowned;
	}

	// does a line of sight check between closest nodes
	protected bool HasCoarseLineOfSight() {
		if(currentTarget == null) {
			return false;
		}
		AINode startNode = _enemy.GetClosestNode();
		AINode endNode = currentTarget.GetClosestNode();
		
		return SingletonBehaviour<AINodeMap>.instance.CanSee(startNode, endNode);
	}
	
	protected bool HasFineLineOfSight() {
		if(currentTarget == null) {
			return false;
		}
		// The mask includes monsters and players, so another enemy or player in the way blocks the
		// ray and the check fails.
		int mask = LayerPresets.PropMask | LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PlayerMask;
		
		Vector3 weaponPosition = transform.position;
		if(_enemy.weapon != null) {
			weaponPosition = _enemy.weapon.transform.position;
		}
		
		// Aims at the target's autoTargetPosition when it has one, otherwise at one unit above its
		// origin.
		Vector3 targetPosition = currentTarget.autoTargetPosition != null ? currentTarget.autoTargetPosition.position : currentTarget.transform.position + Vector3.up;
		
		float distanceToTarget = Vector3.Distance(weaponPosition, targetPosition);
		RaycastHit hit;
		// The ray stops at the target point. Sight holds only when the first collider hit sits on
		// the target's own GameObject, so a hit on a child object counts as blocked.
		bool didHit = Physics.Raycast(weaponPosition, (targetPosition - weaponPosition).normalized, out hit, distanceToTarget, mask);
		
		if(didHit) {
			return hit.collider.gameObject == currentTarget.gameObject;
		} else {
			return false;
		}
	}

	/// <summary>
	/// With alwaysfaceTarget and coarse sight, the enemy turns toward the target and moves along
	/// the path in local space (strafing). Otherwise it turns toward the node and drives forward,
	/// scaled by how well it faces it.
	/// </summary>
	protected void FollowNodes(bool alwaysfaceTarget) {
		if( currentNode == null ) {
			// Without a node map there is nothing to follow, so no input is written this frame.
			if( SingletonBehaviour<AINodeMap>.hasInstance ) {
				currentNode = _enemy.GetClosestNode();
			} else {
				return;
			}
			if(currentNode == null) {
				return;
			}
		}
		
		Vector3 toNode = currentNode.position - transform.position;
		toNode.y = 0f;
		// Being within about 1.41 units horizontally (squared distance 2) counts as arrival. That
		// frame only picks the next node and leaves the steering input unchanged.
		if(toNode.sqrMagnitude < 2f) {
			PickNewNode();
		} else {
			toNode.y = 0;
			Vector3 desiredFacing;

			
			bool isFacingTargetSight = alwaysfaceTarget && HasCoarseLineOfSight();
			if(isFacingTargetSight && currentTarget != null) {
				Vector3 currentTargetPosition = (currentTarget.transform.position - transform.position);
				desiredFacing = currentTargetPosition.normalized;
			} else {
				desiredFacing = toNode.normalized;
			}
			
			Quaternion q = Quaternion.FromToRotation(transform.forward, desiredFacing);
			// Turn input is the signed yaw difference in degrees times 0.1, unclamped. A node 90°
			// to the right gives 9; one 90° to the left gives DeltaAngle(0, 270) × 0.1 = -9.
			_enemyMovement.inputTurn = Mathf.DeltaAngle(0f, q.eulerAngles.y) * 0.1f;
			
			if(isFacingTargetSight) {
				// Converts the world direction to the node into local axes, so the enemy can
				// sidestep or back up while facing the target.
				_enemyMovement.inputMovement = transform.InverseTransformDirection(toNode.normalized);
			} else {
				float dot = Vector3.Dot(transform.forward, desiredFacing);
				// Facing 60° off gives a dot of 0.5, so with sharpness 2 the forward input is
				// 0.25. At 90° or more off, forward input is 0.
				dot = Mathf.Pow(Mathf.Clamp01(dot), _weights.turningSharpness);
				
				_enemyMovement.inputMovement = Vector3.forward * dot;
			}
		}
	}

	/// <summary>
	/// Scores each open neighbour of currentNode and picks from the top of the sorted list.
	/// currentNode becomes null when there is no target, no neighbours, or none pass the filters,
	/// which makes FollowNodes fetch the closest node on its next call.
	/// </summary>
	protected void PickNewNode() {
		if(currentTarget == null) {
			currentNode = null;
			return;
		}
		AINode targetNode = currentTarget.GetClosestNode();
		
		if(currentNode.neighbours.Length > 0) {

			Dictionary<AINode, float> neighbourScores = new Dictionary<AINode, float>();
			List<AINode> orderedNeighbours = new List<AINode>();

			foreach(int neighbourIndex in currentNode.neighbours) {
				AINode neighbour = SingletonBehaviour<AINodeMap>.instance.GetNode(neighbourIndex);
				if(neighbour == null || neighbour.closed) continue;
				if(_highCeilingOnly && !neighbour.highCeiling) continue;
				
				orderedNeighbours.Add(neighbour);
				
				float score = 0f;
				
				// give a higher score to those we see
				if(SingletonBehaviour<AINodeMap>.instance.CanSee(neighbour, targetNode)) {
					score += _weights.lineOfSightBonus;
				} else if(SingletonBehaviour<AINodeMap>.instance.HasSharedVisiblity(neighbour, targetNode)) {
					score += _weights.secondaryLineOfSightBonus;
				}
				
				float targetDistance = Vector3.Distance(targetNode.position, neighbour.position);
				// This bonus peaks at idealRange. With defaults (ideal 5, range 50), a neighbour
				// 30 units from the target gets 1 - 25/50 = 0.5, and one 55 or more units away
				// gets 0.
				score += _weights.targetDistanceWeight * (1f - Mathf.Clamp01(Mathf.Abs(targetDistance - _weights.idealRange) / _weights.targetDistanceWeightRange));
				
				float startDistance = Vector3.Distance(_startPosition, neighbour.position);
				// With range 50, a neighbour 10 units from the spawn point gets 1 - 10/50 = 0.8 of
				// the weight.
				score += _weights.startDistanceWeight * (1f - Mathf.Clamp01(startDistance / _weights.startDistanceWeightRange));
				
				// Each occupant costs a quarter of occupantPenalty, capped at four occupants.
				score -= _weights.occupantPenalty * Mathf.Clamp01(neighbour.numOccupants * 0.25f);
				
				Vector3 toNext = neighbour.position - transform.position;
				if(_enemyMovement.velocity.sqrMagnitude > 0.1f) {
					// Maps the heading-to-neighbour dot product from -1..1 to 0..1, so straight
					// ahead earns the full turnPenalty as a bonus and straight behind earns none.
					// This is skipped when speed is below about 0.32.
					score += _weights.turnPenalty * (Vector3.Dot(toNext.normalized, _enemyMovement.velocity.normalized) * 0.5f + 0.5f);
				}
				
				if(_previousNodeIndex == neighbourIndex) {
					score -= 100f;
				}
				
				neighbourScores[neighbour] = score;
			}
			
			// Recorded after scoring, so the next pick penalises returning to this node.
			_previousNodeIndex = currentNode.index;
			
			// Sorts by score, highest first.
			orderedNeighbours.Sort(delegate (AINode x, AINode y) {
				return neighbourScores[y].CompareTo( neighbourScores[x] );
			});
			if(orderedNeighbours.Count == 0) {
				currentNode = null;
				return;
			}
			int newNodeIndex = Mathf.RoundToInt(Random.Range(0f, orderedNeighbours.Count * _weights.randomness));
			currentNode = orderedNeighbours[newNodeIndex];
		} else {
			currentNode = null;
		}
	}
	
	/// <summary>
	/// Sets only turn input and leaves movement input as it was.
	/// </summary>
	protected void FacePosition(Vector3 targetPosition) {
		Vector3 toPlayer = targetPosition - transform.position;
		toPlayer.y = 0;
		
		Quaternion q = Quaternion.FromToRotation(transform.forward, toPlayer.normalized);
		_enemyMovement.inputTurn = Mathf.DeltaAngle(0f, q.eulerAngles.y) * 0.1f;
	}
	
	/// <summary>
	/// Steers straight at a point without nodes, using the same turn and forward scaling as the
	/// non-strafing case of FollowNodes.
	/// </summary>
	protected void MoveToPosition(Vector3 targetPosition) {
		Vector3 toPlayer = targetPosition - transform.position;
		toPlayer.y = 0f;
		
		Vector3 toPlayerNormalized = toPlayer.normalized;
		
		float dot = Vector3.Dot(transform.forward, toPlayerNormalized);
		dot = Mathf.Pow(Mathf.Clamp01(dot), _weights.turningSharpness);
		
		Quaternion q = Quaternion.FromToRotation(transform.forward, toPlayerNormalized);
		_enemyMovement.inputTurn = Mathf.DeltaAngle(0f, q.eulerAngles.y) * 0.1f;
		_enemyMovement.inputMovement = Vector3.forward * dot;
	}
	
	/// <summary>
	/// Without the level alarm, a player needs node visibility plus a clear ray against world and
	/// door layers. With the alarm, every living, not-downed player qualifies. Among qualifying
	/// players, the closest by straight-line distance wins.
	/// </summary>
	protected bool FindTarget() {
		
		Actor closestPlayerFound = null;
		float closestDistance = 0;
		
		foreach(GameObject player in SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects()) {
			Actor playerActor = player.GetComponent<Actor>();
			if(playerActor != null && playerActor.health != null && !playerActor.health.isDead && !playerActor.health.isDowned) {
				
				AINode playerNode = playerActor.GetClosestNode();
				AINode aiNode = _enemy.GetClosestNode();
				
				// only consider players if we can see them
				if(SingletonBehaviour<LevelManager>.instance.isAlarmTriggered || SingletonBehaviour<AINodeMap>.instance.CanSee(aiNode, playerNode)) {
					
					// Both ray ends are raised half a unit above the actors' origins.
					Vector3 myPos = transform.position + Vector3.up * 0.5f;
					Vector3 otherPos = playerActor.transform.position + Vector3.up * 0.5f;
					
					int mask = LayerPresets.WorldMask | LayerPresets.DoorMask;
					float distance = (otherPos - myPos).magnitude;
					
					// if not alarm we need a line of sight check
					if(!SingletonBehaviour<LevelManager>.instance.isAlarmTriggered) {
						if(Physics.Raycast(myPos, (otherPos - myPos).normalized, distance, mask)) {
							// can't see target
							continue;
						}
					}
					
					// find closest between targets
					if(closestPlayerFound == null || distance < closestDistance) {
						closestPlayerFound = playerActor;
						closestDistance = distance;
					}
				}
			}
		}
		
		if(closestPlayerFound != null) {
			currentTarget = closestPlayerFound;
			return true;
		} else {
			currentTarget = null;
			return false;
		}
	}
	
	// Called when this enemy dies
	protected virtual void OnDestroy() {
		currentNode = null;
	}
	
	/// <summary>
	/// Clearing currentNode through the setter releases this enemy's occupancy.
	/// </summary>
	protected virtual void OnRestartLevel() {
		currentTarget = null;
		currentNode = null;
	}
}
