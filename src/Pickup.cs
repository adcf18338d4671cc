/*
 * Gives a player health, a weapon or ammo when they enter its trigger, then hides itself until it
 * respawns, or destroys itself if it is temporary. Online, the MultiplayerView owner decides: a
 * non-owner asks it through OnPickupRequested, and the owner sends OnRemoteWasPickedUp so the
 * other peers apply OnPickedUp too. While the pickup is hidden, Update advances the respawn timer,
 * and in Deathmatch only the owner restores it. Other peers follow the canPickup flag that
 * OnSerializeMultiplayerView carries.
 */
using UnityEngine;
using Framework;

public class Pickup : MonoBehaviour {
	
	public enum RewardType {
		Health,
		Weapon,
		Ammo
	}
	
	// MEMBERS

	[SerializeField] private int _rewardedHealth = 25;
	[SerializeField] private RewardType _rewardType;
	[SerializeField] private Weapon _rewardedWeapon;
	[SerializeField] private float _respawnTime = 10.0f;
	[SerializeField] private int _rewardedAmmo = 20;
	[SerializeField] private GameObject _model;
	[SerializeField] private AudioClip _pickupSound;
	[SerializeField] private bool _isTemporaryPickup;
	[SerializeField] private float _temporaryPickupDuration = 15.0f;

	private GameTimer _respawnTimer;
	private GameTimer _temporaryPickupTimer;
	private MultiplayerView _multiplayerView;
	private DissolveEffect _dissolveEffect;

	// PROPERTIES

	public bool canPickup { get; private set; }
	
	public float timeToRespawn
	{
		get { return _respawnTimer.GetTimeRemaining(); }
	}
	
	/// <summary>
	/// Doubles the ammo outside Deathmatch on Medium or Nightmare, so a base of 20 gives 40; with
	/// no GameSession the base value is used.
	/// </summary>
	private int adjustedRewardedAmmo
	{
		get
		{
			if (GameSession.hasInstance
			    && GameSession.instance.gameMode != GameSession.GameMode.Deathmatch
			    && (GameSession.instance.difficulty == GameSession.Difficulty.Medium
					|| GameSession.instance.difficulty == GameSession.Difficulty.Nightmare))
			{
				return _rewardedAmmo * 2;
			}
			
			return _rewardedAmmo;
		}
	}

	// METHODS

	void Awake() {
		_multiplayerView = GetComponent<MultiplayerView>();
		_dissolveEffect = GetComponent<DissolveEffect>();
	}

	/// <summary>
	/// The timers are created here, so timeToRespawn needs Start to have run first; the temporary
	/// timer starts at once but is only advanced for temporary pickups.
	/// </summary>
	void Start () {
		canPickup = true;
		_respawnTimer = new GameTimer (_respawnTime);
		_temporaryPickupTimer = new GameTimer (_temporaryPickupDuration);
		_temporaryPickupTimer.StartTimer ();
	}

	/// <summary>
	/// Runs on the owner after another peer touched the pickup; if it is still available, every
	/// peer, the owner included, applies the pickup with the owner's ammo amount.
	/// </summary>
	[RPC]
	void OnPickupRequested(int playerViewID) {

		DebugUtils.Log ("Received pickup request for ", playerViewID);

		if (canPickup) {
			_multiplayerView.RPC("OnRemoteWasPickedUp", RPCMode.All, playerViewID, _rewardedAmmo);
		}
	}
	
	[RPC]
	void OnRemoteWasPickedUp(int playerViewID, int ammoAmount) {

		// Keeps the smaller of the local and sent amounts, never below zero: a local 20 and a sent
		// 15 give 15.
		_rewardedAmmo = Mathf.Max(0, Mathf.Min(ammoAmount, _rewardedAmmo));

		DebugUtils.Log ("Pickup was made by ", playerViewID);

		MultiplayerView foundView = MultiplayerView.Find (playerViewID);
		if (foundView != null) {
			Player pickupPlayer = foundView.GetComponent<Player> ();

			if (pickupPlayer != null) {
				OnPickedUp (pickupPlayer);
			}
		}
	}

	/// <summary>
	/// Offline, or with no MultiplayerView, the pickup applies at once. Online, the owner applies
	/// it and then notifies Others, while a non-owner only sends a request and changes nothing
	/// locally.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		
		if (canPickup) {
			
			if (other.tag == "Player") {
				Player player = other.gameObject.GetComponent<Player> ();
				if (player != null) {
					if (CanReward (player)) {
						if (GameSession.instance.connectivity != GameSession.Connectivity.Offline
							&& _multiplayerView != null) {
							if (_multiplayerView.isMine) {
								OnPickedUp (player);
								_multiplayerView.RPC ("OnRemoteWasPickedUp" 
											, RPCMode.Others
											, player.GetComponent<MultiplayerView> ().viewID
											, _rewardedAmmo);
							} else {
								_multiplayerView.RPC ("OnPickupRequested", _multiplayerView.owner, player.GetComponent<MultiplayerView> ().viewID);
							}

						} else {
							OnPickedUp (player);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Network clones never qualify. Health is accepted below 100, and ammo below the weapon's
	/// adjusted maximum. In Coop a missing weapon is always accepted, while an owned one is refused
	/// if the buddy still lacks it.
	/// </summary>
	private bool CanReward(Player player) {
		if (player.isNetworkClone) {
			return false;
		} else {

			switch (_rewardType) {
				case RewardType.Health:
					return player.actorHealth.health < 100.0f;
				case RewardType.Weapon:
					if (GameSession.instance.gameMode == GameSession.GameMode.Coop) {

						// Only accept the pickup if it is valid for the player
						if (!player.inventory.IsWeaponAvailable(_rewardedWeapon)) {
							return true;
						}

						Player buddy = player.GetCoopBuddy();
						if (buddy != null && !buddy.inventory.IsWeaponAvailable(_rewardedWeapon)) {
							return false;
						}

						return player.inventory.GetAmmoCount(_rewardedWeapon) < _rewardedWeapon.adjustedMaxAmmo;
					} else {
						return !player.inventory.IsWeaponAvailable(_rewardedWeapon) || player.inventory.GetAmmoCount(_rewardedWeapon) < _rewardedWeapon.adjustedMaxAmmo;
					}
				case RewardType.Ammo:
					return player.inventory.GetAmmoCount (_rewardedWeapon) < _rewardedWeapon.adjustedMaxAmmo;
			}
		}

		return false;
	}

	public void OnPickedUp(PlayerInfo playerInfo)
	{
	}

	/// <summary>
	/// The reward goes only to a local, non-clone player, but the pickup is hidden or removed on
	/// this peer whoever took it, which keeps peers in step.
	/// </summary>
	private void OnPickedUp(Player player) {

		bool shouldRemove = true;

		if (player != null && !player.isNetworkClone) {
			SingletonBehaviour<ScoreController>.instance.ScoreItemFound(player.playerInfo);

			switch (_rewardType) {
			case RewardType.Health:
				player.actorHealth.RewardHealth(_rewardedHealth);
				if (player.playerHUD != null)
				{
					player.playerHUD.ShowGenericMessage("[ICON] " + _rewardedHealth, player.playerHUD.healthIcon);
				}
				break;
			
			case RewardType.Ammo:
				PlayerInventory inventory = player.GetComponent<PlayerInventory>();
				inventory.GiveAmmo (_rewardedWeapon, adjustedRewardedAmmo);
				if (player.playerHUD != null)
				{
					player.playerHUD.ShowGenericMessage("[ICON] " + adjustedRewardedAmmo, _rewardedWeapon.ammoIconPrefab.GetComponent<SpriteBase>());
				}
				break;

			case RewardType.Weapon:

				PlayerInventory playerInventory = player.GetComponent<PlayerInventory>();
				
				if (!playerInventory.IsWeaponAvailable(_rewardedWeapon)) {
					playerInventory.UnlockWeapon(_rewardedWeapon);
					if (player.playerHUD != null)
					{
						player.playerHUD.ShowGenericMessage("[ICON]", _rewardedWeapon.weaponIconPrefab.GetComponent<SpriteBase>());
					}
				}
				else
				{
					if (player.playerHUD != null)
					{
						player.playerHUD.ShowGenericMessage("[ICON] " + adjustedRewardedAmmo, _rewardedWeapon.ammoIconPrefab.GetComponent<SpriteBase>());
					}
				}

				playerInventory.GiveAmmo (_rewardedWeapon, adjustedRewardedAmmo);

				DebugUtils.Log ("Player picked up ", _rewardedWeapon.name, " current weapon is ", player.currentWeapon.name);
				// Switches to the new weapon unless it is already held or the current weapon is
				// charging; otherwise only the draw sound plays.
				if (player.currentWeapon.name != _rewardedWeapon.name
					&& !player.currentWeapon.isCharging
					&& !player.currentWeapon.isCharging) {
					player.GetComponent<PlayerWeapon>().SwitchToWeapon(_rewardedWeapon);
				} else {
					player.audioSource.PlayOneShot(_rewardedWeapon.weaponDrawSound, 1.0f);
				}

					// Check to see if the coop buddy can pickup this item
				if (GameSession.instance.gameMode == GameSession.GameMode.Coop) {
					// The pickup stays in place while the buddy still lacks this weapon, so both
					// players can collect it.
					Player buddy = player.GetCoopBuddy();
					if (buddy != null && !buddy.inventory.IsWeaponAvailable(_rewardedWeapon)) {
						shouldRemove = false;
					}
				}

				break;
			}

			if (_pickupSound != null)
			{
				player.audioSource.PlayOneShot (_pickupSound, 1.0f);
			}
		}

		if (shouldRemove) {

			if (_isTemporaryPickup) {
				RemovePickup();
			} else {
				// A pickup that is not temporary is hidden and restarts its respawn timer from
				// _respawnTime instead of being destroyed.
				_model.SetActive(false);
				canPickup = false;
				_respawnTimer.SetTimerLength(_respawnTime);
				_respawnTimer.Reset();
				_respawnTimer.StartTimer();
			}
			
		}
	}

	/// <summary>
	/// Makes the pickup available again and plays the dissolve-in in Deathmatch when a
	/// DissolveEffect is attached.
	/// </summary>
	public void OnPickupRespawn() {
		canPickup = true;
		_model.SetActive (true);

		if (GameSession.instance.gameMode == GameSession.GameMode.Deathmatch && _dissolveEffect != null) {
			_dissolveEffect.DissolveIn ();
		}
	}
	
	/// <summary>
	/// Can only lower the reward: 30 against a current 20 leaves 20.
	/// </summary>
	public void SetAmmoReward(int amount)
	{
		_rewardedAmmo = Mathf.Min(amount, _rewardedAmmo);
	}

	/// <summary>
	/// While the pickup is hidden the respawn timer runs on every peer, but only the Deathmatch
	/// owner respawns it here.
	/// </summary>
	void Update () {
		if (!canPickup) {
			_respawnTimer.Update(Time.deltaTime);

			if (GameSession.instance.gameMode == GameSession.GameMode.Deathmatch
			    && _multiplayerView != null 
			    && _multiplayerView.isMine
			    && _respawnTimer.hasFinished) {

				OnPickupRespawn();
			}

		} else {

			if (_rewardType == RewardType.Weapon) {
				_model.transform.Rotate(0.0f, Time.deltaTime * 90.0f, 0.0f);
			}

			// If it's a temporary pickup then remove after the temporary timer
			if (_isTemporaryPickup) {
				_temporaryPickupTimer.Update(Time.deltaTime);

				if (_temporaryPickupTimer.hasFinished) {
					RemovePickup();
				}
			}
		}
	}

	/// <summary>
	/// Online, only the owner destroys the object across the network; other peers do nothing here.
	/// </summary>
	void RemovePickup() {
		if (GameSession.instance.connectivity != GameSession.Connectivity.Offline) {
			if (_multiplayerView.isMine) {
				Multiplayer.NetworkDestroy(gameObject);
			}
		} else {
			Destroy(gameObject);
		}
	}

	void OnRestartLevel() {
		OnPickupRespawn ();
	}

	/// <summary>
	/// Writes canPickup when sending. When reading, a changed value shows or hides the model and
	/// replays the Deathmatch dissolve-in.
	/// </summary>
	void OnSerializeMultiplayerView(MultiplayerBuffer stream) {

		bool canPickup_Remote = canPickup;
		stream.Serialize (ref canPickup_Remote);

		if (stream.isReading && canPickup != canPickup_Remote) {
			canPickup = canPickup_Remote;
			_model.SetActive(canPickup);

			if (canPickup
				&& GameSession.instance.gameMode == GameSession.GameMode.Deathmatch
				&& _dissolveEffect != null) {
				_dissolveEffect.DissolveIn();
			}
		}
	}
}
