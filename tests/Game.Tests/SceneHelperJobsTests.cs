/*
 * The jobs of the effect and scene helpers: light probes around geometry, grounded props, the
 * exploder zone, particle clean-up, the screen melt, the transition camera, bullet-hole decals,
 * animated UVs, tracers, the damage indicator and the weapon model. Each is built as a scene would
 * hold it, the engine is stepped and the result is checked; the first level's shots leave their
 * holes and effects.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact builds its objects in a registered scene, or boots a named level, advances the engine
/// by counted frames and checks what the components did to positions, counts, colours or materials.
/// </summary>
public class SceneHelperJobsTests : EngineTest
{
	/// <summary>
	/// Every call registers its build action under the same name "Test" and boots it, so the
	/// objects made in build exist as scene objects before the fact's assertions run.
	/// </summary>
	static void Scene(Action build)
	{
		Engine.RegisterScene("Test", build);
		Engine.Boot("Test");
	}

	// Reads a serialized or private field, as the inspector would show it.
	static T Get<T>(object component, string field)
	{
		// Looks up public and non-public instance fields on the runtime type. A misspelt name
		// makes GetField return null, so GetValue throws. A wrong T fails the cast.
		return (T)component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(component);
	}

	/// <summary>
	/// The size is the collider's full extent around position. A box at y -0.5 with height 1 spans
	/// y -1 to 0, which puts its top at ground level.
	/// </summary>
	static GameObject Box(string name, Vector3 position, Vector3 size)
	{
		GameObject box = new GameObject(name, typeof(BoxCollider));
		box.layer = LayerPresets.World;
		box.transform.position = position;
		box.GetComponent<BoxCollider>().size = size;
		return box;
	}

	static int Count(string name)
	{
		// Matches exact names on active Transforms only, since FindObjectsOfType skips inactive
		// objects. Instantiated copies are found through their "(Clone)" suffix.
		return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name);
	}

	[Fact]
	public void GenerateLightProbesKeepsPointsNearABoxAndNoneInsideIt()
	{
		GenerateLightProbes generator = null;
		Scene(() =>
		{
			// a closed 8 x 3 x 8 room with a 2 x 3 x 2 pillar in its middle
			Box("Floor", new Vector3(4f, -0.5f, 4f), new Vector3(10f, 1f, 10f));
			Box("Ceiling", new Vector3(4f, 3.5f, 4f), new Vector3(10f, 1f, 10f));
			Box("West", new Vector3(-0.5f, 1.5f, 4f), new Vector3(1f, 3f, 10f));
			Box("East", new Vector3(8.5f, 1.5f, 4f), new Vector3(1f, 3f, 10f));
			Box("South", new Vector3(4f, 1.5f, -0.5f), new Vector3(10f, 3f, 1f));
			Box("North", new Vector3(4f, 1.5f, 8.5f), new Vector3(10f, 3f, 1f));
			Box("Pillar", new Vector3(4f, 1.5f, 4f), new Vector3(2f, 3f, 2f));
			generator = new GameObject("Probes", typeof(LightProbeGroup)).AddComponent<GenerateLightProbes>();
			// These are the inner measures of the room: the walls' inner faces lie at 0 and 8 on x
			// and z, the floor top at y 0 and the ceiling bottom at y 3.
			Scenes.Set(generator, "_width", 8);
			Scenes.Set(generator, "_length", 8);
			Scenes.Set(generator, "_height", 3);
		});

		generator.Generate();

		Vector3[] probes = generator.GetComponent<LightProbeGroup>().probePositions;
		Assert.NotEmpty(probes);
		// The pillar fills x and z from 3 to 5, so no probe may have both coordinates strictly
		// inside that square.
		Assert.DoesNotContain(probes, p => p.x > 3f && p.x < 5f && p.z > 3f && p.z < 5f);
		// Every probe must lie within 1 unit of some World collider, which rules out open air far
		// from all surfaces.
		Assert.All(probes, p => Assert.True(Physics.CheckSphere(p, 1f, LayerPresets.WorldMask)));
		// mid-height, away from the floor, ceiling and walls, only the pillar is near
		Assert.Contains(probes, p => p.y == 1.5f && p.x > 2f && p.x < 6f && p.z > 2f && p.z < 6f);
		// This point is 1.5 from the floor top, the ceiling bottom and the south face at z 0, 2.5
		// from the west face, and about 1.58 from the pillar's corner. A radius-1 sphere there
		// touches nothing, so it must not be kept.
		Assert.DoesNotContain(new Vector3(2.5f, 1.5f, 1.5f), probes);
	}

	[Fact]
	public void ClampToGroundHoldsItsObjectAtTheGroundHeight()
	{
		GameObject crate = null;
		Scene(() =>
		{
			crate = new GameObject("Crate");
			crate.transform.position = new Vector3(3f, 5f, 2f);
			crate.AddComponent<ClampToGround>();
		});
		// No collider is built in this scene, yet after boot the crate sits at y 0.01 with its x
		// and z unchanged.
		Assert.Equal(new Vector3(3f, 0.01f, 2f), crate.transform.position);

		// A position below that height is also lifted back after one step, so the clamp acts in
		// both directions and not only at start.
		crate.transform.position = new Vector3(1f, -2f, 1f);
		Engine.Step();

		Assert.Equal(new Vector3(1f, 0.01f, 1f), crate.transform.position);
	}

	[Fact]
	public void AutoExploderSpawnsExplosionsInItsSphereWhileAPlayerIsInside()
	{
		// BuildAsset makes the prefab outside the scene, so its spawned copies carry the name
		// "Boom(Clone)" that Count looks for.
		GameObject boom = Engine.BuildAsset(() => new GameObject("Boom"));
		CharacterController player = null, crate = null;
		Scene(() =>
		{
			GameObject zone = new GameObject("Exploder", typeof(SphereCollider));
			zone.transform.position = new Vector3(0f, 1f, 0f);
			zone.GetComponent<SphereCollider>().isTrigger = true;
			zone.GetComponent<SphereCollider>().radius = 4f;
			AutoExploder exploder = zone.AddComponent<AutoExploder>();
			Scenes.Set(exploder, "_explosionPrefab", boom);
			Scenes.Set(exploder, "_gap", 0.5f);
			player = new GameObject("Player", typeof(CharacterController)).GetComponent<CharacterController>();
			player.tag = "Player";
			player.transform.position = new Vector3(10f, 1f, 0f);
			crate = new GameObject("Crate", typeof(CharacterController)).GetComponent<CharacterController>();
			crate.transform.position = new Vector3(-10f, 1f, 0f);
		});

		// The crate is a CharacterController without the "Player" tag. The move brings it from x
		// -10 to -3, inside the radius-4 sphere, yet 30 frames pass with no explosion.
		crate.Move(new Vector3(7f, 0f, 0f));
		Engine.Run(30);
		Assert.Equal(0, Count("Boom(Clone)"));

		// This brings the player from x 10 to the sphere's centre at x 0. With _gap at 0.5,
		// exactly three explosions exist 35 frames later.
		player.Move(new Vector3(-10f, 0f, 0f));
		Engine.Run(35);
		Assert.Equal(3, Count("Boom(Clone)"));
		// Each spawn point must lie within the radius of the centre (0, 1, 0) and no lower than y
		// 0, so the part of the sphere below ground is never used.
		Assert.All(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Boom(Clone)"), t =>
			Assert.True((t.position - new Vector3(0f, 1f, 0f)).magnitude <= 4f && t.position.y >= 0f));

		player.Move(new Vector3(10f, 0f, 0f));
		// With the player outside, 60 frames add no explosion and remove none of the three.
		Engine.Run(60);
		Assert.Equal(3, Count("Boom(Clone)"));

		// a restart while he is inside forgets him: out and back in, he sets it off again
		player.Move(new Vector3(-10f, 0f, 0f));
		Engine.Run(2);
		GameObject.Find("Exploder").SendMessage("OnRestartLevel");
		player.Move(new Vector3(10f, 0f, 0f));
		Engine.Run(2);
		player.Move(new Vector3(-10f, 0f, 0f));
		Engine.Run(2);
		// The entries on either side of the restart take the count from 3 to 5.
		Assert.Equal(5, Count("Boom(Clone)"));
	}

	static GameObject Sparks(float ownDuration, float childDuration)
	{
		// The parent holds AutoDestroyParticles and its own non-looping system. The child Smoke
		// has a second non-looping system with its own duration, so the component has more than
		// one system to watch.
		GameObject sparks = new GameObject("Sparks", typeof(ParticleSystem), typeof(AutoDestroyParticles));
		sparks.particleSystem.loop = false;
		sparks.particleSystem.duration = ownDuration;
		GameObject smoke = new GameObject("Smoke", typeof(ParticleSystem));
		smoke.transform.parent = sparks.transform;
		smoke.particleSystem.loop = false;
		smoke.particleSystem.duration = childDuration;
		return sparks;
	}

	[Fact]
	public void AutoDestroyParticlesGoesWhenAllItsSystemsHaveStoppedOrItIsSwitchedOff()
	{
		GameObject inScene = null;
		Scene(() => inScene = Sparks(0.5f, 1f));
		GameObject prefab = Engine.BuildAsset(() => Sparks(0.5f, 1f));
		GameObject spawned = ObjectTracker.TrackedInstantiate(prefab);

		Engine.Run(25);
		Assert.True(inScene.activeSelf);
		Engine.Run(10);
		// one placed in the scene is only switched off, a spawned one destroyed
		Assert.False(inScene.activeSelf);
		// Destroyed Unity objects compare equal to null only through Unity's overloaded ==
		// operator, which is why this and later checks use == instead of Assert.Null.
		Assert.True(spawned == null);

		spawned = ObjectTracker.TrackedInstantiate(prefab);
		Engine.Step();
		// Switching off a spawned copy before its systems end gets it destroyed by the next step.
		spawned.SetActive(false);
		Engine.Step();
		Assert.True(spawned == null);
	}

	[Fact]
	public void ScreenMeltCapturesTheViewAtHalfSizeAndMeltsItInRealTime()
	{
		// The camera's rect covers the left half, giving a 640 x 720 viewport. The captured
		// texture of 320 x 360 is half of that in each direction.
		Engine.SetScreenSize(1280, 720);
		Material shared = new Material(Shader.Find("ScreenMelt"));
		ScreenMelt melt = null;
		Scene(() =>
		{
			GameObject cam = new GameObject("Player 1 Camera", typeof(Camera));
			cam.camera.rect = new Rect(0f, 0f, 0.5f, 1f);
			melt = cam.AddComponent<ScreenMelt>();
			Scenes.Set(melt, "_screenMeltMaterial", shared);
			Scenes.Set(melt, "_meltSpeed", 2f);
			melt.enabled = false;
		});
		// The component holds a different material from the shared one set in the scene. As the
		// last check shows, the shared material never receives _MeltTex.
		Material material = Get<Material>(melt, "_screenMeltMaterial");
		Assert.NotSame(shared, material);

		melt.PerformMelt();

		Texture captured = material.GetTexture("_MeltTex");
		Assert.Equal(320, captured.width);
		Assert.Equal(360, captured.height);
		// Once the capture is done, the camera's targetTexture is null again and the component has
		// enabled itself.
		Assert.Null(melt.camera.targetTexture);
		Assert.True(melt.enabled);
		Engine.Run(9);
		// _MeltAmount stays 0 for the first 9 frames. By frame 15, with _meltSpeed 2, it lies
		// between 0.3 and 0.4.
		Assert.Equal(0f, material.GetFloat("_MeltAmount"));
		Engine.Run(6);
		Assert.InRange(material.GetFloat("_MeltAmount"), 0.3f, 0.4f);
		// the melt runs in real time, so stopping game time does not hold it
		Time.timeScale = 0f;
		Engine.Run(8);
		Assert.True(melt.enabled);
		Engine.Run(2);
		// Even with timeScale at 0, the component switches itself off within 10 further frames.
		Assert.False(melt.enabled);
		Assert.Null(shared.GetTexture("_MeltTex"));
	}

	[Fact]
	public void TransitionCameraIsABlackCameraOverAllOthersWhileShown()
	{
		GameObject main = new GameObject("Main Camera", typeof(Camera));
		Camera black = TransitionCamera.instance.camera;
		// A depth of 100, a solid black clear and an empty culling mask make this camera draw
		// plain black over every camera of lower depth.
		Assert.Equal(100f, black.depth);
		Assert.Equal(CameraClearFlags.SolidColor, black.clearFlags);
		Assert.Equal(Color.black, black.backgroundColor);
		Assert.Equal(0, black.cullingMask);
		// While the transition camera is hidden, Camera.allCameras lists only the main camera.
		// Show adds it after the main one and Hide removes it again.
		Assert.Equal(new[] { main.camera }, Camera.allCameras);

		TransitionCamera.instance.Show();
		Assert.Equal(new[] { main.camera, black }, Camera.allCameras);
		TransitionCamera.instance.Hide();
		Assert.Equal(new[] { main.camera }, Camera.allCameras);
	}

	[Fact]
	public void DecalsLieFlatOnWholeSurfacesAndTheOldOnesMakeWay()
	{
		GameObject hole = Engine.BuildAsset(() =>
		{
			GameObject go = new GameObject("Hole", typeof(MeshRenderer), typeof(Sprite), typeof(DecalGlowFadeEffect));
			go.GetComponent<Sprite>().SetSize(0.2f, 0.2f);
			return go;
		});
		DecalManager decals = null;
		Scene(() =>
		{
			// The wall spans x from -5 to 5 and z from 0 to 1, so its front face at z 0 faces the
			// rays cast from z -5.
			Box("Wall", new Vector3(0f, 2f, 0.5f), new Vector3(10f, 4f, 1f));
			GameObject cam = new GameObject("Main Camera", typeof(Camera));
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(-2f, 2f, -3f);
			decals = new GameObject("Decals").AddComponent<DecalManager>();
			// At most two decals may exist, and only surfaces on the World mask take them.
			Scenes.Set(decals, "_maxDecals", 2);
			Scenes.Set(decals, "_decalSurfaceMask", (LayerMask)LayerPresets.WorldMask);
		});
		Engine.Step();
		Func<float, GameObject> shoot = x =>
		{
			RaycastHit hit;
			Assert.True(Physics.Raycast(new Vector3(x, 2f, -5f), Vector3.forward, out hit));
			return decals.CreateDecal(hole, hit);
		};

		GameObject a = shoot(-2f);
		// The decal sits 0.01 in front of the hit point, faces back along the surface normal and
		// is parented under the manager.
		Assert.True((new Vector3(-2f, 2f, -0.01f) - a.transform.position).magnitude < 1e-4f);
		Assert.Equal(Vector3.back, a.transform.forward);
		Assert.Same(decals.transform, a.transform.parent);
		// At x 4.95, half of the 0.2 sprite reaches to 5.05, past the wall's edge at x 5, so
		// CreateDecal returns null: a decal must fit wholly on its surface.
		Assert.Null(shoot(4.95f));

		// full: the one off screen goes first, else the oldest; one that lands close replaces another
		GameObject b = shoot(3f);
		GameObject c = shoot(0f);
		Engine.Step();
		// The camera at x -2 looks along +z. Once c makes three decals, b at x 3 is removed at the
		// next step even though a is older.
		Assert.True(a != null && b == null);
		GameObject d = shoot(-1.5f);
		Engine.Step();
		// d lands 0.5 from a, and a goes while c at x 0 stays.
		Assert.True(a == null && c != null);
		GameObject e = shoot(1f);
		Engine.Step();
		// With c and d present, e makes three again and c, the older, goes.
		Assert.True(c == null && d != null && e != null);

		Engine.Run(13);
		Sprite sprite = d.GetComponent<Sprite>();
		// After 13 frames d's sprite is white with alpha of about 0.5.
		Assert.Equal(Color.white, new Color(sprite.Color.r, sprite.Color.g, sprite.Color.b, 1f));
		Assert.Equal(0.5f, sprite.Color.a, 2);

		QualitySettings.SetQualityLevel(1);
		// At quality level 1, CreateDecal returns null even where a decal fits.
		Assert.Null(shoot(0f));
	}

	[Fact]
	public void UVAnimationScrollsOneCountedCopyOfASharedMaterial()
	{
		Material belt = new Material(Shader.Find("Diffuse")) { name = "Belt" };
		Material floor = new Material(Shader.Find("Diffuse")) { name = "Floor" };
		MeshRenderer a = null, b = null;
		UVAnimationEffect first = null;
		Scene(() =>
		{
			a = new GameObject("Belt A", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			// Belt fills slots 0 and 2 of one renderer and the only slot of the other, so the copy
			// has to replace every one of these slots.
			a.sharedMaterials = new[] { belt, floor, belt };
			b = new GameObject("Belt B", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			b.sharedMaterial = belt;
			foreach (string name in new[] { "Belt effect 1", "Belt effect 2" })
			{
				UVAnimationEffect effect = new GameObject(name).AddComponent<UVAnimationEffect>();
				Scenes.Set(effect, "_targetMaterial", belt);
				Scenes.Set(effect, "_animationType", UVAnimationManager.AnimationType.Scroll);
				Scenes.Set(effect, "_frameOffset", new Vector2(0.5f, 0.25f));
				first = first ?? effect;
			}
		});
		Engine.Run(2);
		Material copy = a.sharedMaterials[0];
		Assert.NotSame(belt, copy);
		// After 2 frames the belt slots on both renderers hold the same copy, and the floor slot
		// is untouched.
		Assert.Equal(new[] { copy, floor, copy }, a.sharedMaterials);
		Assert.Same(copy, b.sharedMaterial);

		Engine.Run(29);
		Vector2 offset = copy.GetTextureOffset("_MainTex");
		// After 29 more frames the offset equals _frameOffset (0.5, 0.25) on _MainTex and matches
		// on _Illum, while the original belt material keeps a zero offset.
		Assert.Equal(0.5f, offset.x, 3);
		Assert.Equal(0.25f, offset.y, 3);
		Assert.Equal(offset, copy.GetTextureOffset("_Illum"));
		Assert.Equal(Vector2.zero, belt.GetTextureOffset("_MainTex"));

		// both effects share the one copy, which animates on while either is left
		Assert.Same(copy, UVAnimationManager.instance.GetAnimatedMaterial(belt).material);
		UnityEngine.Object.Destroy(first.gameObject);
		Engine.Run(15);
		// With one effect destroyed, the copy still moves on, its x offset going from 0.5 to 0.75.
		Assert.Equal(0.75f, copy.GetTextureOffset("_MainTex").x, 3);
	}

	[Fact]
	public void TracerDrawsItsLineThenFadesOutAndGoes()
	{
		GameObject prefab = Engine.BuildAsset(() => new GameObject("Tracer", typeof(LineRenderer), typeof(Tracer)));
		GameObject tracer = ObjectTracker.TrackedInstantiate(prefab);
		LineRenderer line = tracer.GetComponent<LineRenderer>();
		// Switching world space off first makes the check below show that Init turned it back on.
		line.useWorldSpace = false;

		tracer.GetComponent<Tracer>().Init(new Vector3(1f, 2f, 3f), new Vector3(4f, 5f, 6f));
		Engine.Run(3);

		Assert.True(line.useWorldSpace);
		// m_Positions is read through Get and must hold Init's two points in the given order.
		Assert.Equal(new[] { new Vector3(1f, 2f, 3f), new Vector3(4f, 5f, 6f) }, Get<Vector3[]>(line, "m_Positions"));
		// After 3 frames both ends of the line are at half alpha. Four frames later the spawned
		// tracer has been destroyed.
		Assert.Equal(0.5f, line.startColor.a, 3);
		Assert.Equal(0.5f, line.endColor.a, 3);
		Engine.Run(4);
		Assert.True(tracer == null);
	}

	[Fact]
	public void DamageIndicatorLightsTheSideOfTheHitAndFades()
	{
		PackedSprite[] sides = new PackedSprite[4];
		DamageIndicator indicator = null;
		Scene(() =>
		{
			GameObject hud = new GameObject("HUD");
			// Each name is used both as the object's name and as the indicator field it is set to,
			// in the order top, bottom, left, right. So sides[1] is the bottom and sides[3] the
			// right.
			string[] names = { "_topIndicator", "_bottomIndicator", "_leftIndicator", "_rightIndicator" };
			indicator = hud.AddComponent<DamageIndicator>();
			for (int i = 0; i < 4; i++)
			{
				sides[i] = new GameObject(names[i], typeof(MeshRenderer), typeof(PackedSprite)).GetComponent<PackedSprite>();
				sides[i].transform.parent = hud.transform;
				// Each side starts red and fully transparent.
				sides[i].Color = new Color(1f, 0f, 0f, 0f);
				Scenes.Set(indicator, names[i], sides[i]);
			}
		});
		Engine.Step();
		Func<bool[]> shown = () => sides.Select(s => s.renderer.enabled).ToArray();
		Assert.Equal(new[] { false, false, false, false }, shown());

		// looking along +z, hit from the right and then from behind
		indicator.Hit(new Vector3(0f, 0.3f, 1f), Vector3.right, 25f);
		Assert.Equal(new[] { false, false, false, true }, shown());
		Assert.Equal(0.375f, sides[3].Color.a, 4);
		indicator.Hit(Vector3.forward, new Vector3(0f, 0f, -1f), 50f);
		Assert.Equal(new[] { false, true, false, true }, shown());
		Assert.Equal(0.5f, sides[1].Color.a, 4);

		Engine.Run(15);
		// After 15 frames the right side has faded from 0.375 to 0.125. After 16 more, all four
		// renderers are off.
		Assert.Equal(0.125f, sides[3].Color.a, 3);
		Engine.Run(16);
		Assert.Equal(new[] { false, false, false, false }, shown());
	}

	[Fact]
	public void WeaponModelHidesItsFlashAndChargeUntilFired()
	{
		WeaponModel model = null;
		Renderer flash = null, glow = null;
		GameObject charge = null;
		Scene(() =>
		{
			model = new GameObject("Rifle").AddComponent<WeaponModel>();
			GameObject muzzle = new GameObject("Flash", typeof(MeshRenderer));
			muzzle.transform.parent = model.transform;
			glow = new GameObject("Glow", typeof(MeshRenderer)).renderer;
			// Glow is a child of the muzzle flash object, so the checks below cover a renderer one
			// level down as well as the flash's own.
			glow.transform.parent = muzzle.transform;
			charge = new GameObject("Charge", typeof(Animation));
			charge.transform.parent = model.transform;
			model.muzzleFlash = muzzle;
			model.chargeEffectAnimation = charge.animation;
			flash = muzzle.renderer;
		});
		// After boot the charge object is inactive and both renderers under the muzzle are off.
		Assert.False(charge.activeSelf);
		Assert.False(flash.enabled || glow.enabled);

		model.SetMuzzleFlashEnabled(true);
		Assert.True(flash.enabled && glow.enabled);
		Quaternion roll = flash.transform.localRotation;
		// The first enable keeps the flash's forward axis, turning it only about that axis. A
		// second enable while it is already on gives a different rotation.
		Assert.True(Vector3.Angle(Vector3.forward, roll * Vector3.forward) < 0.01f);
		model.SetMuzzleFlashEnabled(true);
		Assert.NotEqual(roll, flash.transform.localRotation);
		model.SetMuzzleFlashEnabled(false);
		// Disabling turns off the child's renderer as well as the flash's own.
		Assert.False(flash.enabled || glow.enabled);
	}

	[Fact]
	public void EnergyBallParticlesGrowWithTheirProjectilesScale()
	{
		Projectile ball = null;
		ParticleSystem particles = null;
		Scene(() =>
		{
			ball = new GameObject("Ball").AddComponent<Projectile>();
			Scenes.Set(ball, "_scaleToDamage", true);
			Scenes.Set(ball, "_minScale", 0.5f);
			Scenes.Set(ball, "_minDamage", 0f);
			Scenes.Set(ball, "_maxDamage", 20f);
			GameObject glow = new GameObject("Glow", typeof(ParticleSystem));
			glow.transform.parent = ball.transform;
			particles = glow.particleSystem;
			particles.startSize = 2f;
			// The effect is told which projectile it belongs to through its owner field.
			Scenes.Set(glow.AddComponent<EnergyBallDistortionEffect>(), "owner", ball);
		});
		// a half-charged shot: damage halfway between the limits gives three quarters of full size
		ball.damage = 10f;
		Engine.Step();
		// Damage 10 lies halfway from 0 to 20, so the scale is 0.5 + (1 - 0.5) × 0.5 = 0.75, and
		// the start size of 2 becomes 2 × 0.75 = 1.5.
		Assert.Equal(1.5f, particles.startSize, 3);
	}

	// The first level as placed: a bolt that strikes a wall leaves a bullet hole and sparks that go,
	// a rocket that strikes it explodes, and the explosion goes once its particles have played.
	[Fact]
	public void InTheFirstLevelBoltsLeaveHolesAndRocketsExplodeOnTheWalls()
	{
		Engine.Boot("Level1");
		// The level runs for 120 frames before the local player is turned to look along -x.
		Engine.Run(120);
		Player player = PlayerManager.instance.GetLocalPlayer(0);
		player.transform.rotation = Quaternion.LookRotation(Vector3.left);
		KeyCode trigger = JoystickGamepadBackend.GetKeyCode(Gamepad.Button.RightTrigger, 0);
		Engine.SetJoystickNames("Pad 1");
		// fire holds the trigger key for exactly one step, after a joystick name has been set.
		Action fire = () => { Engine.SetKey(trigger, true); Engine.Step(); Engine.SetKey(trigger, false); };

		fire();
		Assert.True(RunUntil(() => Count("BulletHole(Clone)") == 1, 10));
		Assert.Equal(1, Count("BoltHit(Clone)"));
		// Within 10 frames one bullet hole and one spark effect exist, and the sparks are gone
		// within 30 more.
		Assert.True(RunUntil(() => Count("BoltHit(Clone)") == 0, 30));

		Weapon launcher = player.inventory.GetWeaponFromIndex(2);
		player.inventory.UnlockWeapon(launcher);
		player.inventory.GiveAmmo(launcher, 1);
		player.playerWeapon.SwitchToWeapon(launcher);
		// The weapon at index 2 is unlocked, given one round and selected, and 30 frames pass
		// before firing.
		Engine.Run(30);
		fire();
		Assert.True(RunUntil(() => Count("Explosion(Clone)") == 1, 10));
		Assert.Equal(0, Count("Rocket(Clone)"));
		// Once the explosion exists, no rocket copy remains, and the explosion itself is gone
		// within 60 frames.
		Assert.True(RunUntil(() => Count("Explosion(Clone)") == 0, 60));
	}
}
