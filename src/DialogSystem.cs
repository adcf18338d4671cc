/*
 * Drives a HUD dialog panel that opens, types a message with auto-scroll, and can wait for a click
 * or gamepad Cross before it continues. Say and SayOneOff both call StopRoutines first, so a new
 * message replaces the one being typed. SayOneOff adds a closing step that dismisses the panel.
 * _isOpen tracks the panel state for BringIn and Dismiss, and SaySequence opens the panel itself
 * when needed.
 */
using UnityEngine;
using System.Collections;

public class DialogSystem : MonoBehaviour
{
	[SerializeField]
	private UIPanel _panel;

	[SerializeField]
	protected TypingText _text;

	[SerializeField]
	private UIScrollList _scrollList;

	[SerializeField]
	private AudioSource _openingSound;

	[SerializeField]
	private AudioSource _finishedSound;

	[SerializeField]
	private GameObject _waitingForInputObject;

	[SerializeField]
	private float _scrollAfterTypingTime;

	/// <summary>
	/// Guards BringIn and Dismiss so each acts, and plays its sound, only on a real change of
	/// state.
	/// </summary>
	private bool _isOpen = false;

	private Routine _sayRoutine;

	private Routine _oneOffRoutine;

    public bool isTransitioning { get { return _panel.IsTransitioning; } }
    public bool isOpen { get { return _isOpen; } }
	
	protected virtual void Start ()
	{
		// Empty Routines give StopRoutines objects to act on before any message has been said.
		_sayRoutine = new Routine( null );
		_oneOffRoutine = new Routine( null );

		if ( _waitingForInputObject != null )
		{
			_waitingForInputObject.SetActive(false);
		}

	}

	public void BringIn ()
	{
		if ( !_isOpen )
		{
			_panel.BringIn ();
			_isOpen = true;
			
			// Clears the previous message so stale text is not shown while the panel animates in.
			_text.Text = string.Empty;
			
			if ( _waitingForInputObject != null )
			{
				_waitingForInputObject.SetActive(false);
			}
			
			if ( _openingSound != null ) 
			{
				_openingSound.PlayOneShot( _openingSound.clip );
			}
		}
	}

	public void Dismiss ()
	{
		if ( _isOpen && _panel != null )
		{
			_panel.Dismiss ();
			_isOpen = false;

			if ( _waitingForInputObject != null )
			{
				_waitingForInputObject.SetActive(false);
			}
			
			if ( _openingSound != null )
			{
				_openingSound.PlayOneShot( _openingSound.clip );
			}
		}
	}

	private Coroutine Say_Internal ( string message, bool allowInput = false )
	{
		StopRoutines();

		_sayRoutine = new Routine (SaySequence (message, allowInput));

		return _sayRoutine.coroutine;
	}

	public Coroutine Say ( string message, bool allowInput = false )
	{
		return Say_Internal ( message, allowInput );
	}

	protected IEnumerator SaySequence ( string message, bool allowInput = false )
	{
		if (!_isOpen)
		{
			BringIn ();
		}

		while ( isTransitioning )
		{
			yield return 0;
		}

		_text.Type 	( message );

		_scrollList.ScrollPosition = 0.0f;
		_scrollList.RepositionItems();
		// This is the visible window in the scroll list's local space, centred on its origin; the
		// caret is tested against it below.
		Rect rect = new Rect( -_scrollList.viewableArea.x * 0.5f, 
		                       -_scrollList.viewableArea.y * 0.5f, 
		                      _scrollList.viewableArea.x, 
		                      _scrollList.viewableArea.y );

		bool skip = false;

		float typingFinishedTime = Time.timeSinceLevelLoad;

		// The loop runs while text is typing and for _scrollAfterTypingTime after it stops,
		// because typingFinishedTime is refreshed on every typing frame. For example, with 1.5 and
		// typing ending at 10 s, the loop ends at 11.5 s. A skip press ends it at once.
		while ( _text != null && ( _text.isTyping || Time.timeSinceLevelLoad < typingFinishedTime + _scrollAfterTypingTime ) && !skip )
		{
			if (_text.isTyping)
			{
				typingFinishedTime = Time.timeSinceLevelLoad;
			}

			if ( allowInput )
			{
				skip = GetSkipInput ();
				
				if (skip)
				{
					_text.Skip ();
				}
			}

			Vector3 worldPos = _text.currentCaretPosition;
			Vector3 localPos = _scrollList.transform.InverseTransformPoint ( worldPos );
			
			if ( !rect.Contains( localPos ) )
			{
				// The scroll advances one unit per second while the caret sits outside the visible
				// window.
				_scrollList.ScrollPosition += 1 * Time.deltaTime;
			}

			yield return 0;
		}
		
		if (allowInput)
		{
			if ( _waitingForInputObject != null )
			{
				_waitingForInputObject.SetActive(true);
			}
			
			if (_finishedSound != null)
			{
				_finishedSound.Play ();
			}

			// Waits for a fresh press, because GetSkipInput reports only the frame a button goes
			// down.
			while ( !GetSkipInput() )
			{
				yield return 0;
			}
			
			if ( _waitingForInputObject != null )
			{
				_waitingForInputObject.SetActive(false);
			}
		}
	}

	private void StopRoutines ()
	{
		if ( _oneOffRoutine != null )
		{
			_oneOffRoutine.Kill ();
		}
		
		if ( _sayRoutine != null )
		{
			_sayRoutine.Kill ();
		}
	}

	public Coroutine SayOneOff ( string message, bool allowInput = false )
	{
		StopRoutines ();

		_oneOffRoutine = new Routine (SayOneOffSequence (message, allowInput));
		
		return _oneOffRoutine.coroutine;
	}

	private bool GetSkipInput ()
	{
		return Input.GetMouseButtonDown ( 0 ) ||
			Gamepad.GetButtonDown ( Gamepad.Button.Cross, 0 );
	}

	protected IEnumerator SayOneOffSequence ( string message, bool allowInput = false)
	{
		yield return Say_Internal ( message, allowInput);

		if ( !allowInput )
		{
			// With no input to end the message, it stays readable for three seconds before the
			// panel closes.
			yield return new WaitForSeconds( 3.0f );
		}

		Dismiss ();
	}

	void OnLevelWasLoaded ( int newLevel )
	{
		// On a level load, both Routines and every coroutine on this component are stopped.
		StopRoutines();
		StopAllCoroutines ();
	}
}
