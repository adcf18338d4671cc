/*
 * Exchanges the move vector and trigger state with a multiplayer stream: local values are written
 * out, or, when reading, replaced by the received ones.
 */
using UnityEngine;

public partial class PlayerControls
{
  public void SerializeMultiplayerView(MultiplayerBuffer stream)
  {
    Vector3 movement = this.movement;
    bool isTriggerPulled = this.isTriggerPulled;

    stream.Serialize(ref movement);
    stream.Serialize(ref isTriggerPulled);

    if (stream.isReading)
    {
      this.movement = new Vector2(movement.x, movement.y);
      this.isTriggerPulled = isTriggerPulled;
    }
  }
}
