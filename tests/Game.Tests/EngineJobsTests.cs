/*
 * The effect and scene helpers that rest on the engine's cameras, rendering state, lighting and
 * quality levels: each is built as a scene would hold it, the engine is stepped and the result is
 * checked.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks scene and effect components against the engine's cameras, materials, lighting, lightmaps
/// and quality levels. Most tests build their objects inside Scene, and fields are written by name
/// with Scenes.Set inside that build; a few build objects directly and only step. The engine is
/// then advanced with Step or Run, and the test asserts on the resulting transforms, materials,
/// colours and found objects. Timed expectations fit a step of 1/30 s: for example, 6 frames at a
/// speed of 2 give 0.4. The EngineTest base resets the static engine before and after each test, so
/// scenes and settings from one test do not reach the next.
/// </summary>
public class EngineJobsTests : EngineTest
{
	// Builds the objects as a loaded scene: their Awake comes after every field is set.
	static void Scene(Action build)
	{
		// Registering and then booting runs the build as the scene's content, so the references
		// the lambda captures are set once Boot returns.
		Engine.RegisterScene("Test", build);
		Engine.Boot("Test");
	}

	static Camera MainCamera(Vector3 position, Quaternion rotation)
	{
		GameObject go = new GameObject("Main Camera", typeof(Camera));
		// Unity's Camera.main returns the enabled camera tagged "MainCamera", so components that
		// look up the main camera find this one.
		go.tag = "MainCamera";
		go.transform.position = position;
		go.transform.rotation = rotation;
		return go.camera;
	}

	/// <summary>
	/// The original shader stays findable as "Diffuse", so a test can compare against
	/// Shader.Find("Diffuse") to show that a material's shader was left alone.
	/// </summary>
	static Material NewMaterial(string name) { return new Material(Shader.Find("Diffuse")) { name = name }; }

	static MeshRenderer Renderer(string name, Transform parent, params Material[] materials)
	{
		GameObject go = new GameObject(name, typeof(MeshRenderer));
		go.transform.parent = parent;
		MeshRenderer r = go.GetComponent<MeshRenderer>();
		// Shared materials are assigned, so tests can check identity against the exact Material
		// objects passed in.
		r.sharedMaterials = materials;
		return r;
	}

	[Fact]
	public void AlwaysFaceCameraTurnsOnlyWhatTheCameraSees()
	{
		Camera cam = MainCamera(Vector3.zero, Quaternion.Euler(0f, 30f, 0f));
		GameObject ahead = new GameObject("Ahead", typeof(MeshRenderer), typeof(AlwaysFaceCamera));
		// A camera-space offset is rotated by the camera's rotation, which keeps "Ahead" 10 units
		// in front of the lens and "Behind" 10 units back, whatever the 30° yaw.
		ahead.transform.position = cam.transform.rotation * new Vector3(1f, 0f, 10f);
		GameObject behind = new GameObject("Behind", typeof(MeshRenderer), typeof(AlwaysFaceCamera));
		behind.transform.position = cam.transform.rotation * new Vector3(0f, 0f, -10f);

		Engine.Step();

		// Only the object the camera sees copies its rotation; the one behind keeps identity and
		// reports itself invisible.
		Assert.True(Quaternion.Angle(cam.transform.rotation, ahead.transform.rotation) < 0.01f);
		Assert.True(ahead.renderer.isVisible);
		Assert.Equal(Quaternion.identity, behind.transform.rotation);
		Assert.False(behind.renderer.isVisible);
	}

	[Fact]
	public void CustomSkyboxFollowsTheCameraAtItsFarPlaneAndTurns()
	{
		// With unit bounds, the sky's scale equals the size it spans in world units. The last
		// assert checks that this shared mesh's bounds are left unchanged.
		Mesh shared = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
		Camera cam = null;
		GameObject sky = null;
		Scene(() =>
		{
			cam = MainCamera(new Vector3(50f, 5f, -20f), Quaternion.identity);
			cam.farClipPlane = 300f;
			sky = new GameObject("Sky", typeof(MeshFilter), typeof(MeshRenderer), typeof(CustomSkybox));
			sky.GetComponent<MeshFilter>().sharedMesh = shared;
			// At 10 degrees per second, 30 steps of 1/30 s turn the sky by 10 degrees about y.
			Scenes.Set(sky.GetComponent<CustomSkybox>(), "_rotationSpeed", 10f);
		});

		Engine.Run(30);

		// The sky moves to the camera's position (50, 5, -20) rather than staying at the origin.
		Assert.Equal(cam.transform.position, sky.transform.position);
		// 299.9 against a far plane of 300 leaves the sky just inside the plane.
		Assert.Equal(299.9f, sky.transform.localScale.x, 3);
		Assert.Equal(10f, sky.transform.eulerAngles.y, 1);
		Assert.Equal(Vector3.one, shared.bounds.size);
	}

	[Fact]
	public void DissolveInSwapsInDissolveCopiesThenPutsTheOriginalsBack()
	{
		Material stone = NewMaterial("Stone");
		Shader dissolve = Shader.Find("Dissolve");
		Texture2D noise = new Texture2D(64, 64);
		MeshRenderer a = null, b = null;
		DissolveEffect effect = null;
		Scene(() =>
		{
			GameObject pickup = new GameObject("Pickup");
			a = Renderer("A", pickup.transform, stone);
			b = Renderer("B", pickup.transform, stone);
			effect = pickup.AddComponent<DissolveEffect>();
			Scenes.Set(effect, "_dissolveEffectShader", dissolve);
			Scenes.Set(effect, "_dissolveTexture", noise);
			// Both renderers use the same Stone material, so the test can tell one copy per source
			// material from one copy per renderer.
			Scenes.Set(effect, "_targetRenderers", new Renderer[] { a, b });
			Scenes.Set(effect, "_dissolveSpeed", 2f);
			Scenes.Set(effect, "_dissolveTextureScale", new Vector2(3f, 3f));
		});

		effect.DissolveIn();
		// 6 steps of 1/30 s at a speed of 2 give the 0.4 asserted for _Dissolve.
		Engine.Run(6);

		Material copy = a.sharedMaterial;
		Assert.NotSame(stone, copy);
		// A single copy replaces Stone on both renderers.
		Assert.Same(copy, b.sharedMaterial);
		Assert.Same(dissolve, copy.shader);
		Assert.Same(noise, copy.GetTexture("_DissolveTex"));
		Assert.Equal(new Vector2(3f, 3f), copy.GetTextureScale("_DissolveTex"));
		Assert.Equal(0.4f, copy.GetFloat("_Dissolve"), 3);
		// The original keeps its Diffuse shader; only the copy gets the dissolve shader, texture
		// and scale.
		Assert.Same(Shader.Find("Diffuse"), stone.shader);

		// By 16 steps the same rate would reach about 1.07, past a full dissolve, and the
		// originals are expected back on both renderers.
		Engine.Run(10);

		Assert.Same(stone, a.sharedMaterial);
		Assert.Same(stone, b.sharedMaterial);
	}

	[Fact]
	public void ButtonHighlightColoursItsOwnMaterialCopy()
	{
		Material shared = NewMaterial("Button");
		shared.color = Color.red;
		MeshRenderer button = null;
		Scene(() =>
		{
			button = Renderer("Play", null, shared);
			button.gameObject.AddComponent<DefaultButtonHighlight>();
		});

		// SendMessage calls each handler by name, as the button's events would, without any
		// pointer input.
		button.SendMessage("OnButtonReleased");
		// The released state is grey and the pressed state is white, each written to the
		// renderer's own copy while the shared material stays red.
		Assert.Equal(Color.grey, button.sharedMaterial.color);
		button.SendMessage("RenderButtonPressed");

		Assert.Equal(Color.white, button.sharedMaterial.color);
		Assert.NotSame(shared, button.sharedMaterial);
		Assert.Equal(Color.red, shared.color);
	}

	[Fact]
	public void SampleLightIsWhiteWithoutProbesElseAmbientPlusTheProbeLighting()
	{
		MeshRenderer r = Renderer("Decal", null, NewMaterial("Decal"));
		// With no light probes set, sampling gives plain white, even for a null renderer.
		Assert.Equal(Color.white, LightUtils.SampleLight(r, Vector3.zero, Vector3.up));
		Assert.Equal(Color.white, LightUtils.SampleLight(null, Vector3.zero, Vector3.up));

		// The 27 floats hold nine coefficients of three colour channels each; only the first,
		// third and last triples are filled.
		float[] sh = new float[27];
		sh[0] = 0.1f; sh[1] = 0.2f; sh[2] = 0.3f;
		sh[6] = 0.4f; sh[7] = 0.5f; sh[8] = 0.6f;
		sh[24] = sh[25] = sh[26] = 0.05f;
		// There is a single probe at the origin, so the sample at (1, 0, 0) can only read that
		// probe.
		LightmapSettings.lightProbes = new LightProbes { positions = new[] { Vector3.zero }, coefficients = sh };
		// The ambient alpha is 0, yet the expected alpha is 1.
		RenderSettings.ambientLight = new Color(0.1f, 0.1f, 0.1f, 0f);

		Color c = LightUtils.SampleLight(r, new Vector3(1f, 0f, 0f), Vector3.up);

		// Red, green and blue are 0.2 apart, as are the summed first and third triples (0.5, 0.7,
		// 0.9); the last triple and the ambient grey are equal in every channel.
		Assert.Equal(0.55f, c.r, 4);
		Assert.Equal(0.75f, c.g, 4);
		Assert.Equal(0.95f, c.b, 4);
		Assert.Equal(1f, c.a, 4);
	}

	[Fact]
	public void MipmapBiasSetsTheSharedMainTexture()
	{
		Texture2D wall = new Texture2D(256, 256);
		Material material = NewMaterial("Wall");
		material.mainTexture = wall;
		Scene(() =>
		{
			MeshRenderer r = Renderer("Wall", null, material);
			Scenes.Set(r.gameObject.AddComponent<MipmapBias>(), "_mipmapBias", -0.5f);
		});

		Engine.Step();

		// The bias lands on the Texture2D itself, so every material that shares this texture sees
		// it.
		Assert.Equal(-0.5f, wall.mipMapBias);
	}

	[Fact]
	public void NonBakedOnlyGoesWhenTheSceneHasLightmaps()
	{
		Scene(() => new GameObject("Fill light", typeof(NonBakedOnly)));
		// Without lightmaps, the light is still there after a frame.
		Engine.Step();
		Assert.NotNull(GameObject.Find("Fill light"));

		// One LightmapData entry is enough for the scene to count as lightmapped.
		LightmapSettings.lightmaps = new[] { new LightmapData() };
		Application.LoadLevel("Test");
		// Two steps let the reload finish and the scene act; after that, no "Fill light" is left.
		Engine.Run(2);

		Assert.Equal("Test", Application.loadedLevelName);
		Assert.Null(GameObject.Find("Fill light"));
	}

	[Fact]
	public void RandomizeMaterialsPicksOneAliasPerSourceForEveryRenderer()
	{
		Material crate = NewMaterial("Crate"), rusty = NewMaterial("Rusty"), painted = NewMaterial("Painted");
		Material barrel = NewMaterial("Barrel"), dented = NewMaterial("Dented"), floor = NewMaterial("Floor");
		MeshRenderer a = null, b = null, c = null;
		RandomizeMaterials randomize = null;
		Scene(() =>
		{
			GameObject props = new GameObject("Props");
			// A holds Crate and Barrel, B holds Crate and Floor, and C, a child of A, holds Barrel
			// alone, so the sets are tested across slots and across nesting.
			a = Renderer("A", props.transform, crate, barrel);
			b = Renderer("B", props.transform, crate, floor);
			c = Renderer("C", a.transform, barrel);
			randomize = props.AddComponent<RandomizeMaterials>();
			Scenes.Set(randomize, "_aliasSets", new[]
			{
				new RandomizeMaterials.MaterialAliasSet
				{
					// No sourceWeight is given here, and the assert allows Crate itself to remain
					// besides either alias.
					sourceMaterial = crate,
					aliases = new[] { new RandomizeMaterials.MaterialAlias { replacementMaterial = rusty }, new RandomizeMaterials.MaterialAlias { replacementMaterial = painted } }
				},
				new RandomizeMaterials.MaterialAliasSet
				{
					sourceMaterial = barrel, sourceWeight = 0f,
					aliases = new[] { new RandomizeMaterials.MaterialAlias { replacementMaterial = dented } }
				}
			});
		});

		randomize.Randomize();

		Assert.Contains(a.sharedMaterials[0], new[] { crate, rusty, painted });
		// There is one pick per source: A and B end with the same material in their Crate slot.
		Assert.Same(a.sharedMaterials[0], b.sharedMaterials[0]);
		// Barrel's sourceWeight of 0 leaves its single alias as the only outcome, both on A's
		// second slot and on C below A.
		Assert.Same(dented, a.sharedMaterials[1]);
		Assert.Same(dented, c.sharedMaterial);
		// Floor has no alias set, so it stays.
		Assert.Same(floor, b.sharedMaterials[1]);
	}

	[Fact]
	public void ReplaceMaterialsFillsEverySlotBelowIt()
	{
		Material ghost = NewMaterial("Ghost");
		MeshRenderer body = null, arm = null;
		Scene(() =>
		{
			GameObject preview = new GameObject("Preview");
			body = Renderer("Body", preview.transform, NewMaterial("Skin"), NewMaterial("Cloth"));
			arm = Renderer("Arm", body.transform, NewMaterial("Skin"));
			preview.AddComponent<ReplaceMaterials>().replacementMaterial = ghost;
		});

		// Both slots of Body and the slot of Arm, a grandchild of Preview, all become Ghost.
		Assert.Equal(new[] { ghost, ghost }, body.sharedMaterials);
		Assert.Equal(new[] { ghost }, arm.sharedMaterials);
	}

	[Fact]
	public void RequiresQualityHidesWhatTheLevelIsTooLowFor()
	{
		// The level is set before the scene boots, so the check made while booting sees level 1.
		QualitySettings.SetQualityLevel(1, true);
		Scene(() =>
		{
			new GameObject("Sparks").AddComponent<RequiresQuality>().requiredQualityLevel = 2;
			new GameObject("Smoke").AddComponent<RequiresQuality>().requiredQualityLevel = 1;
		});

		// A requirement above the current level removes the object; a requirement equal to it
		// keeps the object.
		Assert.Null(GameObject.Find("Sparks"));
		Assert.NotNull(GameObject.Find("Smoke"));
	}

	[Fact]
	public void JitterShakesAroundItsStartWithoutDrifting()
	{
		Vector3 start = new Vector3(1f, 2f, 3f);
		GameObject lamp = null;
		Scene(() =>
		{
			lamp = new GameObject("Lamp");
			lamp.transform.position = start;
			Scenes.Set(lamp.AddComponent<Jitter>(), "_jitterAmount", 0.5f);
		});

		Vector3 last = start;
		int moves = 0;
		for (int i = 0; i < 30; i++)
		{
			Engine.Step();
			// The offset is measured from the start, not from the last position, so any drift over
			// the 30 steps would break the bound.
			Vector3 offset = lamp.transform.position - start;
			Assert.True(Mathf.Abs(offset.x) <= 0.5f && Mathf.Abs(offset.y) <= 0.5f && Mathf.Abs(offset.z) <= 0.5f);
			if (lamp.transform.position != last)
				moves++;
			last = lamp.transform.position;
		}
		// Every one of the 30 steps moves the lamp to a new position.
		Assert.Equal(30, moves);
	}

	[Fact]
	public void CreatePrefabOnAwakeMakesAChildAtItsOrigin()
	{
		GameObject flare = Engine.BuildAsset(() => new GameObject("Flare", typeof(MeshRenderer)));
		// The prefab's own position (9, 9, 9) and scale 2 are set to show that neither carries
		// over.
		flare.transform.position = new Vector3(9f, 9f, 9f);
		flare.transform.localScale = new Vector3(2f, 2f, 2f);
		GameObject lamp = null;
		Scene(() =>
		{
			lamp = new GameObject("Lamp");
			lamp.transform.position = new Vector3(5f, 0f, 0f);
			lamp.transform.localScale = new Vector3(3f, 3f, 3f);
			Scenes.Set(lamp.AddComponent<CreatePrefabOnAwake>(), "_prefabToCreate", flare);
		});

		Transform child = lamp.transform.GetChild(0);
		Assert.Equal("Flare(Clone)", child.name);
		// The child sits at the lamp's origin (5, 0, 0), not at the prefab's stored position.
		Assert.Equal(lamp.transform.position, child.position);
		// The local scale is 1, so in world space the child takes the parent's scale of 3, not the
		// prefab's 2.
		Assert.Equal(Vector3.one, child.localScale);
	}

	[Fact]
	public void EnforceUniqueKeepsOneCopyWithItsPrefabsAcrossALevelLoad()
	{
		GameObject hud = Engine.BuildAsset(() => new GameObject("Hud"));
		// Both scenes use the same build, so loading the second creates another Managers with the
		// same settings.
		Action build = () =>
		{
			EnforceUnique unique = new GameObject("Managers").AddComponent<EnforceUnique>();
			Scenes.Set(unique, "_dontDestroyOnLoad", true);
			Scenes.Set(unique, "_prefabsToLoad", new[] { hud });
		};
		Engine.RegisterScene("One", build);
		Engine.RegisterScene("Two", build);
		Engine.Boot("One");
		// After boot, the kept object carries the name "Managers (Unique)".
		GameObject first = GameObject.Find("Managers (Unique)");

		Application.LoadLevel("Two");
		Engine.Run(2);

		Assert.Equal("Two", Application.loadedLevelName);
		// Exactly one EnforceUnique survives the load, and it is the same object found in scene
		// One.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<EnforceUnique>());
		Assert.Same(first, GameObject.Find("Managers (Unique)"));
		// It has one child, and only one Hud(Clone) exists after the load.
		Assert.Equal(1, first.transform.childCount);
		// The copy built by scene Two no longer exists under its plain name.
		Assert.Null(GameObject.Find("Managers"));
		Assert.Single(GameObject.FindObjectsOfType<Transform>(), t => t.name == "Hud(Clone)");
	}

	[Fact]
	public void PlayersALevelKeptGoBeforeTheTransitionsFirstFrame()
	{
		// the first level's player, handed to his bot by the debug build's Z, as the level is left
		Engine.Boot("Level1");
		Engine.Run(3);
		// Z is held for exactly one step.
		Engine.SetKey(KeyCode.Z, true);
		Engine.Step();
		Engine.SetKey(KeyCode.Z, false);
		MenuManagerFactory.instance.GetMenuManager().gameStarter.LoadTitleScreen(false);

		// RunUntil allows up to 600 frames for the load to reach the Transition level.
		Assert.True(RunUntil(() => Application.loadedLevelName == "Transition"));

		// Output captures only the transition's first step, and that log must contain no exception
		// text.
		string log = Output(() => Engine.Step());

		Assert.DoesNotContain("Exception", log);
	}
}
