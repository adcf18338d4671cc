// Stands in for the GUI kit (EZ GUI): a text entry field. Text set on it passes its validation
// delegate, as typed text does, and shows on its label.
using UnityEngine;

public class UITextField : AutoSpriteControlBase
{
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertionPoint);

	[SerializeField]
	string text = "";
	ValidationDelegate validationDelegate;

	public string Text
	{
		get { return text; }
		set
		{
			int insertionPoint = value.Length;
			text = validationDelegate != null ? validationDelegate(this, value, ref insertionPoint) : value;
			if (TextObj != null)
				TextObj.Text = text;
		}
	}

	public void AddValidationDelegate(ValidationDelegate del)
	{
		validationDelegate += del;
	}
}
