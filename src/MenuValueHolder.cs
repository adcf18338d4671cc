/*
 * The value a menu element edits: a whole number kept between minValue and maxValue. With wrap set,
 * stepping past one end comes round to the other (choices, on/off toggles).
 */
using System;

[Serializable]
public class MenuValueHolder
{
	public int minValue;
	public int maxValue = 1;
	public int intValue;
	public bool wrap;
}
