/*
 * The player's prefabs as the project holds them: the player (body, eye, controls, movement,
 * inventory of four weapons, health, sound), its weapons (a recharging blaster firing bolts that
 * leave bullet holes, a hitscan rifle with tracer and muzzle flash, a launcher whose rockets
 * explode, a charger whose orbs grow with the charge and throw lightning at the actors they pass),
 * the HUD with its camera, texts, damage indicators and on-screen controls, and health, ammo and
 * weapon pickups. A level builder adds the player's common objects with AddPlayerObjects and pickups
 * with AddPickup. The "PlayerRange" scene is a small level of its own (with the session and the
 * menus): a floor, a spawn point, a target ten metres ahead, and health, ammo and rifle pickups to
 * the player's right. The "PlayerCourse" scene is a walled room with its node map baked: a target
 * ahead of the spawn point and the end switch (its light goes out when it is pressed) behind a
 * partition.
 */
using UnityEngine;

public static class PlayerScenes
{
	public static GameObject playerPrefab, hudPrefab, blasterPrefab, riflePrefab, launcherPrefab, chargerPrefab;

	public static void Register()
	{
		blasterPrefab = Engine.BuildAsset(() => BuildWeapon("Blaster", AddHoles(BuildProjectile("Bolt", 40f, 10f, null)), 0.3f, 20, true));
		riflePrefab = Engine.BuildAsset(() => BuildWeapon("Rifle", null, 0.15f, 50, false));
		GameObject explosion = Engine.BuildAsset(BuildExplosion);
		launcherPrefab = Engine.BuildAsset(() => BuildWeapon("Launcher", AddView(BuildProjectile("Rocket", 20f, 60f, explosion)), 1f, 10, false));
		chargerPrefab = Engine.BuildAsset(() => BuildWeapon("Charger", AddLightning(BuildProjectile("Orb", 15f, 20f, null)), 0.5f, 10, false));
		Scenes.Set(chargerPrefab.GetComponent<Weapon>(), "_chargeTime", 1f);
		hudPrefab = Engine.BuildAsset(BuildHUD);
		// the HUD's controls (the first player's HUD stands at the origin) pass through everything
		for (int layer = 0; layer < 32; layer++)
			Physics.IgnoreLayerCollision(LayerPresets.UI, layer);
		playerPrefab = Engine.BuildAsset(BuildPlayer);
		Engine.RegisterScene("PlayerRange", BuildRange);
		Engine.RegisterScene("PlayerCourse", BuildCourse);
	}

	// The level's common objects, the player's among them, and a spawn point at spawnAt.
	static Transform AddLevel(Vector3 spawnAt)
	{
		SessionScenes.AddSession();
		LevelScenes.AddMenus();
		Transform level = new GameObject("Level", typeof(GameController), typeof(LevelManager), typeof(MusicManager), typeof(MultiAudioManager)).transform;
		GameObject spawnPoint = new GameObject("SpawnPoint");
		spawnPoint.tag = "SpawnPoint";
		spawnPoint.transform.parent = level;
		spawnPoint.transform.position = spawnAt;
		GameObject mainCamera = new GameObject("Main Camera", typeof(Camera));
		mainCamera.tag = "MainCamera";
		AddPlayerObjects(level, mainCamera.camera);
		return level;
	}

	static void AddTarget(Transform parent, Vector3 position)
	{
		GameObject target = new GameObject("Target", typeof(BoxCollider), typeof(Actor), typeof(ActorHealth));
		target.layer = LayerPresets.Monster;
		target.transform.parent = parent;
		target.transform.position = position;
		target.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
		target.GetComponent<Actor>().autoTargetPosition = target.transform;
	}

	static void BuildCourse()
	{
		Transform room = EnemyScenes.Room("Course", 8, 6);
		AddLevel(new Vector3(3f, 0f, 0f));
		AddTarget(room, new Vector3(3f, 1f, 9f));
		GameObject endSwitch = EnemyScenes.Box(room, "EndSwitch", new Vector3(18f, 1f, 3f), new Vector3(2f, 2f, 2f));
		endSwitch.layer = LayerPresets.Prop;
		EndSwitch switchComponent = endSwitch.AddComponent<EndSwitch>();
		Scenes.Set(switchComponent, "_audioSource", endSwitch.AddComponent<MultiAudioSource>());
		GameObject light = new GameObject("SwitchLight", typeof(MeshRenderer));
		light.transform.parent = endSwitch.transform;
		light.transform.localPosition = Vector3.zero;
		Scenes.Set(switchComponent, "_objectsToDisable", new[] { light });
		Scenes.Set(switchComponent, "_renderersToRemoveIllum", new MeshRenderer[0]);
		EnemyScenes.BakeNodeMap(room);
	}

	static void BuildRange()
	{
		Transform level = AddLevel(Vector3.zero);
		EnemyScenes.Box(level, "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f));
		AddTarget(level, new Vector3(0f, 1f, 10f));
		AddPickup(level, Pickup.RewardType.Health, 0, new Vector3(4f, 0.5f, 0f));
		AddPickup(level, Pickup.RewardType.Ammo, 0, new Vector3(8f, 0.5f, 0f));
		AddPickup(level, Pickup.RewardType.Weapon, 1, new Vector3(12f, 0.5f, 0f));
	}

	public static GameObject BuildPlayer()
	{
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.layer = LayerMask.NameToLayer("Player");
		CharacterController body = player.AddComponent<CharacterController>();
		body.center = new Vector3(0f, 0.9f, 0f);
		body.height = 1.8f;
		body.radius = 0.4f;
		Transform eye = new GameObject("Eye").transform;
		eye.parent = player.transform;
		eye.localPosition = new Vector3(0f, 1.6f, 0f);
		player.AddComponent<ActorHealth>();
		Player actor = player.AddComponent<Player>();
		Scenes.Set(actor, "_eyePosition", eye);
		actor.autoTargetPosition = eye;
		actor.audioSource = player.AddComponent<MultiAudioSource>();
		Scenes.Set(player.AddComponent<PlayerControls>(), "_targetMask", (LayerMask)(LayerPresets.MonsterMask | LayerPresets.PlayerMask));
		Scenes.Set(player.AddComponent<PlayerMovement>(), "_lookVector", eye);
		Scenes.Set(player.AddComponent<PlayerInventory>(), "_selectableWeapons", new[] { blasterPrefab.GetComponent<Weapon>(), riflePrefab.GetComponent<Weapon>(), launcherPrefab.GetComponent<Weapon>(), chargerPrefab.GetComponent<Weapon>() });
		Scenes.Set(player.AddComponent<PlayerWeapon>(), "_weaponHolder", eye);
		player.AddComponent<PlayerBot>().enabled = false;
		return player;
	}

	static GameObject BuildWeapon(string name, GameObject projectile, float rateOfFire, int maxAmmo, bool recharges)
	{
		GameObject weaponObject = new GameObject(name);
		Weapon weapon = weaponObject.AddComponent<Weapon>();
		weapon.rateOfFire = rateOfFire;
		weapon.hasRechargeableAmmo = recharges;
		weapon.rechargeAmmoRate = 0.5f;
		weapon.ammoIconPrefab = Icon(name + "AmmoIcon");
		weapon.weaponIconPrefab = Icon(name + "Icon");
		Scenes.Set(weapon, "_projectilePrefab", projectile);
		Scenes.Set(weapon, "_maxAmmo", maxAmmo);
		Scenes.Set(weapon, "_range", 100f);
		Scenes.Set(weapon, "_hitMask", (LayerMask)(LayerPresets.WorldMask | LayerPresets.MonsterMask | LayerPresets.PropMask | LayerPresets.DoorMask));
		GameObject model = new GameObject(name + "Model");
		model.transform.parent = weaponObject.transform;
		WeaponModel weaponModel = model.AddComponent<WeaponModel>();
		weaponModel.weaponMuzzle = new GameObject("Muzzle").transform;
		weaponModel.weaponMuzzle.parent = model.transform;
		weaponModel.weaponMuzzle.localPosition = new Vector3(0.2f, -0.2f, 0.5f);
		weaponModel.muzzleFlash = new GameObject("MuzzleFlash", typeof(MeshRenderer));
		weaponModel.muzzleFlash.transform.parent = weaponModel.weaponMuzzle;
		if (projectile == null)
		{
			GameObject tracer = new GameObject("Tracer", typeof(LineRenderer), typeof(Tracer));
			Scenes.Set(weapon, "_tracerPrefab", tracer);
			Scenes.Set(weapon, "_damage", 20f);
		}
		return weaponObject;
	}

	static GameObject Icon(string name)
	{
		return new GameObject(name, typeof(PackedSprite));
	}

	static GameObject BuildProjectile(string name, float speed, float damage, GameObject explosion)
	{
		GameObject shot = new GameObject(name);
		Projectile projectile = shot.AddComponent<Projectile>();
		Scenes.Set(projectile, "_speed", speed);
		Scenes.Set(projectile, "_minDamage", damage);
		Scenes.Set(projectile, "_maxDamage", damage);
		Scenes.Set(projectile, "_explosionPrefab", explosion);
		Scenes.Set(projectile, "_detonateOnProximity", explosion != null);
		Scenes.Set(projectile, "_proximityDetonationDistance", 1.5f);
		Scenes.Set(projectile, "_ricochetProbability", 0f);
		Scenes.Set(projectile, "_collisionMask", (LayerMask)(LayerPresets.WorldMask | LayerPresets.MonsterMask | LayerPresets.PropMask | LayerPresets.DoorMask | LayerPresets.PlayerMask));
		return shot;
	}

	// The bolt's bullet hole on the walls it hits, and its sparks, which go once played out.
	static GameObject AddHoles(GameObject bolt)
	{
		GameObject hole = new GameObject("BulletHole", typeof(MeshRenderer), typeof(Sprite), typeof(DecalGlowFadeEffect));
		hole.GetComponent<Sprite>().SetSize(0.2f, 0.2f);
		Scenes.Set(bolt.GetComponent<Projectile>(), "_decalPrefabs", new[] { hole });
		Scenes.Set(bolt.GetComponent<Projectile>(), "_hitEffectPrefab", Effect(new GameObject("BoltHit"), 0.5f));
		return bolt;
	}

	// A particle effect that plays once and then goes.
	public static GameObject Effect(GameObject go, float duration)
	{
		ParticleSystem effect = go.AddComponent<ParticleSystem>();
		effect.loop = false;
		effect.duration = duration;
		go.AddComponent<AutoDestroyParticles>();
		return go;
	}

	// The rocket carries a view, as the game's networked projectiles do.
	static GameObject AddView(GameObject rocket)
	{
		rocket.AddComponent<MultiplayerView>().observed = rocket.GetComponent<Projectile>();
		return rocket;
	}

	// Lightning that arcs from the orb to the actors it passes: strobe lines drawn from a line prefab.
	static GameObject AddLightning(GameObject orb)
	{
		GameObject strobe = Engine.BuildAsset(() => new GameObject("Strobe", typeof(LineRenderer)));
		strobe.renderer.sharedMaterial = new Material(Shader.Find("Particles/Additive"));
		GameObject arcs = new GameObject("Lightning");
		arcs.transform.parent = orb.transform;
		Lightning lightning = arcs.AddComponent<Lightning>();
		Scenes.Set(lightning, "owner", orb.GetComponent<Projectile>());
		Scenes.Set(lightning, "_strobePrefab", strobe);
		Scenes.Set(lightning, "_layerMask", (LayerMask)LayerPresets.WorldMask);
		Scenes.Set(lightning, "_targetLayerMask", (LayerMask)(LayerPresets.MonsterMask | LayerPresets.PlayerMask));
		Scenes.Set(lightning, "_blockingMask", (LayerMask)LayerPresets.WorldMask);
		return orb;
	}

	static GameObject BuildExplosion()
	{
		GameObject explosion = new GameObject("Explosion");
		Explosion blast = explosion.AddComponent<Explosion>();
		Scenes.Set(blast, "_effects", new[] { Effect(explosion, 1f).particleSystem });
		Scenes.Set(blast, "_splashRadius", 5f);
		return explosion;
	}

	static GameObject BuildHUD()
	{
		GameObject hud = new GameObject("HUD", typeof(Camera));
		HUD display = hud.AddComponent<HUD>();
		Text(hud, "HealthLabel", "HEALTH", new Vector3(-4f, -3f, 5f));
		Text(hud, "AmmoLabel", "AMMO", new Vector3(3f, -3f, 5f));
		Scenes.Set(display, "_healthText", Text(hud, "Health", "", new Vector3(-3f, -3f, 5f)));
		Scenes.Set(display, "_ammoText", Text(hud, "Ammo", "", new Vector3(4f, -3f, 5f)));
		Scenes.Set(display, "_messageText", Text(hud, "Message", "", new Vector3(0f, 1f, 5f)));
		Scenes.Set(display, "_instructionText", Text(hud, "Instruction", "", new Vector3(0f, 2f, 5f)));
		GameObject bossBar = new GameObject("BossHealthBar");
		bossBar.transform.parent = hud.transform;
		GameObject fill = new GameObject("Fill", typeof(PackedSprite));
		fill.transform.parent = bossBar.transform;
		Scenes.Set(display, "_bossHealthBar", bossBar);
		Scenes.Set(display, "_bossHealthFill", fill.transform);
		Scenes.Set(display, "_healthIcon", Icon("HealthIcon").GetComponent<SpriteBase>());
		GameObject indicators = new GameObject("DamageIndicator");
		indicators.transform.parent = hud.transform;
		DamageIndicator indicator = indicators.AddComponent<DamageIndicator>();
		foreach (string side in new[] { "_topIndicator", "_bottomIndicator", "_leftIndicator", "_rightIndicator" })
		{
			GameObject sprite = new GameObject(side, typeof(MeshRenderer), typeof(PackedSprite));
			sprite.transform.parent = indicators.transform;
			Scenes.Set(indicator, side, sprite.GetComponent<PackedSprite>());
		}
		Scenes.Set(display, "_damageIndicator", indicator);
		Scenes.Set(display, "_dialogSystem", Dialog(hud));
		GameObject touch = new GameObject("TouchControls");
		touch.transform.parent = hud.transform;
		TouchScreenInput touchInput = touch.AddComponent<TouchScreenInput>();
		Scenes.Set(touchInput, "_playerHUD", display);
		// the stick on the left of the view, the look area on the right, behind the buttons
		Scenes.Set(touchInput, "_moveStick", Button(touch, "Move", new Vector3(-4f, 0f, 8f), 8f));
		Scenes.Set(touchInput, "_lookArea", Button(touch, "Look", new Vector3(4f, 0f, 8f), 8f));
		Scenes.Set(touchInput, "_fireButton", Button(touch, "Fire", new Vector3(3.5f, -1.5f, 5f), 1.5f));
		Scenes.Set(touchInput, "_reviveButton", Button(touch, "Revive", new Vector3(3.5f, 0.5f, 5f), 1.5f));
		Scenes.Set(display, "_touchScreenInput", touchInput);
		WeaponSwitcher switcher = touch.AddComponent<WeaponSwitcher>();
		Scenes.Set(switcher, "_playerHUD", display);
		Scenes.Set(switcher, "_leftButton", Button(touch, "<", new Vector3(-5f, -2f, 5f)));
		Scenes.Set(switcher, "_rightButton", Button(touch, ">", new Vector3(5f, -2f, 5f)));
		GameObject arrow = new GameObject("NavigationArrow", typeof(MeshRenderer));
		arrow.transform.parent = hud.transform;
		arrow.transform.localPosition = new Vector3(0f, 3f, 5f);
		Scenes.Set(arrow.AddComponent<NavigationArrow>(), "_hud", display);
		Scenes.Set(arrow.GetComponent<NavigationArrow>(), "_arrowRenderer", arrow.renderer);
		return hud;
	}

	// The radio dialog: its panel, a typed line in a scrolling list, the speakers' faces and the
	// noise of the radio.
	public static NSDialogSystem Dialog(GameObject hud)
	{
		GameObject panel = new GameObject("Dialog", typeof(UIPanel), typeof(NSDialogSystem), typeof(AudioSource));
		panel.transform.parent = hud.transform;
		NSDialogSystem dialog = panel.GetComponent<NSDialogSystem>();
		Scenes.Set(dialog, "_panel", panel.GetComponent<UIPanel>());
		GameObject list = new GameObject("Lines", typeof(UIScrollList));
		list.transform.parent = panel.transform;
		Scenes.Set(dialog, "_scrollList", list.GetComponent<UIScrollList>());
		GameObject line = new GameObject("Line", typeof(SpriteText), typeof(TypingText));
		line.transform.parent = list.transform;
		Scenes.Set(dialog, "_text", line.GetComponent<TypingText>());
		Scenes.Set(dialog, "_noiseSound", panel.GetComponent<AudioSource>());
		UIPanel[] faces = new UIPanel[3];
		for (int i = 0; i < faces.Length; i++)
		{
			faces[i] = new GameObject("Face " + (NSDialogSystem.Character)i, typeof(UIPanel), typeof(PackedSprite)).GetComponent<UIPanel>();
			faces[i].transform.parent = panel.transform;
		}
		Scenes.Set(dialog, "_characterFaces", faces);
		return dialog;
	}

	// A square button that the pointer reaches (UI layer) with its label.
	static UIButton Button(GameObject parent, string label, Vector3 position, float size = 1f)
	{
		UIButton button = Text(parent, label, label, position).gameObject.AddComponent<UIButton>();
		button.SetSize(size, size);
		button.gameObject.layer = LayerPresets.UI;
		button.gameObject.AddComponent<BoxCollider>().size = new Vector3(size, size, 0.1f);
		return button;
	}

	static SpriteText Text(GameObject hud, string name, string text, Vector3 position)
	{
		GameObject label = new GameObject(name, typeof(SpriteText));
		label.transform.parent = hud.transform;
		label.transform.localPosition = position;
		label.GetComponent<SpriteText>().Text = text;
		return label.GetComponent<SpriteText>();
	}

	// The player's part of a level's common objects: the roster, the scores, the bullet holes and the
	// cameras with their HUDs (mainCamera is the level's camera before the players are in).
	public static void AddPlayerObjects(Transform levelRoot, Camera mainCamera)
	{
		GameObject players = new GameObject("Players", typeof(ScoreController));
		players.transform.parent = levelRoot;
		Scenes.Set(players.AddComponent<PlayerManager>(), "_playerPrefab", playerPrefab);
		CameraController cameras = players.AddComponent<CameraController>();
		if (mainCamera.GetComponent<CameraFOV>() == null)
			mainCamera.gameObject.AddComponent<CameraFOV>();
		Scenes.Set(cameras, "_mainCamera", mainCamera);
		Scenes.Set(cameras, "_startingCameraTransform", mainCamera.transform);
		Scenes.Set(cameras, "_HUDprefab", hudPrefab.GetComponent<HUD>());
		DecalManager decals = new GameObject("Decals").AddComponent<DecalManager>();
		decals.transform.parent = levelRoot;
		Scenes.Set(decals, "_decalSurfaceMask", (LayerMask)LayerPresets.WorldMask);
	}

	// A pickup that gives health, ammo for a weapon, or the weapon (0 blaster, 1 rifle, 2 launcher, 3 charger).
	public static GameObject AddPickup(Transform levelRoot, Pickup.RewardType type, int weaponSlot, Vector3 position)
	{
		GameObject pickupObject = new GameObject(type + "Pickup");
		pickupObject.transform.parent = levelRoot;
		pickupObject.transform.position = position;
		SphereCollider trigger = pickupObject.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 1f;
		Pickup pickup = pickupObject.AddComponent<Pickup>();
		GameObject model = new GameObject("Model", typeof(MeshRenderer));
		model.transform.parent = pickupObject.transform;
		Scenes.Set(pickup, "_model", model);
		Scenes.Set(pickup, "_rewardType", type);
		Scenes.Set(pickup, "_rewardedWeapon", new[] { blasterPrefab, riflePrefab, launcherPrefab, chargerPrefab }[weaponSlot].GetComponent<Weapon>());
		return pickupObject;
	}
}
