/*
 * A tick box made of two packed sprites: the tick shows by toggling the inner renderer, and
 * SetAlpha applies one alpha to both while keeping their colours.
 */
using UnityEngine;

public class PackedSpriteTickBox : MonoBehaviour
{
	[SerializeField]
	private PackedSprite frame = null;
	[SerializeField]
	private PackedSprite inner = null;
	
	public void SetSelected(bool selected)
	{
		inner.renderer.enabled = selected;
	}

	public void SetAlpha(float alpha)
	{
		Color col = frame.color;
		col.a = alpha;
		frame.SetColor(col);
		col = inner.color;
		col.a = alpha;
		inner.SetColor(col);		
	}
	
}
