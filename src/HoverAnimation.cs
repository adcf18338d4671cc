/*
 * Leans a hovering enemy's model to match how it moves. Update builds a tilt from local velocity,
 * acceleration, turn input and sideways input, then eases the model toward it. LateUpdate eases
 * the directional transforms toward a tilt from movement input and lowers the body through
 * EnemyMovement.yOffset. When visibility renderers are set and none is in view, the model is
 * snapped level once and both methods skip their work until it is seen again.
 */
using UnityEngine;

public class HoverAnimation : MonoBehaviour
{
	[SerializeField] Transform _modelTransform;
	[SerializeField] Transform[] _directionalTransforms;
	[SerializeField] float _velocityTiltAngle = 15f;
	[SerializeField] float _accelerationTiltAngle = 30f;
	[SerializeField] float _yawTiltAngle = 10f;
	[SerializeField] float _turnTiltAngle = 5f;
	[SerializeField] float _tiltSpeed = 5f;
	[SerializeField] float _maxTilt = 5f;
	[SerializeField] float _directionalTiltAngle = 10f;
    [SerializeField] Renderer _visibilityCheck;
    [SerializeField] Renderer _lowQualityVisiblityCheck;
	[SerializeField] float _movementDrop;
	[SerializeField] float _maxMovementDrop;

	EnemyMovement _movement;
	/// <summary>
	/// Local velocity from the last tilted frame, used to estimate acceleration; it is not
	/// refreshed while hidden.
	/// </summary>
	Vector3 _lastVelocity;
    bool _wasVisible;

	void Awake()
	{
		_movement = GetComponent<EnemyMovement>();
		_lastVelocity = Vector3.zero;
        _wasVisible = true;
	}

	void Update()
	{
        if (_visibilityCheck != null)
        {
            if (!_visibilityCheck.isVisible)
            {
                // With only the low-quality renderer in view, the model is eased toward level and
                // then still falls through to the normal tilt update below.
                bool onLowQuality = false;
                if ((_lowQualityVisiblityCheck != null) && _lowQualityVisiblityCheck.isVisible)
                {
                    _modelTransform.localRotation = Quaternion.Slerp(_modelTransform.localRotation, Quaternion.identity, _tiltSpeed * Time.deltaTime);
                    onLowQuality = true;
                }

                if (!onLowQuality)
                {
                    if (_wasVisible)
                    {
                        _modelTransform.localRotation = Quaternion.identity;
                    }

                    _wasVisible = false;
                    return;
                }

                _wasVisible = true;
            }
            else
            {
                _wasVisible = true;
            }
        }

		// A paused frame with zero delta would divide by zero in the acceleration step.
		if (Time.deltaTime > 0f)
		{
			var relativeVelocity = transform.InverseTransformDirection(_movement.velocity);
            // Each axis is clamped to _maxTilt degrees: with defaults, 2 units per second forward
            // gives 2 * 15 = 30, clamped to 5.
            var velocityTilt = Quaternion.AngleAxis(Mathf.Clamp(relativeVelocity.z * _velocityTiltAngle, -_maxTilt, _maxTilt), Vector3.right) * Quaternion.AngleAxis(Mathf.Clamp(-relativeVelocity.x * _velocityTiltAngle, -_maxTilt, _maxTilt), Vector3.forward);
			var acceleration = (relativeVelocity - _lastVelocity) / Time.deltaTime;
            var accelerationTilt = Quaternion.AngleAxis(Mathf.Clamp(acceleration.z * _accelerationTiltAngle, -_maxTilt, _maxTilt), Vector3.right) * Quaternion.AngleAxis(Mathf.Clamp(-acceleration.x * _accelerationTiltAngle, -_maxTilt, _maxTilt), Vector3.forward);
			var turnTilt = Quaternion.AngleAxis(Mathf.Clamp(_movement.inputTurn * -_turnTiltAngle, -_maxTilt, _maxTilt), Vector3.forward);
			var yawTilt = Quaternion.AngleAxis(_movement.inputMovement.x * _yawTiltAngle, Vector3.up);
			var finalTilt = velocityTilt * accelerationTilt * turnTilt * yawTilt;
			// The fraction is _tiltSpeed * deltaTime, e.g. 5 * 0.02 = 0.1 of the gap per frame;
			// Slerp clamps it to 1 on long frames.
			_modelTransform.localRotation = Quaternion.Slerp(_modelTransform.localRotation, finalTilt, _tiltSpeed * Time.deltaTime);

			_lastVelocity = relativeVelocity;
		}
	}

	void LateUpdate()
	{
        if (!_wasVisible)
        {
            return;
        }
		var directionalTilt = Quaternion.AngleAxis(_directionalTiltAngle * _movement.inputMovement.z, Vector3.right) * Quaternion.AngleAxis(_directionalTiltAngle * _movement.inputMovement.x, Vector3.back);

		foreach (var t in _directionalTransforms)
		{
			t.localRotation = Quaternion.Slerp(t.localRotation, directionalTilt, _tiltSpeed * Time.deltaTime);
		}

		// For example, a drop of 0.3 at full input with a limit of 0.2 gives a yOffset of -0.2;
		// while hidden the last value stays.
		var drop = Mathf.Clamp(_movementDrop * _movement.inputMovement.magnitude, -_maxMovementDrop, _maxMovementDrop);
		_movement.yOffset = -drop;
    }
}
