/*
 * Melts the camera's own picture downward by rendering it once into a half-size texture and then
 * animating a shader over that frozen image. PerformMelt captures the frame, hands it to the
 * material, enables the component and starts MeltRoutine. MeltRoutine drives the material's
 * _MeltAmount from 0 towards 1 in real time and then disables the component again.
 * RenderImageEffect draws the captured image through the material while the component is enabled.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Melts the camera that this script is attached to by capturing
/// the camera's current state and using it as the input into an
/// effect that makes it melt downward. This script is attached to
/// the camera that is being captured in order to avoid camera order
/// issues that arise when using RenderTextures.
/// </summary>
public class ScreenMelt : MonoBehaviour
{
    #region Inspector Vars
    
    [SerializeField]
    private Material _screenMeltMaterial;
    
    [SerializeField]
    private float _meltSpeed = 1f;
    
    [SerializeField]
    private float _meltDelay = 0.3f;
    
    #endregion
    
    #region Private Vars
    
    private RenderTexture _capturedScreen;
    
    #endregion
    
    #region MonoBehaviour Messages
    
    /// <summary>
    /// The copy lets melt values change per instance without writing into the shared material
    /// asset.
    /// </summary>
    void Awake()
    {
        // Use a temporary local material
        _screenMeltMaterial = new Material(_screenMeltMaterial);
        
        // Reset the captured screen image
        _capturedScreen = null;
    }
    
    void OnDestroy()
    {
        // Destroying the texture releases it
        Destroy(_capturedScreen);
        Destroy(_screenMeltMaterial);
    }
    
    #endregion
    
    #region Camera Image Editing
    
    void OnPostRender()
    {
        RenderImageEffect();
    }
    
    /// <summary>
    /// Renders the image effect for a screen melt.
    /// </summary>
    public void RenderImageEffect()
    {
        // Apply the captured screen to the effect camera into the screen
        Graphics.Blit(_capturedScreen, _screenMeltMaterial);
    }
    
    #endregion
    
    #region Screen Melt
    
    public void PerformMelt()
    {
        // The texture is created once and reused by later melts, so its size follows the viewport
        // at the first melt only.
        if(_capturedScreen == null)
        {
            // Half resolution with a 16-bit depth buffer, e.g. a full 1920x1080 viewport gives
            // 960x540.
            _capturedScreen = new RenderTexture(
                Mathf.RoundToInt(Screen.width * camera.rect.width * 0.5f), 
                Mathf.RoundToInt(Screen.height * camera.rect.height * 0.5f), 
                16
                );
        }
        
        // Capture the current state of the camera
        RenderTexture originalTexture = camera.targetTexture;
        // The target texture is swapped in only for this one manual render and then restored, so
        // normal rendering goes on unchanged.
        camera.targetTexture = _capturedScreen;
        camera.Render();
        camera.targetTexture = originalTexture;
        
        // Assign the captured screen to the shader to allow blending
        _screenMeltMaterial.SetTexture("_MeltTex", _capturedScreen);
        
        // Enable the script to allow the image effect call
        enabled = true;
        
        StartCoroutine(MeltRoutine());
    }
    
    private IEnumerator MeltRoutine()
    {
        float t = 0f;
        
        // Wait for the next frame to update the texture
        _screenMeltMaterial.SetFloat("_MeltAmount", t);
        yield return null;
        
        // Wait a bit to show the background before melting
        yield return CoroutineUtils.WaitForRealSeconds(_meltDelay);
        
        // Timing uses realtimeSinceStartup, so the melt runs even when Time.timeScale is zero;
        // with _meltSpeed 2 it takes about half a second.
        while(t < 1f)
        {
            _screenMeltMaterial.SetFloat("_MeltAmount", t);
            
            // Update timer
            float realTime = Time.realtimeSinceStartup;
            
            yield return null;
            
            t += (Time.realtimeSinceStartup - realTime) * _meltSpeed;
        }
        
        // Only want it's rendering to display when necessary to avoid
        // Wasting resources
        enabled = false;
    }
    
    #endregion
}
