/*
 * The boot scene: Starter survives the load, records the screen size and loads the main menu.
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
}
