/*
 * Each frame, Update turns input from touch controls, a gamepad, debug keys or a bot into
 * movement, trigger, revive and a look delta, scaled by the saved sensitivity and inversion
 * settings. On every third rendered frame it also picks an aim target with a sphere cast and
 * line-of-sight raycasts. GetFrameLookDelta returns the buffered look delta after PerformSoftLock
 * pulls it sideways toward the target and PerformAutoAim damps motion away from it; both are gated
 * by the saved auto-aim option. Gamepad look is a per-second rate that is scaled by frame time,
 * while touch and bot look deltas accumulate in a buffer until GetFrameLookDelta consumes them.
 */
using UnityEngine;
using System;
using Framework;

public partial class PlayerControls : MonoBehaviour
{
  /// <summary>
  /// Base factor on gamepad look-stick input, applied before the per-axis gamepad multipliers.
  /// </summary>
  [SerializeField]
  private float _lookSpeed = 7f;

  /// <summary>
  /// Largest yaw angle, in radians as returned by Atan2, that the soft lock may steer toward in one
  /// call.
  /// </summary>
  [SerializeField]
  private float _softLockSpeed = 1f;

  /// <summary>
  /// Multiplied by _currentSoftLockStrength to give the soft-lock lerp factor.
  /// </summary>
  [SerializeField]
  private float _softLockStrength = 0.3f;

  [SerializeField]
  private Vector2 _gamepadLookSpeedMultiplier = new Vector2(0.4f, 0.1f);

  [SerializeField]
  private float _lookSpringTime = 0.25f;

  /// <summary>
  /// While the look stick is near full deflection, _turnMultiplier rises from 1 toward this at
  /// _turnAcceleration per second; with the defaults it reaches 2 after one second.
  /// </summary>
  [SerializeField]
  private float _maxTurnMultiplier = 2f;

  [SerializeField]
  private float _turnAcceleration = 1f;

  [SerializeField]
  private Light _debugSpotlight;

  private Player _player;
  private GameTimer _lookSpringTimer;
  /// <summary>
  /// True when the look delta is a per-second rate (gamepad, debug test), false when it is already
  /// a per-frame amount (touch, bot).
  /// </summary>
  private bool _lookDeltaRequiresTimeDelta;
  /// <summary>
  /// In rate mode this holds the latest rate; otherwise it accumulates deltas until
  /// GetFrameLookDelta clears it.
  /// </summary>
  private Vector2 _lookDeltaBuffer;
  private bool _shouldPerformSoftLock;
  private bool _shouldPerformAutoAim;
  private Actor _currentTarget;

  public Vector2 lookDelta { get; private set; }
  public Vector2 movement { get; private set; }
  public bool isTriggerPulled { get; private set; }
  public bool isRevivePressed { get; private set; }
  public int selectedWeaponIndex { get; private set; }
  public bool lookSpringActivated { get; private set; }
  public bool isFacingBuddy { get; private set; }
  public Actor softLockTarget { get { return _currentTarget; } }

  [SerializeField] private LayerMask _targetMask;

  [NonSerialized] public bool debugTest;

  [SerializeField] private bool forceTouchControls = false;
  private float _turnMultiplier = 1f;

  /// <summary>
  /// Geometry that blocks line of sight to a target.
  /// </summary>
  int _worldLayers;
  /// <summary>
  /// Decays toward 0 at 0.5 per second; look input raises it to at least 0.5 and pulling the
  /// trigger sets it to 1.
  /// </summary>
  float _currentSoftLockStrength = 0f;

  void Awake()
  {
    _player = GetComponent<Player>();
    _lookSpringTimer = new GameTimer(_lookSpringTime);
    _currentTarget = null;
    _worldLayers = LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.PropMask;
  }

  void Start()
  {
    _shouldPerformSoftLock = false;
    _lookDeltaBuffer = Vector2.zero;

    movement = Vector2.zero;
    isTriggerPulled = false;
    isRevivePressed = false;
    selectedWeaponIndex = -1;
    lookSpringActivated = false;

    DebugUtils.Log(_softLockSpeed);
  }

  private Actor FindCurrentTarget()
  {
    // Because && binds tighter than ||, a downed teammate in coop stays a candidate even when the
    // trigger is released. Any other target is kept only while firing and while it is alive.
    if (isTriggerPulled && _currentTarget && _currentTarget.health && !_currentTarget.health.isDead || (_currentTarget is Player && SingletonBehaviour<GameSession>.instance.gameMode == GameSession.GameMode.Coop && _currentTarget.health.isDowned))
    {            
        Vector3 toTarget = (_currentTarget.autoTargetPosition ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position) - _player.eyePosition.position;

        float length = toTarget.magnitude;
        toTarget /= length;

        // A dot product above 0.9 means the target is within about 26 degrees of the eye's forward
        // direction, and the raycast confirms that no world, door or prop collider lies in
        // between.
        if (Vector3.Dot(toTarget, _player.eyePosition.forward) > 0.9f &&
            !Physics.Raycast(_player.eyePosition.position, toTarget, length, _worldLayers))
        {
            return _currentTarget;
        }                              
    }

    RaycastHit hit;
    // When there is no kept target, a sphere of radius 1 is swept up to 50 units along the view.
    // Hits closer than 0.1 units are ignored, and the actor must also be in clear line of sight.
    if (Physics.SphereCast(_player.eyePosition.position, 1f, _player.eyePosition.forward, out hit, 50, _targetMask))
    {
        Actor actor = hit.collider.GetComponent<Actor>();
        if (actor)
        {
            if (hit.distance > 0.1f)
            {
                Vector3 toActor = (actor.autoTargetPosition ? actor.autoTargetPosition.position : actor.transform.position) - _player.eyePosition.position;
                float distance = toActor.magnitude;

                if (!Physics.Raycast(_player.eyePosition.position, toActor / distance, distance, _worldLayers))
                    return actor;
            }
        }
    }

    return null;
  }

  void Update()
  {
    // Both assist flags start each frame cleared; only the input paths below set them again.
    _shouldPerformSoftLock = false;
    _shouldPerformAutoAim = false;

    Vector2 lookDelta = Vector2.zero;
    // Starting from 1, the strength fades to 0 after two seconds without look input or firing.
    _currentSoftLockStrength = Mathf.MoveTowards(_currentSoftLockStrength, 0f, Time.deltaTime * 0.5f);

    // The physics queries run only every third rendered frame, so the target can lag by up to two
    // frames.
    if (Time.renderedFrameCount % 3 == 0)
    {
        _currentTarget = FindCurrentTarget();
    }

    if (_currentTarget != null) Debug.DrawLine(_currentTarget.transform.position,
                                               _currentTarget.transform.position + Vector3.up * 10f,
                                               Color.red);

    // Only local players read devices. Remote players keep the movement and trigger last set by
    // SerializeMultiplayerView, and their look delta ends up zero.
    if (_player.playerInfo != null && _player.playerInfo.isLocal)
    {
      GlobalSaveData globalSaveData = SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_player.playerInfo.localPlayerIndex];
      float inversionConstant = globalSaveData.invertAim ? -1f : 1f;

      // For example, a sensitivity of 50 gives 0.1 + 0.5 × 1.3 = 0.75.
      float lookMultiplier = 0.1f + (0.01f * SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_player.playerInfo.localPlayerIndex].lookSensitivity) * 1.3f;
      bool lookSpring = SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_player.playerInfo.localPlayerIndex].lookSpring;
      
      bool showTouchControls = false;
      GamepadConfiguration gamepadConfiguration = SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_player.playerInfo.localPlayerIndex].gamepadConfiguration;

        if(Debug.isDebugBuild)
      {
        if(Input.GetKeyDown(KeyCode.F))
        {
          _debugSpotlight.enabled = (!_debugSpotlight.enabled);
        }

        if(Input.GetKey(KeyCode.X))
        {
          _shouldPerformSoftLock = true;
        }

        if(Input.GetKey(KeyCode.P))
        {
          SingletonBehaviour<GameController>.instance.RestartLevel();
        }
      }


      // The touch path always runs outside the editor. In the editor it runs only with the cursor
      // unlocked, the HUD and menu present, and no menu open other than the score menu. Touch look
      // is a per-frame amount, and it is zeroed while time is paused.
      if (!Application.isEditor || (!Screen.lockCursor && _player.playerHUD != null && _player.playerMenu != null && (!_player.playerMenu.isOpen || _player.playerMenu.currentMenu == _player.playerMenu.scoreMenu)))
      {
          TouchScreenInput touchControls = _player.playerHUD.touchScreenInput;
          if (Time.deltaTime > 0)
          {
              lookDelta = touchControls.lookDelta;
          }
          else
          {
              lookDelta = Vector2.zero;
          }

          movement = touchControls.movement;
          isTriggerPulled = touchControls.isTriggerPulled;
          isRevivePressed = touchControls.isRevivePressed;
          if (touchControls.weaponSelectionDelta < 0)
          {
              _player.playerWeapon.SwitchToWeapon(_player.inventory.GetPreviousWeapon());
          }
          else if (touchControls.weaponSelectionDelta > 0)
          {
              _player.playerWeapon.SwitchToWeapon(_player.inventory.GetNextWeapon());
          }
          // Clearing the swipe delta makes one swipe switch weapons only once.
          touchControls.weaponSelectionDelta = 0;
          _shouldPerformAutoAim = true;
          _shouldPerformSoftLock = true;
          showTouchControls = true;
          _lookDeltaRequiresTimeDelta = false;
      }
      lookSpringActivated = false;

      int gamepadNumber = _player.playerInfo.localPlayerIndex;
      // When a gamepad is available, its values overwrite the touch values read above and the
      // touch controls are hidden.
      if (Gamepad.IsGamepadAvailable(gamepadNumber))
      {
        Vector2 moveStick, lookStick;
        Vector2 moveAnalog = Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, gamepadNumber);
        Vector2 lookAnalog = Gamepad.GetAnalogStick(Gamepad.AnalogStick.RightAnalog, gamepadNumber);
        // The legacy layouts split axes across the sticks. Legacy takes strafe from the right
        // stick x and forward from the left stick y, yaw from the left stick x and pitch from the
        // right stick y; LegacySouthPaw mirrors this.
        switch (gamepadConfiguration)
        {
          case GamepadConfiguration.Legacy:
            moveAnalog = SquarifyAnalogStick(moveAnalog);
            lookAnalog = SquarifyAnalogStick(lookAnalog);
            moveStick = new Vector2(lookAnalog.x, moveAnalog.y);
            lookStick = new Vector2(moveAnalog.x, lookAnalog.y);
            break;
          case GamepadConfiguration.LegacySouthPaw:
            moveAnalog = SquarifyAnalogStick(moveAnalog);
            lookAnalog = SquarifyAnalogStick(lookAnalog);
            moveStick = new Vector2(moveAnalog.x, lookAnalog.y);
            lookStick = new Vector2(lookAnalog.x, moveAnalog.y);
            break;
          case GamepadConfiguration.SouthPaw:
            moveStick = lookAnalog;
            lookStick = moveAnalog;
            break;
          case GamepadConfiguration.Default:
          default:
            moveStick = moveAnalog;
            lookStick = lookAnalog;
            break;
        }

        moveStick = FilterStick(moveStick, 2.0f);
        lookStick = FilterStick(lookStick, 1.35f);

        // Multiplying by the squared magnitude gives a cubic response: half deflection (0.5)
        // becomes 0.125, while full deflection is unchanged.
        moveStick *= Mathf.Pow(moveStick.magnitude, 2);
        lookStick *= Mathf.Pow(lookStick.magnitude, 2);

        // After the cubic curve, a magnitude above 0.95 needs about 0.983 raw deflection. Dropping
        // below it resets the multiplier to 1 at once.
        if (lookStick.magnitude > 0.95f)
        {
            _turnMultiplier = Mathf.MoveTowards(_turnMultiplier, _maxTurnMultiplier, Time.deltaTime * _turnAcceleration);
        }
        else
        {
            _turnMultiplier = 1f;
        }
        
               
        // The look-spring timer advances only while moving with no vertical look, and any vertical
        // look restarts it. The spring activates once the timer finishes and there is no target.
        if(moveStick != Vector2.zero && lookStick.y == 0f)
        {
          _lookSpringTimer.Update(Time.deltaTime);
        }

        if(lookStick.y != 0f)
        {
          _lookSpringTimer.Reset();
        }

        movement = new Vector2(moveStick.x, -moveStick.y);

        // This is a per-second rate; it is multiplied by Time.deltaTime at the end of Update and
        // in GetFrameLookDelta.
        lookDelta = lookStick * _lookSpeed * _turnMultiplier;
        lookDelta.x *= _gamepadLookSpeedMultiplier.x;
        lookDelta.y *= _gamepadLookSpeedMultiplier.y;

        _lookDeltaRequiresTimeDelta = true;
        _shouldPerformSoftLock = true;
        _shouldPerformAutoAim = true;
        isTriggerPulled = (
          Gamepad.GetButton(Gamepad.Button.LeftShoulder, gamepadNumber) ||
          Gamepad.GetButton(Gamepad.Button.LeftTrigger, gamepadNumber) ||
          Gamepad.GetButton(Gamepad.Button.RightShoulder, gamepadNumber) ||
          Gamepad.GetButton(Gamepad.Button.RightTrigger, gamepadNumber)
        );
        isRevivePressed = Gamepad.GetButton(Gamepad.Button.Cross, gamepadNumber);
        lookSpringActivated = _lookSpringTimer.hasFinished && _currentTarget == null;

        if (Gamepad.GetButtonDown(Gamepad.Button.DPadLeft, gamepadNumber) || Gamepad.GetButtonDown(Gamepad.Button.Square, gamepadNumber))
                {
          _player.playerWeapon.SwitchToWeapon(_player.inventory.GetPreviousWeapon());
        }

        if (Gamepad.GetButtonDown(Gamepad.Button.DPadRight, gamepadNumber) || Gamepad.GetButtonDown(Gamepad.Button.Circle, gamepadNumber))
                {
          _player.playerWeapon.SwitchToWeapon(_player.inventory.GetNextWeapon());
        }

        if (Gamepad.GetButtonDown(Gamepad.Button.Start, gamepadNumber) && !_player.playerMenu.isOpen)
        {
          _player.playerMenu.ShowPauseMenu();
        }

        showTouchControls = false;
      }

      if (GameSession.isOuyaBuild)
      {
        showTouchControls = false;
      }

      if (Input.GetKeyDown(GameSession.BackButton) && !_player.playerMenu.isOpen)
      {
        _player.playerMenu.ShowPauseMenu();
      }

      // Sensitivity scales both axes, but inversion flips only the vertical one. This runs before
      // the debug bot override, so bot deltas are left unscaled.
      lookDelta = new Vector2(lookDelta.x * lookMultiplier, lookDelta.y * lookMultiplier * inversionConstant);

      lookSpringActivated = lookSpring && lookSpringActivated;

      // Any open menu other than the score menu suppresses movement, firing and look.
      if (_player.playerMenu != null && _player.playerMenu.isOpen && _player.playerMenu.currentMenu != _player.playerMenu.scoreMenu)
      {
        movement = Vector2.zero;
        isTriggerPulled = false;
        lookDelta = Vector2.zero;
      }

      // SetActive is called only when the desired state differs from the current one, and never
      // when touch controls are forced.
      if(!forceTouchControls &&
        _player.playerHUD != null && showTouchControls != _player.playerHUD.touchScreenInput.gameObject.activeInHierarchy)
      {
        _player.playerHUD.touchScreenInput.gameObject.SetActive(showTouchControls);
      }
    }

    if (Debug.isDebugBuild)
    {
      PlayerBot bot = GetComponent<PlayerBot>();

      if (bot != null && !_player.isNetworkClone)
      {
        int playerIndex = _player.playerInfo != null ? _player.playerInfo.localPlayerIndex : -1;
        // The bot toggles on Z, or on both shoulders held with a face button pressed, on pad 0 or
        // on this player's pad.
        if (Input.GetKeyDown(KeyCode.Z) ||
            (Gamepad.GetButton(Gamepad.Button.LeftShoulder, 0) && Gamepad.GetButton(Gamepad.Button.RightShoulder, 0) && Gamepad.GetButtonDown(Gamepad.Button.Triangle, 0)) ||
            (Gamepad.GetButton(Gamepad.Button.LeftShoulder, playerIndex) && Gamepad.GetButton(Gamepad.Button.RightShoulder, playerIndex) && Gamepad.GetButtonDown(Gamepad.Button.Cross, playerIndex)) ||
            (Gamepad.GetButton(Gamepad.Button.LeftShoulder, 0) && Gamepad.GetButton(Gamepad.Button.RightShoulder, 0) && Gamepad.GetButtonDown(Gamepad.Button.Circle, 0) && playerIndex != 0))
        {
          bot.enabled = !bot.enabled;

          // Player 0's toggle is stored in the session, as the value of autoEnableBots.
          if (playerIndex == 0)
            SingletonBehaviour<GameSession>.instance.autoEnableBots = bot.enabled;
        }

        // An enabled bot replaces the player's input. Its look delta is per-frame and accumulates,
        // and soft lock is turned off.
        if (bot.enabled && !_player.isNetworkClone)
        {
          isTriggerPulled = bot.isTriggerPulled;
          lookDelta = bot.lookDelta;
          _lookDeltaRequiresTimeDelta = false;
          _shouldPerformSoftLock = false;
          movement = bot.movement;
        }
      }

      if (debugTest)
      {
        // Flips between -1 and 1 each second, giving a two-second back-and-forth sweep.
        float time = Mathf.Repeat(Time.timeSinceLevelLoad, 2.0f) < 1.0f ? -1f : 1f;
        lookDelta = new Vector2(time, time);
        _lookDeltaRequiresTimeDelta = true;
        movement = new Vector2(0f, time * 0.5f);
      }
    }

    if (lookDelta != Vector2.zero)
    {
      _currentSoftLockStrength = Mathf.Max(_currentSoftLockStrength, 0.5f);   
    }

    if (isTriggerPulled)
    {
      _currentSoftLockStrength = 1f;
    }

    // Aiming at a coop teammate turns off both assists and reports isFacingBuddy.
    if (_currentTarget && _currentTarget is Player && SingletonBehaviour<GameSession>.instance.gameMode == GameSession.GameMode.Coop)
    {
      _shouldPerformAutoAim = false;
      _shouldPerformSoftLock = false;
      isFacingBuddy = true;
    }
    else
    {
      isFacingBuddy = false;
    }

    // Rate-mode input overwrites the buffer, and the public property becomes the rate times frame
    // time. Per-frame input is added to the buffer so deltas from several Updates are not lost
    // before GetFrameLookDelta reads them.
    if (_lookDeltaRequiresTimeDelta)
    {
      _lookDeltaBuffer = lookDelta;
      this.lookDelta = lookDelta * Time.deltaTime;
    }
    else
    {
      _lookDeltaBuffer += lookDelta;
      this.lookDelta = lookDelta;
    }
  }

  /// <summary>
  /// Without a SaveGameManager or player info, autoAim stays false and both assists are disabled
  /// for this call. Soft lock runs before auto-aim. In rate mode the buffer is not cleared, so each
  /// call returns the latest rate times the current frame time.
  /// </summary>
  public Vector2 GetFrameLookDelta()
  {
    bool autoAim = false;
    if (SingletonBehaviour<SaveGameManager>.hasInstance && _player != null && _player.playerInfo != null)
    {
      autoAim = SingletonBehaviour<SaveGameManager>.instance.globalSaveData[_player.playerInfo.localPlayerIndex].autoAim;
    }

    _shouldPerformAutoAim = _shouldPerformAutoAim && autoAim;
    _shouldPerformSoftLock = _shouldPerformSoftLock && autoAim;

    if (_lookDeltaRequiresTimeDelta)
    {
      return PerformAutoAim(PerformSoftLock(_lookDeltaBuffer * Time.deltaTime));
    }
    else
    {
      Vector2 output = PerformAutoAim(PerformSoftLock(_lookDeltaBuffer));
      _lookDeltaBuffer = Vector2.zero;
      return output;
    }

  }

  /// <summary>
  /// The target direction is expressed in the eye's local space, and its (x, -y) is treated as the
  /// look direction toward it. Input aimed straight at the target (dot 1) keeps full speed; input
  /// perpendicular to it or away from it (dot at or below 0) is halved. Zero input is returned
  /// unchanged.
  /// </summary>
  Vector2 PerformAutoAim(Vector2 outputLookDelta)
  {
    if (_shouldPerformAutoAim && _currentTarget != null && (_currentTarget.health == null || !_currentTarget.health.isDead))
    {
      if (outputLookDelta != Vector2.zero)
      {
          Vector3 worldPos = _currentTarget.autoTargetPosition ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position + Vector3.up;
          Vector3 dirToTarget = (worldPos - _player.eyePosition.position).normalized;
          Vector3 dirToTargetLocal = _player.eyePosition.InverseTransformDirection(dirToTarget);
          Vector2 lookDeltaToTarget = new Vector2(dirToTargetLocal.x, -dirToTargetLocal.y).normalized;
          float lookTowardsEnemyStrength = Vector2.Dot(outputLookDelta.normalized, lookDeltaToTarget.normalized);

        outputLookDelta *= 0.5f + 0.5f * Mathf.Clamp01(lookTowardsEnemyStrength);
      }
    }

    return outputLookDelta;
  }

  /// <summary>
  /// Only yaw is pulled toward the target. The vertical component lerps toward 0 by the same
  /// factor. For example, a strength of 0.3 while firing, zero input and a target 0.4 radians to
  /// the right give a delta x of 0.12.
  /// </summary>
  Vector2 PerformSoftLock(Vector2 outputLookDelta)
  {
    if (_currentTarget != null && 
        (_currentTarget.health == null || !_currentTarget.health.isDead) &&
        _shouldPerformSoftLock)
      {
        Vector3 worldPos = _currentTarget.autoTargetPosition ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position + Vector3.up;
        Vector3 dirToTarget = (worldPos - _player.eyePosition.position).normalized;
        Vector3 dirToTargetLocal = _player.eyePosition.InverseTransformDirection(dirToTarget);
        Vector2 lookDeltaToTarget = Vector2.zero;
        lookDeltaToTarget.x = Mathf.Atan2(dirToTargetLocal.x, dirToTargetLocal.z);
        lookDeltaToTarget.x = Mathf.Clamp(lookDeltaToTarget.x, -_softLockSpeed, _softLockSpeed);

        outputLookDelta = Vector2.Lerp(outputLookDelta, lookDeltaToTarget, _softLockStrength * _currentSoftLockStrength);

        // Above half strength, for example while firing, the turn multiplier is reset so fast
        // turning does not build up during the lock.
        if(_currentSoftLockStrength > 0.5f)
        {
          _turnMultiplier = 1f;
        }
    }

    return outputLookDelta;
  }
}
