/*
 * Drives an enemy turret through a state machine. It stays closed until it finds a player or takes
 * damage, then opens for two seconds and tracks its target, firing while its laser is on it. When
 * sight is lost, a lock timer runs out into a search sweep. The sweep closes the turret after a
 * timeout unless the alarm is triggered, and the turret also closes when no player is nearby.
 * Per-state coroutines request transitions by setting the state, OnStateEnter applies the side
 * effects, and LateUpdate writes the rotation held in _bearingRotation to the bearing joint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Turret : MonoBehaviour 
{
	public enum State
	{
		Off,
		Idle,
		Opening,
		Active,
		Closing,
		LostTarget,
		Deactivated,
		Dead 
	}

	#region Fields
	[SerializeField]
	float _turnSpeed = 45.0f;
	
	/// <summary>
	/// Seconds without line of sight before Active drops to LostTarget, scaled by the difficulty's
	/// aim-time multiplier.
	/// </summary>
	[SerializeField]
	float _targetLockDuration = 1.0f;
	
	/// <summary>
	/// Seconds spent searching in LostTarget before closing, also scaled by aim time.
	/// </summary>
	[SerializeField]
	float _loseTargetDuration = 3.0f;
	
	/// <summary>
	/// Chooses whether the turret starts in Idle or Off. It is restored from _didStartActivated
	/// when the level restarts.
	/// </summary>
	[SerializeField]
	bool _isActivated = true;
	
	[SerializeField]
	Animation _animation;
	
	[SerializeField]
	Transform _lineOfSightSamplePosition;
	
	[SerializeField]
	Transform _bearingJoint;
	
	[SerializeField]
	LineRenderer _laserSight;
	
	[SerializeField] 
	LayerMask _laserSightLayerMask;

	[SerializeField]
	GameObject _removeOnDeath;
	
	Enemy _enemy;

	public FSM<State> stateMachine;
	
	public Actor currentTarget
	{
		get;
		set;
	}

	ActorHealth _health;

	bool _hasTargetLineOfSight = false;
	bool _aimingAtTarget = false;
	int _lineOfSightMask = 0;

	AINode _onNode = null;

	Vector3 _lastKnownTargetLocation;

	Framework.GameTimer _targetLockTimer;
	Framework.GameTimer _loseTargetTimer;
	Framework.GameTimer _searchingBeepTimer;
	/// <summary>
	/// Local rotation of the bearing joint relative to the turret body. States write this value and
	/// LateUpdate applies it every frame.
	/// </summary>
	Quaternion _bearingRotation;

	bool _didStartActivated = false;

	[SerializeField]
	AudioClip _openSound;
	
	[SerializeField]
	AudioClip _closeSound;
	
	[SerializeField]
	AudioClip _turnSound;
	
	[SerializeField]
	AudioClip _beepSound;

	public State debugState = State.Off;

	public bool isActivated
	{
		get { return _isActivated; }
	}
	#endregion
	
	#region Init Functions
	void Awake()
	{
		_enemy = GetComponent<Enemy>();
		stateMachine = new FSM<State>(_isActivated ? State.Idle : State.Off);
		stateMachine.onStateEnter += OnStateEnter;
		stateMachine.onStateUpdate[State.Idle] = IdleUpdate;
		stateMachine.onStateUpdate[State.Active] = ActiveUpdate;
		stateMachine.onStateUpdate[State.LostTarget] = LostTargetUpdate;
		stateMachine.onStateUpdate[State.Deactivated] = DeactivatedUpdate;
		stateMachine.onStateUpdate[State.Opening] = OpeningUpdate;
		stateMachine.onStateUpdate[State.Closing] = ClosingUpdate;

		ResetDifficultyVariables();

		// Collider and health stay off while the turret is closed. OnStateEnter turns them on when
		// it opens and off once closing finishes.
		collider.enabled = false;
		_health = GetComponent<ActorHealth>();
		_health.enabled = false; // Only activate health when activated.

		if(_enemy.weapon != null)
		{
			_enemy.weapon.onWeaponFire = OnWeaponFire;
		}
	}

	void OnWeaponFire()
	{
		if(stateMachine.state == State.Active) // Only play fire animation if active.
		{
			_animation.Play("attack");
		}
	}

	void Start()
	{
		_onNode = AINodeMap.instance.GetClosestNode(transform.position);
		_lineOfSightMask = LayerPresets.WorldMask  | LayerPresets.DoorMask | LayerPresets.PropMask;
		_laserSight.enabled = false;

		StartCoroutine(stateMachine.UpdateRoutine());
		
		_didStartActivated = _isActivated; // Set when we reset the level.
	}

	void LateUpdate()
	{
		debugState = stateMachine.state;
		if(stateMachine.state != State.Active && 
           stateMachine.state != State.LostTarget && 
           stateMachine.state != State.Opening && 
           Time.deltaTime > 0.0f) // Don't blend if dt is 0.
		{
			// Outside the aiming states, eases the stored rotation toward the joint's local
			// rotation for this frame at twice the turn speed.
			_bearingRotation = Quaternion.Slerp(_bearingRotation, _bearingJoint.transform.localRotation, Time.deltaTime * _turnSpeed * 2.0f);
		}
		
		_bearingJoint.transform.localRotation = _bearingRotation;
	}

	void OnStateEnter(State oldState, State newState)
	{
		switch(oldState)
		{
		// Leaving Active releases the trigger so the weapon stops firing in other states.
		case State.Active:
		{
			// Stop firing.
			if(_enemy.weapon != null)
			{
				_enemy.weapon.isTriggerPulled = false;
			}
			break;
		}

		// Collider and health are turned off only after closing finishes, so the turret can still
		// be hit while it closes.
		case State.Closing:
		{
			collider.enabled = false;
			_health.enabled = false;
			break;
		}
		}

		switch(newState)
		{
		case State.Opening:
		{
			_enemy.audioSource.PlayOneShot(_openSound);
			collider.enabled = true;
			_health.enabled = true;
			_animation.Play("closed_to_open");

			// Do initial rotation towards target.
			Vector3 targetPosition = currentTarget.autoTargetPosition != null ? currentTarget.autoTargetPosition.position : currentTarget.transform.position + Vector3.up;
			// Points the stored rotation straight at the target on opening, with the body rotation
			// removed to make it local. This needs currentTarget to be set, and Idle only opens
			// once a target exists.
			Vector3 localRoation	 = targetPosition - _bearingJoint.position;
			Quaternion targetRotation = Quaternion.LookRotation(localRoation, Vector3.up);
			_bearingRotation = Quaternion.Inverse(transform.rotation) * targetRotation;

			break;
		}
		
		case State.Closing:
		{
			if(_enemy.audioSource.isPlaying) _enemy.audioSource.Stop();
			_enemy.audioSource.PlayOneShot(_closeSound);
			_laserSight.enabled = false;
			_animation.Play("open_to_closed");
			
			break;
		}

		case State.Active:
		{
			_animation.Play("open");
			// The turn sound is only assigned here. Update plays or pauses it depending on whether
			// the bearing moved.
			_enemy.audioSource.clip = _turnSound;
			_enemy.audioSource.loop = true;
			_laserSight.enabled = true;
			// Restarting the lock timer gives a newly acquired target the full lock duration.
			_targetLockTimer.Reset();

			break;
		}

		case State.LostTarget:
		{
			_searchingBeepTimer.Reset();
			_loseTargetTimer.Reset();
			break;
		}

		case State.Off:
		case State.Idle:
		{
			_animation.Play("closed");

			if(_enemy.audioSource.isPlaying) 
				_enemy.audioSource.Stop();

			break;
		}

		case State.Dead:
		{
			if(_enemy.audioSource.isPlaying) 
				_enemy.audioSource.Stop();
			break;
		}
		}
	}

	void Update()
	{
		// Update audio if deviant.
		if(stateMachine.state == State.Active || stateMachine.state == State.LostTarget)
		{
			// The looping turn sound plays only while the aim direction changed by more than 0.01
			// degrees since the last frame.
			if(Vector3.Angle(lastAimVector, _bearingJoint.forward) > 0.01f)
			{
				if(!_enemy.audioSource.isPlaying) 
					_enemy.audioSource.Play();
			}
			else
			{
				if(_enemy.audioSource.isPlaying) 
					_enemy.audioSource.Pause();
			}
			
			lastAimVector = _bearingJoint.forward;
		}
	}
	#endregion
	#region States
	IEnumerator OpeningUpdate()
	{
		// Waits about two seconds of game time before the turret becomes Active. A zero delta time
		// stalls the wait.
		float t = 0.0f;
		while(t < 2.0f)
		{
			yield return null;
			t += Time.deltaTime;
		}

		stateMachine.state = State.Active;
	}

	IEnumerator ClosingUpdate()
	{
		float t = 0.0f;
		while(t < 2.0f)
		{
			yield return null;
			t += Time.deltaTime;
		}
		
		stateMachine.state = State.Idle;
	}

	IEnumerator IdleUpdate()
	{
		// Polls every 0.2 seconds. Once a target is set, either by FindTarget or by taking damage,
		// the next pass opens the turret.
		if(currentTarget == null)
		{
			FindTarget();
		}
		else
		{
			stateMachine.state = State.Opening;
			yield break;
		}

		yield return new WaitForSeconds(0.2f);
	}

	Vector3 lastAimVector;
	IEnumerator ActiveUpdate()
	{
		if(currentTarget == null)
		{
			stateMachine.state = State.LostTarget;
			yield break;
		}

		UpdateLaserSight();

		Vector3 targetPosition = currentTarget.autoTargetPosition != null ? currentTarget.autoTargetPosition.position : currentTarget.transform.position + Vector3.up;
		
		// Without line of sight the turret keeps aiming at the last place it saw the target, and
		// the lock timer is left to run.
		_hasTargetLineOfSight = CheckLineOfSight(currentTarget);
		if(_enemy.weapon != null)
		{
			// Fires only while the laser ray hits the target, which UpdateLaserSight has just
			// worked out.
			_enemy.weapon.isTriggerPulled = _aimingAtTarget;
		}
		
		if(_hasTargetLineOfSight)
		{
			_lastKnownTargetLocation = targetPosition;
			_targetLockTimer.Reset();
		}

		AimAtTarget(_lastKnownTargetLocation);

		// Update lock countdown.
		_targetLockTimer.Update(Time.deltaTime);
		if(_targetLockTimer.hasFinished)
		{
			stateMachine.state = State.LostTarget;
			yield break;
		}
		else if(!PlayerUtils.IsNearToPlayers(transform.position, 50.0f))
		{
			stateMachine.state = State.Closing;
			yield break;
		}
	}

	IEnumerator DeactivatedUpdate()
	{
		// Deactivated moves to Idle once a player comes within 40 units.
		if(PlayerUtils.IsNearToPlayers(transform.position, 40.0f))
		{
			stateMachine.state = State.Idle;
			yield break;
		}

		yield return new WaitForSeconds(0.2f);
	}

	IEnumerator LostTargetUpdate()
	{
		_searchingBeepTimer.Update(Time.deltaTime);
		if(_searchingBeepTimer.hasFinished)
		{
			_enemy.audioSource.PlayOneShot(_beepSound);
			_searchingBeepTimer.Reset();
		}

		_loseTargetTimer.Update(Time.deltaTime);
		// While the level alarm is triggered the search never times out, so the turret keeps
		// sweeping.
		if(_loseTargetTimer.hasFinished &&
           !LevelManager.instance.isAlarmTriggered)
		{
			stateMachine.state = State.Closing;
			yield break;
		}

		// Keep player crosshair visible.
		UpdateLaserSight();

		// Search for target.
		FindTarget();

		// Search animation
		if(Time.deltaTime > 0.0f)
		{
			// Levels the forward vector so the sweep settles back to horizontal, then adds a yaw
			// step of turnSpeed times delta time. At 45 degrees per second and 60 fps, that step
			// is 0.75 degrees per frame.
			Vector3 normalFlatForward = (_bearingJoint.forward);
			normalFlatForward.y = 0.0f;
			
			_bearingRotation = Quaternion.RotateTowards(_bearingJoint.localRotation, 
			                                            Quaternion.Inverse(transform.rotation) * 
			                                            Quaternion.LookRotation(normalFlatForward.normalized, Vector3.up), 
			                                            _turnSpeed * Time.deltaTime);
			
			_bearingRotation = _bearingRotation * Quaternion.AngleAxis(_turnSpeed * Time.deltaTime, Vector3.up);
		}

		// FindTarget above may have set a target, which sends the turret straight back to Active.
		if(currentTarget != null)
		{
			stateMachine.state = State.Active;
			yield break;
		}
	}
	#endregion
	
	void UpdateLaserSight()
	{
		_aimingAtTarget = false;
		RaycastHit hit = new RaycastHit();
		// Casts an unlimited-range ray along the laser and places the laser's second point
		// hit.distance along z. When nothing is hit, that point is left where it was.
		if(Physics.Raycast(_laserSight.transform.position, _laserSight.transform.forward, out hit, float.PositiveInfinity, _laserSightLayerMask))
		{
			if(currentTarget != null && hit.collider.gameObject == currentTarget.gameObject)
			{
				_aimingAtTarget = true;
			}
				
			_laserSight.SetPosition(1, new Vector3(0.0f, 0.0f, hit.distance));
		}
	}
	
	bool CheckLineOfSight(Actor target)
	{
		Vector3 targetPosition = target.autoTargetPosition != null ? target.autoTargetPosition.position : target.transform.position + Vector3.up;
		Vector3 toTarget 		= targetPosition-_lineOfSightSamplePosition.position;
		
		AINode onNode			= target.GetClosestNode();
		// The node-map visibility test gates the raycast, and failing it means no sight whatever
		// the geometry.
		bool    canSeeTarget	= AINodeMap.instance.CanSee(_onNode, onNode);
		
		if(canSeeTarget)
		{
			RaycastHit hit = new RaycastHit();
			if(Physics.Raycast(_lineOfSightSamplePosition.position, toTarget.normalized, out hit, toTarget.magnitude, _lineOfSightMask))
			{
				// A blocking hit counts as sight only if it is the target itself, and a ray with
				// no hit over the full distance means the path is clear.
				return (hit.collider.gameObject == target.gameObject);
			}
			
			return true;
		}
		
		return false;
	}

	void AimAtTarget(Vector3 targetPosition)
	{
		// Compute orientation to target.
		if(Time.deltaTime > 0.0f)
		{
			Vector3 localRoation	 = targetPosition - _bearingJoint.position;
			Quaternion targetRotation = Quaternion.LookRotation(localRoation.normalized, Vector3.up);
			// Turns toward the target by at most turnSpeed degrees per second: at 45 and 0.02
			// seconds per frame, that is 0.9 degrees.
			_bearingRotation = Quaternion.RotateTowards(_bearingRotation, Quaternion.Inverse(transform.rotation) * targetRotation, _turnSpeed * Time.deltaTime);
		}
	}

	void FindTarget()
	{
		// Look for a player to attack.
		currentTarget = null;
		// The previous target is cleared first, so a search that finds nothing leaves the turret
		// without a target.
		List<GameObject> players = PlayerManager.instance.GetPlayerObjects();
		
		// Picks the first player in list order that is alive, not downed and passes both
		// visibility tests.
		foreach(GameObject player in players)
		{
			Actor actor = player.GetComponent<Actor>();
			if(actor != null && actor.health != null && !actor.health.isDead && !actor.health.isDowned)
			{
				AINode targetNode = actor.GetClosestNode();
				AINode onNode = _enemy.GetClosestNode();

				if(AINodeMap.instance.CanSee(onNode, targetNode) &&
				   CheckLineOfSight(actor))
				{
					currentTarget = actor;
					return; // Only find 1 target.
				}
			}
		}
	}

	public void Activate()
	{
		// Has no effect on a turret that is already activated. Otherwise it sets Idle so the
		// turret starts searching.
		if(!_isActivated)
		{
			stateMachine.state = State.Idle;
			_isActivated = true;
		}
	}

	void OnDamageInflicted(DamageInfo damageInfo)
	{
		// A hit taken while the turret has no target makes the attacker the target and the shot's
		// origin the last known location.
		if(!_health.isDead &&
		   currentTarget == null)
		{
			currentTarget = damageInfo.attackingActor;
			_lastKnownTargetLocation = damageInfo.fromPosition;
		}
	}

	void OnDeath(DeathInfo deathInfo)
	{
		if(_enemy.audioSource.isPlaying)
			_enemy.audioSource.Stop();

		// Disable collider and health once dead.
		collider.enabled = false;
		_health.enabled = false;
		stateMachine.state = State.Dead;
		_removeOnDeath.SetActive(false);
	}

	void OnLevelWasLoaded(int level)
	{
		ResetDifficultyVariables();
	}

	void ResetDifficultyVariables()
	{
		LevelMetadata.DifficultyMultipliers multipliers = GameSession.CurrentDifficultyMultipliers;

		// Timer lengths scale with the difficulty's aim-time multiplier, so a lock duration of 1
		// with a multiplier of 1.5 gives 1.5 seconds. The timers are rebuilt on every level load
		// and restart.
		_targetLockTimer = new Framework.GameTimer(_targetLockDuration * multipliers.aimTime);
		_loseTargetTimer = new Framework.GameTimer(_loseTargetDuration * multipliers.aimTime);
		_searchingBeepTimer = new Framework.GameTimer(1.0f * multipliers.aimTime);
	}

	void OnRestartLevel()
	{
		ResetDifficultyVariables();
		_laserSight.enabled = false;
		// Restores the activation and starting state the turret had at Start, with no target.
		_isActivated = _didStartActivated;
		collider.enabled = false;
		_health.enabled = false;
		_animation.Play("closed");
		currentTarget = null;
		stateMachine.state = _isActivated ? State.Idle : State.Off;

		// Toggle back on.
		_removeOnDeath.SetActive(true);
	}
}
