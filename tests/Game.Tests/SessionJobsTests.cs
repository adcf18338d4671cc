/*
 * The session jobs: starting, loading and continuing a campaign, saves that survive a restart, the
 * title screen and level select, and the quality settings with the objects that strip by quality.
 */
using UnityEngine;
using Xunit;

public class SessionJobsTests : EngineTest
{
	// Loads a scene that the builder fills, as a scene file would.
	static void LoadScene(System.Action build)
	{
		Engine.RegisterScene("Test", build);
		Engine.Boot("Test");
		Engine.Step();
	}

	[Fact]
	public void ObjectsStripByQualityPlatformAndLightmaps()
	{
		QualitySettings.SetQualityLevel(1);
		LightmapSettings.lightmaps = new LightmapData[1];
		GameObject needsHigh = null, needsLow = null, baked = null, platform = null;
		Texture texture = new Texture2D(4, 4);
		LoadScene(() => {
			needsHigh = new GameObject("NeedsHigh", typeof(RequiresQuality));
			Scenes.Set(needsHigh.GetComponent<RequiresQuality>(), "requiredQualityLevel", 2);
			needsLow = new GameObject("NeedsLow", typeof(RequiresQuality));
			Scenes.Set(needsLow.GetComponent<RequiresQuality>(), "requiredQualityLevel", 1);
			baked = new GameObject("Unbaked", typeof(NonBakedOnly));
			platform = new GameObject("NotOnMobileOrWeb", typeof(PlatformSpecific));
			Scenes.Set(platform.GetComponent<PlatformSpecific>(), "_android", false);
			Scenes.Set(platform.GetComponent<PlatformSpecific>(), "_webPlayer", false);
			GameObject mip = new GameObject("Mip", typeof(MeshRenderer), typeof(MipmapBias));
			mip.renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTexture = texture };
			Scenes.Set(mip.GetComponent<MipmapBias>(), "_mipmapBias", -0.5f);
		});
		Engine.Step();

		Assert.False(needsHigh.activeSelf);
		Assert.True(needsLow.activeSelf);
		Assert.True(baked == null);
		Assert.True(platform.activeSelf);
		Assert.Equal(-0.5f, texture.mipMapBias);
	}
}
