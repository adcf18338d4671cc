/*
 * Draws lightning arcs from a projectile to nearby actors and deals part of the projectile's
 * damage each time an arc locks on. A periodic overlap sphere refills enemyHits with actors in
 * range and in line of sight, leaving out the projectile's owner. Each Strobe then claims an actor
 * that is not already in attacking, so arcs never share a target. Arcs with nothing to claim flick
 * to a random surface hit instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lightning : MonoBehaviour
{
	[SerializeField]
	private Projectile owner;

	[SerializeField]
	private int _numStrobes = 5;

	[SerializeField]
	private float _unscaledRadius = 3.0f;

	[SerializeField]
	private float _strobeTimeToLive = 0.2f;

	[SerializeField]
	private LayerMask _layerMask;

	[SerializeField]
	private LayerMask _targetLayerMask;

	[SerializeField]
	private LayerMask _blockingMask;

	[SerializeField] 
	private GameObject _strobePrefab;

	[SerializeField]
	private float _damagePercentage = 0.1f;
	
	[SerializeField]
	private float _sphereCastPeriod = 0.3f;

	[SerializeField]
	private int _weaponIndex = 3;

	private HashSet<Actor> enemyHits = new HashSet<Actor>();

	/// <summary>
	/// Holds the actors currently claimed by a strobe; an actor leaves this set only when that
	/// strobe retargets.
	/// </summary>
	private HashSet<Actor> attacking = new HashSet<Actor>();

	private List<Strobe> _strobes;

	private Material _strobeMaterial;

	private float sphereCastTime = 0.0f;


	private class Strobe
	{
		public GameObject gameObject;
		public LineRenderer lineRenderer;
		public float timeToLive;
		public Actor target;
	}

	private void Start ()
	{
		CreateStrobes ();
	}

	private void OnDestroy ()
	{
		Destroy( _strobeMaterial );
	}

	private void CreateStrobes ()
	{
		_strobes = new List<Strobe>();
		// Every strobe shares this one material copy, so the per-frame offset change animates them
		// all; OnDestroy frees it.
		_strobeMaterial = new Material( _strobePrefab.renderer.sharedMaterial );
		for ( int i = 0; i < _numStrobes; ++i )
		{
			Strobe strobe = new Strobe ();
			strobe.gameObject = Instantiate( _strobePrefab ) as GameObject; 
			strobe.gameObject.transform.parent = transform;
			strobe.gameObject.transform.localPosition = Vector3.zero;
			strobe.gameObject.name = strobe.gameObject.name + " " + i.ToString();
			strobe.lineRenderer = strobe.gameObject.GetComponent<LineRenderer>();
			strobe.lineRenderer.SetVertexCount(2);
			strobe.lineRenderer.sharedMaterial = _strobeMaterial;
			strobe.timeToLive = 0.0f;
			_strobes.Add( strobe );
		}	
	}

	private void Update ()
	{
		_strobeMaterial.mainTextureOffset = new Vector2( Random.Range( 0.0f, 1.0f ), 0.0f );
		sphereCastTime -= Time.deltaTime;
		if ( sphereCastTime <= 0.0f )
		{
			// The radius scales with the projectile: scale 2 with the default 3 gives 6.
			Collider[] colliders = Physics.OverlapSphere(transform.position, owner.scale * _unscaledRadius, _targetLayerMask );
			enemyHits.Clear();
			foreach ( Collider col in colliders )
			{
				Actor actor = col.GetComponent<Actor>();
				if ( actor != null && actor != owner.owner )
				{
					// Aims at autoTargetPosition when it is set, else one unit above the actor's
					// root; any hit on _blockingMask along that line drops the actor.
					Vector3 direction = ( actor.autoTargetPosition != null ? actor.autoTargetPosition.position : actor.transform.position + Vector3.up ) - transform.position;
					if ( !Physics.Raycast( transform.position,
					                      direction.normalized,
					                      direction.magnitude,
					                      _blockingMask ) )
					{
						enemyHits.Add( actor );
					}
				}
			}

			sphereCastTime = _sphereCastPeriod;
		}

		foreach ( Strobe strobe in _strobes )
		{
			if ( strobe.lineRenderer.enabled )
			{
				strobe.timeToLive -= Time.deltaTime;
				if ( strobe.timeToLive <= 0.0f )
				{
					GetNewTarget( strobe );
				}
				
				// A strobe arcing at a surface keeps its end point and looks for a free actor each
				// frame. On finding one, it locks on and deals damage without resetting its
				// lifetime.
				if ( strobe.target != null )
				{
					strobe.lineRenderer.SetPosition( 1, strobe.target.autoTargetPosition != null ? strobe.target.autoTargetPosition.position : strobe.target.transform.position + Vector3.up );
				}
                else
				{
					strobe.target = FindStrobeTarget();
					if ( strobe.target != null )
					{
						attacking.Add ( strobe.target );
						InflictDamage ( strobe, strobe.target.gameObject );
					}
				}

				strobe.lineRenderer.SetPosition( 0, transform.position );

				// Alpha fades with remaining life: 0.1 s left out of 0.2 gives 0.5.
				Color color = new Color( 1.0f, 1.0f, 1.0f, strobe.timeToLive / _strobeTimeToLive );
				strobe.lineRenderer.SetColors( color, color );
			}
			else
			{
				// A disabled strobe retries every frame and stays hidden until it finds an actor
				// or a surface.
				GetNewTarget( strobe );
			}
		}
	}



	private Actor FindStrobeTarget ()
	{
		foreach ( Actor target in enemyHits )
		{
			if ( !attacking.Contains ( target ) )
			{
				return target;
			}
		}
		
		return null;
	}

	private void GetNewTarget ( Strobe strobe )
	{
		strobe.lineRenderer.enabled = false;
		// Releases the old target first so it can be claimed again, possibly by this same strobe.
		attacking.Remove ( strobe.target );
		strobe.target = FindStrobeTarget ();
		if ( strobe.target != null )
		{
			strobe.lineRenderer.enabled = true;
			attacking.Add ( strobe.target );
			// The lifetime is random between half and all of _strobeTimeToLive, which is 0.1 to
			// 0.2 s by default, so arcs don't expire in step.
			strobe.timeToLive = Random.Range( _strobeTimeToLive * 0.5f, _strobeTimeToLive );
			InflictDamage ( strobe, strobe.target.gameObject );
		}
		else
		{
			RaycastHit hit;
			Vector3 direction = Random.onUnitSphere;
			// With no free actor, a random ray is cast within the radius and the arc goes to
			// whatever it hits; a miss leaves the strobe disabled.
			if (Physics.Raycast( transform.position, direction, out hit, owner.scale * _unscaledRadius, _layerMask ) )
			{
				strobe.lineRenderer.enabled = true;
				strobe.timeToLive = Random.Range( _strobeTimeToLive * 0.5f, _strobeTimeToLive );
				strobe.lineRenderer.SetPosition( 1, hit.point );
			}
		}
	}

	private void InflictDamage ( Strobe strobe, GameObject hit )
	{
		// Network clones only draw arcs and deal no damage.
		if ( owner.isNetworkClone )
		{
			return;
		}

		DamageReceiver receiver = DamageReceiver.GetDamageReceiver ( hit );
		
		if ( receiver != null )
		{
			Vector3 direction = hit.transform.position - 
				transform.position;
			// Each lock deals owner.damage times _damagePercentage once, for example 50 × 0.1 = 5,
			// rather than damage per frame.
			DamageInfo damageInfo = new DamageInfo(hit.collider, owner.owner, owner.damage * _damagePercentage, transform.position,
			                                hit.transform.position, direction.normalized, false, true, _weaponIndex);
			receiver.InflictDamage ( damageInfo );
		}
	}

}
