/*
 * Fills this object's LightProbeGroup from a grid of cells starting at the world origin. It keeps
 * points that lie near geometry on LayerPresets.WorldMask but not inside it and are closed in on
 * all six axis directions, then thins out crowded points before assigning the array.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LightProbeGroup))]
public class GenerateLightProbes : MonoBehaviour
{
    [SerializeField]
    private float _gridSize = 1.0f;
    [SerializeField]
    private float _minSpacing = 0.5f;
    [SerializeField]
    private int _width = 20;
    [SerializeField]
    private int _length = 20;
    [SerializeField]
    private int _height = 2;

    /// <summary>
    /// Gives true only when a 0.1-radius sphere cast in the direction hits something and a reverse
    /// cast from the hit point over the same distance hits nothing; a direction with no hit at all
    /// gives false.
    /// </summary>
    private bool RayHitsWall(Vector3 position, Vector3 direction)
    {
        RaycastHit hitInfo;
        int groundMask = LayerPresets.WorldMask;
        if (Physics.SphereCast(position, 0.1f, direction, out hitInfo, Mathf.Infinity, groundMask))
        {
            if (!Physics.SphereCast(hitInfo.point, 0.1f, -direction, out hitInfo, hitInfo.distance, groundMask))
            {
                return true;
            }
        }
        return false;
    }

    public void Generate()
    {
        int groundMask = LayerPresets.WorldMask;
        LightProbeGroup probeGroup = GetComponent<LightProbeGroup>();
        List<Vector3> probePositions = new List<Vector3>();

        for (int x = 0; x < _width; x++)
        {
            for (int y = 0; y < _height; y++)
            {
                for (int z = 0; z < _length; z++)
                {
                    // Cell centre: with _gridSize 1, x = 0 gives 0.5 and x = 19 gives 19.5.
                    Vector3 position = new Vector3(x * _gridSize + _gridSize * 0.5f, y * _gridSize + _gridSize * 0.5f, z * _gridSize + _gridSize * 0.5f);
                    // With _minSpacing 0.5, a point is dropped if geometry is within 0.005 of it,
                    // and kept only if geometry is within 1.0 and every axis direction is closed.
                    if (!Physics.CheckSphere(position, _minSpacing * 0.01f, groundMask) &&
                        Physics.CheckSphere(position, _minSpacing * 2, groundMask) &&
                        RayHitsWall(position, Vector3.left) &&
                        RayHitsWall(position, Vector3.right) &&
                        RayHitsWall(position, Vector3.up) &&
                        RayHitsWall(position, Vector3.down) &&
                        RayHitsWall(position, Vector3.forward) &&
                        RayHitsWall(position, Vector3.back))
                    {
                        probePositions.Add(position);
                    }
                }
            }
        }
        
        Optimise(probePositions);
        
        probeGroup.probePositions = probePositions.ToArray();
    }

    private void Optimise(List<Vector3> probePositions)
    {
        // The index only advances when a point stays, so each removal shrinks the list that later
        // points count against.
        for (int i = 0; i < probePositions.Count; )
        {
            bool optimise = false;
            int closeCount = 0;
            foreach (Vector3 probePosition in probePositions)
            {
                if (probePosition != probePositions[i])
                {
                    // The 1.1 factor admits only axis-adjacent neighbours one cell away, not
                    // diagonal ones at about 1.41 cells.
                    if (Vector3.Distance(probePositions[i], probePosition) < _gridSize * 1.1f)
                        closeCount++;
                }
            }
            optimise = closeCount >= 4;

            if (optimise)
            {
                probePositions.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }
}
