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
      float input_m;
      float atan_analog = Mathf.Atan2(input.y, input.x);
      if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
      {
        input_m = Mathf.Abs(1 / Mathf.Cos(atan_analog));
      }
      else
      {
        input_m = Mathf.Abs(1 / Mathf.Sin(atan_analog));
      }
      if (input_m >= 1 && input_m < 2)
      {
        input *= input_m;
      }
    }
    return input;
  }
}
