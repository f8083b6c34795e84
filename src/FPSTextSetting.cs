/*
 * About once per real-time second, writes 1 / smoothDeltaTime to the sibling TextSetter, so 0.0167
 * s shows as 60 FPS.
 */
using UnityEngine;

[RequireComponent(typeof(TextSetter))]
public class FPSTextSetting : MonoBehaviour
{
	private TextSetter text = null;
	private float timer = 0f;

	// Private Methods
	void Awake()
	{
		text = GetComponent<TextSetter>();
	}

	// Update runs every frame.
	void Update()
	{
		timer += Time.unscaledDeltaTime;

		if (timer > 1f)
		{
			timer = 0f;
			text.text = string.Format("{0:0} FPS", 1f / Time.smoothDeltaTime);
		}
	}
}
