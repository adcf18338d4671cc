/*
 * The player: an Actor joined with its PlayerInfo, controls, movement, inventory, weapon, health, and,
 * for a local player, its split-screen camera, HUD and menu. PlayerManager spawns it and sends
 * OnObjectSpawned; it then fills the inventory (from the current save, else the first weapon with full
 * ammo), takes its weapon and sends OnPlayerInitialised. It revives a downed co-op buddy while the
 * revive button is held facing them, moves to where it is resurrected, shows hits on the HUD and is
 * knocked back by them, counts deaths and frags (and tells the GameController of its death), shakes
 * its camera, and writes its state into a save.
 * As the MultiplayerView's observed component it syncs movement, controls, health and the weapon held, in that order.
 */
using UnityEngine;

public class Player : Actor
{
	[SerializeField] Transform _eyePosition;
	[SerializeField] float _knockBackSpeed = 3f;
	[SerializeField] float _knockBackDuration = 0.2f;
	[SerializeField] float _maxShakeOffset = 0.1f;

	PlayerControls _controls;
	PlayerMovement _movement;
	Player _buddyBeingRevived;
	float _shakeIntensity;
	float _shakeDuration;
	float _shakeTimeLeft;

	public Transform eyePosition { get { return _eyePosition; } }
	public PlayerInfo playerInfo { get; private set; }
	public HUD playerHUD { get; private set; }
	public MenuManager playerMenu { get; private set; }
	public PlayerWeapon playerWeapon { get; private set; }
	public PlayerInventory inventory { get; private set; }
	public ActorHealth actorHealth { get { return health; } }
	public Weapon currentWeapon { get { return playerWeapon.currentWeapon; } }
	public bool isReviving { get; private set; }

	public override bool isRevivable
	{
		get { return GameSession.hasInstance && GameSession.instance.gameMode == GameSession.GameMode.Coop; }
	}

	protected override void Awake()
	{
		base.Awake();
		_controls = GetComponent<PlayerControls>();
		_movement = GetComponent<PlayerMovement>();
		playerWeapon = GetComponent<PlayerWeapon>();
		inventory = GetComponent<PlayerInventory>();
	}

	protected override void OnObjectSpawned(PlayerInfo owner)
	{
		playerInfo = owner;
		owner.playerObject = gameObject;
		base.OnObjectSpawned(owner);

		int index = owner.localPlayerIndex;
		if (owner.isLocal && !isNetworkClone)
		{
			if (CameraController.hasInstance && CameraController.instance.playerHUDs.Count == 0)
			{
				CameraController.instance.CreatePlayerCameras();
			}
			if (CameraController.hasInstance && index < CameraController.instance.playerHUDs.Count)
			{
				CameraController.instance.SetPlayerCamera(index, _eyePosition);
				playerHUD = CameraController.instance.playerHUDs[index];
				playerHUD.player = this;
			}
			if (MenuManagerFactory.hasInstance)
			{
				playerMenu = MenuManagerFactory.instance.GetMenuManager(index);
			}
			if (GameSession.instance.autoEnableBots && GetComponent<PlayerBot>() != null)
			{
				GetComponent<PlayerBot>().enabled = true;
			}
		}

		SaveGame save = SaveGameManager.hasInstance ? SaveGameManager.instance.currentSave : null;
		SaveGame.PlayerSave playerSave = save != null && !isNetworkClone && GameSession.instance.gameMode != GameSession.GameMode.Deathmatch
			&& index < save.players.Length ? save.players[index] : null;
		if (playerSave != null && playerSave.inventoryDetails != null)
		{
			inventory.LoadFromSaveData(playerSave);
			actorHealth.LoadFromSaveData(playerSave);
			playerWeapon.SwitchToWeapon(inventory.GetWeaponFromIndex(playerSave.currentWeaponIndex));
		}
		else
		{
			Weapon firstWeapon = inventory.GetWeaponFromIndex(0);
			inventory.Reset();
			inventory.UnlockWeapon(firstWeapon);
			inventory.GiveAmmo(firstWeapon, firstWeapon.adjustedMaxAmmo);
			playerWeapon.SwitchToWeapon(firstWeapon);
		}

		SendMessage("OnPlayerInitialised", SendMessageOptions.DontRequireReceiver);
	}

	public void OnSerializeMultiplayerView(MultiplayerBuffer stream)
	{
		_movement.SerializeMultiplayerView(stream);
		_controls.SerializeMultiplayerView(stream);
		actorHealth.SerializeMultiplayerView(stream);
		int weapon = inventory.GetWeaponIndex(currentWeapon);
		stream.Serialize(ref weapon);
		if (stream.isReading && weapon != inventory.GetWeaponIndex(currentWeapon))
			playerWeapon.SwitchToWeapon(inventory.GetWeaponFromIndex(weapon));
	}

	// The other player in a co-op game.
	public Player GetCoopBuddy()
	{
		if (GameSession.instance.gameMode == GameSession.GameMode.Coop && PlayerManager.hasInstance)
		{
			foreach (GameObject playerObject in PlayerManager.instance.GetPlayerObjects())
			{
				Player other = playerObject.GetComponent<Player>();
				if (other != null && other != this)
				{
					return other;
				}
			}
		}
		return null;
	}

	void Update()
	{
		Player buddy = isNetworkClone ? null : GetCoopBuddy();
		bool reviving = buddy != null && _controls.isRevivePressed && _controls.isFacingBuddy
			&& buddy.actorHealth.isDowned && !actorHealth.isDowned && !actorHealth.isDead;
		if (reviving && !isReviving)
		{
			buddy.actorHealth.BeginRevival();
			_buddyBeingRevived = buddy;
		}
		else if (!reviving && isReviving && _buddyBeingRevived != null)
		{
			_buddyBeingRevived.actorHealth.CancelRevival();
			_buddyBeingRevived = null;
		}
		isReviving = reviving;
	}

	void LateUpdate()
	{
		if (_shakeTimeLeft > 0f)
		{
			_shakeTimeLeft -= Time.deltaTime;
			Camera playerCamera = playerInfo != null && playerInfo.isLocal && CameraController.hasInstance ? CameraController.instance.GetPlayerCamera(playerInfo.localPlayerIndex) : null;
			if (playerCamera != null)
			{
				float strength = _shakeIntensity * Mathf.Clamp01(_shakeTimeLeft / _shakeDuration);
				playerCamera.transform.localPosition = Random.insideUnitSphere * (_maxShakeOffset * strength);
			}
		}
	}

	public void ShakeScreen(float intensity, float duration)
	{
		if (_shakeTimeLeft <= 0f || intensity >= _shakeIntensity)
		{
			_shakeIntensity = intensity;
			_shakeDuration = duration;
			_shakeTimeLeft = duration;
		}
	}

	// Shakes less the farther the eye is from position, not at all beyond radius.
	public void ShakeFromPosition(Vector3 position, float intensity, float duration, float radius)
	{
		float distance = Vector3.Distance(_eyePosition.position, position);
		if (distance < radius)
		{
			ShakeScreen(intensity * (1f - distance / radius), duration);
		}
	}

	public void PopulateSaveData(SaveGame.PlayerSave save)
	{
		save.playerHealth = actorHealth.health;
		save.currentWeaponIndex = inventory.GetWeaponIndex(currentWeapon);
		inventory.PopulateSaveData(save);
	}

	public static void SetPlayerMaterial(Material material, LevelMetadata.PlayerColours colours)
	{
		material.SetColor("_Color", colours.primaryColour);
		material.SetColor("_SecondaryColor", colours.secondaryColour);
		material.SetColor("_IllumColor", colours.illuminationColour);
	}

	void OnResurrection(ResurrectionInfo info)
	{
		transform.position = info.position;
		transform.rotation = info.rotation;
	}

	void OnDamageInflicted(DamageInfo info)
	{
		if (playerHUD != null)
		{
			playerHUD.damageIndicator.Hit(_eyePosition.forward, info.fromPosition - transform.position, info.damageAmount);
		}
		if (!isNetworkClone)
		{
			Vector3 knock = info.attackVector;
			knock.y = 0f;
			_movement.Knock(knock.normalized * _knockBackSpeed, _knockBackDuration);
		}
	}

	void OnDeath(DeathInfo info)
	{
		Player killer = info.killer as Player;
		if (ScoreController.hasInstance)
		{
			ScoreController.instance.ScoreDeath(playerInfo, killer != null && killer != this ? killer.playerInfo : null);
		}
		if (GameController.hasInstance)
		{
			GameController.instance.PlayerDied(this);
		}
	}

	// The HUD reads the health each frame; the message needs a receiver.
	void OnHealthRewarded(int amount)
	{
	}

	// Sent to every attacker whose blow lands; a player shows nothing for it.
	void NotifyHit(Actor victim)
	{
	}
}
