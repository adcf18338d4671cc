/*
 * Dissolves a set of renderers by swapping their shared materials for copies that use a dissolve
 * shader and texture, then animates the copies' "_Dissolve" value between 0 and 1. The copies are
 * built on the first DissolveIn or DissolveOut call and reused after that. Renderers that share a
 * source material also share its copy. When a dissolve-in reaches 1, Reset puts the original
 * materials back. GetMaterials exposes both sets.
 */
using System.Collections.Generic;
using UnityEngine;

public class DissolveEffect : MonoBehaviour
{
    [SerializeField] Shader _dissolveEffectShader;
    [SerializeField] Texture2D _dissolveTexture;
    [SerializeField] Renderer[] _targetRenderers;
    [SerializeField] float _dissolveSpeed = 1;
    [SerializeField] Vector2 _dissolveTextureScale = Vector2.one;

    /// <summary>
    /// True while Update is moving the value. Only a finished dissolve-in clears it.
    /// </summary>
    bool _dissolving;
    /// <summary>
    /// Direction of the animation: toward 1 when true, toward 0 when false.
    /// </summary>
    bool _dissolvingIn;
    float _dissolveValue;

    /// <summary>
    /// Index-aligned with _targetRenderers and captured only once, on the first switch.
    /// </summary>
    Material[] _originalMaterials;
    Material[] _dissolveMaterials;
    /// <summary>
    /// Maps each original shared material to its dissolve copy, so each distinct source material is
    /// copied only once.
    /// </summary>
    Dictionary<Material, Material> _materialMapping;

    #region Reset
    /// <summary>
    /// Restores the originals captured on the first switch, and does nothing before that. It leaves
    /// the cached copies and the animation flags untouched.
    /// </summary>
    public void Reset()
    {
        if ( _originalMaterials != null )
        {
            for ( int i = 0; i < _targetRenderers.Length; i++ )
            {
                _targetRenderers[i].sharedMaterial = _originalMaterials[i];
            }
        }
    }
    #endregion

    #region Getters
    /// <summary>
    /// Returns a new list with the originals first, then the dissolve copies. A shared material
    /// appears once per renderer, and the list is empty before the first switch.
    /// </summary>
    public List<Material> GetMaterials()
    {
        List<Material> combinedArray = new List<Material>();

        if ( _originalMaterials != null )
        {
            combinedArray.AddRange( _originalMaterials );
        }

        if ( _dissolveMaterials != null )
        {
            combinedArray.AddRange( _dissolveMaterials );
        }

        return combinedArray;
    }
    #endregion
    #region Setup
    /// <summary>
    /// Only the first call captures the renderers' current materials. Later calls reuse the stored
    /// arrays even if a renderer's material has changed since then.
    /// </summary>
    private void SwitchToDisolveMaterials()
    {
        // Check to see if dissolve materials have been set up
        if ( _dissolveMaterials == null )
        {
            _originalMaterials = new Material[_targetRenderers.Length];
            _dissolveMaterials = new Material[_targetRenderers.Length];
            _materialMapping = new Dictionary<Material, Material>();

            // All the materials on the renderers are simply overridden with dissolve materials.
            for ( int i = 0; i < _targetRenderers.Length; i++ )
            {
                _originalMaterials[i] = _targetRenderers[i].sharedMaterial;

                if ( _materialMapping.ContainsKey( _targetRenderers[i].sharedMaterial ) )
                {
                    // Reuse the previously generated dissolve material
                    _dissolveMaterials[i] = _materialMapping[_targetRenderers[i].sharedMaterial];
                }
                else
                {
                    // Generate a new dissolve material
                    _dissolveMaterials[i] = new Material( _targetRenderers[i].sharedMaterial );
                    // The copy keeps the source's other properties, and the dissolve shader must
                    // declare "_DissolveTex" for the texture and scale to apply.
                    _dissolveMaterials[i].shader = _dissolveEffectShader;
                    _dissolveMaterials[i].SetTexture( "_DissolveTex", _dissolveTexture );
                    _dissolveMaterials[i].SetTextureScale( "_DissolveTex", _dissolveTextureScale );

                    // Map the material
                    _materialMapping[_targetRenderers[i].sharedMaterial] = _dissolveMaterials[i];
                }
            }
        }

        // Replace all the materials
        for ( int i = 0; i < _targetRenderers.Length; i++ )
        {
            _targetRenderers[i].sharedMaterial = _dissolveMaterials[i];
        }
    }
    #endregion

    #region Animation
    /// <summary>
    /// If an animation is already running, only the direction flips and the value carries on from
    /// where it is. Example: dissolving out and at 0.4, a call here climbs from 0.4 to 1. Otherwise
    /// the value starts from 0.
    /// </summary>
    public void DissolveIn()
    {
        SwitchToDisolveMaterials();

        _dissolvingIn = true;
        if ( !_dissolving )
        {
            _dissolving = true;
            _dissolveValue = 0;
        }

        // Writing the start value at once stops the copies from showing a value left over from an
        // earlier run.
        UpdateMaterials();
    }

    public void DissolveOut()
    {
        SwitchToDisolveMaterials();

        _dissolvingIn = false;
        if ( !_dissolving )
        {
            _dissolving = true;
            // Starts from fully shown, which is 1, and moves toward 0.
            _dissolveValue = 1;
        }

        UpdateMaterials();
    }
    #endregion Animation

    #region Updating
    private void UpdateMaterials()
    {
        for ( int i = 0; i < _dissolveMaterials.Length; i++ )
        {
            _dissolveMaterials[i].SetFloat( "_Dissolve", _dissolveValue );
        }
    }
    #endregion

    #region Messages
    private void Update()
    {
        if ( _dissolving && _dissolveMaterials != null )
        {
            // Example: speed 1 at 60 fps moves about 0.0167 per frame, so a full dissolve takes
            // about one second. MoveTowards lands exactly on its target, which lets the equality
            // test below succeed.
            _dissolveValue = Mathf.MoveTowards( _dissolveValue, _dissolvingIn ? 1f : 0f, _dissolveSpeed * Time.deltaTime );
            UpdateMaterials();

            // If a mesh's dissolve in has completed turn it back into the original mesh
            if ( _dissolvingIn && _dissolveValue == 1 )
            {
                Reset();
                _dissolving = false;
            }
        }
    }
    #endregion
}
