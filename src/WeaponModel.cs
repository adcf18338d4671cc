/*
 * Holds a weapon's muzzle, flash and animation references and toggles the flash's renderers. Awake
 * hides the charge effect and the flash.
 */
using UnityEngine;

public class WeaponModel : MonoBehaviour
{
    public Transform weaponMuzzle;
    public GameObject muzzleFlash;
    public Animation chargeEffectAnimation;
    public Animation weaponAnimation;

    void Awake()
    {
        if (chargeEffectAnimation != null)
        {
            chargeEffectAnimation.gameObject.SetActive(false);
        }
        SetMuzzleFlashEnabled(false);
    }

    public void SetMuzzleFlashEnabled(bool shouldEnable)
    {
        if (muzzleFlash == null)
        {
            return;
        }
        // Every child renderer is toggled, so the whole flash hierarchy shows or hides together.
        var renderers = muzzleFlash.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.enabled = shouldEnable;
        }
        if (shouldEnable)
        {
            // Each time the flash is shown, it gets a random roll about its local z axis.
            muzzleFlash.transform.localRotation = Quaternion.Euler(0,0,Random.Range(0.0f, 360.0f));
        }
    }
}
