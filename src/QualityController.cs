/*
 * Chooses the engine quality level, from the saved preference plus an offset or from an explicit
 * request, and then applies the settings tied to that level. Every change runs the same steps in a
 * fixed order: shader LOD, physics step, then the resolution, which comes after the LOD, and then
 * the per-level CustomSettings. SetToDefaultQuality and SetQuality also broadcast
 * OnQualitySettingsChanged to every GameObject. The native screen size is recorded once in Awake
 * and becomes the base for scaled mobile resolutions.
 */
using System;
using UnityEngine;

/// <summary>
/// Responsible for managing quality settings.
/// </summary>
[ExecuteInEditMode]
public class QualityController : SingletonBehaviour<QualityController>
{
    [Serializable]
    // Custom game-specific quality settings
    public class CustomSettings
    {
        /// <summary>
        /// Per-level defaults. Entries come from the inspector array, indexed by quality level.
        /// </summary>
        public float drawDistance = 200.0f;
        public bool enableFog = true;
    }

    #region Inspector Variables
    
    [SerializeField]
    private CustomSettings[] _customSettings;

    #endregion
    
    public static int nativeScreenWidth { get; private set; }

    public static int nativeScreenHeight { get; private set; }
    
    /// <summary>
    /// Set by UpdateCustomSettings to the entry for the current level. Until Start has run it is
    /// unset.
    /// </summary>
    public CustomSettings customSettings { get; private set; }

    public override void Awake()
    {
        // Need to call base
        base.Awake();

        // Only the surviving singleton records the size, and it stores it as landscape: the larger
        // side is the width, so a 1080x1920 report is kept as 1920x1080.
        if (this == instance)
        {
            nativeScreenWidth = Mathf.Max(Screen.width, Screen.height);
            nativeScreenHeight = Mathf.Min(Screen.width, Screen.height);
        }
    }

    private void NotifyQualitySettingsChanged()
    {
        // Send a notification to the objects in the scene
        // to perform their own quality settings adjustments
        GameObject[] objects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        foreach (var obj in objects)
        {
            // Objects without an OnQualitySettingsChanged method are skipped. Each call goes to
            // every GameObject that FindObjectsOfType returns, so the cost grows with the number
            // of objects in the scene.
            obj.SendMessage(
                "OnQualitySettingsChanged", 
                SendMessageOptions.DontRequireReceiver
                );
        }
    }

    void Start()
    {
        // Called before all general Start() methods
        FindBestQualityLevel();

        UpdateShaderLOD();
        UpdateTimeDelta();

        // Call after shader LOD update
        UpdateResolution();
        
        // Update the custom settings for the current quality level
        UpdateCustomSettings();
    }

    /// <summary>
    /// The settings are reapplied and listeners notified only when the saved level plus the offset
    /// differs from the current level. Otherwise nothing happens.
    /// </summary>
    public void SetToDefaultQuality(int qualityOffset = 0)
    {
        // If we found a quality level to use via the SaveGameManager
        if(FindBestQualityLevel(qualityOffset))
        {
            UpdateShaderLOD();
            UpdateTimeDelta();

            // Call after shader LOD update
            UpdateResolution();

            // Update the custom settings for the current quality level
            UpdateCustomSettings();

            NotifyQualitySettingsChanged();
        }
    }

    public void SetQuality(int qualityLevel)
    {
        // Has the quality been changed?
        if(QualitySettings.GetQualityLevel() != qualityLevel)
        {
            QualitySettings.SetQualityLevel(qualityLevel);
            UpdateShaderLOD();
            UpdateTimeDelta();

            // Call after shader LOD update
            UpdateResolution();

            // Update the custom settings for the current quality level
            UpdateCustomSettings();

            NotifyQualitySettingsChanged();
        }
    }
    
    /// <summary>
    /// The result is true only when the level was actually changed. Example: a saved value of 1
    /// becomes 2; an offset of -1 gives 1, which is then clamped to the range from 0 to
    /// names.Length-1. A shifted value of -1 is treated as having no preference and returns false.
    /// </summary>
    private bool FindBestQualityLevel(int qualityOffset = 0)
    {
        // Get the quality preference
        int quality = SaveGameManager.instance.globalSaveData[0].quality + 1; // Save data has negative indexes

        // Make sure a value has actually been saved to the quality preference
        if(quality != -1)
        {
            // Make sure it's clamped within reasonable quality levels
            quality = Mathf.Clamp(
                quality + qualityOffset, 
                0, 
                QualitySettings.names.Length - 1
                );

            if(quality != QualitySettings.GetQualityLevel())
            {
                // The second argument applies the expensive changes immediately as well.
                QualitySettings.SetQualityLevel(quality, true);
                return true;
            }
        }

        return false;
    }

    private void UpdateTimeDelta()
    {
        // By default the game runs at 60 FPS
        if(QualitySettings.GetQualityLevel() <= 1)
        {
            // This runs at 30 FPS
            Time.fixedDeltaTime = 1f / 30f;
        }
        else
        {
            // Return the time step to the default
            Time.fixedDeltaTime = 1f / 50f;
        }
    }

    private void UpdateShaderLOD()
    {
        // This enables us to disable certain shaders in certain instances
        switch(QualitySettings.GetQualityLevel())
        {
            case 0:

                // This prevents normal-mapping from being enabled
                Shader.globalMaximumLOD = 150;
                break;

            case 1:

                // This prevents parallax-mapping from being enabled
                Shader.globalMaximumLOD = 200;
                break;
            
            case 2:
                
                // This prevents bump-specular-mapping from being enabled
                Shader.globalMaximumLOD = 250;
                break;
            
            // Levels 3 and up, and any level beyond those listed, all get 300.
            default:
                
                Shader.globalMaximumLOD = 300;
                break;
        }
    }

    private void UpdateResolution()
    {
        // This script does nothing so far on desktop machines
        if(Application.platform == RuntimePlatform.Android)
        {
            // The GameSession build flag selects fixed resolutions instead of native-based ones.
            if(GameSession.isOuyaBuild)
            {
                if(QualitySettings.GetQualityLevel() >= 2)
                {
                    Screen.SetResolution(1280, 720, true);
                }
                else
                {
                    Screen.SetResolution(1136, 640, true);
                }
            }
            else
            {
                // Levels 0 and 1 scale the recorded native size by 0.75, e.g. 1920x1080 becomes
                // 1440x810.
                if(QualitySettings.GetQualityLevel() < 2)
                {
                    // Lower the resolution by 25%
                    Screen.SetResolution(
                        Mathf.RoundToInt(0.75f * nativeScreenWidth),
                        Mathf.RoundToInt(0.75f * nativeScreenHeight),
                        true
                        );
                }
                else
                {
                    Screen.SetResolution(nativeScreenWidth, nativeScreenHeight, true);
                }
            }
        }
    }

    private void UpdateCustomSettings()
    {
        int qualityLevel = QualitySettings.GetQualityLevel();

        // Levels beyond the array reuse its last entry, e.g. with 3 entries, level 5 maps to entry
        // 2.
        if(qualityLevel < _customSettings.Length)
        {
            customSettings = _customSettings[qualityLevel];
        }
        else
        {
            customSettings = _customSettings[_customSettings.Length - 1];
        }
    }
}
