/*
 * Reveals a SpriteText's string character by character using colour tags, slowing at punctuation.
 * Type stores the text, hides all of it behind a transparent tag and splits it into segments that
 * end at each separator. Update then advances a fractional caret at _typingSpeed, fades in the
 * character behind it and plays a letter sound. When the caret passes a segment end, it clamps
 * there and runs that segment's pause timer before moving on. Skip and the Text setter end typing
 * at once. Start must run before Type, since it builds the colour tags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class TypingText : MonoBehaviour
{	
	[SerializeField]
	private AudioSource _letterAppearingSound = null;
	
	private SpriteText _spriteText = null;
	/// <summary>
	/// Fractional caret in characters: the whole part is the first hidden character, and the
	/// fraction is the alpha of the character before it.
	/// </summary>
	private float _caretPosition = 0.0f;
	private bool _isTyping = false;
	private int _lastCaretPosition = 0;
	/// <summary>
	/// Index into _dialogSegments of the next pause point that Update compares the caret against.
	/// </summary>
	private int _currentSegment = 0;
	private string _halfTransparentColorStr = string.Empty;
	private string _transparentColorStr = string.Empty;
	private string _text = string.Empty;

	#region Timing Values

	[SerializeField]
	private float _typingSpeed = 20.0f; // Characters per second.
	[SerializeField]
	private float _shortPauseTime = 0.25f;
	[SerializeField]
	private float _mediumPauseTime = 0.5f;
	[SerializeField]
	private float _longPauseTime = 1.0f;
	
	#endregion // Timing Values
	
	#region Character Arrays
	
	private string[] _shortPauseArray = new string[] { ",", ":" };
	private string[] _mediumPauseArray = new string[] { "?", "!", ".", ";" };
	private string[] _longPauseArray = new string[] { "..." };
	private List<string> _shortPauseCharacters = new List<string>();
	private List<string> _mediumPauseCharacters = new List<string>();
	private List<string> _longPauseCharacters = new List<string>();
	private Framework.GameTimer _pauseTimer = new Framework.GameTimer(0.0f);
	
	/// <summary>
	/// Holds all separators in one list, short then medium then long, so when two match at the same
	/// position the later entry wins in CalcDialogSegments.
	/// </summary>
	private List<string> _separators = new List<string>();

	#endregion // Character Arrays
	
	#region Segment Parsing Structures

	private struct DialogSegment
	{
		public int targetCharIndex;
		public float pauseLength;
	}

	private List<DialogSegment> _dialogSegments = new List<DialogSegment>();

	#endregion // Segment Parsing Structures
	
	public bool isTyping
	{
		get { return _isTyping; }
	}
	
	public Vector3 currentCaretPosition
	{
		get { return _spriteText.GetInsertionPointPos((int)_caretPosition) ;}
	}

	public string Text
	{
		get { return _text;	}
		set
		{
			_text = value;
			_spriteText.Text = value;
			_spriteText.UpdateMesh();
			_isTyping = false;
		}
	}
	
	/// <summary>
	/// Nothing is visible yet, because the transparent tag prefix hides every character until
	/// Update starts inserting its own tags.
	/// </summary>
	public void Type( string text) 
	{
		_text = text;
		_caretPosition = 0.0f;
		_lastCaretPosition = 0;
		_currentSegment = 0;
		_spriteText.Text = _transparentColorStr+_text;
		_isTyping = true;
		CalcDialogSegments( _text);
	}
	
	void Awake() 
	{
		_spriteText = GetComponent<SpriteText>();
		_spriteText.Text = string.Empty;
		
		_shortPauseCharacters.AddRange( _shortPauseArray);
		_mediumPauseCharacters.AddRange( _mediumPauseArray);
		_longPauseCharacters.AddRange( _longPauseArray);
		
		InitSeparators();
	}
	
	void InitSeparators()
	{
		_separators.Clear();
		_separators.AddRange( _shortPauseCharacters);
		_separators.AddRange( _mediumPauseCharacters);
		_separators.AddRange( _longPauseCharacters);
	}
		
	/// <summary>
	/// Builds a SpriteText colour tag from the float channels, so clear black gives RGBA(0,0,0,0).
	/// </summary>
	string ColorToTag( Color col)
	{
		return string.Format(CultureInfo.InvariantCulture, "RGBA({0},{1},{2},{3})", col.r, col.g, col.b, col.a);
	}
	
	
	/// <summary>
	/// For example, "Hi, you." finds "," at 2 and ends a segment at 3 with the short pause. It then
	/// finds "." at 7 and ends at 8, the string length, so that last segment gets no pause. With no
	/// separator, the single segment ends at the length, and an empty string yields one segment at
	/// 0.
	/// </summary>
	void CalcDialogSegments( string str)
	{
		_dialogSegments.Clear();
		
		int earlistMatch = str.Length;
		int targetCharIndex = 0;
		
		do 
		{
			earlistMatch = str.Length;
			int matchedLen = 0;
			string matchedStr = string.Empty;
			int i;
			for (i = 0; i < _separators.Count; ++i)
			{
				// Grab the earliest occurence of a separator, long or short
				int index = str.IndexOf(_separators[i], targetCharIndex);
				// Using <= lets "..." replace a "." found at the same index, since "..." comes
				// later in _separators.
				if (index <= earlistMatch)
				{
					if (index != -1)
					{
						earlistMatch = index;
						matchedStr = _separators[i];
						matchedLen = _separators[i].Length;
					}
				}
			}
			
			// Set end character as the last matched character + length of matched pattern.
			// This will crawl through the whole string, finding pauses and executing till we reach
			// the end
			targetCharIndex = earlistMatch + matchedLen;
			
			// Calc the pause length if any
			float pauseLength = 0.0f;
			// A separator at the very end adds no pause, because typing stops there anyway.
			if (targetCharIndex!=str.Length)
			{
				if (_longPauseCharacters.Contains(matchedStr))
					pauseLength = _longPauseTime;
				else if (_mediumPauseCharacters.Contains(matchedStr))
					pauseLength = _mediumPauseTime;
				else if (_shortPauseCharacters.Contains(matchedStr))
					pauseLength = _shortPauseTime;
			}
			
			DialogSegment newSegment;
			newSegment.targetCharIndex = targetCharIndex;
			newSegment.pauseLength = pauseLength;
			_dialogSegments.Add( newSegment);
		} 
		while (targetCharIndex<str.Length);
	}
	
	void Start() 
	{
		_transparentColorStr = ColorToTag( new Color(0.0f, 0.0f, 0.0f, 0.0f));
		_halfTransparentColorStr = ColorToTag( new Color(_spriteText.Color.r, _spriteText.Color.g, _spriteText.Color.b, _spriteText.Color.a*0.25f));
	}
	
	public void Skip()
	{
		if (_isTyping)
		{
			_spriteText.Text = _text;
			_isTyping = false;
			_caretPosition = _text.Length;
		}
	}
	
	void Update()
	{
		if (_isTyping)
		{	
			// Execute Pausing.
			if (_pauseTimer.running)
			{	
				// While pausing, the caret does not move, and the timer is stopped once its Update
				// returns true.
				if (_pauseTimer.Update(Time.deltaTime ))
					_pauseTimer.StopTimer();
				
				return;
			}
			
			// At 20 characters per second, a 0.05 second frame advances one character.
			_caretPosition += (_typingSpeed * Time.deltaTime);
			int caretPos = (int)_caretPosition;
			string tempString = _text;
			
			if (caretPos >= tempString.Length)
			{			
				_spriteText.Text = tempString;
				_isTyping = false;
			}	
			else 
			{
				// Apply Pausing at punctuation....
				if (caretPos > _dialogSegments[_currentSegment].targetCharIndex)
				{
					caretPos = _dialogSegments[_currentSegment].targetCharIndex;
					_pauseTimer = new Framework.GameTimer( _dialogSegments[_currentSegment].pauseLength);
					_pauseTimer.Reset();
					++_currentSegment;
				}
				
				if (caretPos > _lastCaretPosition)
				{
					if (_letterAppearingSound != null)
					{
						// Don't want to be playing blanks.
						if (_text.Substring(_lastCaretPosition, caretPos - _lastCaretPosition) != " ")
							_letterAppearingSound.PlayOneShot(_letterAppearingSound.clip);
					}
					
					// Shift the string till there.
					tempString = tempString.Insert(caretPos, _transparentColorStr);
					// On the frame the caret crosses into a new character, the character just
					// behind it starts at alpha zero and fades in over later frames.
					_halfTransparentColorStr = ColorToTag( new Color(1.0f, 1.0f, 1.0f, 0.0f));
					if (caretPos != 0)
						tempString = tempString.Insert(caretPos - 1, _halfTransparentColorStr);
					_spriteText.Text = tempString;
				}
				else
				{
					// Transition Calc. between characters....
					tempString = tempString.Insert(caretPos, _transparentColorStr);
					// For example, a caret of 4.6 with last position 4 gives alpha 0.6 to
					// character 3, while characters from 4 on stay transparent.
					float fraction = _caretPosition - _lastCaretPosition;
					_halfTransparentColorStr = ColorToTag( new Color(1.0f, 1.0f, 1.0f, fraction));
					if (caretPos != 0)
						tempString = tempString.Insert(caretPos - 1, _halfTransparentColorStr);
					_spriteText.Text = tempString;
				}
				
				_lastCaretPosition = caretPos;
			}
		}
	}
}
