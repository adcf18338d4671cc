/*
 * Rescales one stick axis so readings inside the dead zone become zero and the rest run smoothly
 * from zero to one.
 */
using UnityEngine;

public static class GamepadUtils 
{
    const float defaultAnalogDeadzone = 0.2f;

    public static float ApplyDeadZone(float axisInput, float analogDeadzone = defaultAnalogDeadzone)
    {
        if (Mathf.Abs(axisInput) < analogDeadzone)
        {
            return 0.0f;
        }
        
        // With the 0.2 default, an input of 0.6 becomes (0.6 - 0.2) / 0.8 = 0.5, and -0.6 becomes
        // -0.5.
        axisInput = Mathf.Sign(axisInput) * (Mathf.Abs(axisInput) - analogDeadzone) / (1.0f - analogDeadzone);
        
        return axisInput;
    }
}
