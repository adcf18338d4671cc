/*
 * Drives a crawler enemy's legacy Animation clips and tazer renderer from its AI state and turn
 * input, and sets its movement speed while it chases a target. State changes arrive through the
 * state machine's onStateEnter event, which Start subscribes to; Update handles banking and the
 * speed and pose choice each frame. The tazer material is handed to the UVAnimationManager on
 * entering MeleeAttacking and removed from it on leaving that state or on destroy.
 */
using UnityEngine;

public class CrawlerAnimation : MonoBehaviour
{
  [SerializeField]
  private Transform _modelRoot;
  [SerializeField]
  private Animation _animation;
  [SerializeField]
  private Renderer _tazerEffect;

  private EnemyMovement _enemyMovement;
  private EnemyAI _enemyAI;

  [SerializeField]
  private float _attackModeBlendDuration = 1;
  [SerializeField]
  private float _bankBlendDuration = 0.5f;

  [SerializeField]
  private float _moveSpeed = 3;
  [SerializeField]
  private float _runSpeed = 6;

  void Awake()
  {
    _enemyMovement = GetComponent<EnemyMovement>();
    _enemyAI = GetComponent<EnemyAI>();
  }

  void Start()
  {
    _enemyAI.stateMachine.onStateEnter += OnStateEnter;

    _tazerEffect.enabled = false;

    // Banks on layer 1 blend over the base mode clips on layer 0, and attack on layer 2 sits above
    // both.
    _animation["bankleft"].layer = 1;
    _animation["bankright"].layer = 1;

    _animation["normalmode"].layer = 0;
    _animation["attackmode"].layer = 0;

    _animation["attack"].layer = 2;

    // Because the old state passed is Idle, only the new-state branch runs, so a machine already
    // in MeleeAttacking gets its attack blend and tazer set up.
    OnStateEnter(EnemyAI.State.Idle, _enemyAI.stateMachine.state); // enabled on leaving Idle, after that change was sent
  }

  void OnStateEnter(EnemyAI.State oldState, EnemyAI.State newState)
  {
    switch (oldState)
    {
      case EnemyAI.State.MeleeAttacking:
        _animation.Blend("attack", 0, 0.3f);
        _tazerEffect.enabled = false;
        // The renderer takes whatever material the manager returns.
        _tazerEffect.sharedMaterial = AutoSingletonBehaviour<UVAnimationManager>.instance.Remove(_tazerEffect.sharedMaterial);
        break;
    }

    switch (newState)
    {
      case EnemyAI.State.MeleeAttacking:
        _animation.Blend("attack", 1, 0.3f);
        _tazerEffect.enabled = true;
        _tazerEffect.sharedMaterial = AutoSingletonBehaviour<UVAnimationManager>.instance.Add(_tazerEffect.sharedMaterial, UVAnimationManager.AnimationType.RandomHorizontal);
        break;
      default:
        _animation.CrossFade("normalmode");
        break;
    }
  }

  void Update()
  {
    if (Time.deltaTime == 0)
      return;
    
    // Between 0.25 and 0.5 the bank weights are left as they are, e.g. a turn easing from 0.6 to
    // 0.4 keeps banking right.
    if (Mathf.Abs(_enemyMovement.inputTurn) > 0.5f)
    {
      // one side
      if (_enemyMovement.inputTurn > 0)
      {
        _animation.Blend("bankright", 1, _bankBlendDuration);
      }
      else
      {
        _animation.Blend("bankleft", 1, _bankBlendDuration);
      }
    }
    else if (Mathf.Abs(_enemyMovement.inputTurn) < 0.25f)
    {
      _animation.Blend("bankleft", 0, _bankBlendDuration);
      _animation.Blend("bankright", 0, _bankBlendDuration);
    }
    
    // In any other state the speed keeps its last value.
    if (_enemyAI.stateMachine.state == EnemyAI.State.Active && _enemyAI.currentTarget != null)
    {
      var toTarget = _enemyAI.currentTarget.transform.position - transform.position;
      var distance = toTarget.magnitude;

      _enemyMovement.moveSpeed = _moveSpeed;

      // Target 10 away at 20° gives 6; at 40°, (6+3)*0.5 = 4.5; at 50° or 15 away, 3 and
      // normalmode.
      if (distance < 12 && Vector3.Angle(toTarget, transform.forward) < 45)
      {
        if (Vector3.Angle(toTarget, transform.forward) < 30)
        {
          _enemyMovement.moveSpeed = _runSpeed;
        }
        else
        {
          _enemyMovement.moveSpeed = (_runSpeed + _moveSpeed) * 0.5f;
        }

        _animation.CrossFade("attackmode", _attackModeBlendDuration);
      }
      else
      {
        _animation.CrossFade("normalmode", _attackModeBlendDuration);
      }
    }
  }

  void OnDestroy()
  {
    // An enabled tazer means its material is still registered, and hasInstance keeps this from
    // touching a manager that does not exist.
    if (_tazerEffect != null && _tazerEffect.enabled && AutoSingletonBehaviour<UVAnimationManager>.hasInstance)
    {
      _tazerEffect.sharedMaterial = AutoSingletonBehaviour<UVAnimationManager>.instance.Remove(_tazerEffect.sharedMaterial);
    }
  }
}
