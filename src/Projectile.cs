/*
 * Drives a fired projectile. It moves forward each physics step and sweeps a sphere ahead of
 * itself to catch hits. A hit may bounce the projectile, or it leaves decals, effects and ricochet
 * sounds and then explodes or damages the target before destroying the projectile. Damage is
 * rolled between the minimum and maximum on Awake and can set the object's scale. In multiplayer
 * the owner's instance decides hits and detonation and sends damage and wall hits to the other
 * instances by RPC. A detonation timer and an optional proximity check can also call Detonate,
 * which spawns the explosion locally and, when online, through the game controller.
 */
using System;
using UnityEngine;
using Framework;

public class Projectile : MonoBehaviour
{
    [SerializeField] bool _propelled = true;
    [SerializeField] float _speed = 1;
    [SerializeField] float _minDamage = 1;
    [SerializeField] float _maxDamage = 1;
    [SerializeField] float _ricochetProbability = .25f;
    [SerializeField] float _bounceProbability = 0;
    [SerializeField] float _bounceFactor = 1;
    [SerializeField] float _projectileRadius = 0.1f;
    [SerializeField] float _detonationTime = 100;
    [SerializeField] bool _detonateOnProximity = false;
    [SerializeField] float _proximityDetonationDistance = 3;
    [SerializeField] GameObject _hitEffectPrefab;
    [SerializeField] GameObject[] _decalPrefabs;
    [SerializeField] GameObject _explosionPrefab;
    [SerializeField] MultiSoundBank _ricochetSound;
    [SerializeField] MultiSoundBank _bounceSound;
    [SerializeField] bool _scaleToDamage = false;
    [SerializeField] float _minScale = .2f;
    [SerializeField] LayerMask _collisionMask;
    [SerializeField] bool _shouldInstaGib;
    [SerializeField] Vector3 _startingAngularVelocity = Vector3.zero;

    /// <summary>
    /// Set only in OnMultiplayerInstantiate, to true for an instance owned by a remote player.
    /// Offline projectiles stay false and act as the owner.
    /// </summary>
    [HideInInspector] public bool isNetworkClone = false;
    /// <summary>
    /// Used to skip hits on the shooter and to credit damage and explosions. It may be null, in
    /// which case "No owner!" is logged and hits go ahead.
    /// </summary>
    [HideInInspector] public Actor owner;

	public float maxDamage {
		get { return _maxDamage;
		}
	}

	public float explosionRadius {
		// Needs an explosion prefab that has an Explosion component.
		get { return _explosionPrefab.GetComponent<Explosion>().splashRadius;
		}
	}

	public int weaponIndex {
		get; set;
	}

	public float scale {
		get { return _scale;
		}
	}

    private float _scale = 1;

    private float _damage;
	public float damage {
		get {
			return _damage;
		}
		set {
			_damage = value;
			if (_scaleToDamage ) {
				// Example: min 10, max 30, damage 20 and minScale 0.2 give t = 0.5 and a scale of
				// 0.6. When max is not above min, t is 1 and the scale is full size. The RPC
				// assigns through this setter, so clones resize to match too.
				_scale = Mathf.Lerp(_minScale, 1, Mathf.Clamp01(_maxDamage > _minDamage ? (_damage - _minDamage) / (_maxDamage - _minDamage) : 1f));
				DebugUtils.Log("Damage: ", _damage, " min: ", _minDamage, " max: ", _maxDamage, " scale: ", _scale);
				transform.localScale = Vector3.one * _scale;
            }
        }
    }

    private GameTimer _detonationTimer;
    private MultiplayerView _multiplayerView;

    #region Messages
    void Awake()
    {
        // Each instance rolls its own damage. The owner then overwrites the clones' rolls through
        // OnRemoteSetProjectileValues.
        damage = UnityEngine.Random.Range(_minDamage, _maxDamage);
        _multiplayerView = GetComponent<MultiplayerView>();
        // Awake runs during instantiation, so a spawner must set weaponIndex after Instantiate
        // returns, or -1 remains.
        weaponIndex = -1;
    }

    void Start()
    {
        if ( rigidbody != null ) {
            rigidbody.angularVelocity = _startingAngularVelocity;
            rigidbody.velocity = transform.forward * _speed;
        }

        _detonationTimer = new GameTimer( _detonationTime );
        _detonationTimer.StartTimer();
    }

    void OnMultiplayerInstantiate( MultiplayerPlayer mpOwner )
    {
        PlayerInfo pInfo = SingletonBehaviour<PlayerManager>.instance.GetPlayerInfo( mpOwner );
        if ( pInfo != null && pInfo.playerObject != null) {
            owner = pInfo.playerObject.GetComponent<Player>();
            isNetworkClone = !pInfo.isLocal;
        }

        if ( _multiplayerView != null && !isNetworkClone ) {
            // Only the owner's instance sends this, so every copy ends up with the owner's damage
            // and scale.
            _multiplayerView.RPC( "OnRemoteSetProjectileValues", RPCMode.Others, damage );
        } 
	}  

    [RPC] void OnRemoteSetProjectileValues( float netDamage )
    {
        DebugUtils.Log("Received damage value: ", netDamage);
        damage = netDamage;
    }

    void OnCollisionEnter( Collision collision )
    {
        MultiAudioSource source = GetComponent<MultiAudioSource>();
        // The bounce sound plays only on World-layer collisions faster than 1 unit per second.
        // This path reads rigidbody, so it assumes a rigidbody is present.
        if ( source != null && _bounceSound != null && collision.gameObject.layer == LayerPresets.World ) {
            // Kind of a hack, this should probably be a setting
            if ( rigidbody.velocity.magnitude > 1f ) {
                source.PlayOneShot( _bounceSound );
            }
        }
    }

    void FixedUpdate()
    {
        // Prevent rapidly moving projectiles from missing collisions
        if ( collider == null || collider.isTrigger ) {
            // The sweep runs only when there is no collider or only a trigger collider. It looks
            // two physics steps ahead. Example: speed 50 with a 0.02 s step sweeps 2 units.
            RaycastHit hitInfo;
            Vector3 velocity;

            if ( rigidbody != null ) {
                velocity = rigidbody.velocity;
			} else {
				velocity = transform.forward * _speed;
            }

            if ( Physics.SphereCast( transform.position, _projectileRadius, velocity, out hitInfo, velocity.magnitude * Time.fixedDeltaTime * 2, _collisionMask ) ) {
                HitObject( hitInfo );
            }
        }

        if ( _propelled != false ) {
            // NETWORK HACK: Because remote projectiles are being given a fixed velocity before the network start message is received,
            // their motion ends up choppy in the initial 2/3 seconds, so only local projectiles are propelled here.
            if ( _multiplayerView == null || !isNetworkClone ) {
                if ( rigidbody != null ) {
                    // Rewriting velocity every step holds the projectile at _speed along its
                    // current facing. This replaces any velocity change from physics or a bounce.
                    rigidbody.velocity = transform.forward * _speed;
                } else {
                    transform.position += transform.forward * _speed * Time.fixedDeltaTime;
                }
            }
        }

        if ( !isNetworkClone && _detonateOnProximity ) {
            // Only the owner's instance checks proximity. Any player or monster collider other
            // than the owner's own object sets the projectile off.
            Collider[] overlappingColliders = Physics.OverlapSphere( transform.position, _proximityDetonationDistance, LayerPresets.PlayerMask | LayerPresets.MonsterMask );
            if ( owner == null ) {
                DebugUtils.Log( "No owner!" );
            }

            foreach ( Collider collider in overlappingColliders ) {
                if ( owner == null || owner.gameObject != collider.gameObject ) {
                    Detonate();
                    break;
                }
            }
        }
    }

    void Update()
    {
        _detonationTimer.Update( Time.deltaTime );
        if ( _detonationTimer.hasFinished ) {
            // Networked clones wait for the owner to detonate. Offline projectiles detonate
            // themselves when the timer ends.
            if ( !isNetworkClone || _multiplayerView == null ) {
                Detonate();
            }
        }
    }

    void CreateExplosion( Vector3 position )
    {
        if ( _explosionPrefab != null ) {
			// The explosion inherits this projectile's damage, owner and weapon index.
			GameObject explosionClone = ObjectTracker.TrackedInstantiate( _explosionPrefab, position, Quaternion.identity );
			Explosion explosion = explosionClone.GetComponent<Explosion>();
            explosion.damage = damage;
            explosion.owner = owner;
			explosion.weaponIndex = weaponIndex;
        }
    }

    [RPC] void OnRemoteDetonate( Vector3 position )
    {
        // Spawns only the explosion. It does not destroy this instance.
        CreateExplosion( position );
    }

    private void Detonate()
    {
        if ( SingletonBehaviour<GameSession>.instance.connectivity != GameSession.Connectivity.Offline ) {
            // When online, a networked explosion is requested here, and a local one is also
            // spawned just below.
            SingletonBehaviour<GameController>.instance.CreateNetworkedExplosion( _explosionPrefab, owner, transform.position, damage, weaponIndex );
        }
        CreateExplosion( transform.position );

        // Networked projectiles are destroyed over the network; non networked projectiles require the object be quickly destroyed to prevent multiple hits.
        if ( _multiplayerView != null && Multiplayer.isConnected ) {
            Multiplayer.NetworkDestroy( gameObject );
        } else {
            Destroy( gameObject );
        }
        enabled = false; // destroyed at the end of the frame: no further step runs it again
    }

    [RPC] void OnRemoteHitWall( Vector3 point, Vector3 normal )
    {
        // CreateDecal reads only the point and normal before running its own raycast, so this
        // partly filled hit is enough.
        RaycastHit hitInfo = new RaycastHit();
        hitInfo.point = point;
        hitInfo.normal = normal;

        if ( _decalPrefabs != null && _decalPrefabs.Length > 0 ) {
            SingletonBehaviour<DecalManager>.instance.CreateDecal( _decalPrefabs[UnityEngine.Random.Range( 0, _decalPrefabs.Length )], hitInfo );
        }

        if ( _ricochetSound != null ) {
            PlayRicochet( hitInfo.point );
        }
    }

    void HitObject( RaycastHit hitInfo )
    {
        GameObject hit = hitInfo.collider.gameObject;

        // Disable hit if it has the same collider as the projectile
        if ( hit.collider == collider ) {
            return;
        }

        // Report error if no owner can be found
        if ( owner == null ) {
            DebugUtils.Log( "No owner!" );
        }

        // Disable hit if owner is hit
        if ( owner != null && hit.gameObject == owner.gameObject ) {
            return;
        }

        // Bounce
        if ( hit.layer == LayerPresets.World && rigidbody != null && UnityEngine.Random.Range( 0f, 1f ) < _bounceProbability ) {
            // Moves the projectile out by its radius plus a margin, so the next sweep does not
            // start inside the surface. Example: a bounce factor of 0.5 turns a speed of 10 into
            // 5.
            rigidbody.position = hitInfo.point + ( hitInfo.normal * ( _projectileRadius + .01f ) );
            rigidbody.velocity = _bounceFactor * Vector3.Reflect( rigidbody.velocity, hitInfo.normal );

            return;
        }

        if ( _multiplayerView != null) {
            // This method causes the cleanest sync between instances of the projectile
            if ( !isNetworkClone ) {
                // Create decals
                if ( _decalPrefabs != null && _decalPrefabs.Length > 0 && hit.layer == LayerPresets.World ) {
                    SingletonBehaviour<DecalManager>.instance.CreateDecal( _decalPrefabs[UnityEngine.Random.Range( 0, _decalPrefabs.Length )], hitInfo );

                    if(SingletonBehaviour<GameSession>.instance.connectivity != GameSession.Connectivity.Offline)
                    {
                        _multiplayerView.RPC( "OnRemoteHitWall", RPCMode.Others, hitInfo.point, hitInfo.normal );
                    }
                }

                // Play ricochet
                if ( _ricochetSound != null ) {
                    if ( hit.layer == LayerPresets.World || hit.layer == LayerPresets.Prop || hit.layer == LayerPresets.Door ) {
                        PlayRicochet( hitInfo.point );
                    }
                }

                // Explode or  cause damage
                if ( _explosionPrefab != null ) {
                    Detonate();
                } else {
                    InflictDamage( hit );
                    // Projectiles without an explosion prefab deal direct damage, then are removed
                    // across the network.
                    Multiplayer.NetworkDestroy( gameObject );
                    enabled = false;
                }
            }
        } else {
            // Damage is only inflicted by the owner's instance
            if ( !isNetworkClone ) {
                // Effects and destruction below still run on every instance, and so does the hit
                // effect, which this branch adds.
                InflictDamage( hit );
            }

            // Create effect and decal for appropriate types
            if ( _hitEffectPrefab != null ) {
                if ( hit.layer == LayerPresets.World || hit.layer == LayerPresets.Prop || hit.layer == LayerPresets.Door ) {
                    // The effect faces out of the surface along the hit normal.
                    ObjectTracker.TrackedInstantiate( _hitEffectPrefab, hitInfo.point, Quaternion.LookRotation( hitInfo.normal ) );
                }
            }

            // Create decal for world
            if ( _decalPrefabs != null && _decalPrefabs.Length > 0 && hit.layer == LayerPresets.World ) {
                SingletonBehaviour<DecalManager>.instance.CreateDecal( _decalPrefabs[UnityEngine.Random.Range( 0, _decalPrefabs.Length )], hitInfo );
            }

            if ( _ricochetSound != null ) {
                if ( hit.layer == LayerPresets.World || hit.layer == LayerPresets.Prop || hit.layer == LayerPresets.Door ) {
                    PlayRicochet( hitInfo.point );
                }
            }
            
            // In this branch every hit destroys the local object, clone or not.
            GameObject.Destroy( gameObject );
            enabled = false;
        }
    }

    private void PlayRicochet( Vector3 position )
    {
        // Example: a probability of 0.25 plays on about a quarter of calls. The integer overload
        // picks a hearing distance from 20 to 39.
        float randomValue = UnityEngine.Random.value;
        if ( randomValue <= _ricochetProbability ) {
            float maxDistance = UnityEngine.Random.Range( 20, 40 );
            SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot( _ricochetSound, position, maxDistance, 0.0f );
        }
    }

    private void InflictDamage( GameObject hit )
    {
        // Objects without a damage receiver take no damage. The projectile's position and forward
        // direction describe the hit.
        DamageReceiver receiver = DamageReceiver.GetDamageReceiver( hit );
        if ( receiver != null ) {
            DamageInfo info = new DamageInfo( hit.collider, owner, damage, transform.position, transform.position, transform.forward, false, _shouldInstaGib, weaponIndex );
            receiver.InflictDamage( info );
        }
    }
    #endregion

    #region Messages
    private void OnExplosion( Explosion explosion )
    {
        // An explosion that notifies this projectile also sets off a proximity-fused one on its
        // owner's instance, which can chain explosions.
        if ( !isNetworkClone && _detonateOnProximity ) {
            Detonate();
        }
    }
    #endregion
}
