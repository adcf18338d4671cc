/*
 * Groups an AnimationState with two speed factors, both starting at 1, and an AT_Animation node.
 */
using UnityEngine;

class AnimationSyncData
{
    public AnimationState m_state;
    public float m_desiredSpeedFactor = 1.0f;
    public float m_normalisedSpeed = 1.0f;
    public AT_Animation node;
}
