/*
 * Makes a damageable prop that is pushed by each hit and loses health. It spawns at most one
 * damage effect per frame and, on reaching zero health, spawns its explosion prefabs and
 * optionally destroys itself. In deathmatch, props flagged for it ignore damage entirely. Start
 * records the transform and health that OnRestartLevel restores.
 */
using UnityEngine;

public class DestructableProp : DamageReceiver
{
    
    [SerializeField]
    private bool _destroyGameObject = true;

    [SerializeField]
    private GameObject[] _explosionPrefabs;

    [SerializeField]
    private GameObject _damagePrefab;

    [SerializeField]
    private Transform _explosionTransform;

    [SerializeField]
    private float _health = 1f;

    [SerializeField]
    private bool _indestructableInDeathmatch = true;
	
	/// <summary>
	/// Set once health reaches zero, so explosions spawn only once; later hits still push the body.
	/// </summary>
	private bool _destroyed;
    private Vector3 _startingPosition;
    private Quaternion _startingRotation;
    private float _startingHealth;
    
    /// <summary>
    /// Several hits in one frame produce a single damage effect; a next-frame coroutine clears the
    /// flag.
    /// </summary>
    private bool _madeDamagePrefabThisFrame;
    
    private bool isIndestructable
    {
        get
        {
            return SingletonBehaviour<GameSession>.hasInstance
                && SingletonBehaviour<GameSession>.instance.gameMode == GameSession.GameMode.Deathmatch
                && _indestructableInDeathmatch;
        }
    }
    
    // Use this for initialization
    void Start()
    {
        if (rigidbody != null)
        {
            // At quality levels 0 or 1, or when indestructible, the rigidbody is removed so the
            // prop stays static.
            if (QualitySettings.GetQualityLevel() <= 1 || isIndestructable)
            {
                Destroy(rigidbody);
            }
        }

        _startingPosition = transform.position;
        _startingRotation = transform.rotation;
        _startingHealth = _health;
    }

    void OnRestartLevel()
    {
        transform.position = _startingPosition;
        transform.rotation = _startingRotation;

        if (rigidbody != null && !rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }

        _health = _startingHealth;
		_destroyed = false;
        _madeDamagePrefabThisFrame = false;
    }

    public override void InflictDamage(DamageInfo damageInfo)
    {
        if (isIndestructable) return;

        // Falls back to the hit collider's rigidbody when the prop has none of its own.
        Rigidbody body = rigidbody != null ? rigidbody : damageInfo.hitColider.rigidbody;
        if (body != null)
        {
            if (damageInfo.isExplosion)
            {
                // Explosions use the damage amount as force with a 50-unit radius. Direct hits
                // push along the attack vector at damage × 500, applied at the impact point.
                body.AddExplosionForce(damageInfo.damageAmount, damageInfo.fromPosition, 50f);
            }
            else
            {
                body.AddForceAtPosition(damageInfo.attackVector * damageInfo.damageAmount * 500f, damageInfo.impactPosition);
            }
        }

        if (!_destroyed)
        {
            _health -= damageInfo.damageAmount;
            if (_health <= 0)
            {
                _destroyed = true;

                foreach (GameObject explosionPrefab in _explosionPrefabs)
                {
                    GameObject explosionInstance = ObjectTracker.TrackedInstantiate(explosionPrefab, _explosionTransform.position, explosionPrefab.transform.rotation);
                    Explosion explosionEffect = explosionInstance.GetComponent<Explosion>();

                    if (explosionEffect != null)
                    {
                        // Passing the owner on lets the explosion's damage be attributed to the
                        // attacker.
                        explosionEffect.owner = damageInfo.attackingActor;
                    }
                }

                if (_destroyGameObject)
                {
                    ObjectTracker.TrackedDestroy(gameObject);
                }
            }
            else if (_damagePrefab != null && !_madeDamagePrefabThisFrame)
            {
                ObjectTracker.TrackedInstantiate(_damagePrefab, _explosionTransform.position, _damagePrefab.transform.rotation);
                _madeDamagePrefabThisFrame = true;

                StartCoroutine(CoroutineUtils.OnNextFrame(() => {
                    _madeDamagePrefabThisFrame = false;
                }));
            }
        }
    }
}
