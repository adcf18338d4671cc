/*
 * Shows a menu element's boolean value with the on sprite when true and the off sprite when false;
 * both start hidden and either may be unassigned.
 */
using UnityEngine;

public class ToggleValueDisplay : MenuElementValueDisplay
{
    [SerializeField]
    private SpriteBase onSprite;
    [SerializeField]
    private SpriteBase offSprite;

    private void Start()
    {
        if (onSprite != null) { onSprite.Hide(true); }
        if (offSprite != null) { offSprite.Hide(true); }
    }

    public override void OnDisplayValueChanged(MenuElement element)
    {
        if (onSprite != null) { onSprite.Hide(!element.booleanValue); }
        if (offSprite != null) { offSprite.Hide(element.booleanValue); }
    }
}
