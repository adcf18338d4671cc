/*
 * Reacts to a DamageInfo by spawning hit feedback. It places a randomly chosen decal where a
 * world-layer raycast along the attack direction lands. It also spawns a splat effect at the
 * impact point, or at a configured transform, and can parent that effect to this object. When
 * limiting is enabled, a frame stamp allows only one reaction per frame.
 */
using UnityEngine;

public class ActorEffects : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _hitSplatDecals;

    [SerializeField]
    private GameObject _hitSplatEffect;

    [SerializeField]
    private Transform _hitEffectPosition;

    [SerializeField]
    private bool _attachSplatEffectToActor = true;

    [SerializeField]
    private bool _limitEffectsPerFrame = true;

    /// <summary>
    /// Time.frameCount of the last reaction, compared at the start of OnDamageInflicted so that
    /// further hits in the same frame do nothing.
    /// </summary>
    private int _lastEffectFrame;

    private void OnDamageInflicted(DamageInfo info)
    {
        if(_limitEffectsPerFrame && Time.frameCount == _lastEffectFrame)
        {
            return;
        }
        // The stamp is updated even when limiting is off, so turning it on later compares against
        // the most recent hit.
        _lastEffectFrame = Time.frameCount;

        if(_hitSplatDecals != null &&_hitSplatDecals.Length > 0)
        {
            Vector3 start = info.impactPosition;
            Vector3 dir = info.attackVector;
            int layerMask = LayerPresets.WorldMask;

            RaycastHit hit;
            // The ray starts at the impact position, follows the attack vector for up to 10 units
            // and tests only world layers; a miss means no decal is placed.
            if (Physics.Raycast(start, dir, out hit, 10.0f, layerMask))
            {
                SingletonBehaviour<DecalManager>.instance.CreateDecal(_hitSplatDecals[Random.Range(0, _hitSplatDecals.Length)], hit);
            }
        }
        if(_hitSplatEffect != null)
        {
            Vector3 pos = info.impactPosition;
            if(_hitEffectPosition != null)
            {
                pos = _hitEffectPosition.position;
            }
            // The effect keeps its prefab's own rotation rather than facing along the attack
            // vector.
            GameObject go = ObjectTracker.TrackedInstantiate(_hitSplatEffect, pos, _hitSplatEffect.transform.rotation);
            if(_attachSplatEffectToActor)
            {
                go.transform.parent = transform;
            }
        }
    }
}
