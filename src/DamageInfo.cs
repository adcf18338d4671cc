/*
 * Carries the details of one hit: the collider struck, the attacker, the damage amount, where the
 * attack came from and landed, its direction, and explosion and instant-kill flags.
 */
using UnityEngine;

public class DamageInfo
{
    public Collider hitColider;
    public Actor attackingActor;
	public float damageAmount;
	public Vector3 fromPosition;
    public Vector3 impactPosition;
    public Vector3 attackVector;
    public bool isExplosion;
    public bool instaGib;
    /// <summary>
    /// When the constructor is called without a weapon index, it defaults to -1.
    /// </summary>
    public int weaponIndex;

    public DamageInfo(Collider hitColider, Actor attackingActor, float damageAmount,
        Vector3 fromPosition, Vector3 impactPosition, Vector3 attackVector, bool isExplosion, bool instaGib = false, int weaponIndex = -1)
    {
        this.hitColider = hitColider;
        this.attackingActor = attackingActor;
        this.damageAmount = damageAmount;
        this.fromPosition = fromPosition;
        this.impactPosition = impactPosition;
        this.attackVector = attackVector;
        this.isExplosion = isExplosion;
        this.instaGib = instaGib;
        this.weaponIndex = weaponIndex;
    }
}
