/*
 * Shows a menu element's integer value as one entry of a string list, used as a localization tag
 * when the text is localized.
 */
using UnityEngine;

public class StringValueDisplay : MenuElementValueDisplay
{
    [SerializeField]
    private SpriteText _text;

    [SerializeField]
    private string[] _valueTextsFromMinValue;

    public override void OnDisplayValueChanged(MenuElement element)
    {
        // The index is the offset from the minimum; e.g. min 1 and value 3 selects entry 2.
        int value = element.ValueHolder.intValue - element.ValueHolder.minValue;
        if (value >= _valueTextsFromMinValue.Length)
        {
            _text.Text = "INDEX OUT OF RANGE! ("+value+"/"+_valueTextsFromMinValue.Length+")";
            return;
        }

        if (_text.localized)
        {
            _text.LocalizedTag = _valueTextsFromMinValue[value];
        }
        else
        {
            _text.Text = _valueTextsFromMinValue[value];
        }
    }
}
