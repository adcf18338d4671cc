/*
 * The enemies' part of the scenes: the node map baked over a level as the editor's bake tool does,
 * the enemy prefabs (with a blank model each), and the enemies that a first level holds. The server
 * boss level is built in BossScenes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EnemyScenes
{
	public static GameObject gruntPrefab, crawlerPrefab, hoverPrefab, tankPrefab, turretPrefab, walkerPrefab;

	public static void Register()
	{
		gruntPrefab = Engine.BuildAsset(() => EnemyBody("Grunt", "idle", "active", "aim", "attack"));
		crawlerPrefab = Engine.BuildAsset(() =>
		{
			GameObject crawler = EnemyBody("Crawler", "normalmode", "attackmode", "attack", "bankleft", "bankright");
			CrawlerAnimation anim = crawler.AddComponent<CrawlerAnimation>();
			GameObject tazer = new GameObject("Tazer", typeof(MeshRenderer), typeof(Weapon));
			tazer.transform.parent = crawler.transform;
			tazer.transform.localPosition = new Vector3(0f, 1f, 0.6f);
			tazer.renderer.sharedMaterial = new Material(Shader.Find("Particles/Additive"));
			// off, as CrawlerAnimation leaves it until an attack
			tazer.renderer.enabled = false;
			Scenes.Set(tazer.GetComponent<Weapon>(), "_range", 4f);
			Scenes.Set(tazer.GetComponent<Weapon>(), "_hitMask", (LayerMask)(LayerPresets.PlayerMask | LayerPresets.WorldMask));
			Scenes.Set(crawler.GetComponent<EnemyAI>(), "_meleeWeapon", tazer.GetComponent<Weapon>());
			Scenes.Set(crawler.GetComponent<EnemyAI>(), "_weights", new AIBase.BehaviourWeights { idealRange = 1f });
			Scenes.Set(anim, "_modelRoot", crawler.transform);
			Scenes.Set(anim, "_animation", crawler.animation);
			Scenes.Set(anim, "_tazerEffect", tazer.renderer);
			return crawler;
		});
		hoverPrefab = Engine.BuildAsset(() =>
		{
			GameObject hover = EnemyBody("Hover");
			Scenes.Set(hover.GetComponent<EnemyMovement>(), "_isGrounded", false);
			HoverAnimation anim = hover.AddComponent<HoverAnimation>();
			GameObject model = hover.transform.Find("Model").gameObject;
			// it rises as it moves, up to a metre
			Scenes.Set(anim, "_movementDrop", -1f);
			Scenes.Set(anim, "_maxMovementDrop", 1f);
			Scenes.Set(anim, "_modelTransform", model.transform);
			Scenes.Set(anim, "_visibilityCheck", model.renderer);
			Scenes.Set(anim, "_lowQualityVisiblityCheck", model.renderer);
			Scenes.Set(anim, "_directionalTransforms", new Transform[0]);
			return hover;
		});
		tankPrefab = Engine.BuildAsset(() =>
		{
			GameObject tank = EnemyBody("Tank");
			Transform model = tank.transform.Find("Model");
			TankAnimation anim = tank.AddComponent<TankAnimation>();
			Scenes.Set(anim, "_tankTrackRenderer", model.renderer);
			Scenes.Set(anim, "_tazerEffects", new Renderer[0]);
			Scenes.Set(anim, "_chargeParticles", model.gameObject.AddComponent<ParticleSystem>());
			Scenes.Set(anim, "_tiltJoint", model);
			Scenes.Set(anim, "_chargeShotSound", new AudioClip { name = "TankCharge", length = 1f });
			return tank;
		});
		turretPrefab = Engine.BuildAsset(Turret);
		walkerPrefab = Engine.BuildAsset(Walker);
	}

	static Animation Clips(GameObject go, params string[] clips)
	{
		Animation anim = go.AddComponent<Animation>();
		foreach (string clip in clips)
			anim.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
		return anim;
	}

	// An enemy's body: a capsule on the Monster layer moved by its rigidbody, with health, a gun that
	// shoots what it points at, and the AI that steers it over the node map.
	static GameObject EnemyBody(string name, params string[] clips)
	{
		GameObject enemy = Body(name);
		EnemyAI ai = enemy.AddComponent<EnemyAI>();
		Scenes.Set(ai, "_timings", new EnemyAI.Timings());
		Scenes.Set(ai, "_weights", new AIBase.BehaviourWeights());
		if (clips.Length > 0)
			Clips(enemy, clips);
		if (clips.Length == 4)
		{
			EnemyAnimation anim = enemy.AddComponent<EnemyAnimation>();
			Scenes.Set(anim, "_targetAnimation", enemy.animation);
			Scenes.Set(anim, "_idleAnimation", clips[0]);
			Scenes.Set(anim, "_activeAnimation", clips[1]);
			Scenes.Set(anim, "_aimAnimation", clips[2]);
			Scenes.Set(anim, "_attackAnimation", clips[3]);
		}
		return enemy;
	}

	static GameObject Body(string name)
	{
		GameObject enemy = new GameObject(name, typeof(CapsuleCollider), typeof(Rigidbody), typeof(MultiAudioSource), typeof(ActorHealth));
		enemy.layer = LayerPresets.Monster;
		enemy.GetComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
		enemy.rigidbody.useGravity = false;
		GameObject model = new GameObject("Model", typeof(MeshRenderer));
		model.transform.parent = enemy.transform;
		model.renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
		Enemy body = enemy.AddComponent<Enemy>();
		body.audioSource = enemy.GetComponent<MultiAudioSource>();
		// where the players' and bots' aim goes: the middle of the body
		body.autoTargetPosition = new GameObject("AutoTarget").transform;
		body.autoTargetPosition.parent = enemy.transform;
		body.autoTargetPosition.localPosition = new Vector3(0f, 1f, 0f);
		Scenes.Set(body, "_explosionPrefabs", new GameObject[0]);
		Scenes.Set(enemy.GetComponent<ActorHealth>(), "_startingHealth", 30);
		enemy.AddComponent<EnemyMovement>();
		GameObject gun = new GameObject("Gun", typeof(Weapon));
		gun.transform.parent = enemy.transform;
		gun.transform.localPosition = new Vector3(0f, 1.2f, 0.6f);
		Scenes.Set(gun.GetComponent<Weapon>(), "_range", 40f);
		Scenes.Set(gun.GetComponent<Weapon>(), "_hitMask", (LayerMask)(LayerPresets.PlayerMask | LayerPresets.WorldMask));
		body.weapon = gun.GetComponent<Weapon>();
		return enemy;
	}

	// A ceiling turret: a bearing joint that carries the laser sight and the gun, opened and closed by
	// its clips, with the health of an enemy.
	static GameObject Turret()
	{
		GameObject turret = new GameObject("Turret", typeof(SphereCollider), typeof(MultiAudioSource), typeof(ActorHealth));
		turret.layer = LayerPresets.Monster;
		Enemy body = turret.AddComponent<Enemy>();
		body.audioSource = turret.GetComponent<MultiAudioSource>();
		body.usePathToFacePlayer = false;
		Scenes.Set(body, "_explosionPrefabs", new GameObject[0]);
		Animation anim = Clips(turret, "closed_to_open", "open_to_closed", "attack");
		Transform bearing = new GameObject("Bearing").transform;
		bearing.parent = turret.transform;
		GameObject laser = new GameObject("Laser", typeof(LineRenderer));
		laser.transform.parent = bearing;
		GameObject gun = new GameObject("Gun", typeof(Weapon));
		gun.transform.parent = bearing;
		Scenes.Set(gun.GetComponent<Weapon>(), "_range", 40f);
		Scenes.Set(gun.GetComponent<Weapon>(), "_hitMask", (LayerMask)(LayerPresets.PlayerMask | LayerPresets.WorldMask));
		body.weapon = gun.GetComponent<Weapon>();
		Turret t = turret.AddComponent<Turret>();
		Scenes.Set(t, "_animation", anim);
		Scenes.Set(t, "_bearingJoint", bearing);
		body.autoTargetPosition = bearing;
		Scenes.Set(t, "_removeOnDeath", bearing.gameObject);
		Scenes.Set(t, "_lineOfSightSamplePosition", bearing);
		Scenes.Set(t, "_laserSight", laser.GetComponent<LineRenderer>());
		Scenes.Set(t, "_laserSightLayerMask", (LayerMask)(LayerPresets.PlayerMask | LayerPresets.WorldMask));
		return turret;
	}

	// The Walker mech: an enemy's body that its own AI drives, with a hip joint that turns the gun,
	// toe joints that its blank clips never lift (so it turns but does not step), a kicking leg, a sound
	// for each of its moves and an explosion when it is destroyed.
	static GameObject Walker()
	{
		GameObject walker = Body("Walker");
		Enemy body = walker.GetComponent<Enemy>();
		Scenes.Set(body, "_destroyObjectOnDeath", false);
		Scenes.Set(body, "_explosionPrefabs", new[] { Engine.BuildAsset(() => new GameObject("WalkerExplosion")) });
		Scenes.Set(walker.GetComponent<ActorHealth>(), "_startingHealth", 200);
		Animation anim = Clips(walker, "idle", "walk", "turning", "attack_shoot_IN", "attack_shoot_LOOP", "attack_shoot_OUT", "attack_kick", "death");
		foreach (string loop in new[] { "idle", "walk", "turning", "attack_shoot_LOOP" })
			anim.GetClip(loop).wrapMode = WrapMode.Loop;
		Transform hip = new GameObject("Hip").transform;
		hip.parent = walker.transform;
		hip.localPosition = new Vector3(0f, 2f, 0f);
		body.weapon.transform.parent = hip;
		body.weapon.transform.localPosition = new Vector3(0f, 0f, 1f);
		Transform[] toes = { new GameObject("ToeL").transform, new GameObject("ToeR").transform };
		for (int i = 0; i < toes.Length; i++)
		{
			toes[i].parent = walker.transform;
			toes[i].localPosition = new Vector3(i * 2f - 1f, 0f, 1f);
		}
		GameObject kick = new GameObject("Kick", typeof(Weapon));
		kick.transform.parent = walker.transform;
		kick.transform.localPosition = new Vector3(0f, 1f, 1f);
		Scenes.Set(kick.GetComponent<Weapon>(), "_range", 6f);
		Scenes.Set(kick.GetComponent<Weapon>(), "_damage", 20f);
		Scenes.Set(kick.GetComponent<Weapon>(), "_hitMask", (LayerMask)(LayerPresets.PlayerMask | LayerPresets.WorldMask));
		GameObject movementSound = new GameObject("MovementSound", typeof(MultiAudioSource));
		movementSound.transform.parent = walker.transform;
		Walker w = walker.AddComponent<Walker>();
		Scenes.Set(w, "_weights", new AIBase.BehaviourWeights());
		Scenes.Set(w, "_animation", anim);
		Scenes.Set(w, "_hipJoint", hip);
		Scenes.Set(w, "_toeJoints", toes);
		Scenes.Set(w, "_meleeWeapon", kick.GetComponent<Weapon>());
		Scenes.Set(w, "_movementAudioSource", movementSound.GetComponent<MultiAudioSource>());
		foreach (string sound in new[] { "_footstepSoundbank", "_movementSoundbank", "_explosionSound" })
			Scenes.Set(w, sound, new MultiSoundBank { _sounds = new[] { new AudioClip { name = "Walker" + sound, length = 1f } } });
		return walker;
	}

	public static GameObject Spawner(Transform parent, Vector3 position, GameObject prefab, int count)
	{
		GameObject spawner = new GameObject("EnemySpawner");
		spawner.transform.parent = parent;
		spawner.transform.position = position;
		Animation door = Clips(spawner, "Door open", "Door close");
		EnemySpawner s = spawner.AddComponent<EnemySpawner>();
		Scenes.Set(s, "_enemyPrefab", prefab);
		Scenes.Set(s, "_activationTransform", spawner.transform);
		Scenes.Set(s, "_spawnPosition", spawner.transform);
		Scenes.Set(s, "_doorAnimation", door);
		Scenes.Set(s, "_numToSpawn", count);
		return spawner;
	}

	public static GameObject Place(GameObject prefab, Transform parent, Vector3 position)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab, position, Quaternion.identity);
		go.name = prefab.name;
		go.transform.parent = parent;
		return go;
	}

	// A walled room of nx by nz node cells (3 m apart, the first at the world origin), with a
	// partition across the middle that leaves a gap at the far end.
	public static Transform Room(string name, int nx, int nz)
	{
		Transform root = new GameObject(name).transform;
		float w = (nx - 1) * 3f, l = (nz - 1) * 3f;
		Box(root, "Floor", new Vector3(w / 2, -0.5f, l / 2), new Vector3(w + 5, 1, l + 5));
		Box(root, "Ceiling", new Vector3(w / 2, 6.5f, l / 2), new Vector3(w + 5, 1, l + 5));
		Box(root, "WallW", new Vector3(-2f, 3, l / 2), new Vector3(1, 6, l + 5));
		Box(root, "WallE", new Vector3(w + 2f, 3, l / 2), new Vector3(1, 6, l + 5));
		Box(root, "WallS", new Vector3(w / 2, 3, -2f), new Vector3(w + 5, 6, 1));
		Box(root, "WallN", new Vector3(w / 2, 3, l + 2f), new Vector3(w + 5, 6, 1));
		Box(root, "Partition", new Vector3(w / 2, 3, (l - 6) / 2), new Vector3(0.5f, 6, l - 2));
		return root;
	}

	public static GameObject Box(Transform parent, string name, Vector3 position, Vector3 size)
	{
		GameObject box = new GameObject(name, typeof(BoxCollider));
		box.layer = LayerPresets.World;
		box.transform.parent = parent;
		box.transform.position = position;
		box.GetComponent<BoxCollider>().size = size;
		return box;
	}

	// The node map over the level's colliders, baked as the editor's tool does before the level is saved.
	public static AINodeMap BakeNodeMap(Transform levelRoot)
	{
		Bounds bounds = new Bounds(levelRoot.position, Vector3.zero);
		foreach (Collider c in levelRoot.GetComponentsInChildren<Collider>())
			bounds.Encapsulate(c.bounds);
		// a level whose common objects hold the map has it baked in place
		AINodeMap map = (AINodeMap)Object.FindObjectOfType(typeof(AINodeMap));
		GameObject go = map != null ? map.gameObject : new GameObject("AINodeMap");
		go.SetActive(map != null);
		if (map == null)
		{
			go.transform.parent = levelRoot;
			map = go.AddComponent<AINodeMap>();
		}
		Scenes.Set(map, "_width", Mathf.RoundToInt(bounds.max.x / 3f) + 1);
		Scenes.Set(map, "_length", Mathf.RoundToInt(bounds.max.z / 3f) + 1);
		map.Bake();
		go.SetActive(true);
		return map;
	}

	// The enemies of a first level, placed on its baked node map.
	public static void AddEnemies(Transform levelRoot)
	{
		AINodeMap map = BakeNodeMap(levelRoot);
		List<AINode> nodes = new List<AINode>(map._nodes);
		nodes.Sort((a, b) => a.position.sqrMagnitude.CompareTo(b.position.sqrMagnitude));
		if (nodes.Count == 0)
			return;
		System.Func<float, Vector3> at = f => nodes[Mathf.Min(nodes.Count - 1, (int)(f * nodes.Count))].position;
		Place(gruntPrefab, levelRoot, at(0.5f));
		Place(walkerPrefab, levelRoot, at(0.6f));
		levelRoot.gameObject.AddComponent<WalkerMiniBoss>();
		Spawner(levelRoot, at(0.7f), gruntPrefab, 3);
		Place(turretPrefab, levelRoot, at(0.8f) + Vector3.up * 4f);
		Place(crawlerPrefab, levelRoot, at(0.9f));
		Place(hoverPrefab, levelRoot, at(0.95f));
	}
}
