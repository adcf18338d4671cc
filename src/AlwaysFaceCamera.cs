/*
 * Before each camera renders it, the object takes that camera's rotation.
 */
using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour
{
    private void OnWillRenderObject()
    {
        transform.rotation = Camera.current.transform.rotation;
    }
}
