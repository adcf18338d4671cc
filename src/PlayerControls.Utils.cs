/*
 * Conditions raw gamepad stick vectors: one scales input by a per-stick factor for a single named
 * pad and then caps its length at 1, the other stretches diagonal input outward toward the unit
 * square.
 */
using UnityEngine;

public partial class PlayerControls
{
  private Vector2 FilterStick(Vector2 input, float maxMagnitude)
  {
    if (Gamepad.GetGamepadName(_player.playerInfo.localPlayerIndex) == "OUYA")
    {
      input *= maxMagnitude;
    }

    if (input.sqrMagnitude > 1f)
    {
      input = input.normalized;
    }

    return input;
  }

  private Vector2 SquarifyAnalogStick(Vector2 input)
  {
    if (input.x != 0 && input.y != 0)
    {
      float scale;
      float angle = Mathf.Atan2(input.y, input.x);
      if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
      {
        // For example, (0.707, 0.707) sits at 45 degrees, so the scale is 1.414 and the input
        // becomes (1, 1).
        scale = Mathf.Abs(1 / Mathf.Cos(angle));
      }
      else
      {
        scale = Mathf.Abs(1 / Mathf.Sin(angle));
      }
      if (scale >= 1 && scale < 2)
      {
        input *= scale;
      }
    }
    return input;
  }
}
