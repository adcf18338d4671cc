/*
 * Animated door that opens when something enters its trigger, stays open while the trigger is
 * occupied, and closes itself once the open timer has run out. When isLocked is set, the triggers
 * and the timer leave the door alone, apart from an error sound for players. Only calls to Open
 * and Close move a locked door, and those calls also toggle the closed flag of its nearest AI
 * node. isOpen, the playing animation and the timer together decide each next step. The occlusion
 * portal follows the door each frame.
 */
using UnityEngine;
using Framework;

public class Door : MonoBehaviour
{
	
	TriggerTracker _tracker;
	[SerializeField] MultiSoundBank _openSound;
	[SerializeField] MultiSoundBank _closeSound;
	[SerializeField] MultiSoundBank _errorSound;
	[SerializeField] GameObject _displayObject;
	/// <summary>
	/// Seconds the door stays open after its last opening or its last occupied physics step.
	/// </summary>
	[SerializeField] float _minOpenTime = 3;
	[SerializeField] float _crossFadeTime = .1f;

	/// <summary>
	/// When set, the door is moved only by Open and Close, and its nearest AI node is closed
	/// whenever the door is shut.
	/// </summary>
	public bool isLocked;
	
	OcclusionPortal _occlusionPortal;
	MultiAudioSource _audioSource;
	GameTimer _openTimer;
    public bool isOpen { get; private set; }
    /// <summary>
    /// Nearest AI node at Start. Only locked doors change its closed flag.
    /// </summary>
    AINode _blockedNode;

	void Awake()
    {
        _occlusionPortal = GetComponent<OcclusionPortal>();
        _audioSource = GetComponent<MultiAudioSource>();

        // The timer length is read from _minOpenTime only here.
        _openTimer = new GameTimer(_minOpenTime);
    }

    void Start()
    {
        if (_occlusionPortal != null)
        {
            _occlusionPortal.open = false;
        }

        isOpen = false;

        // Requires an AINodeMap instance. If no closest node is found, the door has no effect on
        // AI.
        _blockedNode = SingletonBehaviour<AINodeMap>.instance.GetClosestNode(transform.position);
        if (isLocked && _blockedNode != null)
        {
            _blockedNode.closed = true;
        }
	}
	
	/// <summary>
	/// silent suppresses only the sound. The call does nothing while the door is open. A locked
	/// door reopens its AI node while it stands open.
	/// </summary>
	public void Open(bool silent = false)
    {
        if (!isOpen)
        {
			if(_audioSource != null && _openSound != null && !silent)
			{
				_audioSource.PlayOneShot(_openSound);
			}
			if(_displayObject != null)
			{
				_displayObject.SetActive(false);
			}

			animation.Play("Door open");

			isOpen = true;
			_openTimer.Reset();

            if (isLocked && _blockedNode != null)
            {
                _blockedNode.closed = false;
            }
		}
	}
	
	//Called by by an invisible trigger, usually some calculated distance away
	//waits for the door to be opened before having the desired effect
	public void OpenFromPartiallyClosed()
    {
        // CrossFade blends from the still-playing close clip into the open clip instead of
        // restarting it. There is no silent option, and the display object and AI node are left as
        // they are.
        if(!isOpen)
        {
			if(_audioSource != null && _openSound != null)
			{
				_audioSource.PlayOneShot(_openSound);
			}

            animation.CrossFade("Door open", _crossFadeTime);

            isOpen = true;
			_openTimer.Reset();
		}
	}
	
    //Detects if a collider has entered the door's trigger.
    //If locked then reject entry and emit a sound
    //If unlocked then open door
    void OnTriggerEnter(Collider other)
    {
        // Trigger entries are ignored unless the game is in the Playing state.
        if(SingletonBehaviour<GameController>.instance.stateMachine.state != GameController.State.Playing)
        {
            return;
        }

        // Only colliders on the player layer hear the error sound from a locked door.
        if(isLocked && !isOpen && _errorSound != null && other.gameObject.layer == LayerPresets.Player)
		{
			_audioSource.PlayOneShot(_errorSound);
		}

        // isOpen is false here, so any running animation is the close clip. The two checks below
        // are exclusive: a normal open when idle, and a cross-fade back to open while closing.
        if (!isLocked && !isOpen && !animation.isPlaying)
        {
            Open();
        }

        if (!isLocked && !isOpen && animation.isPlaying)
        {
            OpenFromPartiallyClosed();
        }
    }

    //The entering collider stays within the door's trigger.
    //Reset the open timer to ensure the door remains open when occupied
	void OnTriggerStay(Collider other)
    {
        // While anything stays inside, the timer keeps restarting, so Update never closes an
        // occupied door. A shut, unlocked door reopens the same way as on entry.
        if( isOpen )
        {
			_openTimer.Reset();
		}
        else if (!isLocked && !animation.isPlaying)
        {
            Open();
        }
        else if (!isLocked && animation.isPlaying)
        {
            OpenFromPartiallyClosed();
        }
	}

    //Plays animation and sound if door is already open
    public void Close() 
    {
        if (isOpen)
        {
            // isLocked is read when the door closes, so a door that was locked while open blocks
            // its node once it shuts.
            animation.Play("Door close");

            isOpen = false;
            if (isLocked && _blockedNode != null)
            {
                _blockedNode.closed = true;
            }
            if (_audioSource != null && _closeSound != null)
            {
                _audioSource.PlayOneShot(_closeSound);
            }
        }
	}

    void Update()
    {
        if (_occlusionPortal != null)
        {
            // The portal stays open during the close clip, so what lies behind the door is still
            // rendered until the door has shut.
            _occlusionPortal.open = isOpen || animation.isPlaying;
        }

        // Only unlocked doors close themselves. A locked door stays open until Close is called.
        if(isOpen && !isLocked)
        {
            _openTimer.Update(Time.deltaTime);

            // Waiting for the animation to finish keeps the open clip from being cut off when
            // _minOpenTime is shorter than the clip.
            if(_openTimer.hasFinished && !animation.isPlaying)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Play, Sample and Stop pose the door at the first frame of the open clip without running it.
    /// The door is then marked shut and its display object is shown again.
    /// </summary>
    void OnRestartLevel()
    {
	    animation.Play("Door open");
	    animation.Sample();
		animation.Stop();
		isOpen = false;
		if (isLocked && _blockedNode != null)
		{
			_blockedNode.closed = true;
		}

		if(_displayObject != null)
		{
			_displayObject.SetActive(true);
		}
	}
}
