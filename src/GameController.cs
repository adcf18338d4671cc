/*
 * Runs a level: the level state machine (Starting while the players ride in, Playing once the
 * entrance is open, Ending on the way out), the players' spawn points, the end of the level into
 * the next one, and a restart that puts the level's objects back. A dead player comes back in a
 * deathmatch, which ends at its frag limit; the campaign restarts the level once every local player
 * is down. It sits in the level's common object, which lives on from one level to the next, and
 * keeps the players with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : SingletonBehaviour<GameController>
{
	public enum State { Starting, Playing, Ending }

	public FSM<State> stateMachine = new FSM<State>(State.Starting);

	[SerializeField]
	GameObject[] _networkedExplosionPrefabs = new GameObject[0];
	[SerializeField]
	float _resurrectionDelay = 3f;
	[SerializeField]
	float _finalScoresDuration = 5f;

	bool _levelStarted;

	List<GameObject> _keptPlayers = new List<GameObject>();

	void Start()
	{
		StartCoroutine(StartLevelRoutine(false));
	}

	void OnLevelWasLoaded(int level)
	{
		// Carried over from the last level: a scene with spawn points is the next level.
		if (_levelStarted && GameObject.FindGameObjectWithTag("SpawnPoint") != null)
			StartCoroutine(StartLevelRoutine(false));
	}

	IEnumerator StartLevelRoutine(bool isRestartingLevel)
	{
		_levelStarted = true;
		stateMachine.state = State.Starting;
		yield return null;
		LevelManager.instance.Reset();
		if (PlayerManager.instance.GetLocalPlayer(0) == null)
			PlayerManager.instance.SpawnLocalPlayers();
		_keptPlayers = PlayerManager.instance.GetPlayerObjects();
		foreach (GameObject playerObject in _keptPlayers)
			DontDestroyOnLoad(playerObject);
		LevelManager.instance.StartEntranceSequence(isRestartingLevel);
		MusicManager.instance.StartLevelMusic();
		yield return null;
		GameObject entrance = GameObject.FindWithTag("Entrance");
		Door entranceDoor = entrance != null ? entrance.GetComponent<Door>() : null;
		while (entranceDoor != null && !entranceDoor.isOpen)
			yield return null;
		stateMachine.state = State.Playing;
	}

	// The players kept across levels go with the level.
	public override void OnDestroy()
	{
		base.OnDestroy();
		foreach (GameObject playerObject in _keptPlayers)
		{
			if (playerObject != null)
				Destroy(playerObject);
		}
	}

	public void RequestSpawnPoint(PlayerInfo player, Action<Vector3, Quaternion> onSpawnPoint)
	{
		Transform spawnPoint = LevelManager.instance.GetSpawnPosition(player);
		onSpawnPoint(spawnPoint.position, spawnPoint.rotation);
	}

	public void EndLevel()
	{
		if (stateMachine.state == State.Playing)
			StartCoroutine(EndLevelRoutine());
	}

	IEnumerator EndLevelRoutine()
	{
		stateMachine.state = State.Ending;
		MusicManager.instance.StartLevelEndMusic();
		yield return LevelManager.instance.StartExitSequence();
		LevelMetadata.LevelDetails next = GetNextLevel();
		if (next != null)
			SaveGameManager.instance.Save(next);
		if (next == null || (next.fullversionLevel && !GameSession.isGameUnlocked))
		{
			MenuManagerFactory.instance.GetMenuManager().gameStarter.LoadTitleScreen(false);
			yield break;
		}
		yield return Application.LoadLevelAsync(next.sceneName);
	}

	LevelMetadata.LevelDetails GetNextLevel()
	{
		int episode, level;
		LevelMetadata.instance.GetLevelIndex(Application.loadedLevelName, out episode, out level);
		if (episode < 0)
			return null;
		if (level < LevelMetadata.instance.episodes[episode].levels.Length)
			return LevelMetadata.instance.episodes[episode].levels[level];
		if (episode + 1 < LevelMetadata.instance.episodes.Length)
			return LevelMetadata.instance.episodes[episode + 1].levels[0];
		return null;
	}

	public void RestartLevel()
	{
		if (stateMachine.state != State.Playing)
			return;
		stateMachine.state = State.Starting;
		foreach (ScreenMelt melt in FindObjectsOfType(typeof(ScreenMelt)))
			melt.PerformMelt();
		ObjectTracker.Reset();
		foreach (Transform t in FindObjectsOfType(typeof(Transform)))
		{
			if (t.parent == null)
				t.BroadcastMessage("OnRestartLevel", SendMessageOptions.DontRequireReceiver);
		}
		for (int i = 0; PlayerManager.instance.GetLocalPlayerInfo(i) != null; i++)
		{
			PlayerInfo info = PlayerManager.instance.GetLocalPlayerInfo(i);
			GameObject playerObject = info.playerObject;
			if (playerObject != null)
				RequestSpawnPoint(info, delegate(Vector3 position, Quaternion rotation) {
					playerObject.transform.position = position;
					playerObject.transform.rotation = rotation;
				});
		}
		StartCoroutine(StartLevelRoutine(true));
	}

	// A player died, on each machine that shows him. A deathmatch ends once a player's frags reach
	// the session's frag limit; until then the machine that owns the dead player brings him back at a
	// spawn point after a moment. The campaign restarts the level once no local player stands.
	public void PlayerDied(Player player)
	{
		if (GameSession.instance.gameMode == GameSession.GameMode.Deathmatch)
		{
			int fragLimit = GameSession.instance.fragLimit;
			if (stateMachine.state == State.Ending)
				return;
			if (fragLimit > 0 && ScoreController.instance.GetSortedScores()[0].frags >= fragLimit)
				StartCoroutine(EndMatchRoutine());
			else if (!player.isNetworkClone)
				StartCoroutine(ResurrectRoutine(player));
		}
		else if (!player.isNetworkClone && PlayerManager.instance.GetLocalPlayers().TrueForAll(p => p.actorHealth.isDead || p.actorHealth.isDowned))
		{
			StartCoroutine(RestartRoutine());
		}
	}

	IEnumerator ResurrectRoutine(Player player)
	{
		yield return new WaitForSeconds(_resurrectionDelay);
		if (player != null && stateMachine.state == State.Playing)
			RequestSpawnPoint(player.playerInfo, (position, rotation) => player.actorHealth.Resurrect(position, rotation));
	}

	IEnumerator RestartRoutine()
	{
		yield return new WaitForSeconds(_resurrectionDelay);
		RestartLevel();
	}

	// Every local player's menus show the final scores, then the game goes back to the main menu.
	IEnumerator EndMatchRoutine()
	{
		stateMachine.state = State.Ending;
		foreach (Player player in PlayerManager.instance.GetLocalPlayers())
			if (player.playerMenu != null)
				player.playerMenu.ShowScores();
		yield return new WaitForSeconds(_finalScoresDuration);
		MenuManagerFactory.instance.GetMenuManager().gameStarter.LoadTitleScreen(false);
	}

	public void CreateNetworkedExplosion(GameObject prefab, Actor owner, Vector3 position, float damage, int weaponIndex)
	{
		int prefabIndex = Array.IndexOf(_networkedExplosionPrefabs, prefab);
		MultiplayerView ownerView = owner != null ? owner.GetComponent<MultiplayerView>() : null;
		if (prefabIndex >= 0)
			GetComponent<MultiplayerView>().RPC("OnNetworkedExplosion", RPCMode.Others, prefabIndex, ownerView != null ? ownerView.viewID : -1, position, damage, weaponIndex);
		else if (prefab != null)
			Debug.LogWarning("GameController: " + prefab.name + " is not a networked explosion");
	}

	[RPC]
	void OnNetworkedExplosion(int prefabIndex, int ownerViewId, Vector3 position, float damage, int weaponIndex)
	{
		MultiplayerView ownerView = MultiplayerView.Find(ownerViewId);
		Explosion explosion = ObjectTracker.TrackedInstantiate(_networkedExplosionPrefabs[prefabIndex], position, Quaternion.identity).GetComponent<Explosion>();
		explosion.damage = damage;
		explosion.owner = ownerView != null ? ownerView.GetComponent<Actor>() : null;
		explosion.weaponIndex = weaponIndex;
	}
}
