/*
 * Line-of-sight, view-cone and distance queries between points and players, each measured from a
 * player's eye transform; the multi-player checks walk PlayerManager's player objects and ignore
 * dead players.
 */
using UnityEngine;

public static class PlayerUtils
{
    public static Vector3 GetPlayerPosition(Player target)
    {
        return target.eyePosition.position;
    }

    public static bool IsVisible(Vector3 eyePosition, Player target)
    {
        return IsVisible(eyePosition, GetPlayerPosition(target));
    }

    public static bool IsVisible(Vector3 eyePosition, GameObject target)
    {
        return IsVisible(eyePosition, target.transform.position);
    }

    /// <summary>
    /// Casts from the eye toward the target, limited to their distance and to the world layers
    /// only; any hit in between counts as blocked.
    /// </summary>
    public static bool IsVisible(Vector3 eyePosition, Vector3 target)
    {
        var layerMask = LayerPresets.WorldMask;
        var relativeVector = target - eyePosition;

        return !Physics.Raycast(eyePosition, relativeVector, relativeVector.magnitude, layerMask);
    }

    public static bool InViewCone(Vector3 eyePosition, Vector3 lookVector, float coneAngle, Player target)
    {
        return InViewCone(eyePosition, lookVector, coneAngle, GetPlayerPosition(target));
    }

    public static bool InViewCone(Vector3 eyePosition, Vector3 lookVector, float coneAngle, Vector3 target)
    {
        var toTarget = target - eyePosition;
        // Vector3.Angle returns 0 to 180 degrees, so coneAngle is a half-angle: 45 gives a 90
        // degree cone, and a target exactly on the edge is outside.
        var angle = Vector3.Angle(toTarget, lookVector);

        return angle < coneAngle;
    }

    public static bool IsVisibleToPlayers(Vector3 point)
    {
        var players = PlayerManager.instance.GetPlayerObjects();
        foreach (var p in players)
        {
            var player = p.GetComponent<Player>();
            // Returns on the first living player with a clear line; with no players the result is
            // false.
            if (!player.actorHealth.isDead && IsVisible(GetPlayerPosition(player), point))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsNearToPlayers(Vector3 point, float withinDistance)
    {
        var players = PlayerManager.instance.GetPlayerObjects();
        foreach (var p in players)
        {
            var player = p.GetComponent<Player>();
            if (!player.actorHealth.isDead)
            {
                var relativeVector = GetPlayerPosition(player) - point;
                if (relativeVector.magnitude < withinDistance)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static float GetDistanceToClosestPlayer(Vector3 point)
    {
        var players = PlayerManager.instance.GetPlayerObjects();
        // The search starts at 1000, so that value comes back when no living player exists or all
        // are farther away.
        var dist = 1000f;
        foreach (var p in players)
        {
            var player = p.GetComponent<Player>();
            if (!player.actorHealth.isDead)
            {
                var relativeVector = GetPlayerPosition(player) - point;
                if (relativeVector.magnitude < dist)
                {
                    dist = relativeVector.magnitude;
                }
            }
        }

        return dist;
    }
}
