/*
 * Jobs of the Walker mech (the mini-boss), through its prefab as the example builds it, placed in a
 * walled room with the level's objects and a player.
 */
using UnityEngine;
using Xunit;

public class WalkerJobsTests : EngineTest
{
	// The enemies' arena with a level's sounds (the mini-boss music among them), a Walker at (15, 0, 12) and the level's WalkerMiniBoss.
	static Walker Arena(Vector3 playerAt)
	{
		GameObject walker = null;
		EnemyJobsTests.Arena(playerAt, room =>
		{
			room.gameObject.AddComponent<SoundManager>();
			Scenes.Set(room.gameObject.AddComponent<SoundController>(), "_libraries", new System.Collections.Generic.List<SoundLibrary> { LevelScenes.AddSounds(room.gameObject) });
			walker = EnemyScenes.Place(EnemyScenes.walkerPrefab, room, new Vector3(15f, 0f, 12f));
			new GameObject("MiniBoss", typeof(WalkerMiniBoss)).transform.parent = room;
		});
		return walker.GetComponent<Walker>();
	}

	static void Kill(Walker w, Player player)
	{
		w.GetComponent<ActorHealth>().InflictDamage(new DamageInfo(w.collider, player, 500f, player.transform.position, w.transform.position, Vector3.right, false));
	}

	[Fact]
	public void TheWalkerWakesToItsMusicTurnsShootsKicksAndExplodesRaisingTheAlarm()
	{
		Walker w = Arena(new Vector3(0f, 0f, 12f));
		Player player = PlayerManager.instance.GetLocalPlayer(0);
		player.health.godModeEnabled = true;
		Vector3 start = w.transform.position;
		Assert.Equal(Walker.State.Idle, w.stateMachine.state);

		Assert.True(RunUntil(() => w.stateMachine.state != Walker.State.Idle, 30));
		Assert.Same(player, w.currentTarget);
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Music_MiniBoss_Start" && s.isPlaying);

		Assert.True(RunUntil(() => w.stateMachine.state == Walker.State.Attacking, 300));
		Assert.True(Vector3.Angle(w.transform.forward, Vector3.left) < 10f);
		Assert.True(RunUntil(() => w.GetComponent<Enemy>().weapon.isTriggerPulled, 30));
		// the blank clips never lift a toe, so the body turned on the spot
		Assert.True(Vector3.Distance(start, w.transform.position) < 0.5f);

		player.transform.position = new Vector3(11f, 0f, 12f);
		Weapon kick = w.transform.Find("Kick").GetComponent<Weapon>();
		Assert.True(RunUntil(() => kick.isTriggerPulled, 30));
		Assert.Equal(Walker.State.Melee, w.stateMachine.state);

		Kill(w, player);
		Assert.Equal(Walker.State.Dead, w.stateMachine.state);
		Assert.True(LevelManager.instance.isAlarmTriggered);
		Assert.False(w.GetComponent<Enemy>().weapon.isTriggerPulled);
		Engine.Run(10);
		Assert.True(w.gameObject.activeInHierarchy);
		Engine.Run(40);
		Assert.False(w.gameObject.activeInHierarchy);
		Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<GameObject>(), g => g.name.StartsWith("WalkerExplosion")).Length);
	}

	[Fact]
	public void AWalkerKilledWhileItCoolsDownStaysDeadAndIsDestroyed()
	{
		Walker w = Arena(new Vector3(0f, 0f, 12f));
		Player player = PlayerManager.instance.GetLocalPlayer(0);
		player.health.godModeEnabled = true;
		Assert.True(RunUntil(() => w.stateMachine.state == Walker.State.Attacking, 300));

		// out of sight behind the partition: the attack ends in the cooldown clip
		player.transform.position = Vector3.zero;
		Assert.True(RunUntil(() => w.stateMachine.state == Walker.State.Cooldown, 60));
		Engine.Run(3);
		Kill(w, player);
		Engine.Run(90);
		Assert.Equal(Walker.State.Dead, w.stateMachine.state);
		Assert.False(w.gameObject.activeInHierarchy);
	}
}
