/*
 * On start, in the editor as well, moves the object up to the first world-layer surface found
 * directly above it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ClampToCeiling : MonoBehaviour
{
    private void Start()
    {
        Clamp();
    }

    private void Clamp()
    {
        RaycastHit hit;
        
        int collisionMask = LayerPresets.WorldMask;

        Vector3 initialPosition = transform.position;
        // The ray always starts at height 0.1, whatever the object's current height is.
        initialPosition.y = 0.1f;

        // If nothing is hit, the position stays unchanged.
        if (Physics.Raycast(initialPosition, Vector3.up, out hit, float.PositiveInfinity, collisionMask))
        {
            transform.position = hit.point;
        }        
    }
}
