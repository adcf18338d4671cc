/*
 * The boot scene: Starter survives the load, records the screen size and loads the main menu. The
 * scenes that the start setting names start as the boot scene would leave them; a locked level of
 * the full game or an unknown scene is not loaded.
 */
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
	[Fact]
	public void BootLoadsMainMenuAndKeepsStarter()
	{
		Engine.SetScreenSize(800, 480);
		Engine.Boot(Scenes.Boot);
		Engine.Run(3);

		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType(typeof(Starter)));
		Assert.Equal(800, Starter.nativeScreenWidth);
		Assert.Equal(480, Starter.nativeScreenHeight);
	}

	[Theory]
	[InlineData("BossLevel")]
	[InlineData("Cutscene")]
	[InlineData("PlayerRange")]
	[InlineData("PlayerCourse")]
	public void EachSceneTheStartSettingNamesHasTheSessionAndMenus(string scene)
	{
		string log = Output(() =>
		{
			Engine.Boot(scene);
			Engine.Run(30);
			Engine.SetKey(KeyCode.Escape, true);
			Engine.Run(5);
		});
		Assert.DoesNotContain("Exception", log);
		Assert.True(GameSession.hasInstance && MultiplayerVotingSystem.hasInstance);
	}

	[Fact]
	public void ALockedFullGameLevelIsNotStartedAndAnUnknownSceneLeavesTheSceneAsItWas()
	{
		Engine.Boot("Level2");
		Assert.Null(Application.loadedLevelName);
		Assert.Null(GameObject.Find("Level"));

		Engine.Boot(MenuScenes.MainMenu);
		Application.LoadLevel("Nowhere");
		Engine.Run(2);
		Assert.Equal(MenuScenes.MainMenu, Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("Title"));
	}
}
