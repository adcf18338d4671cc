/*
 * Moves a player each physics step through a CharacterController. Velocity blends toward an
 * input-driven target at separate ground, air and slowing rates, gravity is added, and velocity is
 * then measured from the distance actually moved. Local players also apply look input here.
 * Network clones run a separate predicted CharacterController from the last synced state and steer
 * their visible body toward it. SerializeMultiplayerView writes or reads the sync fields, and
 * Knock and OnResurrection adjust velocity and that shared state.
 */
using System;
using UnityEngine;

/// <summary>
/// The primary movement script for the player. This class interfaces with Unity's
/// CharacterController to apply player movement. It also handles separate velocity calculations
/// so that the character can be translated via controller input or gravity, and so that external
/// forces that act on the player position can be tracked and applied through the actor's CharacterController in one batch.
/// </summary>
public class PlayerMovement : MonoBehaviour 
{
	[SerializeField] float _moveSpeed = 10;
	[SerializeField] float _acceleration = 10;
	[SerializeField] float _decelerationMultiplier = 1;
	[SerializeField] Transform _lookVector;
	[SerializeField] float _pitchAngleLimit = 80;
	[SerializeField] float _airMovement = .5f;
	[SerializeField] float _gravityMultiplier = 2;
	/// <summary>
	/// The gap to the predicted position is divided by this to get a clone's steering speed. Larger
	/// values make the clone follow more loosely.
	/// </summary>
	[SerializeField] float _networkInterpolationFactor = 5;
	/// <summary>
	/// If a received position is farther away than this, the clone snaps to it instead of
	/// interpolating.
	/// </summary>
	[SerializeField] float _maxInterpolatonDelta = 0.5f;
	[SerializeField] float _lookSpringSpeed = 5;

	//reference for debug to create artificial networj lag
	[SerializeField] float _debugSimulatedPacketLoss = 0;

	/// <summary>
	/// Recomputed each FixedUpdate from the actual displacement, so speed lost to collisions is
	/// dropped.
	/// </summary>
	public Vector3 velocity {get; private set;}
	PlayerControls _controls;

	Player _player;
	CharacterController _characterController;

	/// <summary>
	/// Last state written or received; _lastSyncedRotation holds look pitch in x and body yaw in y.
	/// </summary>
	Vector3 _lastSyncedPosition;
	Vector3 _lastSyncedVelocity;
	Vector3 _lastSyncedRotation;
	/// <summary>
	/// Velocity the predicted body simulates with. Each accepted update resets it.
	/// </summary>
	Vector3 _predictedVelocity;

    /// <summary>
    /// Created only for network clones. It is a separate object that simulates where the remote
    /// player should be.
    /// </summary>
    CharacterController _predictedCharacterPosition;

	/// <summary>
	/// Length 0 until Knock sets a duration. While it runs, acceleration is zero.
	/// </summary>
	Framework.GameTimer _knockedTimer;

	void Awake()
    {
		_controls = GetComponent<PlayerControls>();
		_player = GetComponent<Player>();
		_characterController = GetComponent<CharacterController>();

		_lastSyncedPosition = transform.position;
		_lastSyncedRotation = Vector3.zero;
		_lastSyncedVelocity = Vector3.zero;
		_predictedVelocity = Vector3.zero;

		_knockedTimer = new Framework.GameTimer(0);
    }

    void Start()
    {
	    velocity = Vector3.zero;
    }

    /// <summary>
    /// Only clones get a predicted body, and the null check keeps it from being created twice. It
    /// copies the collider shape so it collides the same way, and it is parented beside the player
    /// rather than under it, on its own layer.
    /// </summary>
    void OnPlayerInitialised()
    {
        if(_player.isNetworkClone && _predictedCharacterPosition == null)
        {
            GameObject predictedPosObj = new GameObject("Predicted position for " + gameObject.name, typeof(CharacterController));

            _predictedCharacterPosition = predictedPosObj.GetComponent<CharacterController>();

            _predictedCharacterPosition.slopeLimit = _characterController.slopeLimit;
            _predictedCharacterPosition.stepOffset = _characterController.stepOffset;
            _predictedCharacterPosition.center = _characterController.center;
            _predictedCharacterPosition.radius = _characterController.radius;
            _predictedCharacterPosition.height = _characterController.height;
            predictedPosObj.transform.position = transform.position;
            predictedPosObj.transform.parent = transform.parent;
            predictedPosObj.layer = LayerPresets.NetworkPrediction;
        }
    }

	/// <summary>
	/// The predicted body is not a child of the player, so it has to be destroyed here.
	/// </summary>
	void OnDestroy()
    {
        if (_predictedCharacterPosition != null)
	    {
            Destroy(_predictedCharacterPosition.gameObject);
	    }
	}

    void UpdateNetworkClone()
    {
        float curPitch = _lookVector.localRotation.eulerAngles.x; //i believe this sometimes wrecks havoc when transitioning from +q to -q for the rotated vector.
        // Each step moves pitch halfway toward the synced pitch. LerpAngle takes the short way
        // across the 0/360 wrap.
        curPitch = Mathf.LerpAngle(curPitch, _lastSyncedRotation.x, .5f);
        _lookVector.localRotation = Quaternion.Euler(curPitch, 0, 0);
    }

    void OnLookDelta(Vector2 lookDelta)
    {
        // lookDelta is in radians and is converted to degrees. The call does nothing for clones
        // and for dead players.
        if(!_player.isNetworkClone && !_player.actorHealth.isDead)
	    {
            float curPitch = _lookVector.localRotation.eulerAngles.x;
            //horz look
            transform.Rotate(0, lookDelta.x * Mathf.Rad2Deg, 0);
            //vert look  
            float pitchDelta = lookDelta.y * Mathf.Rad2Deg;
            // eulerAngles.x is reported in 0..360, so values above 90 stand for negative pitch.
            // For example, 350 becomes -10, which lets the clamp to ±_pitchAngleLimit work.
            if( curPitch > 90 )
            {
                curPitch -= 360;
            }
            curPitch = Mathf.Clamp(curPitch + pitchDelta, -_pitchAngleLimit, _pitchAngleLimit);
            if(_controls.lookSpringActivated)
            {
                // Each call moves pitch a fraction Time.deltaTime × _lookSpringSpeed of the way
                // back to level. For example, 0.02 × 5 gives 10%.
                curPitch = Mathf.Lerp(curPitch, 0, Time.deltaTime * _lookSpringSpeed);
            }
            _lookVector.localRotation = Quaternion.Euler(curPitch, 0, 0);
	    }
    }
    
    /// <summary>
    /// Uses Character Controller cannon of movement to apply velocity based upon inputs
    /// This updates before Actuator joint based physics update so that joints can read
    /// a character angle that is in a recent translated pos
    /// </summary>
    void FixedUpdate()
    {
        // Skips the step when no time has passed.
        if (Time.deltaTime < float.Epsilon)
        {
            return;
        }

        //movement
        Vector2 moveInput = _controls.movement;
        Vector3 targetVelocity = Vector3.zero;

        // Dead, downed or reviving players keep a zero target, so they slow to a stop while
        // gravity still applies.
        if (!_player.actorHealth.isDead && !_player.actorHealth.isDowned && !_player.isReviving)
        {
            if (_player.isNetworkClone)
            {
                UpdateNetworkClone();
            }
            else
            {
                OnLookDelta(_controls.GetFrameLookDelta());
            }

            if (!_player.actorHealth.isDowned)
            {
                Vector3 convertedDeltaPos = new Vector3(moveInput.x, 0, moveInput.y);
                // Only over-length input is normalized. A diagonal of (1,1) has squared length 2
                // and becomes about (0.71, 0.71), so speed stays at _moveSpeed, while light stick
                // input keeps its smaller size.
                if (convertedDeltaPos.sqrMagnitude > 1)
                {
                    convertedDeltaPos.Normalize();
                }
                targetVelocity = transform.TransformDirection(convertedDeltaPos * _moveSpeed);
            }
        }

        //clamps acceleration, to default or airmovement ratios
        //lets me have better control over values with still a single acceleration factor
        float acceleration = _acceleration;
        if (!_characterController.isGrounded)
        {
            acceleration *= _airMovement;
        }

        // Slowing toward a smaller target speed also multiplies the rate by
        // _decelerationMultiplier. With the defaults, the base rate is 10 on the ground and 5 in
        // the air.
        if (targetVelocity.sqrMagnitude < velocity.sqrMagnitude)
        {
            acceleration *= _decelerationMultiplier;
        }

        _knockedTimer.Update(Time.deltaTime);
        // During a knock, the input blend adds nothing, so the knocked velocity changes only
        // through gravity and collisions.
        if (_knockedTimer.running && !_knockedTimer.hasFinished)
        {
            acceleration = 0;
        }

        Vector3 prevPos = transform.position;
        CollisionFlags collisionFlags;

        if (!_player.isNetworkClone)
        {
            //character controller true movement
            Vector3 velocityDelta = (targetVelocity - velocity) * Mathf.Clamp01(Time.fixedDeltaTime * acceleration);
            // Each step closes a fraction of the gap to the target speed, clamped to 1 so it never
            // overshoots. A 0.02 s step × 10 gives 20%. Gravity then adds 2 × -9.81 × 0.02 ≈ -0.39
            // per step.
            velocityDelta += _gravityMultiplier * Physics.gravity * Time.fixedDeltaTime;
            Vector3 deltaPos = (velocity + velocityDelta) * Time.fixedDeltaTime;
            collisionFlags = _characterController.Move(deltaPos);
        }
        else if (_predictedCharacterPosition != null)
        {
            //character controller for predicted position
            Vector3 preVelocityDelta = (targetVelocity - _predictedVelocity) * Mathf.Clamp01(Time.fixedDeltaTime * acceleration);
            // The predicted body runs the same blend and gravity, starting from the last received
            // velocity.
            preVelocityDelta += _gravityMultiplier * Physics.gravity * Time.fixedDeltaTime;
            Vector3 preDeltaPos = (_predictedVelocity + preVelocityDelta) * Time.fixedDeltaTime;
            collisionFlags = _predictedCharacterPosition.Move(preDeltaPos);
            // The predicted body keeps its own velocity, and y is zeroed on landing so gravity
            // does not accumulate.
            _predictedVelocity += preVelocityDelta;
            if ((collisionFlags & CollisionFlags.Below) != 0)
            {
                _predictedVelocity.y = 0;
            }

            //character controller true movement to manipulate transform
            Vector3 hermitePoint = Vector3.ClampMagnitude((_predictedCharacterPosition.transform.position - transform.position) / _networkInterpolationFactor, _moveSpeed * 1.1f);
            // hermitePoint is the visible body's target velocity: the gap to the predicted body
            // divided by _networkInterpolationFactor and capped at 1.1 × _moveSpeed. A 2 m gap
            // with factor 5 gives 0.4 m/s, and the cap is 11 m/s with the defaults. No gravity is
            // added here.
            float interAcceleration = _acceleration;
            if (hermitePoint.sqrMagnitude < velocity.sqrMagnitude)
            {
                interAcceleration *= _decelerationMultiplier;
            }

            Vector3 velocityDelta = (hermitePoint - velocity) * Mathf.Clamp01(Time.fixedDeltaTime * interAcceleration);
            Vector3 deltaPos = (velocity + velocityDelta) * Time.fixedDeltaTime;
            _characterController.Move(deltaPos);
            // Each step, the body's rotation moves halfway toward the predicted body's rotation.
            transform.rotation = Quaternion.Slerp(transform.rotation, _predictedCharacterPosition.transform.rotation, .5f);
        }
        else
        {
            // A clone without a predicted body does not move this step.
            collisionFlags = CollisionFlags.None;
        }

        // For clones, collisionFlags come from the predicted body, while the displacement is that
        // of the visible body.
        Vector3 newVelocity = (transform.position - prevPos) / Time.fixedDeltaTime;

        // Zeroing y while grounded keeps gravity from building up while standing.
        if ((collisionFlags & CollisionFlags.Below) != 0 || _characterController.isGrounded)
        {
            newVelocity.y = 0;
        }

        velocity = newVelocity;
    }

    /// <summary>
    /// The same method writes and reads. When writing, it first copies the live state into the sync
    /// fields, which Serialize then sends. When reading, Serialize fills those fields before they
    /// are applied. Both sides must serialize the three fields in this order.
    /// </summary>
    public void SerializeMultiplayerView(MultiplayerBuffer stream)
    {
        if(stream.isWriting)
        {
            _lastSyncedPosition = transform.position;
            _lastSyncedVelocity = velocity;
            // A two-argument Vector3 sets z to 0.
            _lastSyncedRotation = new Vector3(_lookVector.localRotation.eulerAngles.x, transform.rotation.eulerAngles.y);
        }

        stream.Serialize(ref _lastSyncedPosition);
        stream.Serialize(ref _lastSyncedVelocity);
        stream.Serialize(ref _lastSyncedRotation);

		if( stream.isReading )
		{
			// Release builds apply every update. Debug builds drop an update when a random draw
			// falls below _debugSimulatedPacketLoss.
			if(!Debug.isDebugBuild || UnityEngine.Random.Range(0f, 1f) >= _debugSimulatedPacketLoss)
			{
				_predictedVelocity = _lastSyncedVelocity;
				if (_predictedCharacterPosition != null)
				{
					_predictedCharacterPosition.transform.position = _lastSyncedPosition;
					_predictedCharacterPosition.transform.rotation = Quaternion.Euler(0f, _lastSyncedRotation.y, 0f);
				}

				// Small errors are left for FixedUpdate to smooth out. Beyond
				// _maxInterpolatonDelta, 0.5 by default, the clone jumps straight to the received
				// position.
				if (Vector3.Distance(transform.position, _lastSyncedPosition) > _maxInterpolatonDelta)
				{
					transform.position = _lastSyncedPosition;
					DebugUtils.LogWarning("Jump!");
				}
			}
		}		
	}

	public void OnResurrection(ResurrectionInfo info)
    {
		// Resets the sync and prediction state to the resurrection point with zero velocity, so a
		// clone stops steering from its old position and momentum.
		_lastSyncedPosition = info.position;

		if (_predictedCharacterPosition != null)
		{
			_predictedCharacterPosition.transform.position = info.position;
        }

		_lastSyncedVelocity = Vector3.zero;
		_predictedVelocity = Vector3.zero;
    }

	public void Knock(Vector3 amount, float duration)
    {
		// The added speed carries on while the timer runs, less what gravity and collisions take
		// away, because acceleration stays at zero until the timer finishes.
		velocity += amount;
		_knockedTimer.SetTimerLength(duration);
		_knockedTimer.Reset();
		_knockedTimer.StartTimer();
	}
}
