/*
 * Turns touches on two HUD buttons into weapon selection steps for the HUD's touch input. Tapping
 * the right button selects the next weapon and tapping the left one selects the previous. A swipe
 * starting on either button that goes past 10 units picks a direction by its sign. Each button
 * gets two delegates: one for taps, and one that tracks the press and the swipe.
 */
using UnityEngine;

public class WeaponSwitcher : MonoBehaviour
{
    [SerializeField]
    private HUD _playerHUD;
    [SerializeField]
    private UIButton _leftButton;
    [SerializeField]
    private UIButton _rightButton;

    /// <summary>
    /// True from a press until a swipe step fires or the pointer is released, so one press yields
    /// at most one swipe step.
    /// </summary>
    private bool _isPressing = false;

    private void SelectNext(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            _playerHUD.touchScreenInput.weaponSelectionDelta = 1;
        }
    }

    private void SelectPrevious(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            _playerHUD.touchScreenInput.weaponSelectionDelta = -1;
        }
    }

    private void Awake()
    {
        _leftButton.AddInputDelegate(SelectPrevious);
        _rightButton.AddInputDelegate(SelectNext);

        _leftButton.AddInputDelegate(InputDelegate);
        _rightButton.AddInputDelegate(InputDelegate);
    }

    private void InputDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                _isPressing = true;
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE:
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
            case POINTER_INFO.INPUT_EVENT.DRAG:
                if (_isPressing)
                {
                    // Swipes are measured horizontally from where the press began. On tablet split
                    // screen they use the vertical axis instead, reversed for any player other
                    // than index 0.
                    float swipeDelta = ptr.devicePos.x - ptr.origPos.x;
                    if (GameSession.instance.isTabletSplitScreen)
                    {
                        if (_playerHUD.playerIndex == 0)
                        {
                            swipeDelta = ptr.devicePos.y - ptr.origPos.y;
                        }
                        else
                        {
                            swipeDelta = ptr.origPos.y - ptr.devicePos.y;
                        }
                    }
                    
                    // The 10-unit threshold ignores small jitter; e.g. a drag from x 100 to 112
                    // gives 12 and selects the next weapon.
                    if (swipeDelta > 10.0f)
                    {
                        _playerHUD.touchScreenInput.weaponSelectionDelta = 1;
                        _isPressing = false;
                    }
                    else if (swipeDelta < -10.0f)
                    {
                        _playerHUD.touchScreenInput.weaponSelectionDelta = -1;
                        _isPressing = false;
                    }
                }
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                _isPressing = false;
                break;
        }
    }
}
