/*
 * Runs a boss fight as a state machine: a call to StartServerUp moves it from Inactive to
 * WakingUp, then it alternates between Spawning (shielded, releasing an enemy wave) and Active
 * (exposed, its face showing) until its health in every stage is spent, then Dying and Dead. Each
 * stage in _stageDetails has its own health, waves and idle timing, and ProcessDamage turns hits
 * into a health bar that spans all stages. Per-state coroutines are passed to FSM in Awake, while
 * Update spins the shell, drives the rotation sound and smooths the health bar from fields those
 * coroutines set. Init restores the opening state, both on wake and on level restart.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ServerBoss : DamageReceiver
{
	/// <summary>
	/// Inactive waits for StartServerUp; Dying plays the death sequence and moves on to Dead by
	/// itself.
	/// </summary>
	public enum State
	{
		Inactive,
		WakingUp,
		Active,
		Spawning,
		Dying,
		Dead
	};
	
	public enum EnemyType
	{
		Crawler,
		Flyer,
		Turret,
		Tank,
		Walker
	}
	
	/// <summary>
	/// Settings for one damage stage, edited in the inspector; the stage index selects an entry of
	/// _stageDetails.
	/// </summary>
	[Serializable]
    public class StageDetails
	{
        [Serializable]
		public class EnemySpawn
		{
			/// <summary>
			/// The default value is the first member, Crawler.
			/// </summary>
			public EnemyType type = new EnemyType();
            public int spawnerIndex = 0;
			public int numToSpawn = 1;
		}
		
		public EnemySpawn[] initialWave;
        public EnemySpawn[] followUpWave;
		public float health = 10f;
        public float idleRotationSpeed = 50f;
		public float idleRotationTime = 5f;
		
		/// <summary>
		/// Adds up numToSpawn over every entry, turret entries included, even though SpawnEnemies
		/// ignores their count.
		/// </summary>
		public int GetNumEnemiesToSpawnInitialWave ()
		{
			int numEnemies = 0;
			foreach( var wave in initialWave )
			{
				numEnemies += wave.numToSpawn;
			}
			return numEnemies;
		}
		
		public int GetNumEnemiesToSpawnFollowUpWave ()
		{
			int numEnemies = 0;
			foreach( var wave in followUpWave )
			{
				numEnemies += wave.numToSpawn;
			}
			return numEnemies;
		}

		/// <summary>
		/// Divides the given health by this stage's full health: with health 10 and 2.5 passed in,
		/// it returns 0.25.
		/// </summary>
		public float GetCurrentHealthPercentage(float health)
		{
			return health / this.health;
		}
	}
	
	#region editable properties
	[SerializeField]
	private Transform _shellPiece;
	[SerializeField]
	private Collider _hitBox;
	
	//list of transforms where the server decides to spawn turrets
	[SerializeField]
	private Transform[] _turretLocators;
	[SerializeField]
	private Transform[] _wallSpawnerLocators;
	[SerializeField]
	private Transform[] _flyerSpawnerLocators;
	[SerializeField]
	private Transform[] _teleporterLocators;
	[SerializeField]
	private GameObject _tankPrefab;
	[SerializeField]
	private GameObject _walkerPrefab;
	
	/// <summary>
	/// One entry per stage; reaching the end of the array kills the server.
	/// </summary>
	[SerializeField]
	private StageDetails[] _stageDetails = new StageDetails[1];
	/// <summary>
	/// Index of the first stage used by Init; it has to be a valid index into _stageDetails.
	/// </summary>
	[SerializeField]
	private int _startDamageStage = 0;
	
	[SerializeField]
	private GameObject _smallExplosionPrefab;
	[SerializeField]
	private GameObject _smallGibPrefab;
	[SerializeField]
	private GameObject _bigExplosionPrefab;
	[SerializeField]
	private GameObject _bigGibPrefab;
	[SerializeField]
	private GameObject _robotBloodPrefab;
	[SerializeField]
	private GameObject _explosionDistortionPrefab;
	
	[SerializeField]
	private Transform _faceRoot;
	[SerializeField]
	private Animation _faceAnimation;
	
	//The renderers to illuminate
	private Texture2D _illuminationTex;
	[SerializeField]
	private MeshRenderer[] _illuminatedRenderers;
	
	[SerializeField]
	private GameObject _forceField;
	
	//Let the dying body show LOTS of damage
	[SerializeField]
	private GameObject _damagedStateMesh;
	
	[SerializeField]
	private GameObject _walkerTeleportParticles;
	[SerializeField]
	private GameObject _tankTeleportParticles;

    // How fast the core should rotate while spawning
    [SerializeField]
	private float _spawningRotationSpeed = 750f;
    // How fast the core should rotate while dying
    [SerializeField]
	private float _dyingRotationSpeed = 1000f;
    // How quickly the core speeds up
    [SerializeField]
    private float _spinUpSpeed = 1f;
    // How quickly the core slows down
    [SerializeField]
    private float _spinDownSpeed = 0.5f;

    [SerializeField]
    private float _serverHeight = 6f;
    /// <summary>
    /// SpawningUpdate waits, polling once a second, until no more than this many live enemies
    /// remain.
    /// </summary>
    [SerializeField]
	private int _maxNumberOfEnemiesAllowedForSpawn = 2;
	[SerializeField]
	private GameObject _sucessfulHitElectricityPrefab;
	
	[SerializeField]
	private MultiAudioSource _electricalSound;
	[SerializeField]
	private MultiAudioSource _forcefieldSound;
	[SerializeField]
	private MultiAudioSource _rotateSound;
	[SerializeField]
	private MultiSoundBank _faceSound;
	[SerializeField]
	private AudioClip _teleportSound;
	[SerializeField]
	private MultiSoundBank _explosionSound;
	#endregion
	
	#region private properties
    private bool _isFaceShowing;
	private int _currentDamageState = 0;
	private float _currentHealth = 0f;
	private bool _vulnerable = true;
	
	private bool _doneInitialWave;
	
	private StageDetails _currentStageDetails;
	
    private float _rotationSpeed;
    private float _targetRotationSpeed;
    #endregion
	
	#region properties
	public FSM<State> stateMachine;
	
	private Framework.GameTimer _idleTimer;
	
	private List<Turret> _turrets = new List<Turret>();
	private List<EnemySpawner> _wallSpawners = new List<EnemySpawner>();
	private List<EnemySpawner> _flyerSpawners = new List<EnemySpawner>();
	private List<EnemySpawner> _teleporters = new List<EnemySpawner>();
	private List<Player> _players = new List<Player>();
    //The player than needs to be facing my face
    private GameObject _activatingPlayer;

	/// <summary>
	/// _healthBarPercentage is the target value; _tempHealthBarPercentage is the shown value, which
	/// Update eases toward it.
	/// </summary>
	private float _healthBarPercentage = 1f;
	private float _tempHealthBarPercentage = 1f;
	
	/// <summary>
	/// Runs the delayed face reveal and the wave coroutines; destroying its object stops whatever
	/// is still running on it.
	/// </summary>
	private MonoBehaviour _coroutineHolder;
	/// <summary>
	/// Object that the current forcefield fade runs on, kept so a newer fade can end the older one.
	/// </summary>
	private GameObject _forcefieldSoundRoutine;
	private bool _doneIntroDialog;
	#endregion

    /// <summary>
    /// Registers one update coroutine per state (Dead gets none) and OnStateEnter as the
    /// state-entry handler before Init runs.
    /// </summary>
    private void Awake()
    {
        stateMachine = new FSM<State>(State.Inactive);
        stateMachine.onStateEnter += OnStateEnter;
        stateMachine.onStateUpdate[State.WakingUp] = WakingUpUpdate;
        stateMachine.onStateUpdate[State.Active] = ActiveUpdate;
        stateMachine.onStateUpdate[State.Inactive] = InactiveUpdate;
        stateMachine.onStateUpdate[State.Spawning] = SpawningUpdate;
        stateMachine.onStateUpdate[State.Dying] = DyingUpdate;
		
		// The illumination texture is read from the first renderer's shared material so
		// TurnOnIllumination can put it back after clearing it; at least one renderer is required.
		_illuminationTex = _illuminatedRenderers[0].sharedMaterial.GetTexture("_Illum") as Texture2D;
		
		Init();
    }

	/// <summary>
	/// Called from Awake and on level restart, so each field the fight changes is set back here.
	/// </summary>
	private void Init()
	{
		// The holder is destroyed and made again, so coroutines from an earlier fight stop here.
		if(_coroutineHolder != null)
		{
			Destroy(_coroutineHolder.gameObject);
			_coroutineHolder = null;
		}
		
		if(_coroutineHolder == null)
		{
			GameObject holder = new GameObject("Coroutine Holder");
			holder.transform.parent = transform;
			_coroutineHolder = holder.AddComponent<MonoBehaviour>();
		}
		
		stateMachine.state = State.Inactive;
		
		// Restarts at the first stage with full health and a new idle timer sized to that stage.
		_currentDamageState = _startDamageStage;
		_currentStageDetails = _stageDetails[_currentDamageState];
		_currentHealth = _currentStageDetails.health;
		
		_idleTimer = new Framework.GameTimer(_currentStageDetails.idleRotationTime);
		
        _rotationSpeed = 0f;
		_targetRotationSpeed = 0f;

        _activatingPlayer = null;

		_damagedStateMesh.SetActive(false);
		_forcefieldSound.enabled = true;
		_rotateSound.enabled = true;
		
		foreach( MeshRenderer ren in _illuminatedRenderers )
		{
			ren.enabled = true;
		}
		
		TurnOnIllumination(false);
		
		_vulnerable = false;
		
		_doneInitialWave = false;
		
		// Playing the collapse clip and jumping to its end shows the face closed at once, with no
		// animation.
		_faceAnimation.Play("Server face collapse");
		_faceAnimation["Server face collapse"].normalizedTime = 1f;
		_isFaceShowing = false;
		EnableForcefield(true);
		
		_healthBarPercentage = 1f;
		_tempHealthBarPercentage = 1f;

		_shellPiece.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Shows or hides the shield and fades its hum toward full or zero volume and pitch.
	/// </summary>
	private void EnableForcefield(bool enable)
	{
		_forceField.SetActive(enable);
		
		// The fade from an earlier call is ended first, so two fades never pull the same sound in
		// opposite directions.
		if (_forcefieldSoundRoutine != null)
		{
			Destroy (_forcefieldSoundRoutine);
			_forcefieldSoundRoutine = null;
		}
		
		_forcefieldSoundRoutine = CoroutineUtils.StartCoroutineOnUniqueGameObject(ForcefieldSoundRoutine (enable));
	}
	
	/// <summary>
	/// Each frame moves volume and pitch part of the way to the target, then snaps to it once
	/// within 0.01; without the snap the easing would only approach the target and the loop would
	/// not end.
	/// </summary>
	private IEnumerator ForcefieldSoundRoutine (bool enable)
	{
		float targetVolume = enable ? 1 : 0;
		float targetPitch = enable ? 1 : 0;
		
		while (_forcefieldSound.volume != targetVolume || _forcefieldSound.pitch != targetPitch)
		{
			_forcefieldSound.volume = Mathf.Lerp (_forcefieldSound.volume, targetVolume, Time.deltaTime * 2f);
			if (Mathf.Abs (_forcefieldSound.volume - targetVolume) < 0.01f)
				_forcefieldSound.volume = targetVolume;
			
			_forcefieldSound.pitch = Mathf.Lerp (_forcefieldSound.pitch, targetPitch, Time.deltaTime * 2f);
			if (Mathf.Abs (_forcefieldSound.pitch - targetPitch) < 0.01f)
				_forcefieldSound.pitch = targetPitch;
			
			yield return 0;
		}
		
		Destroy (_forcefieldSoundRoutine);
		_forcefieldSoundRoutine = null;
	}

    void Start() 
	{
		// The state machine's coroutine starts here, and the scene objects are bound once, after
		// every object has woken.
		StartCoroutine(stateMachine.UpdateRoutine());
        FindTargetObjects();
	}
	
	/// <summary>
	/// Only an inactive server can be woken; later calls while it runs are ignored. The given
	/// player is the one the face turns toward.
	/// </summary>
	public void StartServerUp( GameObject activatingPlayer ) 
	{
		if(stateMachine.state == State.Inactive)
		{
            _activatingPlayer = activatingPlayer;
			stateMachine.state = State.WakingUp;
		}
	}
	
	/// <summary>
	/// Returns the element of source nearest to target, by squared distance; the first element
	/// seeds the search, so source must not be empty.
	/// </summary>
	private Transform FindClosestTransform( Transform target, Transform[] source )
	{
		float distance = 0f;
		Transform closest = source[0];
		for ( int i = 0; i < source.Length; i ++ )
		{
			Transform t = source[i];
			
			var diff = (target.position - t.position).sqrMagnitude;
			if ( i == 0 || diff < distance ) 
			{
				distance = diff;
		        closest = t;
		    }
		}
		
		return closest;
	}

    /// <summary>
    /// Binds each locator to the nearest Turret or EnemySpawner in the scene, keeping locator
    /// order, so spawnerIndex in a wave counts locators in that order. Two locators nearest the
    /// same object bind that object twice.
    /// </summary>
    private void FindTargetObjects() 
	{
        // get all turret objects in the map
        Turret[] turrets = FindObjectsOfType(typeof(Turret)) as Turret[];
		Transform[] turretTransforms = new Transform[turrets.Length];
		for ( int i = 0; i < turrets.Length; i ++ )
		{
			turretTransforms[i] = turrets[i].transform;
		}
		for ( int i = 0; i < _turretLocators.Length; i ++ )
		{
			Transform t = _turretLocators[i];
			var closest = FindClosestTransform(t, turretTransforms);
			_turrets.Add(closest.GetComponent<Turret>());
		}
		
		EnemySpawner[] spawners = FindObjectsOfType(typeof(EnemySpawner)) as EnemySpawner[];
        Transform[] spawnerTransforms = new Transform[spawners.Length];
		for ( int i = 0; i < spawners.Length; i ++ )
		{
			spawnerTransforms[i] = spawners[i].transform;
		}
        
		//wall spawners
		for ( int i = 0; i < _wallSpawnerLocators.Length; i ++ )
		{
			Transform t = _wallSpawnerLocators[i];
			var closest = FindClosestTransform(t, spawnerTransforms);
			_wallSpawners.Add(closest.GetComponent<EnemySpawner>());
		}
		
		//flyer spawners
		for ( int i = 0; i < _flyerSpawnerLocators.Length; i ++ )
		{
			Transform t = _flyerSpawnerLocators[i];
			var closest = FindClosestTransform(t, spawnerTransforms);
			_flyerSpawners.Add(closest.GetComponent<EnemySpawner>());
		}
		
		//teleporters
		for ( int i = 0; i < _teleporterLocators.Length; i ++ )
		{
			Transform t = _teleporterLocators[i];
			var closest = FindClosestTransform(t, spawnerTransforms);
			_teleporters.Add(closest.GetComponent<EnemySpawner>());
			// Spawners bound as teleporters report each spawned enemy to EnemySpawned, which
			// dissolves it in.
			closest.GetComponent<EnemySpawner>().onEnemySpawned = EnemySpawned;
		}
    }

    /// <summary>
    /// Sets shield, vulnerability, spin target and face for the state being entered.
    /// </summary>
    private void OnStateEnter(State oldState, State newState) 
	{
        switch(newState) 
		{
		case State.Active:
			EnableForcefield(false);
			
			_vulnerable = true;
			
			_targetRotationSpeed = _currentStageDetails.idleRotationSpeed;
			
			_idleTimer = new Framework.GameTimer(_currentStageDetails.idleRotationTime);
			_idleTimer.Reset();
			
			// Runs on the holder, so the face is not revealed if the holder is destroyed within
			// these two seconds.
			_coroutineHolder.StartCoroutine(CoroutineUtils.AfterSeconds (2f, TurnOnFace));
			
			break;
		case State.Spawning:
			EnableForcefield(true);
			
            _vulnerable = false;
			
			ShowFace(false);
			
			break;
		case State.Dying:
			EnableForcefield(false);
			_vulnerable = false;
			
			_targetRotationSpeed = _dyingRotationSpeed;
			
			ShowFace(false);
			
			break;
		case State.Dead:
			_vulnerable = false;
			_targetRotationSpeed = 0;
			break;
		}
		
		// Dying and Dead destroy the holder, ending any delayed face reveal or wave coroutine
		// still pending.
		if(newState == State.Dead || newState == State.Dying)
		{
			if(_coroutineHolder != null)
			{
				Destroy(_coroutineHolder.gameObject);
				_coroutineHolder = null;
			}
		}
    }
	
	/// <summary>
	/// Writes to each renderer's own material, not the shared one, putting the saved texture back
	/// or clearing it.
	/// </summary>
	private void TurnOnIllumination(bool turnOn)
	{
		foreach( MeshRenderer ren in _illuminatedRenderers)
		{
			if(turnOn)
			{
				ren.material.SetTexture("_Illum", _illuminationTex);
			}
			else
			{
				ren.material.SetTexture("_Illum", null);
			}
		}
	}
	
	private void TurnOnFace() 
	{
		ShowFace(true);
	}

    /// <summary>
    /// The _isFaceShowing guard keeps a repeat request from replaying the clip and sound.
    /// </summary>
    private void ShowFace( bool show ) 
	{
		if(show)
		{
			if(!_isFaceShowing)
			{
                _isFaceShowing = true;
				_faceAnimation.Play("Server face expand");
				_electricalSound.PlayOneShot(_faceSound);
			}
		}
		else
		{
			if(_isFaceShowing)
			{
	            _isFaceShowing = false;
				_faceAnimation.Play("Server face collapse");
				_electricalSound.PlayOneShot(_faceSound);
			}
		}
	}
	
	/// <summary>
	/// Takes the current players, flickers the lights and hum as a power-up, plays the intro dialog
	/// once, then shows the boss health bar and starts the first wave.
	/// </summary>
	private IEnumerator WakingUpUpdate()
	{
		_players.Clear();
		
		List<GameObject> playerObjs = SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects();
		foreach (GameObject go in playerObjs)
		{
			_players.Add(go.GetComponent<Player>());
		}
		
		_electricalSound.Play();
		_electricalSound.volume = 1;
		
		TurnOnIllumination(true);
		
		// Flicker timing: on 0.05 s, off 0.1 s, on 0.05 s, off 0.5 s, then on to stay.
		yield return new WaitForSeconds(0.05f);
		
		TurnOnIllumination(false);
		
		_electricalSound.volume = 0;
		
		yield return new WaitForSeconds(0.1f);
		
		TurnOnIllumination(true);
		
		_electricalSound.volume = 1;
		
		yield return new WaitForSeconds(0.05f);
		
		TurnOnIllumination(false);
		
		_electricalSound.volume = 0;
		
		yield return new WaitForSeconds(0.5f);
		
		TurnOnIllumination(true);

		_electricalSound.volume = 1;

		yield return new WaitForSeconds(1f);

		// _doneIntroDialog is not reset by Init, so after a level restart this waits one second in
		// place of the dialog.
		if(!_doneIntroDialog)
		{
			ShowFace(true);
			yield return new WaitForSeconds(1f);
			
			string dialog = Language.Get("DLG_AI_BOSS");
			Coroutine dialogRoutine = null;
			foreach (Player p in _players)
			{
				dialogRoutine = p.playerHUD.dialogSystem.SayOneOff(dialog, NSDialogSystem.Character.AI, true, false);
			}
			// Waits on the dialog started for the last player in the list; with no players the
			// routine is null and this waits one frame.
			yield return dialogRoutine;
			
			yield return new WaitForSeconds(1f);
			
			ShowFace(false);
			
			_doneIntroDialog = true;

		}
		else
		{
			yield return new WaitForSeconds(1f);
		}
		
		SingletonBehaviour<MusicManager>.instance.StartBossMusic();
		
		_healthBarPercentage = 1f;
		_tempHealthBarPercentage = 1f;
		foreach(Player p in _players)
		{
			p.playerHUD.ShowBossHealthBar();
			p.playerHUD.SetBossHealth(1f);
		}
		
		stateMachine.state = State.Spawning;
		
		yield break;
	}
	
	/// <summary>
	/// Kills every remaining enemy, credited to the activating player, then waits for the spin-up,
	/// sets off explosions, disables the colliders, swaps to the damaged mesh and after four
	/// seconds starts the level countdown and enters Dead.
	/// </summary>
	private IEnumerator DyingUpdate()
	{
		yield return new WaitForSeconds(1f);
		
		string message = Language.Get("DLG_BOSS_DEATH");
		
		foreach (Player p in _players)
		{
			p.playerHUD.dialogSystem.SayOneOff(message, NSDialogSystem.Character.AI, false, false);
		}
		
		Enemy[] enemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];
		foreach(Enemy e in enemies)
		{
			// Enemies die 0.2 s apart; _activatingPlayer has to be set, as StartServerUp sets it.
			e.gameObject.SendMessage("OnDeath", new DeathInfo (_activatingPlayer.GetComponent<Actor>(), -1));
			yield return new WaitForSeconds(0.2f);
		}
		
		for ( int i = 2; i < _turrets.Count; i ++ )
		{
			CreateSmallExplosion(_turrets[i].transform.position);
			yield return new WaitForSeconds(0.2f);
		}
		
		// Waits until the spin is within 100 of the dying speed, which Update reaches over time.
		while(Mathf.Abs (_rotationSpeed - _targetRotationSpeed) > 100)
		{
			yield return null;
		}

		foreach(Player p in _players)
		{
			p.playerHUD.HideBossHealthBar();
		}
		
		CreateSmallExplosion(transform.position);
		yield return new WaitForSeconds(0.35f);
		CreateSmallExplosion(transform.position + Vector3.up * _serverHeight * 0.5f);
		yield return new WaitForSeconds(0.35f);
		CreateSmallExplosion(transform.position + Vector3.up * _serverHeight);
		yield return new WaitForSeconds(0.7f);
		
		// The colliders go off before the big blast, so the wreck takes no more hits.
		_hitBox.enabled = false;
		
		var cols = gameObject.GetComponentsInChildren<Collider>();
		foreach (var col in cols)
		{
			col.enabled = false;
		}
		
		yield return 0;
		
		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, transform.position, 30f, 0f);
		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, transform.position, 30f, 0.05f);
		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, transform.position, 30f, 0.1f);
		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, transform.position, 30f, 0.15f);
		
		ObjectTracker.TrackedInstantiate(_bigExplosionPrefab, transform.position + Vector3.up * _serverHeight*0.5f, _bigExplosionPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_bigGibPrefab, transform.position + Vector3.up * _serverHeight*0.5f, _bigGibPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_bigGibPrefab, transform.position + Vector3.up, _bigGibPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_explosionDistortionPrefab, transform.position + Vector3.up * _serverHeight*0.5f, _explosionDistortionPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_robotBloodPrefab, transform.position, _robotBloodPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_robotBloodPrefab, transform.position + Vector3.up * _serverHeight*0.5f, _robotBloodPrefab.transform.rotation);
		
		_forcefieldSound.enabled = false;
		_rotateSound.enabled = false;
		
		SingletonBehaviour<MusicManager>.instance.StartBossEscapeMusic();

        foreach (var ren in _illuminatedRenderers)
        {
            ren.enabled = false;
        }
		// The intact renderers were just hidden, so the damaged mesh replaces them.
		_damagedStateMesh.SetActive(true);
		
		yield return new WaitForSeconds(4f);
		
		DebugUtils.Log ( "Starting auto-destruct sequence..." );
		
		( FindObjectOfType(typeof(BossLevelScript)) as BossLevelScript ).StartCountdownSeqeunce();
		stateMachine.state = State.Dead;
		yield break;
	}
	
	private void CreateSmallExplosion( Vector3 position )
	{
		SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_explosionSound, position, 30f, 0f);
		ObjectTracker.TrackedInstantiate(_explosionDistortionPrefab, position, _explosionDistortionPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_smallExplosionPrefab, position, _smallExplosionPrefab.transform.rotation);
		ObjectTracker.TrackedInstantiate(_smallGibPrefab, position, _smallGibPrefab.transform.rotation);
	}

    private IEnumerator InactiveUpdate() 
	{
        yield break;
    }

    /// <summary>
    /// Spins up, waits until the field is clear enough, releases this stage's initial wave or else
    /// its follow-up wave, then returns to Active unless the server has started dying meanwhile.
    /// </summary>
    private IEnumerator SpawningUpdate()
    {
		_targetRotationSpeed = _spawningRotationSpeed;
		
		while(Mathf.Abs (_rotationSpeed - _targetRotationSpeed) > 10)
		{
			yield break;
		}
		yield return new WaitForSeconds(2f);
		
		// Counts live enemies, leaving out turrets that are unactivated or dead: three enemies,
		// one of them an idle turret, count as two, which with the default limit of 2 lets the
		// wave start.
		int numEnemies = 0;
		
		//make sure map is cleared out before spawning more stuff
		do
		{
			Enemy[] enemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];
			
	        if (enemies != null)
	        {
				numEnemies = enemies.Length;
				
				//ignore inactive and already dead turrets
				foreach( var enemy in enemies )
				{
					var turret = enemy.GetComponent<Turret>();
					if( turret != null )
					{
						if(!turret.isActivated)
						{
							numEnemies--;
						}
						else if( turret.GetComponent<ActorHealth>().isDead )
						{
							numEnemies--;
						}
					}
				}
			}
			
			if(numEnemies > _maxNumberOfEnemiesAllowedForSpawn)
			{
				yield return new WaitForSeconds(1f);
			}
		}
		while(numEnemies > _maxNumberOfEnemiesAllowedForSpawn);
		
		// The first wave of each stage is the initial wave; StartNextStage clears the flag so a
		// new stage starts with its own initial wave.
		if(!_doneInitialWave)
		{
			yield return _coroutineHolder.StartCoroutine(InitialSpawning());
		}
		else
		{
			yield return _coroutineHolder.StartCoroutine(FollowUpSpawning());
		}
		
		// KillServer can run during the waits above, and this check keeps it from being
		// overridden.
		if(stateMachine.state != State.Dying && stateMachine.state != State.Dead)
		{
        	stateMachine.state = State.Active;
		}
    }
	
	private IEnumerator InitialSpawning()
	{
		SpawnEnemies(_currentStageDetails.initialWave);
		_doneInitialWave = true;
		
		yield break;
	}
	
	/// <summary>
	/// spawnerIndex is used as an index into the list for the entry's type, so it must be below
	/// that list's count.
	/// </summary>
	private void SpawnEnemies( StageDetails.EnemySpawn[] wave )
	{
		foreach (var enemy in wave)
		{
			switch(enemy.type)
			{
			// A turret entry only activates its turret; its numToSpawn is not read.
			case EnemyType.Turret:
				if(!_turrets[enemy.spawnerIndex].isActivated)
					_turrets[enemy.spawnerIndex].Activate();
				break;
			case EnemyType.Crawler:
				_wallSpawners[enemy.spawnerIndex].numToSpawn = enemy.numToSpawn;
				_wallSpawners[enemy.spawnerIndex].Unlock();
				break;
			case EnemyType.Flyer:
				_flyerSpawners[enemy.spawnerIndex].numToSpawn = enemy.numToSpawn;
				_flyerSpawners[enemy.spawnerIndex].Unlock();
				break;
			// Tank and Walker entries share the teleporters; each entry sets the prefab its
			// teleporter spawns before unlocking it.
			case EnemyType.Tank:
				_teleporters[enemy.spawnerIndex].numToSpawn = enemy.numToSpawn;
				_teleporters[enemy.spawnerIndex].SetEnemyPrefab(_tankPrefab);
				_teleporters[enemy.spawnerIndex].Unlock();
				SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_teleportSound, _teleporters[enemy.spawnerIndex].transform.position, 30f, 1f, 30f, 0f);
				ObjectTracker.TrackedInstantiate(_tankTeleportParticles, _teleporters[enemy.spawnerIndex].transform.position + Vector3.up*_serverHeight*0.5f, _tankTeleportParticles.transform.rotation);
				break;
			case EnemyType.Walker:
				_teleporters[enemy.spawnerIndex].numToSpawn = enemy.numToSpawn;
				_teleporters[enemy.spawnerIndex].SetEnemyPrefab(_walkerPrefab);
				_teleporters[enemy.spawnerIndex].Unlock();
				SingletonBehaviour<MultiAudioManager>.instance.PlayOneShot(_teleportSound, _teleporters[enemy.spawnerIndex].transform.position, 30f, 1f, 30f, 0f);
				ObjectTracker.TrackedInstantiate(_walkerTeleportParticles, _teleporters[enemy.spawnerIndex].transform.position + Vector3.up*_serverHeight*0.5f, _walkerTeleportParticles.transform.rotation);
				break;
			}
		}
	}
	
	private void EnemySpawned(GameObject objectRoot)
	{
		StartCoroutine(Enemy.DissolveEnemyIn(objectRoot));
	}
	
	private IEnumerator FollowUpSpawning()
	{
		SpawnEnemies(_currentStageDetails.followUpWave);
		
		yield break;
	}

    /// <summary>
    /// Keeps the idle spin and, once the idle timer reports done, goes back to Spawning; each entry
    /// to Active makes a new timer, so the exposed phase lasts the stage's idleRotationTime.
    /// </summary>
    private IEnumerator ActiveUpdate() 
	{
		_targetRotationSpeed = _currentStageDetails.idleRotationSpeed;
		
		if ( _idleTimer.Update(Time.deltaTime) )
		{
			//spawn more enemies
			if( stateMachine.state != State.Dying && stateMachine.state != State.Dead )
			{
				stateMachine.state = State.Spawning;
			}
		}
        yield break;
    }

    /// <summary>
    /// Eases the spin toward its target, faster when speeding up than when slowing down with the
    /// default values, and drives the spin sound from it.
    /// </summary>
    private void Update()
    {
        float useSpeed = _spinUpSpeed;
        if (_targetRotationSpeed < _rotationSpeed)
        {
            useSpeed = _spinDownSpeed;
        }
        _rotationSpeed = Mathf.Lerp (_rotationSpeed, _targetRotationSpeed, Time.deltaTime * useSpeed);
        // Volume is 0.5 at rest and reaches 1 at half the spawning speed; pitch climbs from 0 to 2
        // at the spawning speed, 1 at 375 with the default 750.
        _rotateSound.volume = Mathf.Min(1f, _rotationSpeed / _spawningRotationSpeed +0.5f);
        _rotateSound.pitch = Mathf.Min(1f, _rotationSpeed / _spawningRotationSpeed) * 2f;
        _shellPiece.Rotate(0, _rotationSpeed*Time.deltaTime, 0, Space.World);

        // The face turns toward the activating player on the horizontal plane only, as the y part
        // is zeroed.
        if (_activatingPlayer != null)
        {
            var dir = _activatingPlayer.transform.position - _faceRoot.position;
            dir.y = 0;
            _faceRoot.rotation = Quaternion.LookRotation(dir);
        }

        // The shown value moves part of the way to the target each frame, so a hit drains the bar
        // smoothly for every player.
        _tempHealthBarPercentage = Mathf.Lerp ( _tempHealthBarPercentage, _healthBarPercentage, Time.deltaTime * 2f );
        foreach(Player player in _players)
        {
            player.playerHUD.SetBossHealth(_tempHealthBarPercentage);
        }

		if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Alpha8) )
		{
			KillServer();
		}
    }
	
	/// <summary>
	/// Moves to the next stage with full health and a new wave, or kills the server when the last
	/// stage is done.
	/// </summary>
	private void StartNextStage()
	{
		_currentDamageState++;
		_doneInitialWave = false;
		
		if(_currentDamageState < _stageDetails.Length)
		{
			_currentStageDetails = _stageDetails[_currentDamageState];
			_currentHealth = _currentStageDetails.health;
			if(stateMachine.state != State.Dying && stateMachine.state != State.Dead)
			{
				stateMachine.state = State.Spawning;
			}
		}
		else
		{
			KillServer();
		}
	}
	
	/// <summary>
	/// Locks every wall, flyer and teleporter spawner and sets its count to zero so no new enemies
	/// come, and makes local players invulnerable for the death sequence.
	/// </summary>
	private void KillServer()
	{
		DebugUtils.Log("ooo... i'm dying....");
		stateMachine.state = State.Dying;
		
		_healthBarPercentage = 0f;
		
		foreach( var teleporter in _teleporters )
		{
			teleporter.Lock();
			teleporter.numToSpawn = 0;
		}
		
		foreach( var wall in _wallSpawners )
		{
			wall.Lock();
			wall.numToSpawn = 0;
		}
		
		foreach( var fly in _flyerSpawners )
		{
			fly.Lock();
			fly.numToSpawn = 0;
		}
		
		foreach (Player p in SingletonBehaviour<PlayerManager>.instance.GetLocalPlayers())
		{
			p.health.godModeEnabled = true;
		}
	}

	/// <summary>
	/// Hits count only while _vulnerable, which is true only in the Active state; health is clamped
	/// at zero.
	/// </summary>
	private void ProcessDamage(Vector3 position, float damage)
	{
		if( _vulnerable )
		{
			DebugUtils.Log ("Damaged ", damage );
			_currentHealth -= damage;
			if(_currentHealth < 0)
			{
				_currentHealth = 0;
			}
			
			// The stage advances when health reaches zero, then the bar is worked out from the new
			// stage.
			if( _currentHealth <= 0f )
			{
				StartNextStage();
				ObjectTracker.TrackedInstantiate(_explosionDistortionPrefab, position, _explosionDistortionPrefab.transform.rotation);
				ObjectTracker.TrackedInstantiate(_smallExplosionPrefab, position, _smallExplosionPrefab.transform.rotation);
			}
			
			// Each stage owns 1/n of the bar. With 3 stages, in stage 0 at half health: completed
			// = (3 - 1) / 3 = 0.667, current = 0.5 / 3 = 0.167, bar = 0.833. After the last stage
			// the index equals n, the completed part is -1/n and health is 0, so the clamp gives
			// 0.
			int totalNumStages = _stageDetails.Length;
			float partitionAmount = 1f / totalNumStages;
			float completedStageScore = (totalNumStages - (_currentDamageState+1)) * partitionAmount;
			float currentStageScore = _currentStageDetails.GetCurrentHealthPercentage(_currentHealth) * partitionAmount;
			
			float percentage = completedStageScore + currentStageScore;
			
			_healthBarPercentage = Mathf.Max(0f, percentage);
			ObjectTracker.TrackedInstantiate(_sucessfulHitElectricityPrefab, position, _sucessfulHitElectricityPrefab.transform.rotation);
		}
	}
	
	protected bool CanBeSeen()
	{
        AINode myClosestNode = AINodeMap.instance.GetClosestNode(transform.position);
		
        List<GameObject> players = PlayerManager.instance.GetPlayerObjects();
        bool isVisible = false;

        foreach (var player in players)
        {
            AINode playerClosestNode = AINodeMap.instance.GetClosestNode(player.transform.position);
            if (AINodeMap.instance.CanSee(myClosestNode, playerClosestNode))
            {
                isVisible = true;
                _activatingPlayer = player;
            }
        }

        return isVisible;
	}

	/// <summary>
	/// Only hits on _hitBox reach ProcessDamage, and damage from any other collider is ignored.
	/// </summary>
	public override void InflictDamage (DamageInfo damageInfo)
	{
		if(damageInfo.isExplosion)
		{
			RaycastHit hit;
			int mask = LayerPresets.PropMask | LayerPresets.MonsterMask | LayerPresets.WorldMask;
			// An explosion counts only if a flat ray from its source toward the impact first meets
			// the hit box, so cover between them blocks the damage.
			var heading = damageInfo.impactPosition - damageInfo.fromPosition;
			heading.y = 0;
			
			if(Physics.Raycast(damageInfo.fromPosition, heading, out hit, Mathf.Infinity, mask))
			{
				if(hit.collider == _hitBox)
				{
					ProcessDamage(hit.point, damageInfo.damageAmount);
				}
			}
		}
		else
		{
			// Direct hits compare the collider struck with the hit box.
			if(damageInfo.hitColider == _hitBox)
			{
				ProcessDamage(damageInfo.impactPosition, damageInfo.damageAmount);
			}
		}
	}
	
	/// <summary>
	/// Init puts the whole fight back to its opening state.
	/// </summary>
	private void OnRestartLevel()
	{
		Init();
	}
}
