/*
 * Jobs of the enemies, their AI and the animation tree, through the game's own classes as the
 * example's scenes build them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds or boots a scene, advances it through Engine, and checks the game's own
/// objects. Tests that need a player and enemies share the Arena room built below. Record captures
/// a state machine's later transitions so a whole sequence can be compared at once.
/// </summary>
public class EnemyJobsTests : EngineTest
{
	[Fact]
	public void TheRobotsTreeMovesOnARequestATimerAndClipLoopsPlaysItsFootstepsAndIsLoggedInSteps()
	{
		Engine.Boot(AnimationTreeScenes.AnimationTree);
		GameObject robot = GameObject.Find("Robot");
		AT_Tree tree = robot.GetComponent<AT_Tree>();
		Animation anim = robot.animation;
		// The lambda reads the tree's current state on every call, so each later assert sees the
		// live state rather than a copy taken here.
		System.Func<string> state = () => tree.CurrentState.m_name;
		// a stepped update for each state, due on successive frames, each every 15 frames
		Assert.Equal("Frame 1: Robot's Idle state, weight 1, current\nFrame 2: Robot's Walk state, weight 0\nFrame 3: Robot's Fidget state, weight 0\n", Output(() => Engine.Run(3)));
		// The first three frames plus these twelve make fifteen. No further stepped update is
		// logged before the Idle state's next one falls due.
		Assert.Empty(Output(() => Engine.Run(12)));
		Assert.Equal(1f, anim["idle"].weight);
		Assert.Equal(0f, anim["walk"].weight);
		// Idle and walk sit on different animation layers, which the blend checks below depend on.
		Assert.NotEqual(anim["idle"].layer, anim["walk"].layer);

		// as `send Robot SendExternalRequest walk` does
		robot.SendMessage("SendExternalRequest", "stop");
		// Sending stop first puts the tree in Idle, whatever the boot frames left it in, before
		// the walk request is tested.
		Engine.Step(0.1f);
		Assert.Equal("Idle", state());
		robot.SendMessage("SendExternalRequest", "walk");
		Engine.Step(0.1f);
		Assert.Equal("Walk", state());
		Engine.Step(0.1f);
		// These asserts expect the midpoint of the blend one 0.1 s step after the switch: walk,
		// breathe and idle each at 0.5, to three decimals.
		Assert.Equal(0.5f, anim["walk"].weight, 3);
		Assert.Equal(0.5f, anim["breathe"].weight, 3);
		Assert.Equal(0.5f, anim["idle"].weight, 3);
		Engine.Step(0.1f);
		// One step later the blend has finished, with breathe fully in and idle fully out. The
		// fade therefore spans two 0.1 s steps.
		Assert.Equal(1f, anim["breathe"].weight);
		Assert.Equal(0f, anim["idle"].weight);
		Assert.Null(GameObject.Find("Footstep"));

		// a footstep as the walk clip passes 1.5 s; back to idle once a second has passed and the clip comes round (at 2 s)
		for (int i = 0; i < 6; i++)
			Engine.Step(0.1f);
		// The footstep exists only once the walk clip has reached its step point, so it is looked
		// up only here.
		Assert.True(GameObject.Find("Footstep").audio.isPlaying);
		for (int i = 0; i < 4; i++)
			Engine.Step(0.1f);
		// Ten steps after the blend finished, the tree is still walking. The return to Idle is
		// expected within the next two steps.
		Assert.Equal("Walk", state());
		Engine.Step(0.1f);
		Engine.Step(0.1f);
		Assert.Equal("Idle", state());

		// after three seconds in Idle, now and then it fidgets until the fidget clip comes round
		float idleSince = Time.time;
		// The 300-frame limit gives the random fidget a window. The next line then bounds how long
		// Idle actually lasted, to between 3 s and 5 s.
		Assert.True(RunUntil(() => state() == "Fidget", 300));
		Assert.InRange(Time.time - idleSince, 3f, 5f);
		// a walk request while Idle fades out is dropped, not kept for Idle's return
		robot.SendMessage("SendExternalRequest", "walk");
		Assert.True(RunUntil(() => state() == "Idle", 35));
		// Two more frames show that the dropped walk request does not come back once Idle has
		// resumed.
		Engine.Run(2);
		Assert.Equal("Idle", state());
	}

	// A room holding a level's objects (as the example's levels have them), a baked node map and these
	// enemies; the player's prefab spawns through PlayerManager at the spawn point playerAt.
	internal static Player Arena(Vector3 playerAt, System.Action<Transform> enemies)
	{
		// The builder runs when Arena is booted, so each test's enemies callback is invoked inside
		// the scene load.
		Engine.RegisterScene("Arena", () =>
		{
			SessionScenes.AddSession();
			new GameObject("SaveGames", typeof(SaveGameManager));
			Transform room = EnemyScenes.Room("Room", 6, 5);
			room.gameObject.AddComponent<GameController>();
			room.gameObject.AddComponent<LevelManager>();
			room.gameObject.AddComponent<MusicManager>();
			room.gameObject.AddComponent<MultiAudioManager>();
			GameObject spawn = new GameObject("SpawnPoint");
			spawn.tag = "SpawnPoint";
			spawn.transform.position = playerAt;
			// The spawn point faces +x, toward x = 15, where most tests here place their enemies.
			spawn.transform.rotation = Quaternion.LookRotation(Vector3.right);
			PlayerScenes.AddPlayerObjects(room, new GameObject("Main Camera", typeof(Camera)).camera);
			EnemyScenes.BakeNodeMap(room);
			// The caller's enemies are added last, after the node map has been baked from the
			// room.
			enemies(room);
		});
		Engine.Boot("Arena");
		Engine.Run(5);
		// Five frames let the session and PlayerManager spawn the player before local player 0 is
		// fetched.
		return PlayerManager.instance.GetLocalPlayer(0);
	}

	[Fact]
	public void ABotAimsAtAnEnemyAndHurtsIt()
	{
		GameObject grunt = null;
		Arena(new Vector3(0f, 0f, 12f), room => grunt = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(9f, 0f, 12f)));
		// The Z key is held for a single step and then released, so the game receives one press.
		Engine.SetKey(KeyCode.Z, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Z, false);
		ActorHealth health = grunt.GetComponent<ActorHealth>();
		Assert.True(RunUntil(() => health.health < 30f, 300));
	}

	[Fact]
	public void EnemyNoticesAPlayerChasesShootsIsHurtAndDiesForTheScore()
	{
		GameObject grunt = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room => grunt = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(15f, 0f, 12f)));
		EnemyAI ai = grunt.GetComponent<EnemyAI>();
		Engine.Run(20);
		// Twenty frames are enough for the grunt at x = 15 to pick the player at x = 0 as its
		// target and leave Idle.
		Assert.Same(player, ai.currentTarget);
		Assert.NotEqual(EnemyAI.State.Idle, ai.stateMachine.state);

		bool fired = false;
		for (int i = 0; i < 300 && !fired; i++)
		{
			Engine.Step();
			// The |= keeps fired true once any step has seen Attacking with the trigger pulled.
			// The loop ends at that step or after 300 steps.
			fired |= ai.stateMachine.state == EnemyAI.State.Attacking && grunt.GetComponent<Enemy>().weapon.isTriggerPulled;
		}
		Assert.True(fired);
		// The grunt has moved from x = 15 toward the player at x = 0 while chasing.
		Assert.True(grunt.transform.position.x < 15f);

		grunt.GetComponent<ActorHealth>().InflictDamage(new DamageInfo(grunt.collider, player, 10f, player.transform.position, grunt.transform.position, Vector3.right, false));
		Engine.Step();
		// A 10-point hit puts the grunt into Injured on the very next step.
		Assert.Equal(EnemyAI.State.Injured, ai.stateMachine.state);
		grunt.GetComponent<ActorHealth>().InflictDamage(new DamageInfo(grunt.collider, player, 100f, player.transform.position, grunt.transform.position, Vector3.right, false));
		Engine.Run(2);
		Assert.False(grunt.activeInHierarchy);
		// The kill is credited to the player in the score list, giving a count of one after the
		// 100-point hit.
		Assert.Equal(1, ScoreController.instance.GetSortedScores().Find(s => s.playerInfo == player.playerInfo).enemiesKilled);
	}

	[Fact]
	public void AnEnemyMovedByACharacterControllerWithNoRigidbodyNoticesAPlayer()
	{
		GameObject grunt = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room =>
		{
			grunt = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(15f, 0f, 12f));
			// The rigidbody is removed and a CharacterController added before the scene runs.
			// Noticing the player must therefore work without a rigidbody.
			Object.Destroy(grunt.rigidbody);
			grunt.AddComponent<CharacterController>();
		});
		Assert.True(RunUntil(() => grunt.GetComponent<EnemyAI>().currentTarget == player, 30));
	}

	[Fact]
	public void TurretOpensAimsItsLaserAtThePlayerAndFires()
	{
		GameObject turret = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room => turret = EnemyScenes.Place(EnemyScenes.turretPrefab, room, new Vector3(15f, 4f, 12f)));
		Turret t = turret.GetComponent<Turret>();
		Engine.Run(20);
		// After 20 frames the turret is opening, and its collider is already enabled. After 65
		// more frames, 85 in all, it must be Active.
		Assert.Equal(Turret.State.Opening, t.stateMachine.state);
		Assert.True(turret.collider.enabled);
		Engine.Run(65);
		Assert.Equal(Turret.State.Active, t.stateMachine.state);
		Assert.Same(player, t.currentTarget);
	}

	[Fact]
	public void NodeMapBakesTheRoomAndAnswersSightAndPaths()
	{
		Transform room = EnemyScenes.Room("Room", 6, 5);
		AINodeMap map = EnemyScenes.BakeNodeMap(room);
		Engine.Run(1);

		Assert.Same(map, AINodeMap.instance);
		// A 6 by 5 room gives 6 × 5 = 30 nodes. Column indices run 0 to 5, so GetNode(6, 0) is out
		// of range and null.
		Assert.Equal(30, map._nodes.Count);
		AINode corner = map.GetNode(0, 0), across = map.GetNode(5, 0), farSide = map.GetNode(5, 4);
		Assert.Null(map.GetNode(6, 0));
		// Points outside the room map to the nearest edge node: (-1, 0, 0.4) goes to the corner
		// and (-4, 0, 6.5) goes to node (0, 2).
		Assert.Same(corner, map.GetClosestNode(new Vector3(-1f, 0f, 0.4f)));
		Assert.Same(map.GetNode(0, 2), map.GetClosestNode(new Vector3(-4f, 0f, 6.5f)));
		Assert.True(map.CanSee(corner, map.GetNode(0, 4)));
		// The corner cannot see node (5, 0) directly, yet the two share visibility through some
		// other node. This is what the path's visible-target choice below relies on.
		Assert.False(map.CanSee(corner, across));
		Assert.True(map.HasSharedVisiblity(corner, across));
		// A grid corner has three neighbours: two along the edges and one diagonal. The path's
		// next step from the corner is the diagonal (1, 1).
		Assert.Equal(3, corner.neighbours.Length);

		AINodePath path = new AINodePath(across, false);
		AINode next = path.GetNextNode(corner);
		Assert.Same(map.GetNode(1, 1), next);
		Assert.Same(map.GetNode(3, 3), path.GetBestVisibleTargetNode(corner));
	}

	[Fact]
	public void TheFirstLevelHoldsEnemiesOnItsBakedNodeMapAndClampedProps()
	{
		Engine.Boot("Level1");
		Engine.Run(120);
		// The level's baked map has more nodes than the 30 of the 6 by 5 arena.
		Assert.True(AINodeMap.instance._nodes.Count > 30);
		Assert.NotNull(LevelManager.instance.pathToLevelEntrance);
		Assert.NotNull(Object.FindObjectOfType(typeof(EnemySpawner)));
		Assert.NotNull(Object.FindObjectOfType(typeof(Turret)));
		Assert.NotNull(Object.FindObjectOfType(typeof(CrawlerAnimation)));
		Assert.NotNull(Object.FindObjectOfType(typeof(HoverAnimation)));
		// The props are expected at exactly these positions once the level has run: the barrel at
		// y 0.01, the ceiling light at y 6.
		Assert.Equal(new Vector3(2f, 0.01f, 6f), GameObject.Find("Barrel").transform.position);
		Assert.Equal(new Vector3(0f, 6f, 10f), GameObject.Find("CeilingLight").transform.position);
	}

	[Fact]
	public void ASpawnPointWakesOnSightAndSpawnsItsEnemiesTowardThePlayer()
	{
		EnemySpawner spawner = null;
		// The spawner stands at x = 15, facing the player at x = 0, and holds two grunts.
		Player player = Arena(new Vector3(0f, 0f, 12f), room => spawner = EnemyScenes.Spawner(room, new Vector3(15f, 0f, 12f), EnemyScenes.gruntPrefab, 2).GetComponent<EnemySpawner>());
		Engine.Run(150);
		EnemyAI[] spawned = System.Array.FindAll((EnemyAI[])Object.FindObjectsOfType(typeof(EnemyAI)), e => e.GetComponent<Enemy>().spawnedFrom == spawner);
		Assert.Equal(2, spawned.Length);
		// Both grunts have come out, so nothing is left to spawn, and each one targets the player.
		Assert.Equal(0, spawner.numToSpawn);
		Assert.All(spawned, e => Assert.Same(player, e.currentTarget));
	}

	[Fact]
	public void ASpawnPointWhosePlayerIsGoneWakesForAnotherInSight()
	{
		// two players (the session kept from a first scene)
		Engine.RegisterScene("Session", () => SessionScenes.AddSession());
		Engine.Boot("Session");
		// The second local player is set on the session before Arena boots, so Arena starts with
		// two players.
		GameSession.instance.numLocalPlayers = 2;
		EnemySpawner spawner = null;
		Arena(new Vector3(0f, 0f, 12f), room => spawner = EnemyScenes.Spawner(room, new Vector3(15f, 0f, 12f), EnemyScenes.gruntPrefab, 2).GetComponent<EnemySpawner>());
		// A count of 1 means the first grunt has spawned for one of the players.
		Assert.True(RunUntil(() => spawner.numToSpawn == 1, 150));
		// the player it woke for leaves the game
		Object.Destroy(((EnemyAI)Object.FindObjectOfType(typeof(EnemyAI))).currentTarget.gameObject);
		Assert.True(RunUntil(() => spawner.numToSpawn == 0, 150));
	}

	// the states a machine enters from now on
	internal static List<T> Record<T>(FSM<T> fsm)
	{
		List<T> states = new List<T>();
		// Only the target state of each transition is added. States entered before Record is
		// called are missing, and the list keeps growing while the machine runs.
		fsm.onStateEnter += (from, to) => states.Add(to);
		return states;
	}

	[Fact]
	public void APlacedEnemyFacesDownThePathFromTheEntrance()
	{
		GameObject grunt = null;
		Arena(new Vector3(0f, 0f, 3f), room =>
		{
			grunt = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(15f, 0f, 3f));
			// The grunt is turned to face +x, away from the player at x = 0. Facing -x afterwards
			// must therefore come from the enemy's own placement logic.
			grunt.transform.rotation = Quaternion.LookRotation(Vector3.right);
		});
		Engine.Run(5);
		Assert.Equal(EnemyAI.State.Idle, grunt.GetComponent<EnemyAI>().stateMachine.state);
		// Vector3.left is -x, so an angle within one degree of 0 means the grunt now faces back
		// toward the entrance side.
		Assert.Equal(0f, Vector3.Angle(Vector3.left, grunt.transform.forward), 1);
	}

	[Fact]
	public void AHurtEnemyIsKnockedBackAndFlinchesThenGoesBackToWhatItDid()
	{
		GameObject seen = null, hidden = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room =>
		{
			seen = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(15f, 0f, 12f));
			// The grunt at z = 0 is out of the player's sight, as in the node-map test where the
			// corner cannot see across. It stays idle until it is hurt.
			hidden = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(15f, 0f, 0f));
		});
		EnemyAI ai = seen.GetComponent<EnemyAI>(), idle = hidden.GetComponent<EnemyAI>();
		var states = Record(ai.stateMachine);
		var idleStates = Record(idle.stateMachine);
		Assert.True(RunUntil(() => ai.stateMachine.state == EnemyAI.State.Aiming, 150));
		System.Action<GameObject> hurt = e => e.GetComponent<ActorHealth>().InflictDamage(new DamageInfo(e.collider, player, 5f, player.transform.position, e.transform.position, Vector3.right, false));
		hurt(seen);
		Assert.Equal(EnemyAI.State.Injured, ai.stateMachine.state);
		Engine.Run(10);
		// Only the first four entries are compared: Active, Aiming, the hit into Injured, and the
		// return to Aiming.
		Assert.Equal(new[] { EnemyAI.State.Active, EnemyAI.State.Aiming, EnemyAI.State.Injured, EnemyAI.State.Aiming }, states.GetRange(0, 4));

		// one that had not noticed anyone is pushed away from the hit (capped at its max kick-back) and turns active (and, finding no one, idle again)
		Vector3 from = hidden.transform.position, away = (from - player.transform.position);
		// The push is checked on the ground plane. With the player at its spawn point (0, 0, 12)
		// and the grunt at (15, 0, 0), away is (15, 0, -12), which normalizes to about (0.78, 0,
		// -0.62).
		away.y = 0f;
		hurt(hidden);
		Assert.Equal(away.normalized, hidden.GetComponent<EnemyMovement>().velocity);
		Engine.Run(10);
		Assert.Equal(new[] { EnemyAI.State.Injured, EnemyAI.State.Active, EnemyAI.State.Idle }, idleStates);
		// Over ten frames the grunt must move at least 0.05 along the push direction.
		Assert.True(Vector3.Dot(hidden.transform.position - from, away) > 0.05f);
	}

	[Fact]
	public void AnEnemySleepsFarFromThePlayersAndWakesWhenOneComesNear()
	{
		GameObject grunt = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room => grunt = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, new Vector3(15f, 0f, 12f)));
		EnemyAI ai = grunt.GetComponent<EnemyAI>();
		Assert.True(RunUntil(() => ai.stateMachine.state == EnemyAI.State.Active, 60));
		// at(d) puts the grunt d metres along x from the player's eye, at ground height, since the
		// eye's y is subtracted back out.
		System.Action<float> at = d => grunt.transform.position = player.eyePosition.position + new Vector3(d, -player.eyePosition.position.y, 0f);
		// awake it stays within 50 m; asleep it wakes only within 40 m
		at(45f);
		Engine.Run(15);
		Assert.Equal(EnemyAI.State.Active, ai.stateMachine.state);
		at(60f);
		Assert.True(RunUntil(() => ai.stateMachine.state == EnemyAI.State.Deactivated, 30));
		Assert.False(grunt.GetComponent<EnemyMovement>().enabled || grunt.GetComponent<EnemyAnimation>().enabled);
		Assert.True(grunt.rigidbody.IsSleeping());
		// The same 45 m distance keeps an awake grunt active but does not wake a sleeping one. The
		// next step, at 35 m, does wake it.
		at(45f);
		Engine.Run(15);
		Assert.Equal(EnemyAI.State.Deactivated, ai.stateMachine.state);
		at(35f);
		Engine.Run(8);
		Assert.Equal(EnemyAI.State.Active, ai.stateMachine.state);
		Assert.True(grunt.GetComponent<EnemyMovement>().enabled && grunt.GetComponent<EnemyAnimation>().enabled);
		Assert.False(grunt.rigidbody.IsSleeping());
	}

	[Fact]
	public void InNightmareAKilledEnemyComesBackDissolvingInAndCanBeHurtAgain()
	{
		GameObject crawler = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room => crawler = EnemyScenes.Place(EnemyScenes.crawlerPrefab, room, new Vector3(15f, 0f, 0f)));
		// Difficulty is raised after the arena boots but before the kill, so the respawn rule is
		// in force when the crawler dies.
		GameSession.instance.difficulty = GameSession.Difficulty.Nightmare;
		ActorHealth health = crawler.GetComponent<ActorHealth>();
		System.Action<float> hurt = damage => health.InflictDamage(new DamageInfo(crawler.collider, player, damage, player.transform.position, crawler.transform.position, Vector3.right, false));
		hurt(100f);
		Engine.Run(2);
		Assert.False(crawler.activeSelf);
		// The crawler is still gone 597 frames after the kill, and back by 607 frames.
		Engine.Run(595);
		Assert.False(crawler.activeSelf);
		Engine.Run(10);
		Material material = crawler.GetComponentInChildren<Renderer>().material;
		Assert.True(crawler.activeSelf);
		// It returns at its placed position, not where it died.
		Assert.Equal(new Vector3(15f, 0f, 0f), crawler.transform.position);
		Assert.Same(LevelMetadata.instance.dissolveShader, material.shader);
		float dissolve = material.GetFloat("_Dissolve");
		Engine.Run(5);
		// _Dissolve rises by at least 0.1 in five frames, and stays at or below 1.
		Assert.InRange(material.GetFloat("_Dissolve"), dissolve + 0.1f, 1f);
		Engine.Run(30);
		Assert.Same(Shader.Find("Diffuse"), material.shader);
		hurt(10f);
		// 10 damage leaves 20, so the crawler came back with 30 health, and the dissolve-in has
		// not blocked damage.
		Assert.Equal(20f, health.health);
	}

	[Fact]
	public void APlacedEnemysAnimationFollowsItsStateFromTheFirstChange()
	{
		// it stands at the world origin, which is a node like any other
		GameObject grunt = null;
		// The grunt at the origin stands on node (0, 0), the same corner node the node-map test
		// finds for points near the origin.
		Arena(new Vector3(0f, 0f, 12f), room => grunt = EnemyScenes.Place(EnemyScenes.gruntPrefab, room, Vector3.zero));
		EnemyAI ai = grunt.GetComponent<EnemyAI>();
		Assert.True(RunUntil(() => ai.stateMachine.state == EnemyAI.State.Active, 60));
		Assert.Same(AINodeMap.instance.GetNode(0, 0), grunt.GetComponent<Enemy>().GetClosestNode());
		Engine.Run(2);
		// Two frames after becoming Active, the grunt's animation has caught up and plays
		// "active".
		Assert.True(grunt.animation.IsPlaying("active"));
		Assert.True(RunUntil(() => ai.stateMachine.state == EnemyAI.State.Aiming, 60));
		Assert.True(grunt.animation.IsPlaying("aim"));
	}

	[Fact]
	public void ACrawlerAnimatesFromItsFirstChangeAndTazesAPlayerAtCloseRange()
	{
		GameObject crawler = null;
		// The crawler starts 2.5 m from the player along x, close enough for its tazer.
		Player player = Arena(new Vector3(0f, 0f, 12f), room => crawler = EnemyScenes.Place(EnemyScenes.crawlerPrefab, room, new Vector3(2.5f, 0f, 12f)));
		var states = Record(crawler.GetComponent<EnemyAI>().stateMachine);
		// hurt before it has noticed anyone, it leaves Idle for Injured, which its animation catches up on
		crawler.GetComponent<ActorHealth>().InflictDamage(new DamageInfo(crawler.collider, player, 5f, player.transform.position, crawler.transform.position, Vector3.right, false));
		Engine.Step();
		// One step after the hit, the animation already shows the state change out of Idle.
		Assert.True(crawler.animation.IsPlaying("normalmode"));
		Assert.True(RunUntil(() => crawler.transform.Find("Tazer").renderer.enabled, 30));
		// Within 30 frames of the tazer showing, the player's health has dropped below 100.
		Assert.True(RunUntil(() => player.actorHealth.health < 100f, 30));
		Assert.DoesNotContain(EnemyAI.State.Attacking, states); // the tazer hurt, not the gun
	}

	[Fact]
	public void ATurretThatLosesItsTargetSearchesThenClosesBackToIdle()
	{
		GameObject turret = null;
		Player player = Arena(new Vector3(0f, 0f, 12f), room => turret = EnemyScenes.Place(EnemyScenes.turretPrefab, room, new Vector3(15f, 4f, 12f)));
		Turret t = turret.GetComponent<Turret>();
		Assert.True(RunUntil(() => t.stateMachine.state == Turret.State.Active, 100));
		// Recording starts only after the turret is Active, so the list holds just the
		// search-and-close sequence that follows.
		var states = Record(t.stateMachine);
		Transform bearing = turret.transform.Find("Bearing");
		// behind the partition; back in sight while it searches; away again until it closes
		System.Action<Vector3> go = p => player.transform.position = p;
		go(new Vector3(1f, 0f, 1f));
		Assert.True(RunUntil(() => t.stateMachine.state == Turret.State.LostTarget, 45));
		Quaternion before = bearing.localRotation;
		Engine.Run(5);
		// While it searches, the bearing turns by more than one degree over five frames.
		Assert.True(Quaternion.Angle(before, bearing.localRotation) > 1f);
		go(new Vector3(0f, 0f, 12f));
		Assert.True(RunUntil(() => t.stateMachine.state == Turret.State.Active, 15));
		go(new Vector3(1f, 0f, 1f));
		Assert.True(RunUntil(() => t.stateMachine.state == Turret.State.Closing, 150));
		Assert.True(turret.animation.IsPlaying("open_to_closed"));
		// The collider is still on during the close. After Idle, both the collider and ActorHealth
		// are off, so a closed turret takes no hits.
		Assert.True(turret.collider.enabled);
		Assert.True(RunUntil(() => t.stateMachine.state == Turret.State.Idle, 70));
		Assert.Equal(new[] { Turret.State.LostTarget, Turret.State.Active, Turret.State.LostTarget, Turret.State.Closing, Turret.State.Idle }, states);
		Assert.False(turret.collider.enabled || turret.GetComponent<ActorHealth>().enabled);
	}
}
