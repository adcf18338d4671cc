/*
 * Starts, fades and stops game music by firing named sound events, and keeps the handle of the
 * current music in _musicId. Each start method stops any tracked music first, then fires its start
 * event with -1 and stores the returned handle. Fade events are fired against the stored handle.
 * Stop methods pass the handle and store whatever the event call returns.
 */
using UnityEngine;

public class MusicManager : SingletonBehaviour<MusicManager>
{
   	/// <summary>
   	/// -1 means no music is tracked, and StopMusic, StopMusicSlow and StopMusicFast do nothing
   	/// while it holds that value.
   	/// </summary>
   	int _musicId = -1;

   public void StartLevelMusic()
   {
		StopMusic();
      if(ScriptableObjectSingleton<LevelMetadata>.instance.currentLevelDetails != null)
      {
         string musicName = ScriptableObjectSingleton<LevelMetadata>.instance.currentLevelDetails.musicName;
         // A level with an empty music name gets no new music, but the StopMusic call above has
         // already ended the previous track. For example, a name of Forest fires
         // Music_Forest_Start.
         if(musicName != string.Empty)
         {
            string musicEvent = "Music_" + musicName + "_Start";
				_musicId = SoundController.FireEvent(musicEvent, -1);
         }
      }
   }
   
	public int StartMusic( string musicEvent )
	{
		StopMusic();
		_musicId = SoundController.FireEvent(musicEvent, -1);

		return _musicId;
	}

	public void FadeMusicOnAlarm()
	{
		SoundController.FireEvent("Music_Game_FadeOnAlarm", _musicId);
	}

	public void FadeMusic(string musicEvent)
	{		
		SoundController.FireEvent(musicEvent, _musicId);
	}

	public void FadeMusicIntoMenu()
	{
		SoundController.FireEvent("Music_Game_FadeIntoMenu", _musicId);
	}

	public void FadeMusicOutOfMenu()
	{
		// The alarm variant is used only when a LevelManager exists and reports the alarm as
		// triggered; with no LevelManager the plain fade is fired.
		if(SingletonBehaviour<LevelManager>.hasInstance && SingletonBehaviour<LevelManager>.instance.isAlarmTriggered)
		{
			SoundController.FireEvent("Music_Game_FadeOutOfMenu_Alarm",_musicId);
		}
		else
		{
			SoundController.FireEvent("Music_Game_FadeOutOfMenu",_musicId);
		}
	}

	public bool StopMusic()
	{
		if(_musicId != -1)
		{
			_musicId = SoundController.FireEvent("Music_MainMenu_Stop", _musicId);
			return true;
		}

		return false;
	}
	
	public void StopLevelMusic()
	{
		// Unlike StopMusic, this fires even when no handle is tracked, passing -1.
		_musicId = SoundController.FireEvent("Music_Stop", _musicId);
	}

	public void StartMenuMusic()
	{
		StopMusic();
		_musicId = SoundController.FireEvent("Music_MainMenu_Start", -1);
	}

	public void StopMenuMusic()
	{
		_musicId = SoundController.FireEvent("Music_MainMenu_Stop", _musicId);
	}

	public void StartBossMusic()
	{
		StopMusic();
		_musicId = SoundController.FireEvent("Music_Boss_Start", -1);
	}

	public void StartMiniBossMusic()
	{
		StopMusic();
		_musicId = SoundController.FireEvent("Music_MiniBoss_Start", -1);
	}

	public void StartBossEscapeMusic()
	{
		StopMusic();
		_musicId = SoundController.FireEvent("Music_Boss_Escape_Start", -1);
	}

	public void StartLevelEndMusic()
	{
		StopMusic();
		_musicId = SoundController.FireEvent("Music_Level_End_Start", -1);
	}

	public bool StopMusicSlow()
	{
		if(_musicId != -1)
		{
			_musicId = SoundController.FireEvent("Music_Stop_Slow", _musicId);
			return true;
		}
		
		return false;
	}
	
	public bool StopMusicFast()
	{
		if(_musicId != -1)
		{
			_musicId = SoundController.FireEvent("Music_Stop_Fast", _musicId);
			return true;
		}

		return false;
	}
}
