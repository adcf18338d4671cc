/*
 * A handle dragged over an area, e.g. to move an on-screen control (its offset from its default
 * place). The area is the kit's control beside it: pressing or dragging the pointer over it puts
 * the handle under the pointer, within the area. Setting SliderPosition moves the handle and tells
 * the listeners.
 */
using System;
using UnityEngine;

public class TwoDimentionalSlider : MonoBehaviour
{
	[SerializeField]
	private Transform _handle;

	private Vector3 _sliderPosition;

	public event Action<TwoDimentionalSlider> OnValueChanged;

	private UIButton _area;

	void Awake()
	{
		_area = GetComponent<UIButton>();
		_area.AddInputDelegate(AreaInput);
	}

	void AreaInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.PRESS && ptr.evt != POINTER_INFO.INPUT_EVENT.DRAG)
		{
			return;
		}
		float distance;
		Ray ray = ptr.camera.ScreenPointToRay(ptr.devicePos);
		if (new Plane(transform.forward, transform.position).Raycast(ray, out distance))
		{
			Vector3 point = transform.InverseTransformPoint(ray.GetPoint(distance));
			SliderPosition = new Vector3(Mathf.Clamp(point.x, -_area.width / 2f, _area.width / 2f), Mathf.Clamp(point.y, -_area.height / 2f, _area.height / 2f), 0f);
		}
	}

	public Vector3 SliderPosition
	{
		get { return _sliderPosition; }
		set
		{
			_sliderPosition = value;
			if (_handle != null)
			{
				_handle.localPosition = value;
			}
			if (OnValueChanged != null)
			{
				OnValueChanged(this);
			}
		}
	}
}
