/*
 * The server boss level: a level's common objects, a walled room (its node map baked) whose
 * partition leaves a gap at the far end for the locked door into the boss hall, and in the hall the
 * server (a base, the core's hit box, the shell that spins round it, face, forcefield, lights and
 * damaged body), three ceiling turrets, a crawler spawner, a flyer spawner and a teleporter that
 * the server wakes (each with a locator beside it), BossLevelScript with its cinematic cameras and
 * stand-in players, a trigger before the door that plays the door sequence and one in the hall
 * that starts the server up.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BossScenes
{
	public const string BossLevel = "BossLevel";

	public static void Register()
	{
		Engine.RegisterScene(BossLevel, BuildBossLevel);
	}

	static GameObject Child(Transform parent, string name, Vector3 position, params System.Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.parent = parent;
		go.transform.position = position;
		return go;
	}

	static ServerBoss.StageDetails.EnemySpawn Wave(ServerBoss.EnemyType type, int index, int count)
	{
		return new ServerBoss.StageDetails.EnemySpawn { type = type, spawnerIndex = index, numToSpawn = count };
	}

	static GameObject Spawner(Transform room, string name, Vector3 position, GameObject prefab)
	{
		GameObject spawner = EnemyScenes.Spawner(room, position, prefab, 1);
		spawner.name = name;
		Scenes.Set(spawner.GetComponent<EnemySpawner>(), "_isLocked", true);
		return spawner;
	}

	static void BuildBossLevel()
	{
		SessionScenes.AddSession();
		LevelScenes.AddMenus();

		// the common objects, as a level holds them
		LevelScenes.AddCommon();

		// the room: the spawn point in the west half, the locked door in the gap into the hall
		Transform room = EnemyScenes.Room("BossRoom", 7, 6);
		Child(room, "SpawnPoint", new Vector3(3f, 0f, 3f)).tag = "SpawnPoint";
		Door door = LevelScenes.AddDoor(room, "BossDoor", new Vector3(9f, 1f, 14f), true);

		// the server
		Transform server = Child(room, "ServerBoss", new Vector3(15f, 0f, 4f)).transform;
		EnemyScenes.Box(server, "Base", new Vector3(15f, 0.5f, 4f), new Vector3(3f, 1f, 3f));
		GameObject core = EnemyScenes.Box(server, "Core", new Vector3(15f, 3f, 4f), new Vector3(1.5f, 4f, 1.5f));
		core.layer = LayerPresets.Monster;
		GameObject shell = Child(server, "Shell", new Vector3(15f, 3f, 4f), typeof(MeshRenderer));
		shell.renderer.sharedMaterial = new Material(Shader.Find("Self-Illumin/Diffuse"));
		shell.renderer.sharedMaterial.SetTexture("_Illum", new Texture2D(1, 1));
		GameObject face = Child(server, "Face", new Vector3(15f, 4f, 4f), typeof(Animation));
		foreach (string clip in new[] { "Server face collapse", "Server face expand" })
			face.animation.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
		ServerBoss boss = server.gameObject.AddComponent<ServerBoss>();
		Scenes.Set(boss, "_shellPiece", shell.transform);
		Scenes.Set(boss, "_hitBox", core.collider);
		Scenes.Set(boss, "_faceRoot", face.transform);
		Scenes.Set(boss, "_faceAnimation", face.animation);
		Scenes.Set(boss, "_illuminatedRenderers", new[] { shell.GetComponent<MeshRenderer>() });
		Scenes.Set(boss, "_forceField", Child(server, "Forcefield", server.position, typeof(MeshRenderer)));
		Scenes.Set(boss, "_damagedStateMesh", Child(server, "DamagedServer", server.position, typeof(MeshRenderer)));
		foreach (string sound in new[] { "_electricalSound", "_forcefieldSound", "_rotateSound" })
			Scenes.Set(boss, sound, Child(server, sound.Substring(1), server.position, typeof(MultiAudioSource)).GetComponent<MultiAudioSource>());
		Scenes.Set(boss, "_faceSound", LevelScenes.Bank(LevelScenes.Clip("ServerFace", 1f)));
		Scenes.Set(boss, "_explosionSound", LevelScenes.Bank(LevelScenes.Clip("ServerExplosion", 2f)));
		Scenes.Set(boss, "_teleportSound", LevelScenes.Clip("Teleport", 1f));
		foreach (string effect in new[] { "_smallExplosionPrefab", "_smallGibPrefab", "_bigExplosionPrefab", "_bigGibPrefab", "_robotBloodPrefab",
			"_explosionDistortionPrefab", "_sucessfulHitElectricityPrefab", "_walkerTeleportParticles", "_tankTeleportParticles" })
			Scenes.Set(boss, effect, Engine.BuildAsset(() => new GameObject(effect.Substring(1).Replace("Prefab", ""), typeof(ParticleSystem))));
		Scenes.Set(boss, "_tankPrefab", EnemyScenes.tankPrefab);
		Scenes.Set(boss, "_walkerPrefab", EnemyScenes.walkerPrefab);
		Scenes.Set(boss, "_stageDetails", new[] {
			new ServerBoss.StageDetails { health = 30f, idleRotationTime = 15f,
				initialWave = new[] { Wave(ServerBoss.EnemyType.Turret, 0, 1), Wave(ServerBoss.EnemyType.Tank, 0, 1) },
				followUpWave = new[] { Wave(ServerBoss.EnemyType.Crawler, 0, 2) } },
			new ServerBoss.StageDetails { health = 60f, idleRotationTime = 15f,
				initialWave = new[] { Wave(ServerBoss.EnemyType.Turret, 1, 1), Wave(ServerBoss.EnemyType.Flyer, 0, 1) },
				followUpWave = new[] { Wave(ServerBoss.EnemyType.Walker, 0, 1), Wave(ServerBoss.EnemyType.Turret, 2, 1) } } });

		// the turrets, spawners and teleporter that the server wakes, a locator beside each
		Vector3[] turretsAt = { new Vector3(11f, 4f, 8f), new Vector3(19f, 4f, 8f), new Vector3(15f, 4f, -1f) };
		Transform[] turretLocators = new Transform[turretsAt.Length];
		for (int i = 0; i < turretsAt.Length; i++)
		{
			GameObject turret = EnemyScenes.Place(EnemyScenes.turretPrefab, room, turretsAt[i]);
			turret.name = "Turret" + i;
			Scenes.Set(turret.GetComponent<Turret>(), "_isActivated", false);
			turretLocators[i] = Child(room, "TurretLocator" + i, turretsAt[i] + Vector3.down).transform;
		}
		Scenes.Set(boss, "_turretLocators", turretLocators);
		Scenes.Set(boss, "_wallSpawnerLocators", new[] { Child(room, "WallSpawnerLocator", Spawner(room, "CrawlerSpawner", new Vector3(19f, 0f, 0f), EnemyScenes.crawlerPrefab).transform.position + Vector3.up).transform });
		Scenes.Set(boss, "_flyerSpawnerLocators", new[] { Child(room, "FlyerSpawnerLocator", Spawner(room, "FlyerSpawner", new Vector3(11f, 0f, 0f), EnemyScenes.hoverPrefab).transform.position + Vector3.up).transform });
		Scenes.Set(boss, "_teleporterLocators", new[] { Child(room, "TeleporterLocator", Spawner(room, "Teleporter", new Vector3(18f, 0f, 15f), EnemyScenes.gruntPrefab).transform.position + Vector3.up).transform });

		// the level's script: cinematic cameras, stand-ins for the players at the door, the place in
		// the hall where the door sequence leaves the players
		GameObject script = Child(room, "BossLevelScript", Vector3.zero);
		BossLevelScript level = script.AddComponent<BossLevelScript>();
		Scenes.Set(level, "_doorPosition", door.transform);
		Scenes.Set(level, "_cinematicCamera01", Child(script.transform, "CinematicCamera01", new Vector3(5f, 3f, 14f), typeof(Camera), typeof(Animation)).camera);
		Scenes.Set(level, "_cinematicCamera02", Child(script.transform, "CinematicCamera02", new Vector3(5f, 3f, 13f), typeof(Camera), typeof(Animation)).camera);
		CinematicPlayer[] actors = new CinematicPlayer[2];
		for (int i = 0; i < actors.Length; i++)
		{
			GameObject actor = Child(script.transform, "CinematicPlayer" + i, door.transform.position, typeof(Animation), typeof(MeshRenderer));
			actor.renderer.sharedMaterial = new Material(Shader.Find("Player"));
			GameObject[] weapons = new GameObject[4];
			for (int w = 0; w < weapons.Length; w++)
				weapons[w] = Child(actor.transform, "Weapon" + w, actor.transform.position);
			actors[i] = actor.AddComponent<CinematicPlayer>();
			Scenes.Set(actors[i], "_playerAnim", actor.animation);
			Scenes.Set(actors[i], "_characterMesh", actor.renderer);
			Scenes.Set(actors[i], "_weapons", weapons);
			Scenes.Set(actors[i], "_playerIndex", i);
		}
		Scenes.Set(level, "_playerActor", actors);
		GameObject endOfIntro = Child(script.transform, "EndOfIntro", new Vector3(12f, 0f, 14f));
		endOfIntro.transform.rotation = Quaternion.LookRotation(Vector3.back);
		Scenes.Set(level, "_endOfIntroTransform", endOfIntro.transform);

		// the triggers that the players walk into
		foreach (var trigger in new[] { ("DoorSequenceTrigger", new Vector3(4f, 1f, 13f), script, "StartDoorSeqeunce"), ("ServerUpTrigger", new Vector3(15f, 1f, 10f), server.gameObject, "StartServerUp") })
		{
			SendMessageOnTrigger forward = LevelScenes.Box(trigger.Item1, room, trigger.Item2, new Vector3(9f, 4f, 2f), true, "Default").AddComponent<SendMessageOnTrigger>();
			forward.targetObject = trigger.Item3;
			forward.message = trigger.Item4;
		}
		EnemyScenes.BakeNodeMap(room);
	}
}
