/*
 * Cross-fades a legacy Animation component to a configured clip whenever the sibling EnemyAI
 * enters Idle, Active, Aiming or Attacking; other states, and states whose clip name is empty,
 * leave the playing clip unchanged.
 */
using UnityEngine;

public class EnemyAnimation : MonoBehaviour
{
	[SerializeField]
	private Animation _targetAnimation;
	[SerializeField]
	private string _idleAnimation = string.Empty;
	[SerializeField]
	private string _activeAnimation = string.Empty;
	[SerializeField]
	private string _aimAnimation = string.Empty;
	[SerializeField]
	private string _attackAnimation = string.Empty;

	private EnemyAI _enemyAI;

	private void Awake()
	{
		_enemyAI = GetComponent<EnemyAI>();
	}

	private void Start()
	{
		// Subscribes in Start because EnemyAI builds its state machine in Awake, then applies the
		// current state once so the clip matches even if the machine already left Idle.
		_enemyAI.stateMachine.onStateEnter += OnStateEnter;
		OnStateEnter(EnemyAI.State.Idle, _enemyAI.stateMachine.state); // enabled on leaving Idle, after that change was sent
	}

	private void OnStateEnter(EnemyAI.State oldState, EnemyAI.State newState)
	{
		switch (newState)
		{
			case EnemyAI.State.Idle:
				if (_idleAnimation != string.Empty)
				{
					_targetAnimation.CrossFade(_idleAnimation);
				}
				break;

			case EnemyAI.State.Attacking:
				if (_attackAnimation != string.Empty)
				{
					_targetAnimation.CrossFade(_attackAnimation);
				}
				break;

			case EnemyAI.State.Aiming:
				if (_aimAnimation != string.Empty)
				{
					_targetAnimation.CrossFade(_aimAnimation);
				}
				break;

			case EnemyAI.State.Active:
				if (_activeAnimation != string.Empty)
				{
					_targetAnimation.CrossFade(_activeAnimation);
				}
				break;
		}
	}

}
