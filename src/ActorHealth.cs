/*
 * Tracks an actor's health through alive, downed and dead states and keeps copies of it in step
 * across a multiplayer session. Damage arrives through InflictDamage, explosion messages or the
 * damage RPC, and only the copy that is not a network clone runs ReduceHealth, while a clone
 * forwards the hit to all peers by RPC. At zero health a revivable actor is downed, and Update
 * then drains or refills downedHealth until death or revival, while any other actor dies at once.
 * State changes are announced to sibling components with SendMessage. A life counter, raised on
 * every resurrection and host migration, lets damage RPCs aimed at an earlier life be ignored.
 */
using Framework;
using UnityEngine;

public class ActorHealth : DamageReceiver
{
    #region Editable Properties

    [SerializeField]
    private int _startingHealth = 100;

    [SerializeField]
    private float _startingInvincibilityDuration;

    public bool godModeEnabled;

    [SerializeField]
    private float _maxDownedDuration = 15.0f;

    [SerializeField]
    private float _revivingDuration = 5.0f;

    /// <summary>
    /// Share of damage kept when one co-op player hits another, so a 50-point hit becomes 4.
    /// </summary>
    private float _friendlyFireRatio = 0.08f;

    #endregion

    #region Components

    private MultiplayerView _multiplayerView;
    private Actor _actor;

    #endregion

    #region Private Variables

    private GameTimer _invincibilityTimer;

    /// <summary>
    /// Identifies the current life; it is sent with forwarded damage so that OnRemoteDamageInflict
    /// can drop hits stamped with an older value.
    /// </summary>
    private int _multiplayerLifeCounter;

    Actor _lastActorHurtBy;

    /// <summary>
    /// A float so that scaled damage such as friendly fire keeps its fraction.
    /// </summary>
    private float _health;

    #endregion

    #region Properties

    public float health
    {
        get
        {
            return _health;
        }
        private set
        {
            _health = value;
        }
    }

    public bool isDead
    {
        get;
        private set;
    }

    public bool isDowned
    {
        get;
        private set;
    }

    public bool isBeingRevived
    {
        get;
        private set;
    }

    /// <summary>
    /// Revival progress from 0 to 1, clamped to that range in Update; set to 1 on being downed.
    /// </summary>
    public float downedHealth
    {
        get;
        private set;
    }

    #endregion

    #region Initialization

    void Awake()
    {
        _actor              = GetComponent<Actor>();
        _multiplayerView    = GetComponent<MultiplayerView>();

        isDead              = false;
        isDowned            = false;
        isBeingRevived      = false;

        health              = _startingHealth;

        // The timer is created and started here, so every freshly spawned actor begins invincible
        // for the configured duration.
        _invincibilityTimer = new GameTimer(_startingInvincibilityDuration);
        _invincibilityTimer.StartTimer();
    }

    #endregion

    #region Properties

    public Actor lastActorHurtBy
    {
        get
        {
            return _lastActorHurtBy;
        }
        set
        {
            _lastActorHurtBy = value;
        }
    }

    /// <summary>
    /// Holds -1 after a reset or restart, meaning no weapon is recorded.
    /// </summary>
    public int lastWeaponIndexHurtBy
    {
        get;
        private set;
    }

    #endregion

    #region Core Methods

    public void SerializeMultiplayerView(MultiplayerBuffer stream)
    {
        // A property cannot be passed by ref, so the value goes through a local and is written
        // back after the stream call.
        float health = this.health;
        stream.Serialize(ref health);
        this.health = health;
    }

    /// <summary>
    /// Also receives the message ResurrectionReset sends to this object, so it repeats the same
    /// isDead and health reset.
    /// </summary>
    void OnResurrection(ResurrectionInfo info)
    {
        isDead = false;
        health = _startingHealth;
    }

    /// <summary>
    /// Clears state for a level restart; it leaves the invincibility timer and the life counter
    /// untouched and also switches god mode off.
    /// </summary>
    void OnRestartLevel()
    {
        isBeingRevived          = false;

        isDead                  = false;
        isDowned                = false;

        health                  = _startingHealth;
        _lastActorHurtBy        = null;
        lastWeaponIndexHurtBy   = -1;
        godModeEnabled          = false;
    }

    /// <summary>
    /// Shared by local and remote resurrection. Raising the life counter makes any damage RPC still
    /// in flight for the previous life fail the counter check.
    /// </summary>
    void ResurrectionReset(Vector3 position, Quaternion rotation)
    {
        isDead = false;
        health = _startingHealth;

        _lastActorHurtBy        = null;
        lastWeaponIndexHurtBy   = -1;

        _invincibilityTimer.Reset();

        _multiplayerLifeCounter++;

        SendMessage("OnResurrection", new ResurrectionInfo(position, rotation), SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// force resurrects even a living actor. When the RPC comes back to this copy, isDead is
    /// already false, so OnRemoteResurrect skips it and the counter is not raised twice.
    /// </summary>
    public void Resurrect(Vector3 position, Quaternion rotation, bool force = false)
    {
        if(isDead || force)
        {
            ResurrectionReset(position, rotation);

            if(Multiplayer.isConnected && _multiplayerView != null)
            {
                _multiplayerView.RPC("OnRemoteResurrect", RPCMode.All, position, rotation);
            }
        }
    }

    /// <summary>
    /// Only a downed actor that is not already being revived can start a revival; Update then fills
    /// downedHealth.
    /// </summary>
    public void BeginRevival()
    {
        if(isDowned && !isBeingRevived)
        {
            isBeingRevived = true;
            SendMessage("OnBeginRevival", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void CancelRevival()
    {
        if(isBeingRevived)
        {
            isBeingRevived = false;
            SendMessage("OnCancelRevival", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Reached from Update once downedHealth hits 1; with 100 starting health the actor returns
    /// with 25 and a fresh invincibility window.
    /// </summary>
    void Revive()
    {
        isDowned      = false;
        health        = _startingHealth * 0.25f;

        _invincibilityTimer.Reset();

        isBeingRevived = false;

        SendMessage("OnRevived", SendMessageOptions.DontRequireReceiver);
    }

    [RPC]
    void OnRemoteResurrect(Vector3 spawnPosition, Quaternion rotation)
    {
        if(isDead)
        {
            ResurrectionReset(spawnPosition, rotation);
        }
    }

    [RPC]
    void OnRemoteDie(int attackerMultiplayerView, int endingHealth, int weaponIndex)
    {
        if(!isDead)
        {
            isDead = true;
            health = endingHealth;

            MultiplayerView killerMultiplayerView = MultiplayerView.Find(attackerMultiplayerView);

            if(killerMultiplayerView != null)
            {
                Actor killerActor = killerMultiplayerView.GetComponent<Actor>();

                if(killerActor != null)
                {
                    SendMessage("OnDeath", new DeathInfo(killerActor, weaponIndex), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// The guards run in order: active invincibility, god mode, then a downed revivable actor,
    /// which takes no further damage while waiting for revival or bleed-out.
    /// </summary>
    private void ReduceHealth(DamageInfo damageInfo)
    {
        if(!_invincibilityTimer.hasFinished && _invincibilityTimer.running)
        {
            return;
        }

        if(godModeEnabled)
        {
            return;
        }

        if(isDowned && _actor.isRevivable)
        {
            return;
        }

        if(!isDead && health > 0)
        {
            #region Damage Modifiers

            // Difficulty scaling applies to players outside deathmatch. The self multiplier is
            // chosen when the recorded attacker is this actor, which callers set before calling
            // here.
            if((_actor is Player) && GameSession.hasInstance && GameSession.instance.gameMode != GameSession.GameMode.Deathmatch)
            {
                if(_lastActorHurtBy == _actor)
                {
                    damageInfo.damageAmount *= GameSession.CurrentDifficultyMultipliers.playerDamageSelfMultiplier;
                }
                else
                {
                    damageInfo.damageAmount *= GameSession.CurrentDifficultyMultipliers.playerDamageReceivedMultiplier;
                }
            }

            #endregion

            health -= damageInfo.damageAmount;

            lastWeaponIndexHurtBy = damageInfo.weaponIndex;

            if(health <= 0)
            {
                // Damage with no known attacker is credited to the victim itself.
                if(lastActorHurtBy == null)
                {
                    lastActorHurtBy = _actor;
                }

                if(_actor.isRevivable)
                {
                    MarkActorDowned();
                }
                else
                {
                    if(damageInfo.instaGib)
                    {
                        // Random.Range with ints excludes the upper bound, so an insta-gib leaves
                        // health at -26 or lower: -3 becomes a value from -50 to -26, while -80
                        // stays -80.
                        health = Mathf.Min(health, Random.Range(-50, -25));
                    }

                    MarkActorDead();
                }
            }
        }
    }

    /// <summary>
    /// Bypasses invincibility, god mode and the downed state; the death is credited to whoever last
    /// hurt the actor.
    /// </summary>
    public void KillImmediate()
    {
        if(isDead)
        {
            return;
        }

        health = 0;
        MarkActorDead();
    }

    /// <summary>
    /// Health is pinned to 0 and downedHealth starts full, so Update begins the bleed-out from 1.
    /// </summary>
    private void MarkActorDowned()
    {
        isDowned = true;
        isDead = false;

        health = 0;
        downedHealth = 1;

        SendMessage("OnDowned", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Reached from ReduceHealth, KillImmediate and the bleed-out in Update. The attacker receives
    /// OnKilledActor locally; peers are told only when the attacker has a multiplayer view.
    /// </summary>
    void MarkActorDead()
    {
        isDead = true;
        isDowned = false;

        SendMessage("OnDeath", new DeathInfo(lastActorHurtBy, lastWeaponIndexHurtBy), SendMessageOptions.DontRequireReceiver);

        if(lastActorHurtBy != null)
        {
            lastActorHurtBy.SendMessage("OnKilledActor", _actor, SendMessageOptions.DontRequireReceiver);
        }

        if(Multiplayer.isConnected && _multiplayerView != null)
        {
            MultiplayerView damageInflictorMultiplayerView = lastActorHurtBy != null ? lastActorHurtBy.GetComponent<MultiplayerView>() : null;

            if(damageInflictorMultiplayerView != null)
            {
                // Health is truncated to int for the RPC, so a final value of -12.6 is sent as
                // -12.
                _multiplayerView.RPC("OnRemoteDie", RPCMode.All, damageInflictorMultiplayerView.viewID, (int)health, lastWeaponIndexHurtBy);
            }
            else
            {
                DebugUtils.LogWarning("Damage was done to actor by an actor without a multiplayer view!");
            }
        }
    }

    /// <summary>
    /// The attacker is recorded before any scaling. In co-op, a player hit by a different player
    /// takes only the friendly-fire share.
    /// </summary>
    public override void InflictDamage(DamageInfo damageInfo)
    {
        if(damageInfo.attackingActor != null)
        {
            damageInfo.attackingActor.SendMessage("NotifyHit", _actor, SendMessageOptions.DontRequireReceiver);
        }

        lastActorHurtBy = damageInfo.attackingActor;

        if(GameSession.instance.gameMode == GameSession.GameMode.Coop)
        {
            if(_actor is Player)
            {
                if(damageInfo.attackingActor is Player)
                {
                    if(_actor != damageInfo.attackingActor)
                    {
                        damageInfo.damageAmount *= _friendlyFireRatio;
                    }
                }
            }
        }

        // The copy that is not a clone applies the damage itself; a clone forwards it to all
        // peers, stamped with the life counter, so that the copy that is not a clone can apply it.
        if(!_actor.isNetworkClone)
        {
            ReduceHealth(damageInfo);
        }
        else if(_multiplayerView != null)
        {
            MultiplayerView attackDealerMultiplayerView = damageInfo.attackingActor != null ? damageInfo.attackingActor.GetComponent<MultiplayerView>() : null;

            if(attackDealerMultiplayerView != null && Multiplayer.isConnected)
            {
                _multiplayerView.RPC("OnRemoteDamageInflict", RPCMode.All,
                                                                                _multiplayerLifeCounter,
                                                                                attackDealerMultiplayerView.viewID,
                                                                                damageInfo.damageAmount,
                                                                                damageInfo.fromPosition,
                                                                                damageInfo.impactPosition,
                                                                                damageInfo.attackVector,
                                                                                damageInfo.isExplosion,
                                                                                damageInfo.instaGib,
                                                                                damageInfo.weaponIndex);
            }
            else
            {
                DebugUtils.LogWarning("Hurt by an actor without a multiplayer view!");
            }
        }
        
        // Sent on every path with the already scaled amount, whether the damage was applied here
        // or forwarded.
        SendMessage("OnDamageInflicted", damageInfo, SendMessageOptions.DontRequireReceiver);
    }

    [RPC]
    void OnRemoteDamageInflict(int multiplayerLifeCounter,
                                                    int attackingActorViewID,
                                                    float damageAmount,
                                                    Vector3 damageSourcePosition,
                                                    Vector3 impactPosition,
                                                    Vector3 attackVector,
                                                    bool isExplosion,
                                                    bool instaGib,
                                                    int weaponIndex)
    {
        // A mismatch means the hit was dealt to an earlier life, before a resurrection or host
        // migration, so it is discarded.
        if (multiplayerLifeCounter != _multiplayerLifeCounter)
        {
            return;
        }

        MultiplayerView    attackerView     = MultiplayerView.Find(attackingActorViewID);

        if(attackerView == null)
        {
            DebugUtils.LogWarning("Could not find view for attacking actor: " + attackingActorViewID);
            return;
        }

        Actor attackingActor        = attackerView.GetComponent<Actor>();

        if(attackingActor != null)
        {
            attackingActor.SendMessage("NotifyHit", _actor);
        }

        // Only the copy that is not a clone turns the RPC back into a DamageInfo and applies it.
        if(!_actor.isNetworkClone)
        {
            DamageInfo damageInfo = new DamageInfo( collider,
                                                                            attackingActor,
                                                                            damageAmount,
                                                                            damageSourcePosition,
                                                                            impactPosition,
                                                                            attackVector,
                                                                            isExplosion,
                                                                            instaGib,
                                                                            weaponIndex);

            SendMessage("OnDamageInflicted", damageInfo, SendMessageOptions.DontRequireReceiver);

            lastActorHurtBy         = attackingActor;
            lastWeaponIndexHurtBy   = weaponIndex;

            ReduceHealth(damageInfo);
        }
    }

    public void RewardHealth(int amount)
    {
        if(!isDead)
        {
            // Capped at full health: 90 + 25 gives 100. The message still carries the requested
            // amount, not the amount actually added.
            health = Mathf.Min(_startingHealth, health + amount);
            SendMessage("OnHealthRewarded", amount);
        }
    }

    private void OnExplosion(Explosion explosion)
    {
        if(!_actor.isNetworkClone)
        {
            if(!isDead)
            {
                lastActorHurtBy = explosion.owner;
                lastWeaponIndexHurtBy = explosion.weaponIndex;

                // Damage is truncated to int, so an explosion dealing less than 1 point does
                // nothing.
                int damage = (int)explosion.GetDamage(transform.position);

                if(damage > 0)
                {
                    DamageInfo damageInfo = new DamageInfo( collider,
                                                                                    explosion.owner,
                                                                                    damage,
                                                                                    explosion.transform.position,
                                                                                    explosion.transform.position,
                                                                                    (explosion.transform.position - transform.position).normalized,
                                                                                    true,
                                                                                    explosion.shouldInstaGib,
                                                                                    explosion.weaponIndex);

                    // Unlike InflictDamage, health is reduced before OnDamageInflicted is sent.
                    ReduceHealth(damageInfo);

                    SendMessage("OnDamageInflicted", damageInfo, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public void LoadFromSaveData(SaveGame.PlayerSave saveData)
    {
        health = saveData.playerHealth;
    }

    #endregion

    #region Event Handlers

    void Update()
    {
        // The timer advances every frame, so invincibility expires after the configured number of
        // seconds of play.
        _invincibilityTimer.Update(Time.deltaTime);

        if(isDowned)
        {
            if(isBeingRevived)
            {
                // Reviving raises downedHealth by 1/_revivingDuration per second; stopping the
                // revival makes it drain again from wherever it stands.
                downedHealth += Time.deltaTime / _revivingDuration;

                if(downedHealth >= 1)
                {
                    downedHealth = 1;
                    Revive();
                }
            }
            else
            {
                downedHealth -= Time.deltaTime / _maxDownedDuration;

                // When the bleed-out reaches 0, the actor dies with the recorded attacker as
                // killer.
                if(downedHealth <= 0)
                {
                    downedHealth = 0;
                    MarkActorDead();
                }
            }
        }
    }

    /// <summary>
    /// The owner answers the requesting player with its current life counter.
    /// </summary>
    [RPC]
    void OnRemoteLifeCounterRequested(MultiplayerPlayer player)
    {
        DebugUtils.Log("Life counter for ", gameObject.name, " requested from ", player.name);
        _multiplayerView.RPC("OnRemoteLifeCounterSet", player, _multiplayerLifeCounter);
    }

    [RPC]
    void OnRemoteLifeCounterSet(int count)
    {
        DebugUtils.Log("Life counter for ", gameObject.name, " set to ", count);
        _multiplayerLifeCounter = count;
    }

    /// <summary>
    /// A copy spawned for another player's actor asks that owner for its life counter, so its
    /// damage RPCs carry the matching value.
    /// </summary>
    void OnMultiplayerInstantiate(MultiplayerPlayer owner)
    {
        if(owner != Multiplayer.player)
        {
            _multiplayerView.RPC("OnRemoteLifeCounterRequested", owner, Multiplayer.player);
        }
    }

    /// <summary>
    /// Changing the counter makes damage RPCs stamped with the previous value fail the check in
    /// OnRemoteDamageInflict.
    /// </summary>
    void OnMultiplayerHostMigrated(MultiplayerPlayer newHost)
    {
        _multiplayerLifeCounter++;
    }

    #endregion
}
