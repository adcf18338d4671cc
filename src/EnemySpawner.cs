/*
 * Spawns waves of enemies once a player becomes visible from an activation point. A coroutine
 * waits for the game to be Playing, then polls while unlocked for the nearest living, non-downed
 * player seen through both the node map and a raycast; that player becomes the activator. Update
 * then spawns prefabs at timed intervals while spawns remain, optionally cycling a door animation
 * and skipping while the spawn point is occupied, and activates each spawned AI toward the
 * activator. On Nightmare outside boss levels, deaths are counted so a wiped-out wave refills
 * after a reactivation delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
	[SerializeField]
	private GameObject _enemyPrefab;
	[SerializeField]
	private Transform _activationTransform;
	[SerializeField]
	private Transform _spawnPosition;
	[SerializeField]
	private bool _isLocked;
	[SerializeField]
	private int _numToSpawn = 5;
	[SerializeField]
	private float _timeBetweenSpawns = 1.0f;
	[SerializeField]
	private float _timeBetweenReactivate = 5.0f;
	[SerializeField]
	private float _doorOpenDuration = 1.0f;
	[SerializeField]
	private Animation _doorAnimation;

	public System.Action<GameObject> onEnemySpawned;

	public int numToSpawn
	{
		get
		{
			return _numToSpawn;
		}
		set
		{
			_numToSpawn = value;
		}
	}

	private GameTimer _spawnTimer;
	private GameTimer _reactivateTimer;
	private GameTimer _doorOpenTimer;
	private Actor _activator;
	private bool _activated;
	private AINode _sightCheck;
	private bool _lockedAtStart;
	private int _numToSpawnAtStart;
	private bool _inBossLevel;
	private int _enemiesSpawned;

	private void Awake()
	{
		_spawnTimer = new GameTimer(_timeBetweenSpawns);
		_reactivateTimer = new GameTimer(_timeBetweenReactivate);
		_doorOpenTimer = new GameTimer(_doorOpenDuration);
		_numToSpawnAtStart = _numToSpawn;
	}

	private void Start()
	{
		_activated = false;
		StartCoroutine(CheckForTargets());

		_lockedAtStart = _isLocked;
		_inBossLevel = FindObjectOfType(typeof(ServerBoss)) != null;
		_reactivateTimer.StartTimer();
		// Pushing the reactivate timer past its duration lets the first wave start without that
		// delay; it is only restarted after a Nightmare wave is wiped out.
		_reactivateTimer.Update(_timeBetweenReactivate + 0.1f);
		ResetSpawnCounter();
	}

	public void Unlock()
	{
		_isLocked = false;
	}

	public void Lock()
	{
		_isLocked = true;
	}

	public void SetEnemyPrefab(GameObject go)
	{
		_enemyPrefab = go;
	}

	public void OnSpawnedEnemyDeath()
	{
		// Deaths are counted only on Nightmare outside boss levels; when every spawned enemy is
		// dead the reactivation delay starts and the spawn count is refilled for another wave.
		if (SingletonBehaviour<GameSession>.hasInstance
			&& SingletonBehaviour<GameSession>.instance.difficulty == GameSession.Difficulty.Nightmare
			&& !_inBossLevel)
		{
			_enemiesSpawned--;
			if (_enemiesSpawned == 0)
			{
				// We hit a max spawn counter reset the activation timer
				_reactivateTimer.Reset();
				ResetSpawnCounter();
			}
		}
	}

	private void Update()
	{
		if (!_activated)
		{
			return;
		}

		// A destroyed or cleared activator ends the wave and restarts the search for a visible
		// player.
		if (_activator == null)
		{
			_activated = false;
			StartCoroutine(CheckForTargets());
			return;
		}

		_spawnTimer.Update(Time.deltaTime);
		_reactivateTimer.Update(Time.deltaTime);

		// While the door timer runs the spawn timer is kept reset, so consecutive spawns are
		// spaced by doorOpenDuration plus timeBetweenSpawns.
		if ((_doorAnimation != null)
			&& _doorOpenTimer.running)
		{
			_doorOpenTimer.Update(Time.deltaTime);

			if (_doorOpenTimer.hasFinished)
			{
				_doorAnimation.Play("Door close");
				_doorOpenTimer.StopTimer();
			}
			else
			{
				// Prevent spawning while the door is open
				_spawnTimer.Reset();
			}
		}

		if (_spawnTimer.hasFinished
			&& _reactivateTimer.hasFinished
			&& _numToSpawn > 0)
		{
			if (_doorAnimation != null)
			{
				_doorAnimation.Play("Door open");
				_doorOpenTimer.Reset();
				_doorOpenTimer.StartTimer();
			}

			int layerMask = LayerPresets.MonsterMask | LayerPresets.PlayerMask;
			// No spawn happens while a monster or player is within 3 units of the spawn point;
			// with a door the open-and-hold cycle still runs so the retry waits for it, and
			// without one it retries every frame.
			if (!Physics.CheckSphere(_spawnPosition.position, 3.0f, layerMask))
			{
				_enemiesSpawned++;
				GameObject spawned = ObjectTracker.TrackedInstantiate(_enemyPrefab, _spawnPosition.position, _spawnPosition.rotation);
				Enemy enemy = spawned.GetComponent<Enemy>();
				if (enemy != null)
				{
					enemy.spawnedFrom = this;
				}

				EnemyAI spawnedAI = spawned.GetComponent<EnemyAI>();
				if (spawnedAI != null)
				{
					// The spawned AI targets the activator and starts from the node nearest the
					// activation point.
					spawnedAI.Activate(_activator, _sightCheck);
				}

				if (onEnemySpawned != null)
				{
					onEnemySpawned.Invoke(spawned);
				}
				
				_numToSpawn--;
				_spawnTimer.Reset();
			}
		}
	}

	private IEnumerator CheckForTargets()
	{
		// Waits for the game to be Playing, then polls every 0.1 seconds while unlocked until a
		// player is seen.
		while (SingletonBehaviour<GameController>.instance.stateMachine.state != GameController.State.Playing)
		{
			yield return null;
		}

		while (true)
		{
			if (!_isLocked)
			{
				if (CheckForActivators())
				{
					break;
				}
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Picks the nearest living, non-downed player whose closest node is visible from the
	/// activation node and whose line from 1 unit above the activation point to 1 unit above the
	/// player is not blocked by world or door layers; distance is that line's length.
	/// </summary>
	private bool CheckForActivators()
	{
		int layerMask = LayerPresets.WorldMask | LayerPresets.DoorMask;

		_sightCheck = AINodeMap.instance.GetClosestNode(_activationTransform.position);

		Vector3 sightPosition = _activationTransform.position + Vector3.up * 1.0f;

		Actor closestActor = null;
		float closestDistance = 0;

		foreach(GameObject playerGO in PlayerManager.instance.GetPlayerObjects())
		{
			Actor player = playerGO.GetComponent<Actor>();
			if (player != null)
			{
				if (player.health != null
					&& player.health.isDead == false
					&& player.health.isDowned == false)
				{
					AINode playerNode = player.GetClosestNode();
					if (AINodeMap.instance.CanSee(_sightCheck, playerNode))
					{
						Vector3 playerSightPosition = player.transform.position + Vector3.up;
						Vector3 delta = playerSightPosition - sightPosition;
						float magnitude = delta.magnitude;
						if(!Physics.Raycast(sightPosition, delta.normalized, magnitude, layerMask))
						{
							if (closestActor == null
								|| magnitude < closestDistance)
							{
								closestActor = player;
								closestDistance = magnitude;
							}
						}
					}
				}
			}
		}

		if (closestActor != null)
		{
			_activator = closestActor;
			_activated = true;
			_spawnTimer.Reset();
			return true;
		}

		return false;
	}

	void OnLevelWasLoaded(int level)
	{
		ResetSpawnCounter();
	}

	private void ResetSpawnCounter()
	{
		// Scales the initial count by the difficulty multiplier with a minimum of one, e.g. 5 ×
		// 0.1 = 0.5 rounds to 0 and is raised to 1, while 5 × 1.5 = 7.5 gives 8.
		_numToSpawn = Mathf.Max(1, Mathf.RoundToInt(_numToSpawnAtStart * GameSession.CurrentDifficultyMultipliers.spawnsPerSpawnPoint));
		_enemiesSpawned = 0;
	}

	private void OnRestartLevel()
	{
		// Restores the lock state and, only if a wave was underway, clears the activator, refills
		// the count and restarts the search.
		_isLocked = _lockedAtStart;
		if (_activated)
		{
			_activated = false;
			_activator = null;
			ResetSpawnCounter();
			StartCoroutine(CheckForTargets());
		}
		_spawnTimer.Reset();
	}
}
