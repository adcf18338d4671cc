/*
 * Runs a linear tutorial through Walking, Looking, Navigation, PowerNode and Escape. Public
 * callbacks advance the state only from the expected previous state, and Update moves from
 * PowerNode to Escape once the level alarm is triggered. Each step dismisses open dialog, hides
 * the old instruction, speaks a localized line on every player's HUD dialog system, and then shows
 * instruction text. Steps run as coroutines on a throwaway component that StartRoutine replaces
 * each time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tutorial : MonoBehaviour
{
    enum TutorialState
    {
        Walking,
        Looking,
        Navigation,
        PowerNode,
        Escape,
    }

    [SerializeField]
    private float _timeBeforeFirstInstruction = 2.0f;

    /// <summary>
    /// Controller prompts are used when isOuyaBuild is set or gamepad 0 is available; otherwise
    /// touch prompts are used.
    /// </summary>
    private bool usingController { get { return GameSession.isOuyaBuild || Gamepad.IsGamepadAvailable ( 0 ); } }

    private TutorialState _state = TutorialState.Walking;

    private MonoBehaviour _routineBehaviour;

    private List<Player> _players = new List<Player>();

    IEnumerator Start()
    {
        yield return new WaitForSeconds ( _timeBeforeFirstInstruction );
        // Players are gathered only after the delay, so callbacks that arrive before then act on
        // no players.
        _players.Clear ();
        List<GameObject> playerObjs = SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects ();
        foreach ( GameObject go in playerObjs )
        {
            _players.Add ( go.GetComponent<Player>() );
        }

        // The first step starts only if no callback has already advanced the state during the
        // delay.
        if ( _state == TutorialState.Walking )
        {
            StartRoutine ( DoMoveInstruction () );
        }

    }

    void OnRestartLevel ()
    {
        HideInstruction  ();
        DismissDialog    ();
    }

    IEnumerator DoMoveInstruction ()
    {
        if (this.usingController)
        {
            // Waits for the dialog to finish before it shows the matching instruction text.
            yield return SayDialogOneOff("DLG_TUT_CONTROLLER_MOVE");
            ShowInstruction("TUT_CONTROLLER_MOVE");
        }
        else
        {
            yield return SayDialogOneOff("DLG_TUT_TOUCH_MOVE");
            ShowInstruction("TUT_TOUCH_MOVE");
        }
    }

    IEnumerator DoLookInstruction()
    {
        _state = TutorialState.Looking;
        HideInstruction();
        if (this.usingController)
        {
            yield return SayDialogOneOff("DLG_TUT_CONTROLLER_LOOK");
            ShowInstruction("TUT_CONTROLLER_LOOK");
        } 
        else
        {
            yield return SayDialogOneOff("DLG_TUT_TOUCH_LOOK");
            ShowInstruction("TUT_TOUCH_LOOK");
        }
    }

    IEnumerator DoNavigationInstruction()
    {
        _state = TutorialState.Navigation;
        HideInstruction();
        yield return SayDialogOneOff("DLG_TUT_FIND_NODE");
        ShowInstruction("TUT_FINDNODE");
    }

    IEnumerator DoPowerNodeInstruction()
    {
        DismissDialog();
        _state = TutorialState.PowerNode;
        HideInstruction();
        if (this.usingController)
        {
            yield return SayDialog("DLG_TUT_CONTROLLER_SHOOT_NODE_01", true);
        } 
        else
        {
            yield return SayDialog("DLG_TUT_TOUCH_SHOOT_NODE_01", true);
        }
        // Plays two lines with three-second pauses, then dismisses every panel directly before the
        // instruction appears.
        yield return new WaitForSeconds(3.0f);
        if (this.usingController)
        {
            yield return SayDialog("DLG_TUT_CONTROLLER_SHOOT_NODE_02", false);
        }
        else
        {
            yield return SayDialog("DLG_TUT_TOUCH_SHOOT_NODE_02", false);
        }
        yield return new WaitForSeconds(3.0f);
        foreach (Player p in _players)
        {
            p.playerHUD.dialogSystem.Dismiss();
        }

        ShowInstruction("TUT_SHOOTNODE");
    }

    IEnumerator DoEscapeInstruction()
    {
        DismissDialog();
        _state = TutorialState.Escape;
        HideInstruction();
        yield return SayDialogOneOff("DLG_TUT_ESCAPE");
        ShowInstruction("TUT_ESCAPE");
    }

    void Update ()
    {
        switch ( _state )
        {
            case TutorialState.PowerNode:
                // This is polled each frame, but PowerNodeDestroyed leaves the PowerNode state at
                // once, so it fires only one time.
                if ( SingletonBehaviour<LevelManager>.instance.isAlarmTriggered )
                {
                    PowerNodeDestroyed();
                }
                break;
        }
    }

    void ShowInstruction ( string message )
    {
        foreach (Player player in _players)
        {
            player.playerHUD.ShowInstructionText(message);
        }
    }

    void HideInstruction ()
    {
        foreach (Player player in _players)
        {
            player.playerHUD.HideInstructionText();
        }
    }

    Coroutine SayDialogOneOff ( string message )
    {
        message = Language.Get(message);
        Coroutine coroutine = null;
        foreach (Player player in _players)
        {
            // Only the last player's coroutine is returned, so callers wait on that HUD alone.
            // With no players it is null, and yield then waits one frame.
            coroutine = player.playerHUD.dialogSystem.SayOneOff(message, NSDialogSystem.Character.Agent, true, false);
        }
        
        return coroutine;
    }

    Coroutine SayDialog ( string message, bool open = true )
    {
        message = Language.Get(message);
        Coroutine coroutine = null;
        foreach ( Player player in _players )
        {
            if ( open )
            {
                // open picks SayWithStatic, which DoPowerNodeInstruction uses for its first line,
                // and plain Say for the follow-up line.
                coroutine = player.playerHUD.dialogSystem.SayWithStatic( message, NSDialogSystem.Character.Agent );
            }
            else
            {
                coroutine = player.playerHUD.dialogSystem.Say ( message, NSDialogSystem.Character.Agent );
            }
        }

        return coroutine;
    }

    public void LookRoomReached ()
    {
        if ( _state == TutorialState.Walking )
        {
            StartRoutine ( DoLookInstruction () );
        }
    }

    public void LookRoomExited ()
    {
        if ( _state == TutorialState.Looking )
        {
            StartRoutine( DoNavigationInstruction() );
        }
    }

    public void PowerNodeReached ()
    {
        if ( _state == TutorialState.Navigation )
        {
            StartRoutine ( DoPowerNodeInstruction () );
        }
    }

    void DismissDialog ()
    {
        foreach ( Player player in _players )
        {
            if ( player.playerHUD.dialogSystem.isOpen )
            {
                player.playerHUD.dialogSystem.Dismiss();
            }
        }
    }

    void StartRoutine ( IEnumerator routine )
    {
        // Destroying the previous host component stops the older step's coroutine, so the newest
        // step supersedes it.
        DismissDialog();

        if ( _routineBehaviour != null )
        {
            Destroy( _routineBehaviour );
        }
        _routineBehaviour = gameObject.AddComponent<MonoBehaviour>();

        _routineBehaviour.StartCoroutine( routine );
    }

    public void PowerNodeDestroyed()
    {
        // The state is set before the routine starts so that Update does not call this again on
        // the next frame.
        _state = TutorialState.Escape;
        StartRoutine ( DoEscapeInstruction () );
    }

    public void ElevatorReached ()
    {
        // Ends the tutorial by clearing dialog and instruction text and stopping the current step.
        DismissDialog   ();
        HideInstruction ();
        if ( _routineBehaviour != null )
            _routineBehaviour.StopAllCoroutines ();
    }
}
