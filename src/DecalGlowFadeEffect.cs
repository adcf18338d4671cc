/*
 * Fades a sprite decal's alpha from 1 down to 0 over a set duration each time the object is
 * enabled, and can first tint it with light sampled at its position and facing.
 */
using UnityEngine;

public class DecalGlowFadeEffect : MonoBehaviour
{
    float _fadeAlpha;
    Sprite _sprite;

    [SerializeField]
    float _fadeDuration = 1.0f;
    [SerializeField]
    bool _sampleLighting = true;

    #region Messages
    void Awake()
    {
        _sprite = GetComponent<Sprite>();
    }

    void OnEnable()
    {
        _fadeAlpha = 1;

        if ( _sampleLighting )
        {
            _sprite.Color = LightUtils.SampleLight( renderer, transform.position, transform.forward );
        }
    }

    void OnDisable()
    {
        _fadeAlpha = 0;
    }

    void Update()
    {
        if ( _fadeAlpha > 0.0f && Time.deltaTime > 0 )
        {
            // Example: with a 1 s duration at 60 fps each frame removes about 0.0167 alpha, so the
            // fade takes about 60 frames.
            _fadeAlpha = Mathf.Clamp01( _fadeAlpha - Time.deltaTime / _fadeDuration );
            Color color = _sprite.Color;
            color.a = _fadeAlpha;
            _sprite.Color = color;
        }
    }
    #endregion
}
