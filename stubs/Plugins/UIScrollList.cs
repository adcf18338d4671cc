// Stands in for the GUI kit (EZ GUI): a vertical list in a viewable area. Its items (made by
// CreateItem, then its other active children) stack downwards from the top of the area, each as
// tall as its text or sprite; ScrollPosition (0 to 1) moves them up by up to the part that does not
// fit.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
	public Vector2 viewableArea;
	List<IUIListObject> items = new List<IUIListObject>();
	float scrollPosition;

	public int Count
	{
		get { return items.Count; }
	}

	public float ScrollPosition
	{
		get { return scrollPosition; }
		set
		{
			scrollPosition = Mathf.Clamp01(value);
			RepositionItems();
		}
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		return CreateItem(prefab, items.Count, null);
	}

	public IUIListObject CreateItem(GameObject prefab, int position, string text)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.parent = transform;
		IUIListObject item = go.GetComponent<IUIListObject>() ?? go.GetComponentInChildren<IUIListObject>();
		items.Insert(Mathf.Clamp(position, 0, items.Count), item);
		if (text != null && item.TextObj != null)
			item.TextObj.Text = text;
		RepositionItems();
		return item;
	}

	public void RemoveItem(int index, bool destroy)
	{
		GameObject go = items[index].gameObject;
		items.RemoveAt(index);
		go.transform.parent = null;
		if (destroy)
			Destroy(go);
		RepositionItems();
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		List<Transform> order = Ordered();
		float above = 0f;
		for (int i = 0; i < index && i < order.Count; i++)
			above += Extent(order[i]);
		float overflow = ContentHeight(order) - viewableArea.y;
		ScrollPosition = overflow > 0f ? above / overflow : 0f;
	}

	public void RepositionItems()
	{
		List<Transform> order = Ordered();
		float y = viewableArea.y * 0.5f + scrollPosition * Mathf.Max(0f, ContentHeight(order) - viewableArea.y);
		foreach (Transform t in order)
		{
			t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
			y -= Extent(t);
		}
	}

	List<Transform> Ordered()
	{
		List<Transform> order = new List<Transform>();
		foreach (IUIListObject item in items)
			order.Add(item.gameObject.transform);
		foreach (Transform child in transform)
			if (child.gameObject.activeSelf && !order.Contains(child))
				order.Add(child);
		return order;
	}

	float ContentHeight(List<Transform> order)
	{
		float height = 0f;
		foreach (Transform t in order)
			height += Extent(t);
		return height;
	}

	static float Extent(Transform t)
	{
		float height = 0f;
		foreach (SpriteRoot sprite in t.GetComponentsInChildren<SpriteRoot>())
			height = Mathf.Max(height, sprite.height);
		foreach (SpriteText text in t.GetComponentsInChildren<SpriteText>())
			height = Mathf.Max(height, text.PlainText.Split('\n').Length * text.BaseHeight);
		return height;
	}
}
