// Stands in for the GUI kit (EZ GUI): an item of a UIScrollList.
using UnityEngine;

public interface IUIListObject
{
	GameObject gameObject { get; }
	SpriteText TextObj { get; }
	void AddInputDelegate(EZInputDelegate del);
}
