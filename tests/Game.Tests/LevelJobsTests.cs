/*
 * The level jobs: a level starts (players spawned, music, entrance open), doors open on approach
 * and close after their time, locked doors buzz, the end switch raises the alarm and opens the
 * locked doors, the exit ends the level with the campaign saved, a restart puts objects back, the
 * cutscene plays its shots, and named sounds start, fade and stop.
 */
using UnityEngine;
using Xunit;

public class LevelJobsTests : EngineTest
{
	static void StartLevel()
	{
		Engine.Boot("Level1");
		Engine.Run(120);
	}

	static GameObject Player()
	{
		return PlayerManager.instance.GetPlayerObjects()[0];
	}

	[Fact]
	public void ALevelStartsWithPlayersMusicAndAnOpenEntrance()
	{
		StartLevel();

		Assert.Equal(GameController.State.Playing, GameController.instance.stateMachine.state);
		Assert.Single(PlayerManager.instance.GetPlayerObjects());
		Assert.True(GameObject.FindWithTag("Entrance").GetComponent<Door>().isOpen);
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Music_Game_Start" && s.isPlaying);
	}

	[Fact]
	public void DoorsOpenOnApproachCloseAfterTheirTimeAndLockedDoorsBuzz()
	{
		StartLevel();
		Door door = GameObject.Find("Door").GetComponent<Door>();
		Door locked = GameObject.Find("LockedDoor").GetComponent<Door>();

		Player().transform.position = door.transform.position;
		Engine.Run(2);
		Assert.True(door.isOpen);
		Player().transform.position = Vector3.zero;
		Engine.Run(30);
		Assert.True(door.isOpen);
		Engine.Run(90);
		Assert.False(door.isOpen);

		Player().transform.position = locked.transform.position;
		Engine.Run(2);
		Assert.False(locked.isOpen);
		Assert.True(locked.GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void TheEndSwitchRaisesTheAlarmAndOpensTheLockedDoors()
	{
		StartLevel();

		Player().transform.position = GameObject.Find("EndSwitch").transform.position;
		Engine.Run(30);

		Assert.True(LevelManager.instance.isAlarmTriggered);
		Assert.True(GameObject.Find("LockedDoor").GetComponent<Door>().isOpen);
		Assert.True(Object.FindObjectOfType<AlarmSiren>().isActivated);
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "AlarmMusic" && s.isPlaying);
	}

	[Fact]
	public void TheExitEndsTheLevelAndSavesTheCampaignAtTheNextLevel()
	{
		StartLevel();
		SaveGameManager.instance.SelectSlot(false, 0);

		Player().transform.position = Object.FindObjectOfType<LevelExit>().transform.position;
		Engine.Run(200);

		Assert.Equal(GameController.State.Ending, GameController.instance.stateMachine.state);
		Assert.False(GameObject.FindWithTag("Exit").GetComponent<Door>().isOpen);
		Assert.Equal("Level2", Framework.SaveSystem.LoadGameData<SaveGame>(60).currentLevel);
	}

	[Fact]
	public void ARestartPutsTheLevelBack()
	{
		StartLevel();
		Player().transform.position = GameObject.Find("EndSwitch").transform.position;
		Engine.Run(30);
		Assert.True(Object.FindObjectOfType<EndSwitch>().isPressed);

		GameController.instance.RestartLevel();
		Engine.Run(10);

		Assert.False(Object.FindObjectOfType<EndSwitch>().isPressed);
		Assert.False(Object.FindObjectOfType<AlarmSiren>().isActivated);
		Assert.Equal(GameController.State.Playing, GameController.instance.stateMachine.state);
	}

	[Fact]
	public void NamedSoundsStartFadeAndStop()
	{
		StartLevel();

		int id = SoundController.FireEvent("Music_Game_Start", -1);
		Assert.True(SoundController.instance.IsPlaying(id));
		Assert.Equal(id, SoundController.FireEvent("Music_Game_FadeOnAlarm", id));
		Assert.Equal(-1, SoundController.FireEvent("Music_Stop", id));
		Assert.False(SoundController.instance.IsPlaying(id));
		Assert.Equal(-1, SoundController.FireEvent("No_Such_Event", -1));

		SoundManager.instance.StopAllSounds(stopLoops: true);
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.name.StartsWith("Music_") && s.isPlaying);
	}

	[Fact]
	public void TheCutscenePlaysItsShotsInTurnWithTheirSoundLoops()
	{
		Engine.Boot(LevelScenes.Cutscene);
		Engine.Run(5);
		Assert.Contains(Object.FindObjectsOfType<Cutscene>(), c => c.name.StartsWith("Shot1"));
		CutsceneController.instance.StartSoundLoop("Music_Game");
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Music_Game_Start" && s.isPlaying);

		Engine.Run(90);
		Assert.Contains(Object.FindObjectsOfType<Cutscene>(), c => c.name.StartsWith("Shot2") && c.gameObject.activeSelf);
		Assert.DoesNotContain(Object.FindObjectsOfType<Cutscene>(), c => c.name.StartsWith("Shot1"));
	}
}
