/*
 * Binds the settings and controls menus to one player's entry in SaveGameManager.globalSaveData,
 * chosen by the pause menu's player index. When a proxy menu is shown, the saved values are pushed
 * into the elements, and handlers are attached to the elements from MenuElements and to both
 * sliders; edits then write straight into the save data as they happen. When a menu is hidden, the
 * data is saved and the handlers are removed; for the settings menu, quality is also reset to a
 * default. Only player 0 controls the global music, sound, brightness and quality settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SettingsMenuController : MonoBehaviour
{
    /// <summary>
    /// Source of playerIndex; it must be assigned before either menu is shown.
    /// </summary>
    public Menu pauseMenu;
  
    [SerializeField]
    private Menu _settingsMenu;
    [SerializeField]
    private Menu _controlsMenu;

    [SerializeField]
    private MenuElement _invertAim;
    [SerializeField]
    private MenuElement _lookSensitivity;
    [SerializeField]
    private MenuElement _lookSpring;
    [SerializeField]
    private MenuElement _autoAim;
    [SerializeField]
    private MenuElement _musicVolume;
    [SerializeField]
    private MenuElement _soundVolume;
    [SerializeField]
    private MenuElement _qualityValue;
    [SerializeField]
    private MenuElement _brightness;
    [SerializeField]
    private MenuElement _controllerConfig;

    [SerializeField]
    private MenuElementBase _musicElement;
    [SerializeField]
    private MenuElementBase _soundElement;
    [SerializeField]
    private MenuElementBase _qualityElement;
    [SerializeField]
    private MenuElementBase _brightnessElement;
    
    [SerializeField]
    private MenuElementBase _controllerConfigElement;
    [SerializeField]
    private MenuElementBase _layoutMenuElementBase;

    [SerializeField]
    private AudioClip onSoundVolumeChangeAudioClip;

    [SerializeField]
    TwoDimentionalSlider _fireButtonSlider;
    [SerializeField]
    TwoDimentionalSlider _moveButtonSlider;

    [SerializeField]
    private MenuElement _useStaticMoveControlToggle;

    /// <summary>
    /// Lists every value element whose onValueChanged is attached on show and detached on hide; an
    /// element left out of this list is never saved by OnValueChanged.
    /// </summary>
    IEnumerable<MenuElement> MenuElements()
    {
        yield return _invertAim;
        yield return _lookSensitivity;
        yield return _lookSpring;
        yield return _autoAim;
        yield return _musicVolume;
        yield return _soundVolume;
        yield return _qualityValue;
        yield return _brightness;
        yield return _useStaticMoveControlToggle;
        yield return _controllerConfig;
    }

    public int playerIndex
    {
        get
        {
            return pauseMenu.playerIndex;
        }
    }

    /// <summary>
    /// Routes a change to the matching field of the current player's save entry by reference
    /// comparison. Per-player fields are written for any player. Music, sound, brightness and
    /// quality are written only when playerIndex is 0, so for other players those changes are
    /// dropped.
    /// </summary>
    private void OnValueChanged(MenuElement menuElement)
    {
        bool isGlobalSettings = playerIndex == 0;

        if (menuElement == _lookSensitivity)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].lookSensitivity = menuElement.intValue;
        }
        else if (menuElement == _invertAim)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].invertAim = menuElement.booleanValue;
            DebugUtils.Log("player ", playerIndex," invertAim: ", SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].invertAim);
        }
        else if (menuElement == _lookSpring)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].lookSpring = menuElement.booleanValue;
        }
        else if (menuElement == _autoAim)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].autoAim = menuElement.booleanValue;
        }
        else if (menuElement == _useStaticMoveControlToggle)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].useStaticMoveStick = menuElement.booleanValue;
            // The move-stick slider is visible only while the static move stick is enabled.
            _moveButtonSlider.gameObject.SetActive(menuElement.booleanValue);
        }
        else if (menuElement == _controllerConfig)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].gamepadConfiguration = (GamepadConfiguration)menuElement.intValue;
        }
        else if (isGlobalSettings)
        {
            if (menuElement == _musicVolume)
            {
                SingletonBehaviour<SoundManager>.instance.MusicLevel = menuElement.percentageValue;
                SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].musicVolume = menuElement.percentageValue;
            }
            else if (menuElement == _soundVolume)
            {
                SingletonBehaviour<SoundManager>.instance.SoundLevel = menuElement.percentageValue;
                SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].soundVolume = menuElement.percentageValue;
                // Plays the feedback clip after SoundLevel is updated, so it is heard at the new
                // volume.
                SingletonBehaviour<SoundManager>.instance.PlaySound(onSoundVolumeChangeAudioClip);
            }
            else if (menuElement == _brightness)
            {
                // Stored as a fraction: an element value of 75 becomes 0.75.
                SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].brightness = menuElement.intValue / 100f;
                // Every camera in the scene is told to reread brightness; DontRequireReceiver lets
                // cameras without an OnBrightnessChanged handler pass silently.
                foreach (var camera in Object.FindObjectsOfType(typeof(Camera)))
                {
                    (camera as Camera).SendMessage("OnBrightnessChanged", SendMessageOptions.DontRequireReceiver);
                }
            }
            else if (menuElement == _qualityValue)
            {
                SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].quality = menuElement.intValue;
            }
        }
    }

    /// <summary>
    /// Both checks run independently; a slider that is neither of the two writes nothing.
    /// </summary>
    public void SliderMoved(TwoDimentionalSlider slider)
    {
        if (slider == _fireButtonSlider)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].fireButtonOffset = slider.SliderPosition;
        }
        if (slider == _moveButtonSlider)
        {
            SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex].moveStickOffset = slider.SliderPosition;
        }
    }

    /// <summary>
    /// Moves both sliders back to zero offset without writing the save data directly.
    /// </summary>
    void RestoreDefaultSliderPositions()
    {
        _fireButtonSlider.SliderPosition = Vector3.zero;
        _moveButtonSlider.SliderPosition = Vector3.zero;
    }

    /// <summary>
    /// Disabling first calls DismissImmediate; enabling only sets elementEnabled.
    /// </summary>
    void EnableAndDismiss(MenuElementBase element, bool enabled)
    {
        if (enabled == false)
        {
            element.DismissImmediate();
        }
        element.elementEnabled = enabled;
    }
    void OnProxyMenuHidden(Menu menuHidden)
    {
        // Saving happens before unsubscribing, so every edit made while the menu was open is
        // written out; this runs for any proxy menu, not only settings.
        SingletonBehaviour<SaveGameManager>.instance. SaveGlobalData();

        // unsubscribe from events
        foreach (MenuElement menuElement in MenuElements())
        {
            menuElement.onValueChanged -= OnValueChanged;
        }

        _fireButtonSlider.OnValueChanged -= SliderMoved;
        _moveButtonSlider.OnValueChanged -= SliderMoved;

        if (menuHidden == _settingsMenu)
        {
            // In a running game with more than one local player the default quality is set with
            // -1, otherwise with 0.
            if (SingletonBehaviour<GameController>.hasInstance && SingletonBehaviour<GameSession>.instance.numLocalPlayers > 1)
            {
                SingletonBehaviour<QualityController>.instance.SetToDefaultQuality(-1);
            }
            else
            {
                SingletonBehaviour<QualityController>.instance.SetToDefaultQuality(0);
            }
        }
        
        DebugUtils.Log("OnMenuHidden");
        
    }

    void OnProxyMenuShown(Menu menuShown)
    {
        // Values load only for the settings menu, but the handlers below are attached for any
        // shown menu, matching the unconditional detach on hide.
        if (menuShown == _settingsMenu)
        {
            // Set the current values.
            GlobalSaveData globalSaveData = SingletonBehaviour<SaveGameManager>.instance.globalSaveData[playerIndex];

            DebugUtils.Log("OnMenuShown ", globalSaveData.lookSensitivity);

            bool isGlobalSettings = pauseMenu.playerIndex == 0;
            // isMasterClient stays false and isInsideMissionScene ends up true. So the quality
            // element follows isGlobalSettings alone, and the layout element is enabled whenever
            // the controller-config element is not.
            bool isMasterClient = false;
            bool isInsideMissionScene = false;


            isInsideMissionScene = true;

            bool isOuyaBuild = GameSession.isOuyaBuild;

            EnableAndDismiss(_musicElement, isGlobalSettings);
            EnableAndDismiss(_soundElement, isGlobalSettings);
            EnableAndDismiss(_qualityElement, isGlobalSettings && !isMasterClient);
            EnableAndDismiss(_brightnessElement, isGlobalSettings);
            EnableAndDismiss(_controllerConfigElement, isOuyaBuild);
            EnableAndDismiss(_layoutMenuElementBase, (isMasterClient || isInsideMissionScene) && !isOuyaBuild);

            _lookSensitivity.intValue = globalSaveData.lookSensitivity;
            _invertAim.booleanValue = globalSaveData.invertAim;
            _lookSpring.booleanValue = globalSaveData.lookSpring;
            _autoAim.booleanValue = globalSaveData.autoAim;

            // Global values are loaded only for player 0, matching the writes in OnValueChanged;
            // for other players those elements are disabled above.
            if (isGlobalSettings)
            {
                _musicVolume.SetIntValueFromPrecentage(globalSaveData.musicVolume);
                _soundVolume.SetIntValueFromPrecentage(globalSaveData.soundVolume);
                _qualityValue.intValue = globalSaveData.quality;
                // Inverse of the write: 0.75 becomes 75, and because the cast truncates, 0.755
                // also gives 75.
                _brightness.intValue = (int)(globalSaveData.brightness * 100);
            }

            _fireButtonSlider.SliderPosition = globalSaveData.fireButtonOffset;
            _moveButtonSlider.SliderPosition = globalSaveData.moveStickOffset;
            _useStaticMoveControlToggle.booleanValue = globalSaveData.useStaticMoveStick;
            // Slider visibility is restored from the saved toggle, as OnValueChanged does for live
            // changes.
            _moveButtonSlider.gameObject.SetActive(globalSaveData.useStaticMoveStick);
            _controllerConfig.intValue = (int)globalSaveData.gamepadConfiguration;
        }

        // subscribe to events
        foreach (MenuElement menuElement in MenuElements())
        {

            // Attached only after the saved values are pushed in, so loading them does not write
            // back through OnValueChanged.
            menuElement.onValueChanged += OnValueChanged;
        }
        _fireButtonSlider.OnValueChanged += SliderMoved;
        _moveButtonSlider.OnValueChanged += SliderMoved;
        
    }
    
}
