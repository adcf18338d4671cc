/*
 * Points a HUD arrow to where the player should go: a downed co-op partner's nearest node, else
 * the level path's best visible node from the player's nearest node. Each frame a tracked point
 * eases toward that node and the arrow turns toward it in the player's local frame. With no
 * player, no level manager or no target, the arrow is hidden.
 */
using UnityEngine;

public class NavigationArrow : MonoBehaviour
{
    [SerializeField]
    private HUD _hud;
    [SerializeField]
    private Renderer _arrowRenderer;

    /// <summary>
    /// The path query reruns only when this changes; it is cleared while following a downed partner
    /// so the query runs again afterwards.
    /// </summary>
    private AINode _currentPlayerNode;
    private AINode _currentWaypoint;
    private Vector3 _currentWaypointPosition;

    [SerializeField]
    private float _waypointLerpSpeed = 3;
    [SerializeField]
    private float _arrowLerpSpeed = 30;

    private void Update()
    {
        if (_hud.player != null && LevelManager.hasInstance)
        {
            AINodePath levelPath = LevelManager.instance.GetCurrentPath();
            Player buddyPlayer = _hud.player.GetCoopBuddy();
            if (buddyPlayer != null && buddyPlayer.health.isDowned)
            {
                _currentWaypoint = buddyPlayer.GetClosestNode();
                _currentPlayerNode = null;
            }
            else if (levelPath != null)
            {
                AINode closestNode = _hud.player.GetClosestNode();
                if (_currentPlayerNode != closestNode)
                {
                    _currentPlayerNode = closestNode;
                    AINode navigationWaypoint = levelPath.GetBestVisibleTargetNode(closestNode);

                    if (navigationWaypoint != null)
                    {
                        // The first waypoint seeds the smoothed point directly so the arrow does
                        // not sweep in from a stale position.
                        if (_currentWaypoint == null)
                        {
                            _currentWaypointPosition = navigationWaypoint.position;
                        }
                        _currentWaypoint = navigationWaypoint;
                    }
                }
            }
            else
            {
                _currentWaypoint = null;
            }

            if (_currentWaypoint != null)
            {
                _currentWaypointPosition = Vector3.Lerp(_currentWaypointPosition, _currentWaypoint.position, Time.deltaTime * _waypointLerpSpeed);

                Transform playerTransform = _hud.player.transform;
                Vector3 playerPosition = playerTransform.position;

                Vector3 waypointDelta = _currentWaypointPosition - playerPosition;
                // Height is dropped so the arrow turns only about the vertical axis.
                waypointDelta.y = 0;
                Vector3 currentWaypointRelative = playerTransform.InverseTransformDirection(waypointDelta.normalized);
                Quaternion desiredRotation = Quaternion.LookRotation(currentWaypointRelative, Vector3.up);
                // A hidden arrow snaps to the new rotation when shown again.
                if(!_arrowRenderer.enabled)
                {
                    transform.localRotation = desiredRotation;
                    _arrowRenderer.enabled = true;
                }
                else
                {
                    transform.localRotation = Quaternion.Slerp(transform.localRotation, desiredRotation, Time.deltaTime * _arrowLerpSpeed);
                }

                return;
            }
        }

        _arrowRenderer.enabled = false;
    }
}
