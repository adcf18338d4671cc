/*
 * Drives an enemy each physics step from externally set movement and turn inputs, using a
 * CharacterController when one is attached and otherwise the Rigidbody. Both paths ease the stored
 * velocity toward the local-space input times move speed, move the body, then store the
 * displacement actually achieved as the new velocity. This lets collisions and damage kickback
 * feed into the next step. Restart and damage messages reset or push that shared velocity.
 */
using UnityEngine;

public class EnemyMovement : MonoBehaviour
{
	[SerializeField] private bool _clampToGround;

	[SerializeField] private float _skidDampen;

	[SerializeField] private float _moveSpeed = 10f;
	[SerializeField] private float _turnSpeed = 90f;

	[SerializeField] private float _acceleration = 10f;
	[SerializeField] private float _deceleration = 10f;

	[SerializeField] private float _damageKickbackMultiplier = 1f;
	[SerializeField] private float _maxDamageKickback = 1f;

	[SerializeField] private bool _isGrounded = true;
	public bool isGrounded { get { return _isGrounded; } }

	private CharacterController _characterController;

	private Vector3 _lastPosition;
	private Transform _transform;

	public Vector3 velocity { get; set; }
	public Vector3 inputMovement { get; set; }
	public float inputTurn { get; set; }

	public float yOffset { get; set; }

	/// <summary>
	/// Displacement since the last recorded position, not divided by time; the position is recorded
	/// only in Awake and on the Rigidbody path.
	/// </summary>
	public Vector3 actualVelocity { get { return _transform.position - _lastPosition; } }

	public float moveSpeed
	{
		get { return _moveSpeed; }
		set { _moveSpeed = value; }
	}

	void Awake()
	{
		velocity = Vector3.zero;
		inputMovement = Vector3.zero;

		_transform = transform;
		_characterController = GetComponent<CharacterController>();

		_lastPosition = transform.position;
	}

	void FixedUpdate()
	{
		if(_characterController != null)
		{
			MoveWithCharacterController();
		}
		else if(rigidbody != null)
		{
			MoveWithRigidbody();
		}
	}

	private void MoveWithRigidbody()
	{
		_lastPosition = rigidbody.position;

		Vector3 target = transform.TransformDirection(inputMovement * _moveSpeed);
		float acceleraion = _acceleration;

		// Uses the deceleration rate when the target speed is lower than the current one.
		if(target.sqrMagnitude < velocity.sqrMagnitude)
		{
			acceleraion = _deceleration;
		}

		// With a step of 0.02 and a rate of 10, the blend is 0.2, so going from 0 toward 10 gives
		// 2 this step; the clamp stops overshoot on long steps.
		Vector3 movementChange = (target - velocity) * Mathf.Clamp01(Time.fixedDeltaTime * acceleraion);
		Vector3 actualVelocity = velocity + movementChange;

		if(_isGrounded)
		{
			// While grounded, the body is pulled back down to height zero, and it has no
			// horizontal motion while more than 0.1 above it.
			if(rigidbody.position.y > 0f)
			{
				actualVelocity.y = -rigidbody.position.y;

				if(rigidbody.position.y > 0.1f)
				{
					actualVelocity.x = 0f;
					actualVelocity.z = 0f;
				}
			}
		}
		else
		{
			if(Mathf.Abs(rigidbody.position.y - yOffset) > 0.01f)
			{
				actualVelocity.y = yOffset - rigidbody.position.y;
			}
		}

		if(_skidDampen > 0)
		{
			Vector3 localVelocity = transform.InverseTransformDirection(velocity);
			// Adds an opposing sideways component; with a dampen of 0.25 and a local sideways
			// speed of 4, this adds -3, leaving 1.
			localVelocity.x *= -Mathf.Clamp01(1f - _skidDampen);
			localVelocity.z = 0;
			localVelocity.y = 0;

			actualVelocity += transform.TransformDirection(localVelocity);
		}
		
		if(actualVelocity.sqrMagnitude > float.Epsilon)
		{
			rigidbody.MovePosition(rigidbody.position + actualVelocity * Time.fixedDeltaTime);

			velocity = (rigidbody.position - _lastPosition) / Time.fixedDeltaTime;
		}
		if(Mathf.Abs(inputTurn) > 0.1f)
		{
			Quaternion rot = Quaternion.AngleAxis(Mathf.Clamp(inputTurn, -1, 1) * _turnSpeed * Time.fixedDeltaTime, Vector3.up);
			rigidbody.MoveRotation(rigidbody.rotation * rot);
		}

		// Clears physics velocities so that only MovePosition and MoveRotation move the body.
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;
	}

	private void MoveWithCharacterController()
	{
		Vector3 previousPosition = transform.position;

		CollisionFlags collisions;
		
		Vector3 target = transform.TransformDirection(inputMovement * _moveSpeed);
		float acceleraion = _acceleration;

		if(target.sqrMagnitude < velocity.sqrMagnitude)
		{
			acceleraion = _deceleration;
		}

		Vector3 movementChange = (target - velocity) * Mathf.Clamp01(Time.fixedDeltaTime * acceleraion);
		// Scaled by the step, so this holds a displacement rather than a speed.
		Vector3 currentVelocity = (velocity + movementChange) * Time.fixedDeltaTime;

		if(_clampToGround)
		{
			// Sets the vertical displacement so the body ends at height 0.01.
			currentVelocity.y = 0.01f - transform.position.y;
		}

		collisions = _characterController.Move(currentVelocity);
		transform.Rotate(Vector3.up, Mathf.Clamp(inputTurn, -1, 1) * _turnSpeed * Time.fixedDeltaTime);

		Vector3 actualVelocity = (transform.position - previousPosition) / Time.fixedDeltaTime;

		// Drops vertical speed while touching ground so it does not build up between steps.
		if(((collisions & CollisionFlags.CollidedBelow) != 0) || _characterController.isGrounded)
		{
			actualVelocity.y = 0f;
		}

		velocity = actualVelocity;
	}

	void OnDamageInflicted(DamageInfo damageInfo)
	{
		Vector3 moveDirection = transform.position - damageInfo.fromPosition;
		moveDirection.y = 0;

		// Horizontal push away from the damage source; damage 5 with multiplier 1 and maximum 1
		// gives length 1, and a source at the same spot gives zero.
		moveDirection = moveDirection.normalized * Mathf.Clamp(damageInfo.damageAmount * _damageKickbackMultiplier, 0, _maxDamageKickback);

		velocity += moveDirection;

		if(_characterController != null)
		{
			_characterController.Move(moveDirection * Time.fixedDeltaTime);
		}
		else if(rigidbody != null)
		{
		}
	}

	private void OnRestartLevel()
	{
		velocity = Vector3.zero;
		inputMovement = Vector3.zero;
		inputTurn = 0;
	}
}
