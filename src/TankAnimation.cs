/*
 * Animates a tank enemy from its AI and movement. Update scrolls the track texture with forward
 * input and eases a tilt rotation toward the aim target or the next path node. Hits knock that
 * tilt aside, and LateUpdate applies it to the tilt joint. AI state changes start and stop the
 * charge particles and sound and switch the tazer renderers.
 */
using UnityEngine;

public class TankAnimation : MonoBehaviour
{
	[SerializeField] Renderer _tankTrackRenderer;
	[SerializeField] float _trackMovementScale = 1f;
	[SerializeField] Renderer[] _tazerEffects;
	[SerializeField] ParticleSystem _chargeParticles;
	[SerializeField] Transform _tiltJoint;
	[SerializeField] float _maxTiltAngle = 15f;
	[SerializeField] float _tiltRotationSpeed = 20f;
	[SerializeField] float _maxRotationAngle = 60f;
	[SerializeField] float _injuryRecoverySpeed = 20f;
	[SerializeField] AudioClip _chargeShotSound;

	EnemyMovement _enemyMovement;
	EnemyAI _enemyAI;
	Enemy _enemy;
	float _trackPosition;
	Quaternion _tiltRotation;

	void Awake()
	{
		_enemyMovement = GetComponent<EnemyMovement>();
		_enemyAI = GetComponent<EnemyAI>();
		_enemy = GetComponent<Enemy>();
	}

	void Start()
	{
		// Switched off directly, not through SetTazerEffectEnabled, so materials stay untouched
		// and the first later enable registers them.
		foreach (var t in _tazerEffects)
		{
			t.enabled = false;
		}

		_enemyAI.stateMachine.onStateEnter += OnStateEnter;
		_tiltRotation = Quaternion.identity;
		// Idle as the old state matches neither exit case, so this only applies the current
		// state's entry effects.
		OnStateEnter(EnemyAI.State.Idle, _enemyAI.stateMachine.state); // enabled on leaving Idle, after that change was sent
	}

	void LateUpdate()
	{
		_tiltJoint.localRotation *= _tiltRotation;
	}

	void OnStateEnter(EnemyAI.State oldState, EnemyAI.State newState)
	{
		switch (oldState)
		{
			case EnemyAI.State.Aiming:
				_chargeParticles.Stop();
				break;
			case EnemyAI.State.MeleeAttacking:
				SetTazerEffectEnabled(false);
				break;
		}
		switch (newState)
		{
			case EnemyAI.State.Aiming:
				_chargeParticles.Play();
				_enemy.audioSource.PlayOneShot(_chargeShotSound, 1f);
				break;
			case EnemyAI.State.MeleeAttacking:
				SetTazerEffectEnabled(true);
				break;
		}
	}

	private void SetTazerEffectEnabled(bool enabled)
	{
		foreach (var r in _tazerEffects)
		{
			// Only renderers whose state actually changes are touched, so disabling on restart and
			// again on destroy does not call Remove twice.
			if (r != null && r.enabled != enabled)
			{
				r.enabled = enabled;
				if (UVAnimationManager.hasInstance)
				{
					if (enabled)
					{
						r.sharedMaterial = UVAnimationManager.instance.Add(r.sharedMaterial, UVAnimationManager.AnimationType.RandomHorizontal);
					}
					else
					{
						r.sharedMaterial = UVAnimationManager.instance.Remove(r.sharedMaterial);
					}
				}
			}
		}
	}

	void OnRestartLevel()
	{
		SetTazerEffectEnabled(false);
	}

	void OnDestroy()
	{
		SetTazerEffectEnabled(false);
	}

	void Update()
	{
		if (Time.deltaTime == 0f)
		{
			return;
		}
		_trackPosition += Time.deltaTime * _enemyMovement.inputMovement.z * _trackMovementScale;
		_tankTrackRenderer.material.SetTextureOffset("_MainTex", new Vector2(0f, _trackPosition));

		var targetRotation = Quaternion.identity;

		var rotationSpeed = _tiltRotationSpeed;

		if (_enemyAI.stateMachine.state == EnemyAI.State.Injured)
		{
			rotationSpeed = _injuryRecoverySpeed;
		}

		var targetVector = Vector3.zero;
		var maxAngle = 0f;

		if (_enemyAI.stateMachine.state == EnemyAI.State.Aiming && _enemyAI.currentTarget != null)
		{
			targetVector = (_enemyAI.currentTarget.transform.position - transform.position);
			targetVector.y = 0f;
			maxAngle = _maxRotationAngle;
		}
		else if (_enemyAI.stateMachine.state == EnemyAI.State.Active && _enemyAI.currentNode != null)
		{
			targetVector = (_enemyAI.currentNode.position - transform.position);
			targetVector.y = 0f;
			maxAngle = _maxTiltAngle;
		}

		// Horizontal distances under 0.1 units are skipped before normalizing; the look rotation
		// is then capped, e.g. a target 90 degrees aside while Aiming yields 60.
		if (targetVector.sqrMagnitude > 0.01f)
		{
			targetRotation = Quaternion.LookRotation(transform.InverseTransformDirection(targetVector.normalized), Vector3.up);
			targetRotation = Quaternion.RotateTowards(Quaternion.identity, targetRotation, maxAngle);
		}

		// Speed is in degrees per second, e.g. 20 * 0.02 = 0.4 per frame; with no aim target or
		// node the goal is identity, so the joint eases back to rest.
		_tiltRotation = Quaternion.RotateTowards(_tiltRotation, targetRotation, Time.deltaTime * rotationSpeed);
	}

	void OnDamageInflicted(DamageInfo damageInfo)
	{
		var relativeAttackVector = transform.InverseTransformDirection(damageInfo.attackVector);
		// For a unit attack vector along local z, up becomes (0, 1, 0.2) and the cross gives
		// forward (0, -0.2, 1), a lean of about 11 degrees; the result replaces the tilt, capped
		// at _maxTiltAngle.
		var targetVector = Vector3.up * 1f + relativeAttackVector * 0.2f;
		var targetX = Vector3.Cross(Vector3.right, targetVector);
		var targetRotation = _tiltRotation * Quaternion.LookRotation(targetX, targetVector);

		_tiltRotation = Quaternion.RotateTowards(Quaternion.identity, targetRotation, _maxTiltAngle);
	}
}
