/*
 * Plays an actor's sounds through the actor's audio source: waking starts a looping clip,
 * preferring the active loop over the moving loop, and plays a wake one-shot. Each frame, smoothed
 * movement speed is mapped onto pitch and volume, and injury and death play one-shots.
 */
using UnityEngine;

public class ActorSound : MonoBehaviour 
{
	// Fields
    [SerializeField] private MultiSoundBank _wakeSound;
    [SerializeField] private MultiSoundBank _deathSound;
    [SerializeField] private MultiSoundBank _injuredSound;
	[SerializeField] private AudioClip _activeLoopSound;
	[SerializeField] private AudioClip _movingSoundLoop;
	
	/// <summary>
	/// x applies at rest and y at _maxMoveSpeed; Awake shifts each by up to 10%.
	/// </summary>
	[SerializeField] private Vector2 _movingSoundPitch = new Vector2(0f,1f);
	[SerializeField] private Vector2 _movingSoundVolume = new Vector2(0f,1f);
	
	[SerializeField] private float _maxMoveSpeed = 7f;
	
	private float _speed;
	private Actor _actor;
	private EnemyMovement _movement;
	
	// Methods
	private void Awake() 
	{
		_actor = GetComponent<Actor>();
		if (_actor == null || _actor.audioSource == null) {
			// Destroy takes effect after this frame, so the rest of Awake still runs.
			Destroy(this);
		}
		_movement = GetComponent<EnemyMovement>();
		
		// Adds a little random to the speed modifier to space out sound
		_movingSoundPitch.x += (_movingSoundPitch.x*0.1f)*Random.Range(-1f,1f);
	    _movingSoundPitch.y += (_movingSoundPitch.y*0.1f)*Random.Range(-1f,1f);
	}
	
	private void Update()
	{
		if(_movement != null && _movingSoundLoop != null){
			float speed = 0f;
			// Displacement per frame over frame time: 0.1 units in 0.02 s gives 5.
			if(Time.deltaTime > 0f) speed = _movement.actualVelocity.magnitude / Time.deltaTime;
			_speed = Mathf.Lerp(_speed,speed,Time.deltaTime);
			
			// Mathf.Lerp clamps the ratio, so speeds above _maxMoveSpeed stay at the y values.
			_actor.audioSource.pitch =  Mathf.Lerp(_movingSoundPitch.x,_movingSoundPitch.y,_speed/_maxMoveSpeed);
			_actor.audioSource.volume = Mathf.Lerp(_movingSoundVolume.x,_movingSoundVolume.y,_speed/_maxMoveSpeed);
		}
	}
	
	private void OnActorWake()
	{
		if(_activeLoopSound != null)
		{
			_actor.audioSource.loop = true;
			_actor.audioSource.clip = _activeLoopSound;
			_actor.audioSource.Play();
		}
		else if(_movingSoundLoop != null)
		{
			_actor.audioSource.loop = true;
			_actor.audioSource.clip = _movingSoundLoop;
			_actor.audioSource.Play();
		}
		
		if (_wakeSound != null) {
			_actor.audioSource.PlayOneShot(_wakeSound);
		}
	}
	
	private void OnDamageInflicted(DamageInfo damageInfo)
	{
		// Once health reports dead, only the death sound plays.
		if (!_actor.health.isDead && _injuredSound != null) {
			_actor.audioSource.PlayOneShot(_injuredSound);
		}
	}
	
	private void OnDeath(DeathInfo deathInfo)
	{
		if (_deathSound != null) {
            // Plays through the shared manager at this position, using the actor source's range.
            SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_deathSound, transform.position, _actor.audioSource.maxDistance, 0);
		}
	}
}
