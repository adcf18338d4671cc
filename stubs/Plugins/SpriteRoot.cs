// Stands in for the GUI kit (SpriteManager 2): the base of every sprite, holding its size, colour
// and hidden state; hiding turns its renderer off (nothing is drawn here).
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public float width;
	public float height;
	public Color color = Color.white;
	[SerializeField]
	bool m_hidden;

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void SetSize(float width, float height)
	{
		this.width = width;
		this.height = height;
	}

	public void Hide(bool tf)
	{
		m_hidden = tf;
		if (renderer != null)
			renderer.enabled = !tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	public virtual void Copy(SpriteRoot s)
	{
		CopySprite(s);
	}

	protected void CopySprite(SpriteRoot s)
	{
		width = s.width;
		height = s.height;
		color = s.color;
	}
}
