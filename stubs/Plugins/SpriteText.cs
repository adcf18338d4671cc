// Stands in for the GUI kit (EZ GUI): a line or block of text. Text may hold colour tags,
// "RGBA(r,g,b,a)" or "[#RRGGBB]" / "[#RRGGBBAA]", that colour the characters after them times the
// base colour. The project's copy of the kit adds `localized` and LocalizedTag, which shows the
// game's Language.Get(tag). Characters are laid out on a grid of characterSize (no font here).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public enum Alignment_Type
	{
		Left,
		Center
	}

	[SerializeField]
	string text = "";
	public Color color = Color.white;
	public float characterSize = 1f;
	public Alignment_Type alignment;
	public bool localized;
	[SerializeField]
	string localizedTag = "";

	void Awake()
	{
		if (localized && !string.IsNullOrEmpty(localizedTag))
			Text = Language.Get(localizedTag);
	}

	public string Text
	{
		get { return text; }
		set { text = value ?? ""; }
	}

	public string LocalizedTag
	{
		get { return localizedTag; }
		set
		{
			localizedTag = value;
			Text = Language.Get(value);
		}
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public void SetAlignment(Alignment_Type a)
	{
		alignment = a;
	}

	// The mesh is the parsed text, read whenever it is asked for.
	public void UpdateMesh()
	{
	}

	public float BaseHeight
	{
		get { return characterSize; }
	}

	public float TotalWidth
	{
		get
		{
			int longest = 0;
			foreach (string line in PlainText.Split('\n'))
				longest = Mathf.Max(longest, line.Length);
			return longest * characterSize;
		}
	}

	// Where a caret before the character at charIndex (tags not counted) stands on its line's
	// baseline, in world space.
	public Vector3 GetInsertionPointPos(int charIndex)
	{
		string plain = PlainText;
		charIndex = Mathf.Clamp(charIndex, 0, plain.Length);
		int lineStart = charIndex > 0 ? plain.LastIndexOf('\n', charIndex - 1) + 1 : 0;
		int lineEnd = plain.IndexOf('\n', lineStart);
		int lineLength = (lineEnd < 0 ? plain.Length : lineEnd) - lineStart;
		int linesDown = plain.Substring(0, lineStart).Split('\n').Length;
		float x = (charIndex - lineStart) * characterSize;
		if (alignment == Alignment_Type.Center)
			x -= lineLength * characterSize * 0.5f;
		return transform.TransformPoint(new Vector3(x, -linesDown * characterSize, 0f));
	}

	// The text as shown, without its colour tags.
	public string PlainText
	{
		get
		{
			List<Color> colors;
			return Parse(out colors);
		}
	}

	// The colour of each character of PlainText.
	public Color[] CharacterColors
	{
		get
		{
			List<Color> colors;
			Parse(out colors);
			return colors.ToArray();
		}
	}

	string Parse(out List<Color> colors)
	{
		System.Text.StringBuilder plain = new System.Text.StringBuilder();
		colors = new List<Color>();
		Color current = color;
		for (int i = 0; i < text.Length; i++)
		{
			Color tag;
			int end = TagEnd(i, out tag);
			if (end > i)
			{
				current = tag * color;
				i = end;
				continue;
			}
			plain.Append(text[i]);
			colors.Add(current);
		}
		return plain.ToString();
	}

	// The index of the last character of a colour tag that starts at i, else -1.
	int TagEnd(int i, out Color tag)
	{
		tag = Color.white;
		if (string.CompareOrdinal(text, i, "RGBA(", 0, 5) == 0)
		{
			int close = text.IndexOf(')', i);
			string[] parts = close < 0 ? new string[0] : text.Substring(i + 5, close - i - 5).Split(',');
			float[] v = new float[4];
			if (parts.Length != 4)
				return -1;
			for (int c = 0; c < 4; c++)
				if (!float.TryParse(parts[c], NumberStyles.Float, CultureInfo.InvariantCulture, out v[c]))
					return -1;
			tag = new Color(v[0], v[1], v[2], v[3]);
			return close;
		}
		if (string.CompareOrdinal(text, i, "[#", 0, 2) == 0)
		{
			int close = text.IndexOf(']', i);
			int digits = close - i - 2;
			uint rgba;
			if (close < 0 || (digits != 6 && digits != 8) || !uint.TryParse(text.Substring(i + 2, digits), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
				return -1;
			if (digits == 6)
				rgba = (rgba << 8) | 0xFF;
			tag = new Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
			return close;
		}
		return -1;
	}
}
