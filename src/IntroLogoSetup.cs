/*
 * Before the cutscene starts, renames its first shot to one of two serialized intro names, using
 * the first only when the build's publisher preference equals that exact string.
 */
using UnityEngine;

public class IntroLogoSetup : MonoBehaviour 
{
	[SerializeField]
	private string _crescentMoonIntro = "Game Intro";
	[SerializeField]
	private string _nonCrescentMoonIntro = "Game Intro_NO_CM";

	void Awake()
	{
		CutsceneController cutscene = GetComponent<CutsceneController>();
		if (null != cutscene)
		{
			if ( BuildPrefs.GetString("publisher", string.Empty) == "Crescent Moon Games" )
				cutscene._cutsceneShots[0].name = _crescentMoonIntro;
			else
				cutscene._cutsceneShots[0].name = _nonCrescentMoonIntro;
		}
	}
}
