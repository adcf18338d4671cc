/*
 * The player's face on a save slot, showing the health saved: _faces run from full health (0) to
 * nearly dead (last), and UpdateHealth(0..100) puts the matching one on the renderer.
 */
using UnityEngine;

public class HUDFace : MonoBehaviour
{
	[SerializeField] Material[] _faces;

	public void UpdateHealth(float health)
	{
		int face = Mathf.Clamp((int)((1f - health / 100f) * _faces.Length), 0, _faces.Length - 1);
		renderer.material = _faces[face];
	}
}
