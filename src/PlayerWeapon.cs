/*
 * The weapon in a player's hand. It keeps one Weapon made from each inventory slot's prefab (under
 * _weaponHolder, named as the prefab, since the inventory finds slots by name), shows the selected
 * one, pulls its trigger while the player's controls do (alive and not downed), and switches to the
 * inventory's best weapon when the one in hand runs out of ammo.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerWeapon : MonoBehaviour
{
	[SerializeField] Transform _weaponHolder;

	Player _player;
	PlayerInventory _inventory;
	PlayerControls _controls;
	Dictionary<int, Weapon> _weapons = new Dictionary<int, Weapon>();

	public Weapon selectedWeapon { get; private set; }
	public Weapon currentWeapon { get; private set; }

	void Awake()
	{
		_player = GetComponent<Player>();
		_inventory = GetComponent<PlayerInventory>();
		_controls = GetComponent<PlayerControls>();
	}

	public void SwitchToWeapon(Weapon weapon)
	{
		int index = _inventory.GetWeaponIndex(weapon);
		Weapon held;
		if (!_weapons.TryGetValue(index, out held))
		{
			Weapon prefab = _inventory.GetWeaponFromIndex(index);
			held = Instantiate(prefab) as Weapon;
			held.name = prefab.name;
			held.transform.parent = _weaponHolder;
			held.transform.localPosition = Vector3.zero;
			held.transform.localRotation = Quaternion.identity;
			held.Init(_player, _player.isNetworkClone);
			_weapons[index] = held;
		}

		selectedWeapon = held;
		if (held == currentWeapon)
		{
			return;
		}

		if (currentWeapon != null)
		{
			currentWeapon.gameObject.SetActive(false);
		}
		currentWeapon = held;
		held.gameObject.SetActive(true);
		if (_player.audioSource != null && held.weaponDrawSound != null)
		{
			_player.audioSource.PlayOneShot(held.weaponDrawSound, 1f);
		}
	}

	void OnDisable()
	{
		if (currentWeapon != null)
		{
			currentWeapon.isTriggerPulled = false;
		}
	}

	void Update()
	{
		if (currentWeapon == null)
		{
			return;
		}

		currentWeapon.isTriggerPulled = _controls.isTriggerPulled && !_player.actorHealth.isDead && !_player.actorHealth.isDowned;

		if (!_player.isNetworkClone && !currentWeapon.isCharging && _inventory.GetAmmoCount(currentWeapon) <= 0)
		{
			SwitchToWeapon(_inventory.GetBestWeapon());
		}
	}
}
