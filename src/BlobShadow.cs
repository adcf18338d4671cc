using UnityEngine;

/// <summary>
/// Keeps the shadow on the floor and fades it with the height of the sample position
/// </summary>
public class BlobShadow : MonoBehaviour
{
	[SerializeField]
	private float _floorHeight = 0.01f;
	[SerializeField]
	private float _fallOff = 1.0f;
	[SerializeField]
	private float _maxAlpha = 1.0f;
	[SerializeField]
	private bool _updateColor = true;
	
	[SerializeField]
	private Transform _samplePosition;
	
	private Sprite _sprite;
	
	private Vector3 _lastPosition;
	private Quaternion _lastRotation;
	
	private Transform _transform;
	
	private void Awake()
	{
		_sprite = GetComponent<Sprite>();
		
		_transform = transform;
	}
	
	private void Start()
	{
		SetPositionAndColor(_transform.position);
	}
	
	void OnWillRenderObject()
	{
		Vector3 position = _samplePosition != null ? _samplePosition.position : _transform.position;
		Quaternion rotation = _transform.rotation;
		
        //Only update when position or rotation has changed
        //(warning: it's still called multiple times each frame depending on cameras, shadowmaps, etc)
		if((_lastPosition != position) || (_lastRotation != rotation))
		{
			SetPositionAndColor(position);
		}		
	}
	
	void SetPositionAndColor(Vector3 position)
	{
        //Update position
		position.y = _floorHeight;
		_transform.position = position;
	
        //Update rotation so always facing up
		Vector3 forward = _transform.forward;
		forward.y = 0;
		Quaternion rotation = Quaternion.LookRotation(forward, Vector3.up);
		_transform.rotation = rotation;
		
        //Save information so it doesn't have to be updated so frequently
		_lastPosition = position;
		_lastRotation = rotation;
		
        //Update color
		if(_samplePosition != null && _updateColor)
		{
            //Assuming that the floor height is 0 at this point, sample position to distance from floor ("height")
			float heightDifference = _samplePosition.position.y - position.y;
			SetColor(heightDifference);
		}
	}
    
    void SetColor(float heightDifference)
    {
		float alpha = 1.0f;
		
		if(heightDifference < 0)
		{
			alpha = 0.0f; //Underground
		}
		else
		{
			alpha = Mathf.Clamp(1.0f/(heightDifference*heightDifference * _fallOff), 0.0f, _maxAlpha);
		}
	
		Color color = _sprite.Color;
		color.a = alpha;
		_sprite.Color = color;
    }
}
