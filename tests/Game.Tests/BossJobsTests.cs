/*
 * The boss level's jobs, through the example's boss scene: the server wakes when a player walks
 * in, spawns its waves, takes damage on its hit box while vulnerable, goes through its stages to
 * its death and the countdown; the door sequence; the rules of the stages and of the damage.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BossJobsTests : EngineTest
{
	static Player BossLevel()
	{
		Engine.Boot(BossScenes.BossLevel);
		Engine.Run(10);
		return PlayerManager.instance.GetLocalPlayer(0);
	}

	static void WalkInto(Player player, string trigger)
	{
		player.transform.position = GameObject.Find(trigger).transform.position - Vector3.up;
		Engine.Step();
	}

	static void Hit(Player player, string part, float damage, bool explosion = false, float height = 3f)
	{
		Collider hit = GameObject.Find(part).collider;
		Vector3 from = new Vector3(12f, height, 10f), at = new Vector3(15f, height, 4f);
		Object.FindObjectOfType<ServerBoss>().InflictDamage(new DamageInfo(hit, player, damage, from, at, at - from, explosion));
	}

	static int Count(string name)
	{
		return System.Array.FindAll(Object.FindObjectsOfType<GameObject>(), g => g.name == name).Length;
	}

	[Fact]
	public void TheServerWakesSpawnsItsWavesGoesThroughItsStagesAndDiesIntoTheCountdown()
	{
		Player player = BossLevel();
		ServerBoss boss = Object.FindObjectOfType<ServerBoss>();
		List<ServerBoss.State> states = EnemyJobsTests.Record(boss.stateMachine);
		Transform bar = player.playerHUD.transform.Find("BossHealthBar"), fill = bar.Find("Fill");
		player.health.godModeEnabled = true; // the debug menu's god mode: the turrets' shots do not end the run

		WalkInto(player, "ServerUpTrigger");
		Assert.Equal(ServerBoss.State.WakingUp, boss.stateMachine.state);
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Active, 900));
		Assert.True(bar.gameObject.activeSelf);
		Assert.True(GameObject.Find("Turret0").GetComponent<Turret>().isActivated);
		Assert.False(GameObject.Find("Turret1").GetComponent<Turret>().isActivated);
		Assert.Equal(1, Count("tankTeleportParticles(Clone)"));
		Assert.Equal(0, Count("walkerTeleportParticles(Clone)"));
		EnemySpawner teleporter = GameObject.Find("Teleporter").GetComponent<EnemySpawner>();
		Assert.True(RunUntil(() => System.Array.Exists(Object.FindObjectsOfType<Enemy>(), e => e.spawnedFrom == teleporter && e.GetComponent<TankAnimation>().enabled), 90));

		Hit(player, "Core", 30f);
		Assert.Equal(ServerBoss.State.Spawning, boss.stateMachine.state);
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Active, 900));
		Assert.True(GameObject.Find("Turret1").GetComponent<Turret>().isActivated);
		Engine.Run(60);
		Assert.Equal(0.5f, fill.localScale.x, 2);

		// the player clears the hall, then finishes the server once its spin has slowed
		foreach (Enemy e in Object.FindObjectsOfType<Enemy>())
			if (e.GetComponent<Turret>() == null)
				e.GetComponent<ActorHealth>().InflictDamage(new DamageInfo(e.collider, player, 1000f, player.transform.position, e.transform.position, Vector3.right, false));
		Engine.Run(90);
		Hit(player, "Core", 60f);
		Assert.Equal(ServerBoss.State.Dying, boss.stateMachine.state);
		Engine.Run(30);
		Assert.InRange(fill.localScale.x, 0f, 0.5f);
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Dead, 600));
		Assert.Equal(new[] { ServerBoss.State.WakingUp, ServerBoss.State.Spawning, ServerBoss.State.Active, ServerBoss.State.Spawning,
			ServerBoss.State.Active, ServerBoss.State.Dying, ServerBoss.State.Dead }, states);
		Assert.False(bar.gameObject.activeSelf);
		Assert.True(GameObject.Find("DamagedServer").activeSelf);
		Assert.Empty(Object.FindObjectsOfType<Enemy>());
		// one for each stage's end, one at the third turret and three up the tower: the death ran once
		Assert.Equal(2 + 1 + 3, Count("smallExplosion(Clone)"));
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Music_Boss_Escape_Start" && s.isPlaying);

		Engine.Run(45);
		Assert.True(LevelManager.instance.isAlarmTriggered);
		Door door = GameObject.Find("BossDoor").GetComponent<Door>();
		Assert.True(door.isLocked);
		Assert.False(door.isOpen);
	}

	[Fact]
	public void TheDoorSequenceShowsTheStandInsOpensTheDoorAndLeavesThePlayerInTheHall()
	{
		Player player = BossLevel();
		Door door = GameObject.Find("BossDoor").GetComponent<Door>();
		WalkInto(player, "DoorSequenceTrigger");
		Engine.Run(30);
		Assert.False(player.gameObject.activeSelf);
		Assert.NotNull(GameObject.Find("CinematicPlayer0"));
		Assert.Null(GameObject.Find("CinematicPlayer1"));
		Assert.NotNull(GameObject.Find("CinematicCamera01"));
		Engine.Run(30);
		Assert.True(door.isOpen);
		Engine.Run(240);
		Assert.False(door.isOpen);
		Assert.True(player.gameObject.activeSelf);
		Assert.True(player.GetComponent<PlayerMovement>().enabled);
		Assert.True(Vector3.Distance(GameObject.Find("EndOfIntro").transform.position, player.transform.position) < 0.1f);
		Assert.Null(GameObject.Find("CinematicPlayer0"));
		Assert.Null(GameObject.Find("CinematicCamera01"));
	}

	[Fact]
	public void TheServerIsHurtOnlyOnItsHitBoxWhileVulnerableAndGoesBackToSpawningWhenIdle()
	{
		Player player = BossLevel();
		ServerBoss boss = Object.FindObjectOfType<ServerBoss>();
		player.health.godModeEnabled = true;
		// hits while asleep, while spawning, on the base, and an explosion low enough for the base to take
		Hit(player, "Core", 100f);
		boss.SendMessage("StartServerUp", player.gameObject);
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Spawning, 900));
		Hit(player, "Core", 100f);
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Active, 900));
		Transform fill = player.playerHUD.transform.Find("BossHealthBar/Fill");
		Hit(player, "Base", 100f);
		Hit(player, "Core", 100f, true, 0.5f);
		Engine.Run(30);
		Assert.Equal(1f, fill.localScale.x);
		Hit(player, "Core", 15f, true);
		Engine.Run(60);
		Assert.InRange(fill.localScale.x, 0.74f, 0.76f);

		// the follow-up wave when the stage's idle time is up, the stage's damage kept
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Spawning, 15 * 30 + 5));
		Assert.True(RunUntil(() => boss.stateMachine.state == ServerBoss.State.Active, 900));
		Assert.True(fill.localScale.x > 0.7f);
		Assert.Equal(2, GameObject.Find("CrawlerSpawner").GetComponent<EnemySpawner>().numToSpawn);
	}
}
