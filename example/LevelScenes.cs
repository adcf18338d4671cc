/*
 * The level scenes: the Transition scene between levels, the campaign levels (a small complete
 * level: common objects, spawn points, entrance elevator and door, doors, an end switch with sirens
 * and locked doors, the exit, a breakable prop, trigger forwarders, the tutorial, music, effects
 * and scene helpers) and a cutscene of two shots (the first the intro that IntroLogoSetup picks)
 * with a radio dialog and a skip button, that ends in the title screen. Each holds a copy of the
 * menus, which gives way to the one already loaded.
 */
using UnityEngine;

public static class LevelScenes
{
	public const string Cutscene = "Cutscene";
	static readonly string[] shots = { "Intro", "Shot2" };
	// the elevator shaft's surface, which scrolls while the elevator moves
	static Material elevatorShaft;

	public static void Register()
	{
		elevatorShaft = new Material(Shader.Find("Diffuse")) { name = "ElevatorShaft" };
		Engine.RegisterScene("Transition", () => new GameObject("TransitionCamera", typeof(Camera)));
		Engine.RegisterScene("Level1", () => BuildLevel(true));
		foreach (string level in new[] { "Level2", "Level3" })
			Engine.RegisterScene(level, () => BuildLevel(false));
		Engine.RegisterScene(Cutscene, BuildCutscene);
		foreach (string shot in new[] { "Game Intro", "Game Intro_NO_CM", "Shot2" })
			Engine.RegisterAsset("Cutscenes/" + shot, Engine.BuildAsset(() => new GameObject(shot, typeof(Cutscene))).GetComponent<Cutscene>());
	}

	public static AudioClip Clip(string name, float length)
	{
		return new AudioClip { name = name, length = length };
	}

	public static MultiSoundBank Bank(params AudioClip[] clips)
	{
		return new MultiSoundBank { _sounds = clips };
	}

	// The music and loops the game fires by name.
	public static SoundLibrary AddSounds(GameObject go)
	{
		SoundLibrary library = go.AddComponent<SoundLibrary>();
		library.events = new[] {
			new SoundLibrary.SoundEvent { name = "Music_Game_Start", sounds = Bank(Clip("GameMusic", 60f)), loop = true, isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_Game_FadeOnAlarm", action = SoundLibrary.Action.Fade, sounds = Bank(Clip("AlarmMusic", 60f)), isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_Game_FadeIntoMenu", action = SoundLibrary.Action.Fade, volume = 0.3f },
			new SoundLibrary.SoundEvent { name = "Music_Game_FadeOutOfMenu", action = SoundLibrary.Action.Fade },
			new SoundLibrary.SoundEvent { name = "Music_Game_FadeOutOfMenu_Alarm", action = SoundLibrary.Action.Fade },
			new SoundLibrary.SoundEvent { name = "Music_MiniBoss_Start", sounds = Bank(Clip("MiniBossMusic", 60f)), loop = true, isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_Boss_Start", sounds = Bank(Clip("BossMusic", 60f)), loop = true, isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_Boss_Escape_Start", sounds = Bank(Clip("EscapeMusic", 60f)), loop = true, isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_Level_End_Start", sounds = Bank(Clip("LevelEndMusic", 10f)), isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_MainMenu_Start", sounds = Bank(Clip("MenuMusic", 60f)), loop = true, isMusic = true },
			new SoundLibrary.SoundEvent { name = "Music_MainMenu_Stop", action = SoundLibrary.Action.Stop },
			new SoundLibrary.SoundEvent { name = "Music_Stop", action = SoundLibrary.Action.Stop },
			new SoundLibrary.SoundEvent { name = "Music_Stop_Slow", action = SoundLibrary.Action.Stop },
			new SoundLibrary.SoundEvent { name = "Music_Stop_Fast", action = SoundLibrary.Action.Stop },
		};
		return library;
	}

	// The menus with the game starter and the sound and music objects, as the title scene holds them,
	// and the networking systems that their lobby needs.
	public static void AddMenus()
	{
		MultiplayerScenes.AddMultiplayer();
		GameObject factory = new GameObject("MenuManagerFactory");
		GameObject session = MenuScenes.Child(factory, "Session", 0f);
		session.AddComponent<SoundManager>();
		session.AddComponent<MusicManager>();
		Scenes.Set(session.AddComponent<SoundController>(), "_libraries", new System.Collections.Generic.List<SoundLibrary> { AddSounds(session) });
		MenuScenes.Child(factory, "UIManager", 0f).AddComponent<UIManager>();
		Scenes.Set(factory.AddComponent<MenuManagerFactory>(), "_menuManagerPrefab", Engine.BuildAsset(MenuScenes.BuildMenuManager).GetComponent<MenuManager>());
	}

	public static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, bool trigger, string layer)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = position;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	public static Door AddDoor(Transform parent, string name, Vector3 position, bool locked)
	{
		GameObject go = Box(name, parent, position, new Vector3(4f, 4f, 4f), true, "Door");
		go.AddComponent<MultiAudioSource>();
		go.AddComponent<Animation>();
		Door door = go.AddComponent<Door>();
		door.isLocked = locked;
		Scenes.Set(door, "_openSound", Bank(Clip("DoorOpen", 0.5f)));
		Scenes.Set(door, "_closeSound", Bank(Clip("DoorClose", 0.5f)));
		Scenes.Set(door, "_errorSound", Bank(Clip("DoorLocked", 0.3f)));
		return door;
	}

	// The common objects, carried from one level to the next, with the level's sounds.
	public static void AddCommon()
	{
		GameObject common = new GameObject("LevelCommon");
		common.tag = "LevelCommon";
		Scenes.Set(common.AddComponent<EnforceUnique>(), "_dontDestroyOnLoad", true);
		Scenes.Set(common.GetComponent<EnforceUnique>(), "_prefabsToLoad", new GameObject[0]);
		common.AddComponent<GameController>();
		Scenes.Set(common.AddComponent<LevelManager>(), "_spawnPoints", new System.Collections.Generic.List<GameObject>());
		Scenes.Set(common.GetComponent<LevelManager>(), "_elevatorShaftMaterial", elevatorShaft);
		common.AddComponent<MusicManager>();
		Scenes.Set(common.AddComponent<SoundController>(), "_libraries", new System.Collections.Generic.List<SoundLibrary> { AddSounds(common) });
		common.AddComponent<SoundManager>();
		common.AddComponent<MultiAudioManager>();
		Scenes.Set(common.AddComponent<AINodeMap>(), "_nodes", new System.Collections.Generic.List<AINode>());
		Camera camera = new GameObject("LevelCamera", typeof(Camera)).GetComponent<Camera>();
		camera.transform.parent = common.transform;
		ScreenMelt melt = camera.gameObject.AddComponent<ScreenMelt>();
		Scenes.Set(melt, "_screenMeltMaterial", new Material(Shader.Find("ScreenMelt")));
		melt.enabled = false;
		PlayerScenes.AddPlayerObjects(common.transform, camera);
	}

	// The campaign level; the first holds the tutorial, the others open with the level's intro line.
	static void BuildLevel(bool withTutorial)
	{
		SessionScenes.AddSession();
		AddMenus();
		Transform root = new GameObject("Level").transform;

		AddCommon();

		// the floor, the entrance elevator with its door and the spawn point inside; the door's leaf holds
		// the players in until the entrance sequence opens it (the leaf goes as the door's display does),
		// and its trigger lies beyond the leaf, so that the players waiting inside do not open it
		Box("Floor", root, new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f), false, "World");
		GameObject spawn = new GameObject("SpawnPoint");
		spawn.tag = "SpawnPoint";
		spawn.transform.parent = root;
		Door entrance = AddDoor(root, "EntranceDoor", new Vector3(0f, 1f, 6.5f), false);
		entrance.gameObject.tag = "Entrance";
		Scenes.Set(entrance, "_displayObject", Box("EntranceLeaf", entrance.transform, new Vector3(0.75f, 3f, 4f), new Vector3(8f, 6f, 0.5f), false, "Door"));

		// a corridor door, the end switch and its locked doors and sirens, the exit
		AddDoor(root, "Door", new Vector3(0f, 1f, 20f), false);
		AddDoor(root, "LockedDoor", new Vector3(0f, 1f, 40f), true);
		GameObject endSwitch = Box("EndSwitch", root, new Vector3(10f, 1f, 30f), new Vector3(2f, 2f, 2f), true, "Prop");
		Scenes.Set(endSwitch.AddComponent<EndSwitch>(), "_audioSource", endSwitch.AddComponent<MultiAudioSource>());
		Scenes.Set(endSwitch.GetComponent<EndSwitch>(), "_objectsToDisable", new GameObject[0]);
		Scenes.Set(endSwitch.GetComponent<EndSwitch>(), "_renderersToRemoveIllum", new MeshRenderer[0]);
		Scenes.Set(endSwitch.GetComponent<EndSwitch>(), "_explosionEffect", endSwitch.AddComponent<ParticleSystem>());
		Scenes.Set(endSwitch.GetComponent<EndSwitch>(), "_powerDownSound", Clip("PowerDown", 1f));
		Scenes.Set(endSwitch.GetComponent<EndSwitch>(), "_explosionSound", Clip("SwitchExplosion", 1f));
		GameObject siren = new GameObject("AlarmSiren", typeof(Animation), typeof(MultiAudioSource));
		siren.transform.parent = root;
		siren.GetComponent<MultiAudioSource>().clip = Clip("Siren", 2f);
		siren.GetComponent<MultiAudioSource>().loop = true;
		AlarmSiren alarm = siren.AddComponent<AlarmSiren>();
		Scenes.Set(alarm, "_effectObjects", new GameObject[0]);
		Scenes.Set(alarm, "_popoutAnimation", siren.GetComponent<Animation>());
		AddDoor(root, "ExitDoor", new Vector3(0f, 1f, 56f), false).gameObject.tag = "Exit";
		Box("LevelExit", root, new Vector3(0f, 1f, 60f), new Vector3(4f, 4f, 4f), true, "Default").AddComponent<LevelExit>();

		// a breakable prop
		GameObject crate = Box("Crate", root, new Vector3(5f, 1f, 10f), new Vector3(2f, 2f, 2f), false, "Prop");
		DestructableProp prop = crate.AddComponent<DestructableProp>();
		Scenes.Set(prop, "_health", 25f);
		Scenes.Set(prop, "_explosionTransform", crate.transform);
		Scenes.Set(prop, "_explosionPrefabs", new[] { Engine.BuildAsset(() => PlayerScenes.Effect(new GameObject("CrateDebris"), 1f)) });

		// a generator humming through its own AudioSource, at the sound level
		GameObject generator = new GameObject("Generator", typeof(AudioSource), typeof(ExternalSoundSource));
		generator.transform.parent = root;
		generator.audio.clip = Clip("Hum", 2f);
		generator.audio.loop = true;

		// a barrel held on the floor and a light hung from the ceiling, above where each is put
		GameObject barrel = new GameObject("Barrel", typeof(MeshRenderer));
		barrel.transform.parent = root;
		barrel.transform.position = new Vector3(2f, 1f, 6f);
		barrel.AddComponent<ClampToGround>();
		GameObject light = new GameObject("CeilingLight", typeof(Light));
		light.transform.parent = root;
		light.transform.position = new Vector3(0f, 3f, 10f);
		light.AddComponent<ClampToCeiling>();

		// the tutorial and the triggers that forward to it
		if (withTutorial)
		{
			GameObject tutorial = new GameObject("Tutorial", typeof(Tutorial));
			tutorial.transform.parent = root;
			foreach (var step in new[] { ("LookRoomReached", 12f), ("LookRoomExited", 16f), ("PowerNodeReached", 28f), ("ElevatorReached", 58f) })
			{
				SendMessageOnTrigger forward = Box(step.Item1 + "Trigger", root, new Vector3(0f, 1f, step.Item2), new Vector3(6f, 4f, 2f), true, "Default").AddComponent<SendMessageOnTrigger>();
				forward.targetObject = tutorial;
				forward.message = step.Item1;
			}
		}

		// Enemies: walls round the level with a ceiling (the node map's bake needs them), an inner wall
		// that hides a hall of enemies east of the corridor until its far end, and the enemies
		EnemyScenes.Box(root, "WallW", new Vector3(-3f, 3f, 30f), new Vector3(1f, 6f, 68f));
		EnemyScenes.Box(root, "WallE", new Vector3(15f, 3f, 30f), new Vector3(1f, 6f, 68f));
		EnemyScenes.Box(root, "WallS", new Vector3(6f, 3f, -3f), new Vector3(19f, 6f, 1f));
		EnemyScenes.Box(root, "WallN", new Vector3(6f, 3f, 63f), new Vector3(19f, 6f, 1f));
		EnemyScenes.Box(root, "Ceiling", new Vector3(6f, 6.5f, 30f), new Vector3(19f, 1f, 68f));
		EnemyScenes.Box(root, "InnerWall", new Vector3(4.5f, 3f, 21.5f), new Vector3(0.5f, 6f, 49f));
		EnemyScenes.AddEnemies(root);
		AddHelpers(root);
	}

	static GameObject Prop(string name, Transform parent, Vector3 position, Material material)
	{
		GameObject go = new GameObject(name, typeof(MeshRenderer));
		go.transform.parent = parent;
		go.transform.position = position;
		go.renderer.sharedMaterial = material;
		return go;
	}

	// The effects and helpers a level holds, one of each along the corridor's west wall: a pickup that
	// dissolves in when it comes back, with a blob shadow; the elevator shaft's wall, which scrolls while
	// the elevator moves; a flickering lamp that makes its glow, which faces the camera; barrels whose
	// paint the editor randomised; a hologram in one material; props kept only at high quality, off the
	// web player and mobiles, with no baked light, or with a mipmap bias; and light probes baked over
	// the room.
	static void AddHelpers(Transform root)
	{
		GameObject pickup = PlayerScenes.AddPickup(root, Pickup.RewardType.Health, 0, new Vector3(-2f, 0.5f, 8f));
		Renderer model = pickup.GetComponentInChildren<MeshRenderer>();
		model.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "Medkit" };
		DissolveEffect dissolve = pickup.AddComponent<DissolveEffect>();
		Scenes.Set(dissolve, "_dissolveEffectShader", Shader.Find("Dissolve"));
		Scenes.Set(dissolve, "_dissolveTexture", new Texture2D(64, 64));
		Scenes.Set(dissolve, "_targetRenderers", new[] { model });
		GameObject shadow = Prop("PickupShadow", root, new Vector3(-2f, 0f, 8f), null);
		shadow.AddComponent<Sprite>();
		Scenes.Set(shadow.AddComponent<BlobShadow>(), "_samplePosition", pickup.transform);

		UVAnimationEffect scroll = Prop("ElevatorShaft", root, new Vector3(0f, 3f, -2.4f), elevatorShaft).AddComponent<UVAnimationEffect>();
		Scenes.Set(scroll, "_targetMaterial", elevatorShaft);
		Scenes.Set(scroll, "_animationType", UVAnimationManager.AnimationType.Scroll);

		GameObject lamp = new GameObject("Lamp", typeof(Light));
		lamp.transform.parent = root;
		lamp.transform.position = new Vector3(-2f, 5f, 16f);
		lamp.AddComponent<Jitter>();
		Scenes.Set(lamp.AddComponent<CreatePrefabOnAwake>(), "_prefabToCreate", Engine.BuildAsset(() => new GameObject("LampGlow", typeof(MeshRenderer), typeof(AlwaysFaceCamera))));

		Material barrel = new Material(Shader.Find("Diffuse")) { name = "Barrel" };
		RandomizeMaterials barrels = new GameObject("Barrels").AddComponent<RandomizeMaterials>();
		barrels.transform.parent = root;
		for (int i = 0; i < 2; i++)
			Prop("Barrel", barrels.transform, new Vector3(-2f, 0.5f, 22f + i), barrel);
		Scenes.Set(barrels, "_aliasSets", new[] { new RandomizeMaterials.MaterialAliasSet { sourceMaterial = barrel,
			aliases = new[] { new RandomizeMaterials.MaterialAlias { replacementMaterial = new Material(barrel) { name = "Rusty barrel" } } } } });
		barrels.Randomize();

		Material panel = new Material(Shader.Find("Diffuse")) { name = "Panel", mainTexture = new Texture2D(256, 256) };
		GameObject hologram = Prop("Hologram", root, new Vector3(-2f, 1f, 26f), panel);
		Prop("HologramFigure", hologram.transform, new Vector3(-2f, 1f, 26f), barrel);
		hologram.AddComponent<ReplaceMaterials>().replacementMaterial = new Material(Shader.Find("Particles/Additive")) { name = "Hologram" };

		Prop("HighQualityDetail", root, new Vector3(-2f, 1f, 30f), panel).AddComponent<RequiresQuality>().requiredQualityLevel = 3;
		PlatformSpecific desktop = Prop("DesktopOnlyDetail", root, new Vector3(-2f, 1f, 32f), panel).AddComponent<PlatformSpecific>();
		Scenes.Set(desktop, "_webPlayer", false);
		Scenes.Set(desktop, "_android", false);
		GameObject fill = new GameObject("FillLight", typeof(Light), typeof(NonBakedOnly));
		fill.transform.parent = root;
		fill.transform.position = new Vector3(-2f, 3f, 34f);
		Scenes.Set(Prop("WallPanel", root, new Vector3(-2.4f, 2f, 36f), panel).AddComponent<MipmapBias>(), "_mipmapBias", -0.5f);

		GameObject probes = new GameObject("LightProbes", typeof(LightProbeGroup));
		probes.transform.parent = root;
		probes.AddComponent<GenerateLightProbes>().Generate();
	}

	static void BuildCutscene()
	{
		SessionScenes.AddSession();
		AddMenus();
		GameObject go = new GameObject("Cutscene", typeof(Camera), typeof(SoundController), typeof(SoundManager));
		CutsceneController cutscene = go.AddComponent<CutsceneController>();
		CutsceneController.CutsceneShot[] list = new CutsceneController.CutsceneShot[shots.Length];
		for (int i = 0; i < shots.Length; i++)
			list[i] = new CutsceneController.CutsceneShot { name = shots[i], time = 3f };
		cutscene._cutsceneShots = list;
		Scenes.Set(cutscene, "_camera", go.GetComponent<Camera>());
		Scenes.Set(cutscene, "_cutsceneSoundLibrary", AddSounds(go));
		Scenes.Set(cutscene, "_followingSceneIsTitle", true);
		Scenes.Set(cutscene, "_dialogSystem", PlayerScenes.Dialog(go));
		GameObject skip = new GameObject("Skip", typeof(UIButton), typeof(SpriteText));
		skip.transform.parent = go.transform;
		skip.GetComponent<SpriteText>().Text = "Skip";
		skip.GetComponent<UIButton>().scriptWithMethodToInvoke = cutscene;
		skip.GetComponent<UIButton>().methodToInvoke = "SkipCutscene";
		Scenes.Set(cutscene, "_skipButton", skip.GetComponent<UIButton>());
		go.AddComponent<IntroLogoSetup>();
	}
}
