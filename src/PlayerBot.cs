/*
 * Drives a bot-controlled player by producing the inputs a human would give: a movement vector, a
 * per-step look delta and a trigger flag. A four-state machine starts in Idle, which hands
 * straight over to Pathing. Pathing falls back to Wandering when there is no level path or the bot
 * stalls at a node, and either state switches to Attacking once a visible monster (or, in
 * deathmatch, player) is found. Each state handler picks a node from the AI node map and a point
 * to look at. Movement is set at once from the node, while the look point is only stored and is
 * turned into a clamped turn rate in FixedUpdate. Node changes go through the currentNode
 * property, which timestamps entry and remembers the previous node so handlers can detect stalls
 * and avoid backtracking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerBot : MonoBehaviour
{
    public enum State { Idle, Pathing, Wandering, Attacking };

    private Player _player;

    /// <summary>
    /// Turn input for this step in radians, x for yaw and y for pitch, each limited to ±0.02π by
    /// SetLookDelta.
    /// </summary>
    public Vector2 lookDelta { get; private set; }
    /// <summary>
    /// Movement input in the bot's local frame: x is sideways and y is forwards, normalised to
    /// length 1 or zero.
    /// </summary>
    public Vector2 movement { get; private set; }
    public bool isTriggerPulled { get; private set; }

    public FSM<State> stateMachine;

    private AINode _previousNode;
    private AINode _currentNode;
    /// <summary>
    /// Assign nodes through this property, not the field: only a real change restarts the node
    /// timer and shifts the old node into _previousNode. Assigning the same node keeps the timer
    /// running, which the one-second stall checks rely on.
    /// </summary>
    private AINode currentNode
    {
        get { return _currentNode; }
        set
        {
            if (value != _currentNode)
            {
                _enteredNodeTime = Time.timeSinceLevelLoad;
                _previousNode = currentNode;
                _currentNode = value;
            }
        }
    }

    /// <summary>
    /// Written by LookAtPosition during state updates and read by SetLookDelta every fixed step, so
    /// the bot keeps turning toward the last requested point between updates.
    /// </summary>
    private Vector3 _targetLookPosition;

    private Actor _currentTarget;
    /// <summary>
    /// Time the current target was last newly chosen; AttackingUpdate drops any target held longer
    /// than one second.
    /// </summary>
    private float _targetLockTime;

    private float _enteredNodeTime;
    private float _enterStateTime;

    /// <summary>
    /// Both maps are keyed by node index and hold Time.timeSinceLevelLoad stamps written by
    /// GetWanderNode. They are cleared on level load because that clock restarts.
    /// </summary>
    private Dictionary<int, float> _wanderSightTime;
    private Dictionary<int, float> _wanderVisitTime;

    private void Awake()
    {
        _player = GetComponent<Player>();

        stateMachine = new FSM<State>(State.Idle);
        stateMachine.onStateEnter += OnStateEnter;

        stateMachine.onStateUpdate[State.Idle] = IdleUpdate;
        stateMachine.onStateUpdate[State.Pathing] = PathingUpdate;
        stateMachine.onStateUpdate[State.Attacking] = AttackingUpdate;
        stateMachine.onStateUpdate[State.Wandering] = WanderingUpdate;

        _wanderVisitTime = new Dictionary<int, float>();
        _wanderSightTime = new Dictionary<int, float>();

        isTriggerPulled = false;

        lookDelta = Vector2.zero;
        movement = Vector2.zero;

        currentNode = null;
    }

    private void Start()
    {
        StartCoroutine(stateMachine.UpdateRoutine());
    }

    /// <summary>
    /// Clearing the node on every state change makes each handler choose its own start node on its
    /// next update.
    /// </summary>
    private void OnStateEnter(State oldState, State newState)
    {
        _enterStateTime = Time.timeSinceLevelLoad;

        currentNode = null;
    }

    private IEnumerator IdleUpdate()
    {
        stateMachine.state = State.Pathing;
        yield break;
    }

    private IEnumerator WanderingUpdate()
    {
        isTriggerPulled = false;

        if (currentNode == null)
        {
            currentNode = _player.GetClosestNode();
        }

        // Look for monsters to kill.
        CheckForThreats();

        if (_currentTarget != null)
        {
            stateMachine.state = State.Attacking;
            yield break;
        }

        // A node held for more than a second counts as unreachable, so the bot jumps to a random
        // neighbour of the node nearest its actual position.
        if (currentNode != null && Time.timeSinceLevelLoad - _enteredNodeTime > 1f)
        {
            var node = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(transform.position);
            currentNode = SingletonBehaviour<AINodeMap>.instance.GetNode(node.neighbours[Random.Range(0, node.neighbours.Length)]);
        }

        if (currentNode != null)
        {
            MoveTowardsPosition(currentNode.position);

            var lookPosition = currentNode.position;
            lookPosition.y = _player.eyePosition.position.y;
            LookAtPosition(lookPosition);

            // Within 1.5 units the node counts as reached and the next one is scored by
            // GetWanderNode, which also records the visit.
            if (Vector3.Distance(currentNode.position, transform.position) < 1.5f)
            {
                currentNode = GetWanderNode(currentNode);
            }
        }

        var path = SingletonBehaviour<LevelManager>.instance.GetCurrentPath();

        // Proceed onto the path.
        if (path != null && Time.timeSinceLevelLoad - _enterStateTime > 3f)
        {
            stateMachine.state = State.Pathing;
            yield break;
        }

        yield break;
    }

    private IEnumerator PathingUpdate()
    {
        isTriggerPulled = false;

        if (currentNode == null)
        {
            currentNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(transform.position);
        }

        // Look for monsters to kill.
        CheckForThreats();

        if (_currentTarget != null)
        {
            stateMachine.state = State.Attacking;
            yield break;
        }

        var path = SingletonBehaviour<LevelManager>.instance.GetCurrentPath();

        // No path? Start wandering the level again.
        if (path == null)
        {
            stateMachine.state = State.Wandering;
            yield break;
        }

        // Can't reach our target node? Start wandering again.
        if (currentNode != null && Time.timeSinceLevelLoad - _enteredNodeTime > 1f)
        {
            currentNode = null;
            stateMachine.state = State.Wandering;
            yield break;
        }

        // Proceed on the path.
        if (path != null && currentNode != null)
        {
            var lookNode = path.GetBestVisibleTargetNode(currentNode);

            if (lookNode != null)
            {
                var lookPosition = lookNode.position;
                lookPosition.y = _player.eyePosition.position.y;

                LookAtPosition(lookPosition);
            }

            // Drifting more than 5 units from the node, for example after being pushed during
            // combat, re-anchors on the nearest node before the reach test runs.
            if (Vector3.Distance(currentNode.position, transform.position) > 5f)
            {
                currentNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(transform.position);
            }

            if (Vector3.Distance(currentNode.position, transform.position) < 1.5f)
            {
                currentNode = path.GetNextNode(currentNode);
            }

            if (currentNode != null)
            {
                MoveTowardsPosition(currentNode.position);
            }
        }

        var endSwitch = FindObjectOfType(typeof(EndSwitch)) as EndSwitch;

        // Aim at and use the endswitch
        if (endSwitch != null && !endSwitch.isPressed)
        {
            var endSwitchPosition = endSwitch.transform.position + Vector3.up;

            // The aim point is one unit above the switch origin, and it must be the first thing
            // hit by a ray from the eye.
            if (HasFineLineOfSight(endSwitch.gameObject, endSwitchPosition))
            {
                LookAtPosition(endSwitchPosition);

                // Pulling only on even frames gives a press on one frame and a release on the
                // next, rather than a trigger held down.
                if (IsAimingAtTarget(endSwitch.gameObject) && (Time.frameCount % 2) == 0)
                {
                    isTriggerPulled = true;
                }
            }
        }

        yield break;
    }

    private IEnumerator AttackingUpdate()
    {
        // Dropping the target after a one-second lock makes CheckForThreats start from null, so
        // even the same actor counts as a new target and the lock time restarts. The net effect is
        // that the nearest visible threat is re-chosen about once per second.
        if (_currentTarget != null && Time.timeSinceLevelLoad - _targetLockTime > 1f)
        {
            _currentTarget = null;
        }

        if (_currentTarget == null || _currentTarget.health.isDead)
        {
            CheckForThreats();
        }

        if (_currentTarget == null)
        {
            stateMachine.state = State.Idle;

            yield break;
        }

        if (currentNode != null)
        {
            MoveTowardsPosition(currentNode.position);

            // After FindCombatNode returns, _previousNode is set to the node just reached even
            // when the same node is chosen again and the setter changes nothing. FindCombatNode
            // then penalises moving straight back to it.
            if (Vector3.Distance(currentNode.position, transform.position) < 1.5f)
            {
                var oldCurrentNode = currentNode;
                currentNode = FindCombatNode(currentNode);
                _previousNode = oldCurrentNode;
            }
        }
        else
        {
            currentNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(transform.position);
        }

        LookAtPosition(_currentTarget.autoTargetPosition != null ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position + Vector3.up);

        isTriggerPulled = IsAimingAtTarget(_currentTarget) && (Time.frameCount % 2) == 0;

        yield break;
    }

    /// <summary>
    /// Example: a target directly ahead gives (0, 1) and one directly to the right gives (1, 0).
    /// Height is ignored, and a target straight above or below gives zero movement.
    /// </summary>
    private void MoveTowardsPosition(Vector3 position)
    {
        var moveDirection = position - transform.position;
        moveDirection.y = 0f;
        moveDirection = moveDirection.normalized;
        moveDirection = transform.InverseTransformDirection(moveDirection);

        movement = new Vector2(moveDirection.x, moveDirection.z);
    }

    private void LookAtPosition(Vector3 targetPosition)
    {
        _targetLookPosition = targetPosition;
    }

    private void FixedUpdate()
    {
        SetLookDelta();
    }

    /// <summary>
    /// Yaw is the signed horizontal angle to the target in eye space. For a point straight to the
    /// right, Atan2(1, 0) = π/2, clamped to 0.02π ≈ 0.063 rad, so large turns are spread over many
    /// fixed steps. Pitch comes from the vertical part of the direction, and its sign flips when
    /// the point is behind the eye.
    /// </summary>
    private void SetLookDelta()
    {
        var lookTarget = _targetLookPosition;

        var direction = (lookTarget - _player.eyePosition.position).normalized;
        var localTargetDirection = _player.eyePosition.InverseTransformDirection(direction);

        var lookInput = Vector2.zero;

        lookInput.x = Mathf.Atan2(localTargetDirection.x, localTargetDirection.z);
        lookInput.x = Mathf.Clamp(lookInput.x, -Mathf.PI * 0.02f, Mathf.PI * 0.02f);

        var magnitude = localTargetDirection.magnitude;

        // The normalised direction is zero only when the look point equals the eye position; pitch
        // then stays zero so Asin is not given a division by zero.
        if (magnitude > 0)
        {
            if (localTargetDirection.z > 0f)
            {
                lookInput.y = Mathf.Asin(-localTargetDirection.y / localTargetDirection.magnitude);
            }
            else
            {
                lookInput.y = -Mathf.Asin(-localTargetDirection.y / localTargetDirection.magnitude);
            }

            lookInput.y = Mathf.Clamp(lookInput.y, -Mathf.PI * 0.02f, Mathf.PI * 0.02f);
        }

        lookDelta = lookInput;
    }

    /// <summary>
    /// The target is replaced by the nearest current threat, or becomes null if none is visible.
    /// The lock time restarts only when the chosen actor differs from the one held before the call.
    /// </summary>
    private void CheckForThreats()
    {
        var oldTarget = _currentTarget;

        _currentTarget = null;

        var threats = GetThreats();

        if (threats.Count > 0)
        {
            threats.Sort((a, b) => Vector3.Distance(transform.position, a.transform.position)
                .CompareTo(Vector3.Distance(transform.position, b.transform.position)));

            _currentTarget = threats[0];

            if (_currentTarget != oldTarget)
            {
                _targetLockTime = Time.timeSinceLevelLoad;
            }
        }
    }

    /// <summary>
    /// Candidates are colliders within 25 units on the monster layer, plus the player layer in
    /// deathmatch. Self, actors without health and dead actors are skipped.
    /// </summary>
    private List<Actor> GetThreats()
    {
        var mask = LayerPresets.MonsterMask;

        // friend or foe, just shooti damn everything.
        if (SingletonBehaviour<GameSession>.instance.gameMode == GameSession.GameMode.Deathmatch)
        {
            mask |= LayerPresets.PlayerMask;
        }

        var overlap = Physics.OverlapSphere(transform.position, 25f, mask);
        var threats = new List<Actor>();

        // This local is the node nearest the bot, not the currentNode property it shadows.
        var currentNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(transform.position);


        // Cull the list before using expensive operations since LOS
        foreach (var collider in overlap)
        {
            var actor = collider.GetComponent<Actor>();

            if (actor == null || actor == _player || actor.health == null || actor.health.isDead)
                continue;

            var actorNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(actor.transform.position);

            // The precomputed node-map visibility is a coarse filter tried first, so the raycast
            // in HasFineLineOfSight only runs for actors that pass it.
            if (SingletonBehaviour<AINodeMap>.instance.CanSee(currentNode, actorNode))
            { 
                if (HasFineLineOfSight(actor))
                {
                    threats.Add(actor);
                }
            }
        }

        return threats;
    }

    private bool IsAimingAtTarget(Actor potentialTarget)
    {
        return IsAimingAtTarget(potentialTarget.gameObject);
    }

    /// <summary>
    /// Casts along the eye's forward direction with no length limit. The first prop, wall, door,
    /// monster or player hit must resolve to a damage receiver on the target itself, so anything in
    /// between counts as a miss.
    /// </summary>
    private bool IsAimingAtTarget(GameObject potentialTarget)
    {
        if (potentialTarget == null)
        {
            return false;
        }

        var mask = LayerPresets.PropMask | LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PlayerMask;
        var eyePosition = _player.eyePosition.position;
        RaycastHit raycastHit;

        if (Physics.Raycast(eyePosition, _player.eyePosition.forward, out raycastHit, Mathf.Infinity, mask))
        {
            var damageReceiver = DamageReceiver.GetDamageReceiver(raycastHit.collider.gameObject);
            return damageReceiver != null && damageReceiver.gameObject == potentialTarget;
        }

        return false;
    }

    // Check to see if we can actually aim at this object.
    private bool HasFineLineOfSight(GameObject target, Vector3 aimPosition)
    {
        var mask = LayerPresets.PropMask | LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PlayerMask;
        var eyePosition = _player.eyePosition.position;

        RaycastHit raycastHit;

        if (Physics.Raycast(eyePosition, (aimPosition - eyePosition).normalized, out raycastHit, Vector3.Distance(eyePosition, aimPosition), mask))
        {
            var damageReceiver = DamageReceiver.GetDamageReceiver(raycastHit.collider.gameObject);
            return damageReceiver != null && damageReceiver.gameObject == target;
        }

        return false;
    }

    // Check to see if we can actually aim at this object.
    private bool HasFineLineOfSight(Actor potentialTarget)
    {
        if (potentialTarget == null)
        {
            return false;
        }

        // Uses the actor's auto-target point when it has one, otherwise one unit above its origin,
        // matching the point AttackingUpdate looks at.
        var aimPosition = potentialTarget.autoTargetPosition != null ? potentialTarget.autoTargetPosition.position : potentialTarget.transform.position + Vector3.up;

        return HasFineLineOfSight(potentialTarget.gameObject, aimPosition);
    }

    /// <summary>
    /// Scores each open neighbour and returns the highest scorer, keeping the first on ties. It
    /// returns null when every neighbour is closed or there are none.
    /// </summary>
    private AINode FindCombatNode(AINode current)
    {
        if (current == null)
        {
            return null;
        }

        var currentTargetNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(_currentTarget.transform.position);

        AINode bestCombatNode = null;
        float bestCombatNodeScore = 0f;

        var threats = GetThreats();

        foreach (var neighbourIndex in current.neighbours)
        {
            var neighbourNode = SingletonBehaviour<AINodeMap>.instance.GetNode(neighbourIndex);

            if (neighbourNode.closed)
                continue;

            var nodeScore = 0f;

            // Favour nodes which allow aiming at the target.
            if (SingletonBehaviour<AINodeMap>.instance.CanSee(neighbourNode, currentTargetNode))
            {
                nodeScore += 100f;
            }

            // Favour nodes closer to the combat distance.
            var directionAheadness = (neighbourNode.position - transform.position);
            directionAheadness.y = 0f;
            directionAheadness.Normalize();
            var combatDistance = Vector3.Distance(currentTargetNode.position, neighbourNode.position);
            // Adds 5 at exactly 12 units from the target's node, falling linearly to 0 at 37 units
            // or more. Example: 24.5 units gives 5 × (1 − 12.5/25) = 2.5.
            nodeScore += 5f * (1f - Mathf.Clamp01(Mathf.Abs(combatDistance - 12f) / 25f));

            // Avoid going back the way we came.
            if (neighbourNode == _previousNode)
            {
                nodeScore -= 50f;
            }

            // Avoid other threat.
            foreach (var threat in threats)
            {
                var distanceToThreat = Vector3.Distance(threat.transform.position, neighbourNode.position);

                if(distanceToThreat < 15f)
                {
                    nodeScore -= 15f - distanceToThreat;
                }
            }

            // The null check makes the first open neighbour the starting best even when its score
            // is negative.
            if (bestCombatNode == null || nodeScore > bestCombatNodeScore)
            {
                bestCombatNode = neighbourNode;
                bestCombatNodeScore = nodeScore;
            }
        }

        return bestCombatNode;
    }

    // Find a node to wander too.
    private AINode GetWanderNode(AINode node)
    {
        AINode bestNode = null;
        float bestNodeScore = 0f;

        foreach (var neighbourIndex in node.neighbours)
        {
            var score = 100f;
            var neighbour = SingletonBehaviour<AINodeMap>.instance.GetNode(neighbourIndex);

            if (_wanderVisitTime.ContainsKey(neighbourIndex))
            {
                var timeElapsed = Time.timeSinceLevelLoad - _wanderVisitTime[neighbourIndex];
                score -= 50f * Mathf.Max(0f, 1f - timeElapsed / 45f);
            }

            // Each node visible from the neighbour adds 5 when it was never marked seen or was
            // marked 45 or more seconds ago, so views over unexplored ground score higher.
            foreach (var visibleIndex in neighbour.visibleNodes)
            {
                if (_wanderSightTime.ContainsKey(visibleIndex))
                {
                    var timeElapsed = Time.timeSinceLevelLoad - _wanderSightTime[visibleIndex];
                    if (timeElapsed < 45f)
                    {
                        score -= 0f * Mathf.Max(0f, 1f - timeElapsed / 45f);
                    }
                    else
                    {
                        score += 5f;
                    }
                }
                else
                {
                    score += 5f;
                }
            }

            // Each neighbour of the neighbour adds 20 when unvisited for 45 seconds or more, or a
            // share 20 × t/45 when visited t seconds ago, which rewards leading into fresh areas.
            foreach (var neighbourNeighbourIndex in neighbour.neighbours)
            {
                if (_wanderVisitTime.ContainsKey(neighbourNeighbourIndex))
                {
                    var timeElapsed = Time.timeSinceLevelLoad - _wanderVisitTime[neighbourNeighbourIndex];
                    if (timeElapsed < 45f)
                    {
                        score += 20f * (timeElapsed / 45f);
                    }
                    else
                    {
                        score += 20f;
                    }
                }
                else
                {
                    score += 20f;
                }
            }

            var directionAheadness = (neighbour.position - transform.position);
            directionAheadness.y = 0f;
            float dot = Vector3.Dot(directionAheadness.normalized, transform.forward);

            // Only neighbours behind the bot are penalised: one straight behind loses 15, while
            // any point ahead adds nothing.
            score += Mathf.Min(0f, dot) * 15f;

            if (bestNode == null || score > bestNodeScore)
            {
                bestNode = neighbour;
                bestNodeScore = score;
            }
        }

        // The chosen node is stamped as visited and every node visible from it as seen; these
        // stamps feed the scores of later calls.
        if (bestNode != null)
        {
            _wanderVisitTime[bestNode.index] = Time.timeSinceLevelLoad;

            foreach (var visibleIndex in bestNode.visibleNodes)
            {
                _wanderSightTime[visibleIndex] = Time.timeSinceLevelLoad;
            }
        }

        return bestNode;
    }

    private void OnLevelWasLoaded(int newLevel)
    {
        _wanderSightTime.Clear();
        _wanderVisitTime.Clear();

        _enteredNodeTime = 0f;
        _enterStateTime = 0f;
    }

    /// <summary>
    /// Returns a revived bot to Idle and clears its node so it starts again from wherever it
    /// respawned.
    /// </summary>
    private void OnResurrection()
    {
        stateMachine.state = State.Idle;
        currentNode = null;
    }


    /// <summary>
    /// Draws a yellow line to the current node in the Scene view for debugging.
    /// </summary>
    private void Update()
    {
        if (currentNode != null)
        {
            Debug.DrawLine(transform.position, currentNode.position, Color.yellow);
        }
    }
}
