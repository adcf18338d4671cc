/*
 * Shows directional damage cues as four screen-edge sprites whose alpha rises on hits and decays
 * each frame. Hit flattens the look and hit directions onto the horizontal plane and brightens
 * every sprite whose 45-degree cone contains the hit. Update lowers alpha by _fadeSpeed per second
 * and hides a sprite at zero. Awake must fill the list before Start's Reset runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageIndicator : MonoBehaviour
{
    [SerializeField]
    private PackedSprite _topIndicator;
    [SerializeField]
    private PackedSprite _bottomIndicator;
    [SerializeField]
    private PackedSprite _leftIndicator;
    [SerializeField]
    private PackedSprite _rightIndicator;
    [SerializeField]
    private float _maxAlpha = 0.5f;
    [SerializeField]
    private float _fadeSpeed = 0.5f;

    private List<PackedSprite> _allIndicators;

    void Awake()
    {
        _allIndicators = new List<PackedSprite>();
        _allIndicators.Add(_topIndicator);
        _allIndicators.Add(_bottomIndicator);
        _allIndicators.Add(_leftIndicator);
        _allIndicators.Add(_rightIndicator);
    }

    void Start()
    {
        Reset();
    }

    public void Reset()
    {
        foreach (var indicator in _allIndicators)
        {
            indicator.renderer.enabled = false;
        }
    }
    void Update()
    {
        for (int i = 0; i < _allIndicators.Count; i++)
        {
            var indicator = _allIndicators[i];
            var color = indicator.Color;
            // With _fadeSpeed 0.5, a sprite at alpha 0.5 fades out in one second.
            color.a = Mathf.Clamp01(color.a - _fadeSpeed * Time.deltaTime);
            indicator.Color = color;
            // Exact comparison works because Clamp01 floors the value at zero.
            if (color.a == 0.0f)
            {
                indicator.renderer.enabled = false;
            }
        }
    }

    private void EnableIndicator(PackedSprite indicator, float alphaDelta)
    {
        indicator.renderer.enabled = true;
        var color = indicator.Color;
        // Alpha accumulates across hits but is capped at _maxAlpha.
        color.a = Mathf.Clamp(color.a + alphaDelta, 0.0f, _maxAlpha);
        indicator.Color = color;
    }

    public void EnableAll()
    {
        for (int i = 0; i < _allIndicators.Count; i++)
        {
            var indicator = _allIndicators[i];
            var color = indicator.Color;
            // Sets full opacity, above _maxAlpha; Update still fades it afterwards.
            color.a = 1.0f;
            indicator.Color = color;
            indicator.renderer.enabled = true;
        }
    }

    public void FlashAll()
    {
        for (int i = 0; i < _allIndicators.Count; i++)
        {
            var indicator = _allIndicators[i];
            var color = indicator.Color;
            // Oscillates between 0.5 and 1.0 on real time, so it ignores timeScale.
            color.a = Mathf.Cos(Time.realtimeSinceStartup) * 0.25f + 0.75f;
            indicator.Color = color;
            indicator.renderer.enabled = true;
        }
    }

    public void Hit(Vector3 lookVector, Vector3 hitVector, float damageAmount)
    {
        // Dropping y ignores vertical offset when picking a side.
        lookVector.y = 0.0f;
        lookVector.Normalize();
        hitVector.y = 0.0f;
        hitVector.Normalize();

        // Up crossed with forward gives the right-hand direction in Unity's left-handed
        // coordinates.
        var sideVector = Vector3.Cross(Vector3.up, lookVector);
        // Damage 0 gives half _maxAlpha and 50 or more gives the full value; with _maxAlpha 0.5,
        // damage 25 gives 0.375.
        var indicatorAlpha = Mathf.Lerp(0.5f*_maxAlpha, _maxAlpha, damageAmount / 50.0f);

        // A hit exactly 45 degrees off both forward and the side lights two sprites.
        if (Vector3.Angle(lookVector, hitVector) <= 45.0f)
        {
            EnableIndicator(_topIndicator, indicatorAlpha);
        }
        if (Vector3.Angle(lookVector, -hitVector) <= 45.0f)
        {
            EnableIndicator(_bottomIndicator, indicatorAlpha);
        }
        if (Vector3.Angle(sideVector, hitVector) <= 45.0f)
        {
            EnableIndicator(_rightIndicator, indicatorAlpha);
        }
        if (Vector3.Angle(-sideVector, hitVector) <= 45.0f)
        {
            EnableIndicator(_leftIndicator, indicatorAlpha);
        }
    }
}
