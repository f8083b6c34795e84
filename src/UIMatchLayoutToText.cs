/*
 * Recomputes every frame, in edit mode as well as in play, and on demand from the context menu,
 * writing the preferred width and height only where enabled.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary> Sizes a layout element to at least its text's preferred size, with a padding </summary>
[ExecuteInEditMode]
public class UIMatchLayoutToText : MonoBehaviour {
	[SerializeField] protected Text text;
	[SerializeField] protected LayoutElement layout;
	[SerializeField] protected bool width;
	[SerializeField] protected bool height;

	[Header("Padding")]
	[SerializeField] protected float horizontalPadding;
	[SerializeField] protected float verticalPadding;

	[ContextMenu("Update")]
	public void Update () {
		var rectTransform = text.transform as RectTransform;
		if (width) {
			// Example: a rect width of 100, a preferred width of 120 and a padding of 10 give a
			// preferred width of 130.
			var w = Mathf.Max(rectTransform.rect.width, text.preferredWidth);
			layout.preferredWidth = w + horizontalPadding;
		}
		if (height) {
			// Height works the same way, with the vertical padding.
			var h = Mathf.Max(rectTransform.rect.height, text.preferredHeight);
			layout.preferredHeight = h + verticalPadding;
		}
	}
}
