/*
 * Pairs the killing actor with the index of the weapon that was used.
 */
using UnityEngine;

public struct DeathInfo
{
    public Actor killer;
    public int weaponIndex;

    public DeathInfo(Actor killer, int weaponIndex)
    {
        this.killer = killer;
        this.weaponIndex = weaponIndex;
    }
}
