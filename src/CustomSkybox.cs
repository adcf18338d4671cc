/*
 * Keeps a skybox mesh centred on whichever camera is about to render it, scaled just inside that
 * camera's far clip plane, and spins it slowly about its own vertical axis.
 */
using UnityEngine;

public class CustomSkybox : MonoBehaviour
{
    Transform _transform;

    [SerializeField]
    float _rotationSpeed = .1f;

    #region Messages
    void Awake()
    {
        _transform = transform;
    }

    void Start()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        Mesh mesh = filter.mesh;

        // Oversized bounds keep the skybox from being frustum culled wherever it is moved.
        mesh.bounds = new Bounds( Vector3.zero, Vector3.one * 10000 );
        filter.mesh = mesh;
    }

    void OnWillRenderObject()
    {
        _transform.position = Camera.current.transform.position;
        _transform.localScale = ( Camera.current.farClipPlane - 0.1f ) * Vector3.one;
    }

    void Update()
    {
        // Speed is in degrees per second, since it is multiplied by the frame time.
        _transform.Rotate( 0, _rotationSpeed * Time.deltaTime, 0, Space.Self );
    }
    #endregion
}
