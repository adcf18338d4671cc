/*
 * The title screen's backdrop: while it is in the scene the menus are the title's and the menu music
 * plays. Starting a game plays the elevator entrance (the co-op one for two players), then calls back.
 */
using System;
using System.Collections;
using UnityEngine;

public class TitleMenu : SingletonBehaviour<TitleMenu>
{
	[SerializeField]
	private Animation _elevator;

	[SerializeField]
	private string _enterElevatorClip = "EnterElevator";

	[SerializeField]
	private string _enterElevatorCoopClip = "EnterElevatorCoop";

	void Start()
	{
		MusicManager.instance.StartMenuMusic();
	}

	public void PlayEnterElevatorAnimation(Action onFinish, bool coop)
	{
		StartCoroutine(EnterElevatorRoutine(onFinish, coop ? _enterElevatorCoopClip : _enterElevatorClip));
	}

	private IEnumerator EnterElevatorRoutine(Action onFinish, string clip)
	{
		if (_elevator != null && _elevator[clip] != null)
		{
			_elevator.Play(clip);
			while (_elevator.IsPlaying(clip))
			{
				yield return null;
			}
		}
		onFinish();
	}
}
