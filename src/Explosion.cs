using UnityEngine;
using System.Collections;

public class Explosion : MonoBehaviour
{
	
	// Fields
	[SerializeField] private ParticleSystem[] _effects;
	[SerializeField] private MultiSoundBank _detonationSound;
	[SerializeField] private float _delay;
	[SerializeField] private bool _shouldInstaGib;
	[SerializeField] private float _splashRadius = 3.0f;
	public float damage = 1.0f;
	
	// Accessors
	public float splashRadius{
		get{
			return _splashRadius;
		}
	}
	public bool shouldInstaGib{
		get{
			return _shouldInstaGib;
		}
	}
	public int weaponIndex
	{
		get;
		set;
	}
	public Actor owner
	{
		get;
		set;
	}
	
	// Methods
	private void Awake()
	{
		owner = null;
		weaponIndex = -1;
	}
	
	private void OnRestartLevel(){
		StartCoroutine(Start());
	}
	
	private IEnumerator Start()
	{
		// Prepare chekc players and props in this region for iteration
		yield return null; // Gotta wait until the next frame for ObjectTracker to allocate this
		yield return new WaitForSeconds(_delay);
		
		// Damage all valuable players/props in this area.
		int overlapMask = LayerPresets.PlayerMask|LayerPresets.PropMask|LayerPresets.MonsterMask|LayerPresets.DoorMask;
		Collider [] overlappedColliders = Physics.OverlapSphere(transform.position,_splashRadius,overlapMask);
		
		int raycastMask = LayerPresets.DoorMask|LayerPresets.WorldMask|LayerPresets.PropMask;
		
		foreach(Collider c in overlappedColliders)
		{
			if(!c.isTrigger){
				DamageReceiver damageReceiver = DamageReceiver.GetDamageReceiver(c.gameObject);
				
				if (damageReceiver != null || (c.rigidbody != null && c.gameObject.layer == LayerPresets.Prop))
				{
					// Skip targets whose multiplayer view is owned by someone else
					MultiplayerView mview = damageReceiver != null ? damageReceiver.GetComponent<MultiplayerView>() : null;
					if (SingletonBehaviour<GameSession>.instance.connectivity != GameSession.Connectivity.Offline && mview != null && !mview.isMine){ 
						continue;
					}
					
					// Ray cast from explosion origin to target correct height
					Vector3 toColliderCenter = c.bounds.center - transform.position;
					Ray ray = new Ray(transform.position, toColliderCenter.normalized);
					RaycastHit hitInfo;
					bool hitSomething = Physics.Raycast(ray, out hitInfo, toColliderCenter.magnitude, raycastMask);
					
					if (!hitSomething || hitInfo.collider == c) // There is line of sight
					{
						if (damageReceiver != null) 
						{
							float damageAmount = GetDamage(c.bounds.center);
							if (owner != null && damageReceiver.gameObject == owner.gameObject)
							{
								damageAmount *= 0.2f;
							}
							DamageInfo damageInfo = new DamageInfo(c, owner, damageAmount, transform.position, damageReceiver.transform.position, (damageReceiver.transform.position - transform.position).normalized, /*isExplosion:*/true, _shouldInstaGib, weaponIndex);
							damageReceiver.InflictDamage(damageInfo);
						}
						else if (c.rigidbody != null && c.gameObject.layer == LayerPresets.Prop)
						{
							c.rigidbody.AddExplosionForce(damage, transform.position, _splashRadius);
						}
					}
				}
			}
		}
		
		// Shake, for game feel
		System.Collections.Generic.List<GameObject> playerObjects = SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects();
		foreach(GameObject playerObject in playerObjects){
			playerObject.GetComponent<Player>().ShakeFromPosition(transform.position,1,0.5f,_splashRadius*5);
		}
		
		// Sound Logic
		if (_detonationSound != null) {
            MultiAudioSource audioSource = GetComponent<MultiAudioSource>();
            if (audioSource != null) {
			    audioSource.PlayOneShot(_detonationSound);
            }
		}
		
		// Particle Effect
		foreach(ParticleSystem effect in _effects) {
			effect.Play();
		}
	}
	
	// Get linear falloff to center of explosion.
	public float GetDamage(Vector3 position){
		float distToPosition = ( position - transform.position ).magnitude;
		return Mathf.Max(damage*0.5f, damage * Mathf.Clamp01(1.0f - distToPosition/_splashRadius));
	}
	
	private void Update()
	{
		// Check efficts
		bool shouldStick = false;
		foreach (ParticleSystem ps in _effects) {
			if (ps.isPlaying) {
				shouldStick = true;
			}
		}
		// Self destruct if not effected
		if (!shouldStick) {
			ObjectTracker.TrackedDestroy(gameObject);
		}
	}
}
