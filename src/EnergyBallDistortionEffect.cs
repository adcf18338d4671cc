/*
 * Multiplies the particle system's start size by the owning projectile's scale once, at start.
 */
using UnityEngine;

public class EnergyBallDistortionEffect : MonoBehaviour
{
    [SerializeField] Projectile owner;

    #region Messages
    private void Start()
    {
        particleSystem.startSize *= owner.scale;
    }
    #endregion
}
