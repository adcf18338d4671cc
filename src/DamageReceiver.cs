/*
 * Locates the component that should take damage for an object and declares the one method through
 * which all damage is applied.
 */
using UnityEngine;

public abstract class DamageReceiver : MonoBehaviour
{
    /// <summary>
    /// Walks up the parent chain, skipping disabled receivers, and returns null once the root has
    /// none.
    /// </summary>
    public static DamageReceiver GetDamageReceiver(GameObject gameObject)
    {
        DamageReceiver receiver = gameObject.GetComponent<DamageReceiver>();

        if(receiver != null && receiver.enabled)
        {
            return receiver;
        }
        else if(gameObject.transform.parent != null)
        {
            return GetDamageReceiver(gameObject.transform.parent.gameObject);
        }
        
        return null;
    }

    public abstract void InflictDamage(DamageInfo damageInfo);
}
