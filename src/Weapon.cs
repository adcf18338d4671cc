/*
 * A weapon in the hand of a player or an enemy. While its trigger is pulled it fires every rateOfFire
 * seconds: a Projectile prefab from the muzzle, or, without one, a ray of _range that damages the
 * DamageReceiver it hits (a melee blow, or a hitscan shot with a tracer). A charging weapon
 * (_chargeTime > 0) charges while the trigger is held and fires when it is let go, the shot's damage
 * raised toward the projectile's maxDamage by the charge. A player's weapon spends one of the
 * inventory's rounds a shot and does not fire without one; a network clone's shots only show. Each
 * shot flashes the muzzle and raises onWeaponFire.
 */
using System;
using UnityEngine;

public class Weapon : MonoBehaviour
{
	[SerializeField] GameObject _projectilePrefab;
	[SerializeField] float _damage = 10f;
	[SerializeField] float _range = 2f;
	[SerializeField] LayerMask _hitMask = -1;
	[SerializeField] GameObject _tracerPrefab;
	[SerializeField] float _chargeTime;
	[SerializeField] int _maxAmmo = 100;

	public float rateOfFire = 0.25f;
	public bool hasRechargeableAmmo;
	public float rechargeAmmoRate = 1f;
	public MultiSoundBank rechargeSound;
	public AudioClip weaponDrawSound;
	public GameObject ammoIconPrefab;
	public GameObject weaponIconPrefab;
	public Action onWeaponFire;

	Actor _owner;
	bool _isNetworkClone;
	WeaponModel _model;
	float _cooldown;
	float _charge;
	bool _isFlashing;

	public bool isTriggerPulled { get; set; }
	public bool isCharging { get; private set; }

	// Outside a match, the Medium and Nightmare difficulties double the ammo, as they double a pickup's.
	public int adjustedMaxAmmo
	{
		get
		{
			if (GameSession.hasInstance
				&& GameSession.instance.gameMode != GameSession.GameMode.Deathmatch
				&& (GameSession.instance.difficulty == GameSession.Difficulty.Medium
					|| GameSession.instance.difficulty == GameSession.Difficulty.Nightmare))
			{
				return _maxAmmo * 2;
			}
			return _maxAmmo;
		}
	}

	void Awake()
	{
		_model = GetComponentInChildren<WeaponModel>();
	}

	public void Init(Actor owner, bool isNetworkClone)
	{
		_owner = owner;
		_isNetworkClone = isNetworkClone;
	}

	void OnDisable()
	{
		isTriggerPulled = false;
		isCharging = false;
		_charge = 0f;
	}

	void Update()
	{
		if (_isFlashing)
		{
			_model.SetMuzzleFlashEnabled(false);
			_isFlashing = false;
		}

		_cooldown = Mathf.Max(0f, _cooldown - Time.deltaTime);
		if (_chargeTime > 0f)
		{
			if (isTriggerPulled && HasAmmo())
			{
				isCharging = true;
				_charge = Mathf.Min(1f, _charge + Time.deltaTime / _chargeTime);
			}
			else if (isCharging)
			{
				isCharging = false;
				Fire(_charge);
				_charge = 0f;
			}
		}
		else if (isTriggerPulled && _cooldown <= 0f && HasAmmo())
		{
			Fire(0f);
		}
	}

	bool HasAmmo()
	{
		Player player = _owner as Player;
		return player == null || _isNetworkClone || player.inventory.GetAmmoCount(this) > 0;
	}

	void Fire(float charge)
	{
		_cooldown = rateOfFire;

		int weaponIndex = -1;
		Player player = _owner as Player;
		if (player != null)
		{
			weaponIndex = player.inventory.GetWeaponIndex(this);
			if (!_isNetworkClone)
			{
				player.inventory.SetAmmoCount(this, player.inventory.GetAmmoCount(this) - 1);
			}
		}

		Transform muzzle = _model != null && _model.weaponMuzzle != null ? _model.weaponMuzzle : transform;
		if (_model != null)
		{
			_model.SetMuzzleFlashEnabled(true);
			_isFlashing = true;
		}

		if (_projectilePrefab != null)
		{
			GameObject shot = Instantiate(_projectilePrefab, muzzle.position, transform.rotation) as GameObject;
			Projectile projectile = shot.GetComponent<Projectile>();
			projectile.owner = _owner;
			projectile.isNetworkClone = _isNetworkClone;
			projectile.weaponIndex = weaponIndex;
			if (charge > 0f)
			{
				projectile.damage = Mathf.Lerp(projectile.damage, projectile.maxDamage, charge);
			}
		}
		else
		{
			Vector3 end = muzzle.position + transform.forward * _range;
			RaycastHit hit;
			if (Physics.Raycast(muzzle.position, transform.forward, out hit, _range, _hitMask))
			{
				end = hit.point;
				DamageReceiver receiver = DamageReceiver.GetDamageReceiver(hit.collider.gameObject);
				if (receiver != null && !_isNetworkClone)
				{
					receiver.InflictDamage(new DamageInfo(hit.collider, _owner, _damage, muzzle.position, hit.point, transform.forward, false, false, weaponIndex));
				}
			}
			if (_tracerPrefab != null)
			{
				ObjectTracker.TrackedInstantiate(_tracerPrefab, muzzle.position, Quaternion.identity).GetComponent<Tracer>().Init(muzzle.position, end);
			}
		}

		if (onWeaponFire != null)
		{
			onWeaponFire();
		}
	}
}
