/*
 * Tracks which weapons from a fixed list a player has unlocked and how much ammo each holds, in
 * arrays parallel to _selectableWeapons. Weapons are matched to their slot by name, and a null or
 * unknown weapon falls back to slot 0. Each frame, for a player that is alive, not downed and not
 * a network clone, rechargeable weapons gain one round each time their timer finishes. The local
 * player at index 0 also switches to the weapon chosen on the controls. The same state can be
 * copied into and out of save data slot by slot.
 */
using UnityEngine;

public class PlayerInventory : MonoBehaviour 
{
	#region Fields
	[SerializeField] Weapon[] _selectableWeapons;
	
	/// <summary>
	/// Sized in Awake to match _selectableWeapons, so any index that is valid there is valid here.
	/// </summary>
	bool[] _isWeaponAvailable;
	int[] _weaponAmmoCount;

	Player _player;
	PlayerControls _playerControls;
	PlayerWeapon _playerWeapon;
	Framework.GameTimer[] _weaponRechargeTimers;
	#endregion

	#region Init Functions
	void Awake()
	{
		_player = GetComponent<Player>();
		_playerControls = GetComponent<PlayerControls>();
		_playerWeapon = GetComponent<PlayerWeapon>();

		_isWeaponAvailable = new bool[_selectableWeapons.Length];
		_weaponAmmoCount = new int[_selectableWeapons.Length];
		_weaponRechargeTimers = new Framework.GameTimer[_selectableWeapons.Length];
	}

	public void Reset()
	{
		for (int index = 0; index < _isWeaponAvailable.Length; index++) 
		{
			_isWeaponAvailable[index] = false;
			_weaponAmmoCount[index] = 0;
		}
	}

	public void UnlockWeapon(Weapon weapon)
	{
		_isWeaponAvailable[GetWeaponIndex(weapon)] = true;
	}

	public void GiveAmmo(Weapon weapon, int ammo)
	{
		// Clamps to the weapon's maximum: holding 8, given 5, with a maximum of 10 stores 10.
		_weaponAmmoCount[GetWeaponIndex(weapon)] = Mathf.Min(weapon.adjustedMaxAmmo, _weaponAmmoCount[GetWeaponIndex(weapon)]+ammo);
	}
	#endregion

	#region Query Functions
	public int GetWeaponIndex(Weapon weapon)
	{
		for(int i = 0; i < _selectableWeapons.Length; i++)
		{
			if(weapon != null && weapon.name == _selectableWeapons[i].name)
			{
				return i;
			}
		}
		
		// A null or unmatched weapon maps to slot 0, so callers that write through this index
		// change slot 0.
		return 0;
	}
	
	public Weapon GetWeaponFromIndex(int index)
	{
		if(index >= 0 && index < _selectableWeapons.Length)
		{
			return _selectableWeapons[index];
		}

		return null;
	}
	
	public bool IsWeaponAvailable(int index)
	{
		if(index >= 0 && index < _selectableWeapons.Length)
		{
			return _isWeaponAvailable[index];
		}

		return false;
	}
	
	public bool IsWeaponAvailable(Weapon weapon)
	{
		return _isWeaponAvailable[GetWeaponIndex(weapon)];
	}

	public int GetAmmoCount(Weapon weapon)
	{
		int weaponIndex = GetWeaponIndex(weapon);
		
		return _weaponAmmoCount[weaponIndex];
	}

	public void SetAmmoCount(Weapon weapon, int ammo)
	{
		_weaponAmmoCount[GetWeaponIndex(weapon)] = ammo;
	}

	public Weapon GetBestWeapon()
	{
		// Scans from the last slot down to slot 1 and returns the highest unlocked slot that has
		// ammo. Slot 0 is returned as the fallback whether or not it qualifies.
		for(int i = _selectableWeapons.Length-1; i > 0; i--)
		{
			if(IsWeaponAvailable(i) && GetAmmoCount(GetWeaponFromIndex(i)) > 0)
			{
				return GetWeaponFromIndex(i);
			}
		}
		
		return GetWeaponFromIndex(0);
	}

	Weapon GetNextWeapon(int direction)
	{
		int currentIndex = GetWeaponIndex(_playerWeapon.selectedWeapon);

		// Walks the slots in a circle starting next to the current one. Adding Length before the
		// modulo keeps a backward step non-negative: with 4 slots, stepping back from 0 gives 3.
		for(int i = currentIndex + direction; i != currentIndex; i = (i + direction + _selectableWeapons.Length) % _selectableWeapons.Length)
		{
			// The first step can land outside the array, at Length when moving forward from the
			// last slot or at -1 when moving back from slot 0, and these checks wrap it.
			if(i >= _selectableWeapons.Length)
			{
				i = 0;
			}

			if(i < 0)
			{
				i = _selectableWeapons.Length-1;
			}

			Weapon weapon = GetWeaponFromIndex(i);
			if(IsWeaponAvailable(weapon) && GetAmmoCount(weapon) > 0)
			{
				return weapon;
			}
		}

		// If no other slot is unlocked and has ammo, the current selection is kept.
		return _playerWeapon.selectedWeapon;
	}

	public Weapon GetPreviousWeapon()
	{
		return GetNextWeapon(-1);
	}

	public Weapon GetNextWeapon()
	{
		return GetNextWeapon(1);
	}
	#endregion

	#region Frame Functions
	void Update()
	{
		if(!_player.actorHealth.isDead && !_player.actorHealth.isDowned && !_player.isNetworkClone)
		{
			int weaponIndex = GetWeaponIndex(_playerWeapon.currentWeapon);

			for(int i = 0; i < _selectableWeapons.Length; i++)
			{
				if(_selectableWeapons[i].hasRechargeableAmmo && _isWeaponAvailable[i])
				{
					if(_weaponRechargeTimers[i] == null)
					{
						_weaponRechargeTimers[i] = new Framework.GameTimer(_selectableWeapons[i].rechargeAmmoRate);
						_weaponRechargeTimers[i].StartTimer();
					}

					_weaponRechargeTimers[i].Update(Time.deltaTime);
					// While the trigger is held and ammo remains, the timer keeps restarting, so a
					// weapon only recharges while it is not being fired.
					if(weaponIndex == i && _playerWeapon != null && _playerWeapon.currentWeapon != null && _playerWeapon.currentWeapon.isTriggerPulled && _weaponAmmoCount[i] > 0)
					{
						// Reset if player is currently using weapon.
						_weaponRechargeTimers[i].Reset();
					}

					if(_weaponRechargeTimers[i].hasFinished)
					{
						// The sound plays only when the count differs from the maximum, so a
						// weapon that is already full recharges silently.
						if(_weaponAmmoCount[i] != _selectableWeapons[i].adjustedMaxAmmo)
						{
							SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_selectableWeapons[i].rechargeSound, transform.position, 30.0f, 0.0f);
						}

						_weaponAmmoCount[i] = Mathf.Min(_selectableWeapons[i].adjustedMaxAmmo, _weaponAmmoCount[i]+1);
						_weaponRechargeTimers[i].Reset();
					}
				}
			}

			// Only the local player at index 0 takes weapon selection from the controls. A
			// selected index of -1 and locked weapons are skipped.
			if(_player.playerInfo != null && _player.playerInfo.localPlayerIndex == 0 && _playerControls.selectedWeaponIndex != -1 && IsWeaponAvailable(_playerControls.selectedWeaponIndex))
			{
				_playerWeapon.SwitchToWeapon(_selectableWeapons[_playerControls.selectedWeaponIndex]);
			}
		}

		// Hack
		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Y))
		{
			foreach(Weapon selectableWeapon in _selectableWeapons)
			{
				UnlockWeapon(selectableWeapon);
				SetAmmoCount(selectableWeapon, selectableWeapon.adjustedMaxAmmo);
			}
		}
	}
	#endregion
	#region Save Functions
	public void PopulateSaveData(SaveGame.PlayerSave saveData)
	{
		// Writes one entry per selectable weapon in the same order, which lets LoadFromSaveData
		// restore by index.
		saveData.inventoryDetails = new SaveGame.InventorySave[_selectableWeapons.Length];
		for(int i = 0; i < saveData.inventoryDetails.Length; i++)
		{
			saveData.inventoryDetails[i] = new SaveGame.InventorySave();
			saveData.inventoryDetails[i].available = _isWeaponAvailable[i];
			saveData.inventoryDetails[i].ammoCount = _weaponAmmoCount[i];
		}
	}

	public void LoadFromSaveData(SaveGame.PlayerSave saveData)
	{
		// Iterates over the saved entries, so the save must not have more entries than
		// _selectableWeapons. If it has fewer, the remaining slots keep their current values.
		for(int i = 0; i < saveData.inventoryDetails.Length; i++)
		{
			_isWeaponAvailable[i] = saveData.inventoryDetails[i].available;
			_weaponAmmoCount[i] = saveData.inventoryDetails[i].ammoCount;
		}
	}
	#endregion
}
