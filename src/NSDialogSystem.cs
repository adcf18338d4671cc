/*
 * Drives the radio dialog on top of DialogSystem. Each public Say call cancels the running dialog
 * coroutine, starts a new one and returns its Coroutine so callers can yield on it. The static
 * variants first show the Noise face and transmission text, wait for the panel transition, then
 * play the noise sound for one second before switching to the speaker's face. SetCharacter records
 * _lastActiveCharacter so the next switch knows which face to dismiss.
 */
using System.Collections;
using UnityEngine;

public class NSDialogSystem : DialogSystem
{
	public enum Character
	{
		Agent,
		AI,
		Noise,
		None
	}

	/// <summary>
	/// Indexed by Character value: Agent is element 0, AI 1, Noise 2.
	/// </summary>
	[SerializeField]
	private UIPanel[] _characterFaces;

	[SerializeField]
	private AudioSource _noiseSound;

	private Routine _dialogRoutine;

	private Character _lastActiveCharacter = Character.None;

	protected override void Start()
	{
		base.Start();
		// An empty routine, so the first Say call has something to Kill.
		_dialogRoutine = new Routine(null);
	}

	public Coroutine SayWithStatic(string message, Character ch)
	{
		_dialogRoutine.Kill();
		_dialogRoutine = new Routine(SayWithStaticRoutine(message, ch));
		return _dialogRoutine.coroutine;
	}

	public Coroutine Say(string message, Character ch)
	{
		_dialogRoutine.Kill();
		_dialogRoutine = new Routine(SayRoutine(message, ch));
		return _dialogRoutine.coroutine;
	}

	private IEnumerator SayWithStaticRoutine(string message, Character ch)
	{
		SetCharacter(Character.Noise);
		BringIn();
		_text.Text = Language.Get("DLG_TRANSMISSION");
		while (isTransitioning)
		{
			yield return 0;
		}
		_noiseSound.Play();
		yield return new WaitForSeconds(1f);
		SetCharacter(ch);
		_noiseSound.Stop();
		yield return base.Say(message, false);
	}

	private IEnumerator SayRoutine(string message, Character ch)
	{
		SetCharacter(ch);
		yield return base.Say(message, false);
	}

	private IEnumerator NS_SayOneOffWithStatic(string message, Character ch, bool useStatic = true, bool allowInput = false)
	{
		if (useStatic)
		{
			SetCharacter(Character.Noise);
			BringIn();
			_text.Text = Language.Get("DLG_TRANSMISSION");
			while (isTransitioning)
			{
				yield return 0;
			}
			_noiseSound.Play();
			yield return new WaitForSeconds(1f);
			_noiseSound.Stop();
		}
		SetCharacter(ch);
		yield return base.SayOneOff(message, allowInput);
		// After the message, clears the faces and waits for that transition before emptying the
		// text.
		SetCharacter(Character.None);
		while (isTransitioning)
		{
			yield return 0;
		}
		_text.Text = string.Empty;
	}

	public Coroutine SayOneOff(string message, Character ch, bool useStatic = true, bool allowInput = false)
	{
		_dialogRoutine.Kill();
		_dialogRoutine = new Routine(NS_SayOneOffWithStatic(message, ch, useStatic, allowInput));
		return _dialogRoutine.coroutine;
	}

	public void SetCharacter(Character ch)
	{
		for (int i = 0; i < _characterFaces.Length; i++)
		{
			if (i == (int)ch)
			{
				_characterFaces[i].BringIn();
			}
			else if (i == (int)_lastActiveCharacter)
			{
				_characterFaces[i].Dismiss();
			}
			else
			{
				// Faces that are neither requested nor previously shown are hidden at once by
				// setting their alpha to zero.
				_characterFaces[i].GetComponent<AutoSpriteBase>().Color = new Color(1f, 1f, 1f, 0f);
			}
		}
		_lastActiveCharacter = ch;
	}
}
