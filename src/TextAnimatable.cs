/*
 * Every frame, edit mode included, writes value with two decimals when isFloat is set, or floored
 * otherwise, so 3.7 shows as 3.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TextAnimatable : TextSetter
{
	public float value;
	public bool isFloat = false;

	// Private Methods
	void Update()
	{
		if (isFloat)
		{
			text = value.ToString("0.00");
		}
		else
		{
			text = Mathf.Floor(value).ToString();
		}
	}
}
