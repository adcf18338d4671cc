/*
 * Drives a walking enemy through idle, walk, turn, shoot, kick, cooldown and death using a state
 * machine whose per-state coroutines run from the routine started in Start. OnStateEnter applies
 * the side effects of leaving and entering states: enabling movement, releasing triggers, sounds
 * and animation crossfades. Separately from the animation, the hip joint is steered toward the
 * next path node or the target through _currentHipRotation, and LateUpdate writes it back every
 * frame. LateUpdate also turns toe touchdowns into footsteps and player shakes, and loops movement
 * audio while the body moves. Timers set how long walking and attacking last before the state is
 * checked again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Walker : AIBase
{
	
	[SerializeField]
	float _hipTurnSpeed = 90;
	/// <summary>
	/// Degrees. Caps the hip twist relative to the body and scales the turn thresholds: with 90,
	/// Turning switches to Attacking below 9 degrees, and Cooldown and Attacking switch away above
	/// 72 degrees.
	/// </summary>
	[SerializeField]
	float _maxHipRotation = 90;
	[SerializeField]
	Animation _animation = null;
	[SerializeField]
	Transform _hipJoint = null;
	[SerializeField]
	Transform[] _toeJoints = null;
	
	[SerializeField]
	float _minWalkTime = 1;
	/// <summary>
	/// Minimum walking time before Walking may switch to Turning; reset on each entry to Walking.
	/// </summary>
	Framework.GameTimer _inWalkTimer;
	
	[SerializeField]
	float _attackStartDelay = 0.4f;
	Framework.GameTimer _attackDelayTimer;
	[SerializeField]
	float _minAttackTime = 0.4f;
	Framework.GameTimer _inAttackTimer;
	
	[SerializeField]
	float _movementCrossfadeSpeed = 0.3f;
	
	[SerializeField]
	MultiAudioSource _movementAudioSource = null;
	[SerializeField]
	MultiSoundBank _footstepSoundbank = null;
	[SerializeField]
	MultiSoundBank _movementSoundbank = null;
	
	[SerializeField]
	AudioClip _beginAttackSound = null;
	[SerializeField]
	AudioClip _endAttackSound = null;
	
	[SerializeField]
	Weapon _meleeWeapon = null;
	
	[SerializeField]
	float _meleeAttackCone = 20;
	[SerializeField]
	float _meleeAttackRange = 6;
	[SerializeField]
	float _meleeAttackDuration = 1;
	/// <summary>
	/// Length of a kick. The kick weapon fires 0.15 s in, and Melee moves on to Attacking when this
	/// finishes.
	/// </summary>
	Framework.GameTimer _meleeAttackTimer;
	
	[SerializeField]
    MultiSoundBank _explosionSound = null;
    
    [SerializeField]
    float _targetFocusDuration = 10;
    /// <summary>
    /// Advanced in Update. While it runs, Walking and Turning keep the current target instead of
    /// searching for another.
    /// </summary>
    Framework.GameTimer _targetFocusTimer;
	
	public FSM<State> stateMachine;
	
	public State currentState;
	
	public enum State
	{
		Idle,
		Walking,
		Turning,
		Attacking,
		Melee,
		Cooldown,
		Dead
	};
	
	Quaternion _currentHipRotation;
	/// <summary>
	/// One flag per toe, true when it was below the ground height last frame; all start true, so no
	/// footstep plays on the first frame.
	/// </summary>
	bool[] _toeJointsOnGround;
	/// <summary>
	/// Hip direction in body space from the previous LateUpdate, compared against to detect
	/// twisting.
	/// </summary>
	Vector3 _lastHipForward;
	
	protected override void Awake ()
	{
		base.Awake ();
		
		stateMachine = new FSM<State>(State.Idle);
		stateMachine.onStateUpdate[State.Walking] = WalkingUpdate;
		stateMachine.onStateUpdate[State.Attacking] = AttackingUpdate;
		stateMachine.onStateUpdate[State.Turning] = TurningUpdate;
		stateMachine.onStateUpdate[State.Cooldown] = CooldownUpdate;
		stateMachine.onStateUpdate[State.Idle] = IdleUpdate;
		stateMachine.onStateUpdate[State.Dead] = DeadUpdate;
		stateMachine.onStateUpdate[State.Melee] = MeleeUpdate;
		
		stateMachine.onStateEnter += OnStateEnter;
		
		_currentHipRotation = Quaternion.identity;
		_toeJointsOnGround = new bool[_toeJoints.Length];
		for (int i = 0; i < _toeJointsOnGround.Length; ++i)
		{
			_toeJointsOnGround[i] = true;
		}
		
		_inWalkTimer = new Framework.GameTimer(_minWalkTime);
		_inAttackTimer = new Framework.GameTimer(_minAttackTime);
		_attackDelayTimer = new Framework.GameTimer(_attackStartDelay);
		_meleeAttackTimer = new Framework.GameTimer(_meleeAttackDuration);
		_targetFocusTimer = new Framework.GameTimer(_targetFocusDuration);
	}
	
	
	void OnWake()
	{
		MonoBehaviour[] monoBehaviours = FindObjectsOfType(typeof(MonoBehaviour)) as MonoBehaviour[];
		foreach(MonoBehaviour mono in monoBehaviours)
		{
			mono.SendMessage("OnWalkerWake", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	protected override void Start ()
	{
		base.Start ();
		
		StartCoroutine(stateMachine.UpdateRoutine());
		
		_animation.Stop();
		_inWalkTimer.Reset();
		_inAttackTimer.Reset();
		_targetFocusTimer.Reset();
		
		currentNode = _enemy.GetClosestNode();
		
		_animation.Play("idle");
		
		_meleeWeapon.Init(_enemy, false);
		
		_enemyMovement.enabled = false;
	}
	
	/// <summary>
	/// Leaving Idle re-enables movement and broadcasts OnWalkerWake, so the broadcast repeats each
	/// time the walker wakes, including after a level restart.
	/// </summary>
	void OnStateEnter(State oldState, State newState)
	{
		// from
		switch(oldState)
		{
		case State.Idle:
			_enemyMovement.enabled = true;
			
			OnWake();
			
			break;
		case State.Attacking:
			StopMovement();
			
			_enemy.weapon.isTriggerPulled = false;
			break;
		case State.Walking:
		case State.Turning:
			StopMovement();
			break;
		case State.Melee:
			StopMovement();
			_meleeWeapon.isTriggerPulled = false;
			break;
		}
		
		// to
		switch(newState)
		{
		case State.Dead:
			_enemy.audioSource.PlayOneShot(_explosionSound);
			_animation.CrossFade("death");
            break;
		case State.Idle:
			_animation.CrossFade("idle", _movementCrossfadeSpeed);
			_enemyMovement.enabled = false;
			break;
		case State.Walking:
			_inWalkTimer.Reset();
			break;
		case State.Turning:
			_animation.CrossFade("turning", _movementCrossfadeSpeed);
			break;
		case State.Attacking:
			_enemy.audioSource.PlayOneShot(_beginAttackSound, 1.0f);
			
			_attackDelayTimer.Reset();
			_inAttackTimer.Reset();
			
			_animation.CrossFade("attack_shoot_IN", _movementCrossfadeSpeed);
			break;
		case State.Cooldown:
			_enemy.audioSource.PlayOneShot(_endAttackSound, 1.0f);
			_animation.CrossFade("attack_shoot_OUT", _movementCrossfadeSpeed);
			break;
 		case State.Melee:
            _meleeAttackTimer.Reset();
            
			// Stopping the clip first makes the crossfade replay the kick from its start on each
			// new Melee entry.
			_animation.Stop("attack_kick");
			_animation.CrossFade("attack_kick");
			break;
		}
 	}
	
	void LateUpdate()
	{
		// With a zero timestep (paused), toe flags and hip tracking are left unchanged.
		if (Time.deltaTime == 0)
			return;
		
		currentState = stateMachine.state;
		
		// Applied every LateUpdate so the steered hip rotation replaces whatever the animation
		// posed for the hip.
		_hipJoint.localRotation = _currentHipRotation;
		Vector3 hipForward = transform.InverseTransformDirection(_hipJoint.forward);
				
		bool isOnGround = true;
		
		for (int i = 0; i < _toeJoints.Length; ++i)
		{
			// A toe counts as grounded below world height 0.25, and a change from airborne to
			// grounded is a footstep.
			bool toeIsOnGround = _toeJoints[i].position.y < 0.25f;
			
			// just hit ground
			if (toeIsOnGround && !_toeJointsOnGround[i])
			{
				_enemy.audioSource.PlayOneShot(_footstepSoundbank);
				
				foreach(var player in SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects())
				{
					Player p = player.GetComponent<Player>();
					p.ShakeFromPosition(transform.position, 1f, 0.5f, 20f);
				}
			}
			
			_toeJointsOnGround[i] = toeIsOnGround;
			
			if (!toeIsOnGround)
			{
				isOnGround = false;
			}
		}
		
		// Moving means a toe is lifted or the hip turned more than 0.1 degrees since the last
		// frame; the looped movement sound plays only then.
		bool isMoving = !isOnGround || Vector3.Angle(hipForward, _lastHipForward) > 0.1f;
		
		// should be disabled
		if (!isMoving && _movementAudioSource.isPlaying)
		{
			_movementAudioSource.Stop();
		}
		// should be enabled
		else if (isMoving && !_movementAudioSource.isPlaying)
		{
			_movementAudioSource.clip = _movementSoundbank.GetClip();
			_movementAudioSource.loop = true;
			_movementAudioSource.Play();
		}
		
		_lastHipForward = hipForward;
	}
	
	IEnumerator IdleUpdate()
    {
		// Polled every 0.2 s: with no valid target it searches, and once a target is valid a later
		// pass starts walking.
		if (!TargetIsValid())
		{
			if (FindTarget())
			{
                _targetFocusTimer.Reset();
            }
		}
		else
		{
			stateMachine.state = State.Walking;
		}
        
        yield return new WaitForSeconds (0.2f);
    }
    
	IEnumerator MeleeUpdate()
    {
         _meleeAttackTimer.Update(Time.deltaTime);
		 // The trigger stays held from 0.15 s until Melee is left, when OnStateEnter releases it.
		 if (_meleeAttackTimer.GetTimePassed() > 0.15f)
		 {
			 _meleeWeapon.isTriggerPulled = true;
		 }
		
		if (currentTarget != null)
		{
			_meleeWeapon.transform.LookAt(currentTarget.transform.position); // aim immediately
			FacePosition(currentTarget.transform.position);
		}
		AimAtTarget();
		
		if (_meleeAttackTimer.hasFinished)
		{
			stateMachine.state = State.Attacking;
		}
		
        yield break;
    }
    
    IEnumerator CooldownUpdate()
    {	
		if (CheckForMelee())
		{
			stateMachine.state = State.Melee;
			yield break;
		}
        
		// Keeps aiming until the shoot-out clip ends; a death during this wait is checked
		// afterwards so the Dead state isn't overwritten.
		while (_animation.isPlaying)
		{
			AimAtTarget();
			yield return null;
		}
		if (stateMachine.state == State.Dead)
			yield break;
        
		if (!TargetIsValid())
		{
			stateMachine.state = State.Walking;
		}
		else if (HasCoarseLineOfSight() && HasFineLineOfSight())
		{
			Vector3 toTarget = GetToTargetVector();
			// A target more than 80% of the hip limit off the body axis needs turning first, for
			// example more than 72 degrees with a limit of 90.
			if (Vector3.Angle(toTarget, transform.forward) > _maxHipRotation * 0.8f)
			{
				stateMachine.state = State.Turning;
			}
			else
			{
				stateMachine.state = State.Walking;
			}
		}
		else
		{
			stateMachine.state = State.Walking;
		}
	}
    
    IEnumerator DeadUpdate()
    {
		// Explosions and the object's destruction wait until the death clip has finished.
		while (_animation.isPlaying)
		{
			yield return null;
		}
		
    		
		_enemy.CreateExplosions();
    		
		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, _enemy.audioSource.transform.position,
     		_enemy.audioSource.maxDistance, 0.0f);
    		
         SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, _enemy.audioSource.transform.position,
    		_enemy.audioSource.maxDistance, 0.05f);
    		
    		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, _enemy.audioSource.transform.position,
    		_enemy.audioSource.maxDistance, 0.15f);

		ObjectTracker.TrackedDestroy(gameObject);
    }
    
    IEnumerator WalkingUpdate()
	{
		if (_targetFocusTimer.hasFinished && FindTarget())
		{
            _targetFocusTimer.Reset();
        }
        
		if (CheckForMelee())
		{
			stateMachine.state = State.Melee;
			yield break;
		}
		
		// stop walking when this timer is over
		if (TargetIsValid())
		{
			// The walk timer advances only while a target is valid; without one, walking goes on
			// following nodes.
			_inWalkTimer.Update(Time.deltaTime);
			
			// when not walking, check for other state
			if (_inWalkTimer.hasFinished)
			{
				if (HasCoarseLineOfSight() && HasFineLineOfSight())
				{
					stateMachine.state = State.Turning;
					yield break;
				}
			}
		}
		
		UpdateWalkingAnimation();
		
		bool allToesOnGround = true;
		foreach(bool toeOnGround in _toeJointsOnGround)
		{
			if (!toeOnGround)
			{
				allToesOnGround = false;
				break;
			}
		}
		
		// With every toe planted, this clears the movement input that FollowNodes just set, so
		// input remains only while a foot is lifted.
		if (allToesOnGround)
		{
			_enemyMovement.inputMovement = Vector3.zero;
			_enemyMovement.inputTurn = 0;
		}
	}
	
	/// <summary>
	/// Twists the hip toward the next node, clamped to the hip limit and turned at _hipTurnSpeed
	/// per second, then picks walk, turning or idle from the input FollowNodes produced.
	/// </summary>
	void UpdateWalkingAnimation()
	{
		if (Time.deltaTime == 0)
			return;
			
		Vector3 walkForward = transform.forward;
		if (currentNode != null)
		{
			walkForward = currentNode.position - transform.position;
			walkForward.y = 0;
			walkForward = walkForward.normalized;
		}
		
		Quaternion targetRotation = Quaternion.LookRotation(walkForward, Vector3.up);
		Quaternion hipRotation = Quaternion.Inverse(transform.rotation) * targetRotation;
		hipRotation = Quaternion.RotateTowards(Quaternion.identity, hipRotation, _maxHipRotation);
		_currentHipRotation = Quaternion.RotateTowards(_currentHipRotation, hipRotation, _hipTurnSpeed * Time.deltaTime);
		
		FollowNodes(false);
		
		if (_enemyMovement.inputMovement.magnitude > 0.2f)
		{
			_animation.CrossFade("walk", _movementCrossfadeSpeed);
		}
		else if (Mathf.Abs(_enemyMovement.inputTurn) > 0.01f)
		{
			_animation.CrossFade("turning", _movementCrossfadeSpeed);
		}
		else
		{
			_animation.CrossFade("idle", _movementCrossfadeSpeed);
		}
	}
	
	IEnumerator TurningUpdate()
	{
		if (_targetFocusTimer.hasFinished && FindTarget())
		{
            _targetFocusTimer.Reset();
        }
        
		if (CheckForMelee())
		{
			stateMachine.state = State.Melee;
			yield break;
		}
		
		if (!TargetIsValid())
		{
			stateMachine.state = State.Walking;
			yield break;
		}
		
		AimAtTarget();
		
		Vector3 toTarget = GetToTargetVector();
		float angle = Vector3.Angle(toTarget, transform.forward);
		if (angle < _maxHipRotation * 0.1f)
		{
			stateMachine.state = State.Attacking;
		}
		else
		{
			Quaternion targetRot = Quaternion.FromToRotation(transform.forward, toTarget);
			// DeltaAngle maps the yaw into -180..180, so a target 40 degrees left reads 320,
			// becomes -40, and gives a turn input of -4.
			_enemyMovement.inputTurn = Mathf.DeltaAngle(0, targetRot.eulerAngles.y) * 0.1f;
			_enemyMovement.inputMovement = Vector3.zero;
		}
	}
	
	IEnumerator AttackingUpdate()
	{
		if (CheckForMelee())
		{
			stateMachine.state = State.Melee;
			yield break;
		}
		
		// The loop clip starts once the attack-in clip stops playing.
		if (!_animation.isPlaying)
			_animation.Play("attack_shoot_LOOP");
		
		if (!TargetIsValid())
		{
			stateMachine.state = State.Cooldown;
			yield break;
		}
		AimAtTarget();
		
		_attackDelayTimer.Update(Time.deltaTime);
		if (_attackDelayTimer.hasFinished)
		{
			_enemy.weapon.isTriggerPulled = true;
		}
		else
		{
			_enemy.weapon.isTriggerPulled = false;
		}
		
		_inAttackTimer.Update(Time.deltaTime);
		
		// when minimum attack time is over, check to see if we should cooldown
		if (_inAttackTimer.hasFinished)
		{
			// After the minimum attack time, cool down when sight is lost or the target leaves 80%
			// of the hip limit.
			if (!HasCoarseLineOfSight() || !HasFineLineOfSight())
			{
				stateMachine.state = State.Cooldown;
				yield break;
			}
			
			Vector3 toTarget = GetToTargetVector();
			if (Vector3.Angle(toTarget, transform.forward) > _maxHipRotation * 0.8f)
			{
				stateMachine.state = State.Cooldown;
				yield break;
			}
		}
		
	}
	
	/// <summary>
	/// True when the target is within _meleeAttackRange horizontally and within _meleeAttackCone
	/// degrees of the body's forward; with the defaults, a target 4 away at 15 degrees triggers a
	/// kick.
	/// </summary>
	bool CheckForMelee()
	{
		if (currentTarget != null)
		{
			Vector3 toTarget = currentTarget.transform.position - transform.position;
			toTarget.y = 0;
			if (toTarget.magnitude < _meleeAttackRange && Vector3.Angle(toTarget, transform.forward) < _meleeAttackCone)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Twists the hip toward the target's autoTargetPosition, clamped to the hip limit, and reports
	/// whether the hip is within three frames' worth of turning of that direction.
	/// </summary>
	bool AimAtTarget()
	{
		if (currentTarget != null)
		{
			Vector3 target = currentTarget.autoTargetPosition.position;
			Vector3 toTarget = target - _hipJoint.position;
			
			Quaternion targetRotation = Quaternion.LookRotation(toTarget, Vector3.up);
			Quaternion hipRotation = Quaternion.Inverse(transform.rotation) * targetRotation;
			hipRotation = Quaternion.RotateTowards(Quaternion.identity, hipRotation, _maxHipRotation);
			if (Time.deltaTime != 0)
			{
				_currentHipRotation = Quaternion.RotateTowards(_currentHipRotation, hipRotation, _hipTurnSpeed * Time.deltaTime);
			}
			
			// return true if we're close enough to target
			return Vector3.Angle(_hipJoint.forward, toTarget.normalized) < (_hipTurnSpeed * 3 * Time.deltaTime);
		}
		
		return false;
	}
		
	/// <summary>
	/// Flattened, normalized direction to the target, or Vector3.forward when there is none.
	/// </summary>
	Vector3 GetToTargetVector()
	{
		if (currentTarget == null)
			return Vector3.forward;
		
		Vector3 toTarget = currentTarget.transform.position - transform.position;
		toTarget.y = 0;
		return toTarget.normalized;
	}
	
	protected override void OnRestartLevel()
	{
		base.OnRestartLevel();
		
		stateMachine.state = State.Idle;
		// StopAllCoroutines also ends the state machine's routine, so a fresh one is started in
		// Idle.
		StopAllCoroutines();
		StartCoroutine(stateMachine.UpdateRoutine());
	}
	
	void OnDeath(DeathInfo deathInfo)
	{
		// Entering Dead plays the death clip, and DeadUpdate then destroys the object; every
		// MonoBehaviour is then sent OnWalkerDeath.
		stateMachine.state = State.Dead;
		
		MonoBehaviour[] monoBehaviours = FindObjectsOfType(typeof(MonoBehaviour)) as MonoBehaviour[];
		foreach(MonoBehaviour mono in monoBehaviours)
		{
			mono.SendMessage("OnWalkerDeath", SendMessageOptions.DontRequireReceiver);
		}
	}
    
    void Update()
    {
        _targetFocusTimer.Update(Time.deltaTime);
    }
}
