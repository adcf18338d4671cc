/*
 * A handle dragged over an area, e.g. to move an on-screen control (its offset from its default
 * place). Setting SliderPosition moves the handle and tells the listeners.
 */
using System;
using UnityEngine;

public class TwoDimentionalSlider : MonoBehaviour
{
	[SerializeField]
	private Transform _handle;

	private Vector3 _sliderPosition;

	public event Action<TwoDimentionalSlider> OnValueChanged;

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
