/*
 * Drives one enemy through a state machine whose coroutine handlers, one per state, move, aim and
 * attack toward a current target over the AI node map. Awake registers the handlers and subscribes
 * OnStateEnter, which releases or pulls weapon triggers, toggles movement and physics, and resets
 * timers on each transition; Start then launches the machine's update routine. A caller moves the
 * enemy out of Idle through Activate, damage forces Injured, and the Injured handler returns to
 * the state recorded on entry. Difficulty multipliers from the game session rescale several timers
 * on wake, level load and restart.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Framework;

public class EnemyAI : AIBase
{
	/// <summary>
	/// Public so other components can hook its events; it is only created in Awake, so subscribers
	/// must wait until Start.
	/// </summary>
	public FSM<State> stateMachine;
	public State currentState;

	[SerializeField] 
	private Timings _timings;
	[SerializeField] 
	private bool _alwaysFaceTarget;
	[SerializeField] 
	private Weapon _meleeWeapon;

	private GameTimer _injuredTimer;
	private GameTimer _attackDurationTimer;
	private GameTimer _minAttackDurationTimer;
	private GameTimer _attackFrequencyTimer;
	private GameTimer _aimTimer;
	private GameTimer _inNodeTimer;
	private GameTimer _targetFocusTimer;
	/// <summary>
	/// Recorded when Injured is entered so InjuredUpdate can resume the interrupted state
	/// afterwards.
	/// </summary>
	private State _stateBeforeInjured;

	public enum State
	{
		Idle,
		Deploying,
		Active,
		Aiming,
		Attacking,
		MeleeAttacking,
		Injured,
		Deactivated
	}

	/// <summary>
	/// Tunable durations, serialized for the inspector; each is fed to GameTimer or WaitForSeconds
	/// and so reads as seconds.
	/// </summary>
	[System.Serializable]
	public class Timings
	{
		public float averageAttackFrequency = 2.0f;
		public float attackDuration = 0.5f;
		public float minAttackDuration = 0.2f;
		public float injuryRecoveryTime = 0.1f;
		public float aimDuration = 0.1f;
		public float maxTimeInNode = 2.0f;
		public float targetFocusTime = 7.0f;
		public float deploymentDuration = 1.0f;
	}

	protected override void Awake()
	{
		base.Awake();
		stateMachine = new FSM<State>(State.Idle);
		// Each State gets a coroutine handler, driven by the machine's UpdateRoutine started in
		// Start and OnRestartLevel.
		stateMachine.onStateUpdate[State.Idle] = IdleUpdate;
		stateMachine.onStateUpdate[State.Deploying] = DeployingUpdate;
		stateMachine.onStateUpdate[State.Active] = ActiveUpdate;
		stateMachine.onStateUpdate[State.Aiming] = AimingUpdate;
		stateMachine.onStateUpdate[State.Attacking] = AttackingUpdate;
		stateMachine.onStateUpdate[State.MeleeAttacking] = MeleeAttackingUpdate;
		stateMachine.onStateUpdate[State.Injured] = InjuredUpdate;
		stateMachine.onStateUpdate[State.Deactivated] = DeactivatedUpdate;
		stateMachine.onStateEnter += OnStateEnter;

		// Four of these timers are replaced straight away by ResetDifficultyVariables with scaled
		// durations; the injured, attack-duration and in-node timers keep these raw values.
		_attackFrequencyTimer = new GameTimer(_timings.averageAttackFrequency);
		_aimTimer = new GameTimer(_timings.aimDuration);
		_targetFocusTimer = new GameTimer(_timings.targetFocusTime);
		_minAttackDurationTimer = new GameTimer(_timings.minAttackDuration);
		_injuredTimer = new GameTimer(_timings.injuryRecoveryTime);
		_attackDurationTimer = new GameTimer(_timings.attackDuration);
		_inNodeTimer = new GameTimer(_timings.maxTimeInNode);

		ResetDifficultyVariables();

		// Movement and the enemy's other components stay off while Idle; OnStateEnter turns them
		// on when the machine leaves Idle or Deactivated.
		_enemyMovement.enabled = false;
		_enemy.SetComponentsEnabled(false);
	}

	protected override void Start()
	{
		base.Start();
		// The update routine runs as a coroutine on this component, so StopAllCoroutines halts the
		// whole AI; OnRestartLevel relies on that and restarts it.
		StartCoroutine(stateMachine.UpdateRoutine());
		if (_meleeWeapon != null)
		{
			_meleeWeapon.Init(_enemy, _enemy.isNetworkClone);
		}
		_inNodeTimer.StartTimer();
	}

	private void Update()
	{
		// Mirrors the machine's state into the serialized public field once a frame; it can lag a
		// transition made later in the same frame.
		currentState = stateMachine.state;
	}

	public void Activate(Actor target, AINode firstNode)
	{
		// Only an Idle enemy can be activated; calls in any other state are ignored, so a later
		// call cannot change an already chosen target or node. The node passed in survives because
		// entering Active from Deploying skips the closest-node pick.
		if (stateMachine.state == State.Idle)
		{
			stateMachine.state = State.Deploying;
			currentNode = firstNode;
			currentTarget = target;
			_enemy.usePathToFacePlayer = false;
		}
	}

	/// <summary>
	/// Runs on every transition in three steps: clean up what the old state held, release the
	/// ranged trigger unconditionally, then set up the new state. Because the release comes first,
	/// Attacking re-pulls its trigger below and every other state leaves it released.
	/// </summary>
	private void OnStateEnter(State oldState, State newState)
	{
		// Something has caused us to come out of these states so cleam up
		switch (oldState)
		{
			case State.Attacking:
				if (_enemy.weapon != null)
				{
					_enemy.weapon.isTriggerPulled = false;
				}
				break;

			case State.MeleeAttacking:
				if (_meleeWeapon != null)
				{
					_meleeWeapon.isTriggerPulled = false;
				}
				break;

			case State.Idle:
			case State.Deactivated:
				_enemyMovement.enabled = true;
				if (rigidbody != null)
				{
					rigidbody.WakeUp();
				}
				_enemy.SetComponentsEnabled(true);
				break;
		}

		if (oldState == State.Idle)
		{
			// Because the components are activate by the actor system in the Update function,
			// there is no guarentee the components are activated at this point.
			// Send a message next frame.
			StartCoroutine(CoroutineUtils.OnNextFrame(
				() =>
				{
					SendMessage("OnActorWake", SendMessageOptions.DontRequireReceiver);
				}));
		}

		if (_enemy.weapon != null)
		{
			_enemy.weapon.isTriggerPulled = false;
		}

		switch (newState)
		{
			case State.Idle:
				_enemy.SetComponentsEnabled(false);
				break;

			case State.Deactivated:
				_enemy.SetComponentsEnabled(false);
				_enemyMovement.enabled = false;
				if (rigidbody != null)
				{
					rigidbody.velocity = Vector3.zero;
					rigidbody.angularVelocity = Vector3.zero;
					rigidbody.Sleep();
				}
				break;

			case State.Active:
				// Coming back from Injured or Deploying keeps the current node and attack cadence;
				// any other entry, such as from Idle, Deactivated or a finished attack, restarts
				// the attack-frequency countdown and re-picks a node starting from the closest
				// one.
				if ((oldState != State.Injured) && (oldState != State.Deploying))
				{
					_attackFrequencyTimer.Reset();
					currentNode = _enemy.GetClosestNode();
					PickNewNode();
				}
				break;

			case State.Aiming:
				// Resuming after Injured keeps aim progress, so a hit does not restart the aim
				// delay.
				if (oldState != State.Injured)
				{
					_aimTimer.Reset();
				}
				break;

			case State.Injured:
				_injuredTimer.Reset();
				// InjuredUpdate maps an interrupted Idle to Active and otherwise returns to this
				// state.
				_stateBeforeInjured = oldState;
				break;

			case State.Attacking:
				// Both attack timers are shared by ranged and melee attacks; they only restart for
				// a new attack, so an attack interrupted by injury resumes with its remaining
				// time.
				if (oldState != State.Injured)
				{
					_attackDurationTimer.Reset();
					_minAttackDurationTimer.Reset();
				}
				if (_enemy.weapon != null)
				{
					_enemy.weapon.isTriggerPulled = true;
				}
				break;

			case State.MeleeAttacking:
				if (oldState != State.Injured)
				{
					_attackDurationTimer.Reset();
					_minAttackDurationTimer.Reset();
				}
				if (_meleeWeapon != null)
				{
					_meleeWeapon.isTriggerPulled = true;
				}
				break;
		}
	}

	/// <summary>
	/// Polls every 0.1 to 0.2 seconds with the body asleep; once currentTarget is set, the next
	/// pass switches to Active.
	/// </summary>
	private IEnumerator IdleUpdate()
	{
		if (rigidbody != null)
		{
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.Sleep();
		}

		if (currentTarget == null)
		{
			if (FindTarget())
			{
				_targetFocusTimer.Reset();
			}
		}
		else
		{
			stateMachine.state = State.Active;
			yield break;
		}

		yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
	}

	/// <summary>
	/// Pushes an airborne enemy downward, then waits the whole deploymentDuration before going
	/// Active.
	/// </summary>
	private IEnumerator DeployingUpdate()
	{
		if (!_enemyMovement.isGrounded)
		{
			// Adjust me so that I don't float in a weird way if parachuted into level
			_enemyMovement.inputMovement = Vector3.down;
		}
		yield return new WaitForSeconds(_timings.deploymentDuration);
		stateMachine.state = State.Active;
	}

	/// <summary>
	/// Holds still and turns toward the target; the aim timer only advances on frames where the
	/// turn input is below 1 in magnitude, so full-rate turning does not count toward aim time.
	/// When aim time is up, a fine line-of-sight check chooses between Attacking and Active.
	/// </summary>
	private IEnumerator AimingUpdate()
	{
		if (_aimTimer.hasFinished)
		{
			if (HasFineLineOfSight())
			{
				stateMachine.state = State.Attacking;
				yield break;
			}
			else
			{
				stateMachine.state = State.Active;
				yield break;
			}
		}

		if (currentTarget != null)
		{
			FacePosition(currentTarget.transform.position);
			_enemyMovement.inputMovement = Vector3.zero;
			if (Mathf.Abs(_enemyMovement.inputTurn) < 1.0f)
			{
				_aimTimer.Update(Time.deltaTime);
			}
		}
		else
		{
			stateMachine.state = State.Active;
			yield break;
		}
	}

	/// <summary>
	/// Stands still with the trigger held from entry until attackDuration elapses or the target is
	/// gone; leaving the state releases the trigger.
	/// </summary>
	private IEnumerator AttackingUpdate()
	{
		_enemyMovement.inputTurn = 0.0f;
		_enemyMovement.inputMovement = Vector3.zero;

		_attackDurationTimer.Update(Time.deltaTime);
		_minAttackDurationTimer.Update(Time.deltaTime);

		if (_attackDurationTimer.hasFinished)
		{
			stateMachine.state = State.Active;
			yield break;
		}

		if (currentTarget == null)
		{
			stateMachine.state = State.Active;
			yield break;
		}
	}

	/// <summary>
	/// Chases the target with the melee trigger held until attackDuration elapses or the target
	/// becomes invalid.
	/// </summary>
	private IEnumerator MeleeAttackingUpdate()
	{
		_attackDurationTimer.Update(Time.deltaTime);
		_minAttackDurationTimer.Update(Time.deltaTime);

		if (_attackDurationTimer.hasFinished)
		{
			stateMachine.state = State.Active;
			yield break;
		}

		if (!TargetIsValid())
		{
			stateMachine.state = State.Active;
			yield break;
		}

		MoveToPosition(currentTarget.transform.position);

		// After the minimum duration the attack is dropped once the target is over half a unit
		// beyond melee range, e.g. with meleeAttackRange 2 it ends beyond 2.5.
		if (_minAttackDurationTimer.hasFinished)
		{
			float distanceToTarget = Vector3.Distance(transform.position, currentTarget.transform.position);
			if (distanceToTarget > _weights.meleeAttackRange + 0.5f)
			{
				stateMachine.state = State.Active;
				yield break;
			}
		}
	}

	/// <summary>
	/// Freezes movement until the injury timer runs out, then returns to the interrupted state,
	/// except that an injury taken while Idle resumes as Active.
	/// </summary>
	private IEnumerator InjuredUpdate()
	{
		_enemyMovement.inputTurn = 0.0f;
		_enemyMovement.inputMovement = Vector3.zero;

		_injuredTimer.Update(Time.deltaTime);

		if (_injuredTimer.hasFinished)
		{
			if (_stateBeforeInjured == State.Idle)
			{
				stateMachine.state = State.Active;
				yield break;
			}
			else
			{
				stateMachine.state = _stateBeforeInjured;
				yield break;
			}
		}
	}

	/// <summary>
	/// Re-checks every 0.2 seconds and wakes once a player is within 40 units; ActiveUpdate only
	/// deactivates beyond 50, so the 10-unit gap keeps the enemy from flipping between the two
	/// states at one distance.
	/// </summary>
	private IEnumerator DeactivatedUpdate()
	{
		if (PlayerUtils.IsNearToPlayers(transform.position, 40.0f))
		{
			stateMachine.state = State.Active;
			yield break;
		}
		yield return new WaitForSeconds(0.2f);
	}

	/// <summary>
	/// Each pass drops to Idle on an invalid target, periodically refocuses, deactivates when far
	/// from all players, then chooses between aiming, melee and moving along nodes.
	/// </summary>
	private IEnumerator ActiveUpdate()
	{
		if (!TargetIsValid())
		{
			currentTarget = null;
			stateMachine.state = State.Idle;
			_enemyMovement.inputTurn = 0.0f;
			_enemyMovement.inputMovement = Vector3.zero;
			yield break;
		}

		_targetFocusTimer.Update(Time.deltaTime);
		// When the focus time runs out the enemy looks for a target, and the pass ends there
		// whether or not one is found.
		if (_targetFocusTimer.hasFinished)
		{
			if (FindTarget())
			{
				_targetFocusTimer.Reset();
			}
			yield break;
		}

		if (!PlayerUtils.IsNearToPlayers(transform.position, 50.0f))
		{
			stateMachine.state = State.Deactivated;
			yield break;
		}

		if (currentNode == null && AINodeMap.hasInstance)
		{
			currentNode = _enemy.GetClosestNode();
		}

		if (currentNode != null)
		{
			// The node timer runs at triple speed, so with maxTimeInNode 2.0 an enemy that has not
			// changed node re-picks a random neighbour of its closest node after about 0.67
			// seconds.
			_inNodeTimer.Update(Time.deltaTime * 3.0f);
			if (_inNodeTimer.hasFinished)
			{
				currentNode = _enemy.GetClosestNode();
				if (currentNode != null
					&& currentNode.neighbours.Length > 0)
				{
					currentNode = AINodeMap.instance.GetNode(currentNode.neighbours[Random.Range(0, currentNode.neighbours.Length)]);
				}
				_inNodeTimer.Reset();
			}

			bool hasCoarseLineOfSight = AINodeMap.instance.CanSee(currentNode, currentTarget.GetClosestNode());
			// Without coarse node-to-node visibility the attack countdown is restarted, so attack
			// time only accrues while the target is in coarse view.
			if (!hasCoarseLineOfSight)
			{
				_attackFrequencyTimer.Reset();
			}
			else
			{
				float distanceToTarget = Vector3.Distance(transform.position, currentTarget.transform.position);
				if (distanceToTarget < _weights.minAttackRange)
				{
					// Inside minAttackRange the attack countdown runs at triple speed; when it
					// completes, a failed fine sight check restarts it instead of aiming.
					_attackFrequencyTimer.Update(3.0f * Time.deltaTime);

					if (_attackFrequencyTimer.hasFinished)
					{
						if (HasFineLineOfSight())
						{
							stateMachine.state = State.Aiming;
							yield break;
						}
						else
						{
							_attackFrequencyTimer.Reset();
						}
					}
				}

				// Melee is checked after the ranged branch, so a target close enough for both goes
				// to Aiming first when the countdown is ready.
				if (distanceToTarget < _weights.meleeAttackRange
					&& _meleeWeapon != null)
				{
					stateMachine.state = State.MeleeAttacking;
					yield break;
				}
			}
		}

		// Advances along the node path up to twice, yielding one frame after each step; a node
		// change restarts the in-node timer.
		for (int i = 0; i < 2; ++i)
		{
			if (currentNode != null)
			{
				AINode lastNode = currentNode;

				FollowNodes(_alwaysFaceTarget);

				if (lastNode != currentNode)
				{
					_inNodeTimer.Reset();
				}
			}

			// One frame delay for each node
			yield return null;
		}
	}

	private void OnDamageInflicted(DamageInfo damageInfo)
	{
		// Any damage interrupts the current state; the reset here restarts recovery even when the
		// enemy is already Injured.
		stateMachine.state = State.Injured;
		_injuredTimer.Reset();
	}

	protected override void OnRestartLevel()
	{
		// Returns to Idle and rescales timers, then stops every coroutine on this component,
		// including a pending OnActorWake message and the running handler, before restarting the
		// update routine.
		base.OnRestartLevel();
		stateMachine.state = State.Idle;
		ResetDifficultyVariables();
		StopAllCoroutines();
		StartCoroutine(stateMachine.UpdateRoutine());
	}

	void OnLevelWasLoaded(int level)
	{
		ResetDifficultyVariables();
	}

	private void ResetDifficultyVariables()
	{
		// Rebuilds four timers from Timings scaled by the session's multipliers, dropping their
		// progress; targetFocusTime and minAttackDuration use the aim-time multiplier, e.g.
		// aimDuration 0.1 with aimTime 1.5 gives a 0.15 second aim.
		LevelMetadata.DifficultyMultipliers multipliers = GameSession.CurrentDifficultyMultipliers;
		_attackFrequencyTimer = new GameTimer(_timings.averageAttackFrequency * multipliers.rangedRateOfFire);
		_aimTimer = new GameTimer(_timings.aimDuration * multipliers.aimTime);
		_targetFocusTimer = new GameTimer(_timings.targetFocusTime * multipliers.aimTime);
		_minAttackDurationTimer = new GameTimer(_timings.minAttackDuration * multipliers.aimTime);
	}
}
