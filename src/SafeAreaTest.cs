/*
 * Insets a RectTransform's anchors by edge percent on every side, in edit mode too; for example,
 * an edge of 10 gives anchors from 0.1 to 0.9.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SafeAreaTest : MonoBehaviour
{
    [Range(0f, 50f)]
    public float edge;

    private void Update()
    {
        var rectTransform = transform as RectTransform;
        rectTransform.anchorMin = Vector2.one * edge / 100f;
        rectTransform.anchorMax = Vector2.one * (1f - edge / 100f);
    }
}
