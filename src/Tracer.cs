/*
 * Shows a two-point world-space line that fades its colours' alpha linearly over
 * _startingTimeToLive seconds and then destroys itself through ObjectTracker. Init sets the
 * endpoints and needs the LineRenderer that Awake fetched. OnRestartLevel restarts the fade.
 */
using UnityEngine;

public class Tracer : MonoBehaviour 
{
    #region Inspector Variables

    [SerializeField]
    private float _startingTimeToLive = 0.2f;

    [SerializeField]
    private Color _startColor = Color.white;

    [SerializeField]
    private Color _endColor = Color.white;

    #endregion

    #region Private Variables

    private LineRenderer _lineRenderer;

    private float _timeToLive;
    
    #endregion
    
    #region MonoBehaviour Messages

    void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();

        _timeToLive = _startingTimeToLive;
    }

    #endregion

    #region Notifications

    void OnRestartLevel()
    {
        _timeToLive = _startingTimeToLive;
    }

    #endregion

    public void Init(Vector3 start, Vector3 end)
    {
        _lineRenderer.useWorldSpace = true;

        _lineRenderer.SetVertexCount(2);

        _lineRenderer.SetPosition(0, start);
        
        _lineRenderer.SetPosition(1, end);
    }

    void Update() 
    {
        _timeToLive -= Time.deltaTime;

        // The fade fraction, e.g. 0.1 s left of 0.2 gives 0.5, halving both alphas. It is clamped
        // so an overshoot past zero never yields a negative alpha.
        float t = Mathf.Clamp01(_timeToLive / _startingTimeToLive);

        Color start = _startColor;
        start.a *= t;

        Color end = _endColor;
        end.a *= t;

        _lineRenderer.SetColors(start, end);
        
        // Destruction comes after the final transparent colours are set.
        if(_timeToLive <= 0f)
        {
            ObjectTracker.TrackedDestroy(gameObject);
        }
    }
}
