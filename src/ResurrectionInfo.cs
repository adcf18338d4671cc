/*
 * A value pair of position and rotation, set through the constructor.
 */
using UnityEngine;

public struct ResurrectionInfo
{
    public Vector3 position;
    public Quaternion rotation;

    public ResurrectionInfo(Vector3 p, Quaternion r)
    {
        position = p;
        rotation = r;
    }
}
