/*
 * Owns every spawned decal and caps how many exist. CreateDecal places a decal only where the
 * whole sprite lies on one flat surface in the surface mask. It then removes older decals too
 * close to the new one, and when the cap is reached it evicts one, preferring decals outside the
 * main camera's view. Reset, also run on the restart message, destroys them all. The list is
 * created in Start, so both methods need Start to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecalManager : SingletonBehaviour<DecalManager>
{
    /// <summary>
    /// Kept in insertion order, so index 0 is always the oldest surviving decal.
    /// </summary>
    List<GameObject> _decalList;
    [SerializeField] int _maxDecals = 10;
    [SerializeField] float _minDecalDistance = 1f;
    [SerializeField] float _decalHoverDistance = 0.01f;
    [SerializeField] LayerMask _decalSurfaceMask;

    #region Messages
    void Start()
    {
        _decalList = new List<GameObject>();
    }
    #endregion

    #region Creation
    public void Reset()
    {
        foreach ( GameObject decal in _decalList ) {
            GameObject.Destroy( decal );
        }
        _decalList.Clear();
    }

    public GameObject CreateDecal( GameObject prefab, RaycastHit hitInfo )
    {
        // Prevent decals on low graphics
        if ( QualitySettings.GetQualityLevel() <= 1 )
        {
            return null;
        }

        Sprite sprite = prefab.GetComponent<Sprite>();

        // Starts the probe just above the surface. Example: hover 0.01 lifts the start 0.01 along
        // the normal, and a ray of length 0.02 reaches 0.01 below the surface. The raycast
        // overwrites hitInfo, so later steps use the surface found in the decal mask.
        Vector3 raystart = hitInfo.point + ( hitInfo.normal * _decalHoverDistance );
        bool hit = Physics.Raycast( raystart, -hitInfo.normal, out hitInfo, _decalHoverDistance * 2f, _decalSurfaceMask );
        if ( !hit ) {
            return null;
        }

        // The integer overload gives a whole-degree spin from 0 to 359 about the decal's facing
        // axis.
        Quaternion rotation = Quaternion.AngleAxis( Random.Range( 0, 360 ), Vector3.forward );

        // LookRotation turns local +Z along the surface normal, and the random spin is applied in
        // that local frame.
        Quaternion decalRotation = ( Quaternion.LookRotation( hitInfo.normal ) ) * rotation;

        // h and v each take only -1 and +1, which gives the four sprite corners. Every corner ray
        // must hit a surface whose normal is within 0.1 degrees of the centre normal, or no decal
        // is made. This keeps decals off edges and uneven geometry.
        for ( int h = -1; h <= 1; h += 2 ) {
            for ( int v = -1; v <= 1; v += 2 ) {
                Vector3 corner = raystart + decalRotation * new Vector3( h * sprite.width * 0.5f, v * sprite.height * 0.5f, 0f );
                RaycastHit cornerHit;
                hit = Physics.Raycast( corner, -hitInfo.normal, out cornerHit, _decalHoverDistance * 2f, _decalSurfaceMask );

                if ( hit ) {
                    float angleDif = Vector3.Angle( cornerHit.normal, hitInfo.normal );
                    if ( angleDif > 0.1f ) {
                        return null;
                    }
                }
                else {
                    return null;
                }
            }
        }

        // Placed at the hover offset so the decal sits just in front of the surface.
        GameObject newDecal = GameObject.Instantiate( prefab, hitInfo.point + hitInfo.normal * _decalHoverDistance, decalRotation ) as GameObject;
        newDecal.transform.parent = transform;

        List<GameObject> overlappingDecals = new List<GameObject>();

        // Removing near duplicates before the capacity check means a decal that replaces one in
        // the same spot does not cost an eviction.
        foreach ( GameObject decal in _decalList ) {
            if ( ( decal.transform.position - newDecal.transform.position ).magnitude < _minDecalDistance ) {
                overlappingDecals.Add( decal );
            }
        }

        foreach ( GameObject decal in overlappingDecals ) {
            GameObject.Destroy( decal );
            _decalList.Remove( decal );
        }

        // Example: with a cap of 10 and 10 decals already listed, one is evicted, so the list is
        // back at 10 after the new one is added.
        if ( _decalList.Count >= _maxDecals ) {
            GameObject endDecal = null;

            foreach ( GameObject decal in _decalList ) {
                // If there is no main camera stop looking for a decal
                if ( Camera.main == null ) {
                    endDecal = decal;
                    break;
                }

                // Viewport coordinates between 0 and 1 are inside the view. The first decal
                // outside that range is evicted, and if none is found the oldest one goes.
                Vector3 decalPosScreenSpace = Camera.main.WorldToViewportPoint( decal.transform.position );
                if ( decalPosScreenSpace.x < 0f || decalPosScreenSpace.x > 1f || decalPosScreenSpace.y < 0f || decalPosScreenSpace.y > 1f ) {
                    endDecal = decal;
                    break;
                }
            }

            if ( endDecal == null ) {
                endDecal = _decalList[0];
            }

            _decalList.Remove( endDecal );
            GameObject.Destroy( endDecal );
        }

        _decalList.Add( newDecal );

        return newDecal;
    }
    #endregion Creation

    #region Messages
    /// <summary>
    /// Clears every decal when a level restarts.
    /// </summary>
    void OnRestartLevel()
    {
        Reset();
    }
    #endregion
}
