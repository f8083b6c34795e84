using UnityEngine;

/// <summary>
/// Places pop-ups such as tooltips on their canvas: at the mouse, and checked against the
/// canvas edges.
/// </summary>
public static class RectTransformBound
{
    static readonly Vector3[] corners = new Vector3[4];

    /// <summary>
    /// How far the rect sticks out past its canvas on each axis: positive past the right or top
    /// edge, negative past the left or bottom edge, zero when it fits.
    /// </summary>
    public static Vector2 BoundToCanvas(RectTransform rect)
    {
        Canvas canvas = rect.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return Vector2.zero;
        }

        var canvasRect = (RectTransform)canvas.rootCanvas.transform;
        canvasRect.GetWorldCorners(corners);
        Vector3 canvasMin = corners[0];
        Vector3 canvasMax = corners[2];

        rect.GetWorldCorners(corners);
        Vector3 min = corners[0];
        Vector3 max = corners[2];

        return new Vector2(Overflow(min.x, max.x, canvasMin.x, canvasMax.x), Overflow(min.y, max.y, canvasMin.y, canvasMax.y));
    }

    static float Overflow(float min, float max, float canvasMin, float canvasMax)
    {
        if (max > canvasMax)
        {
            return max - canvasMax;
        }
        if (min < canvasMin)
        {
            return min - canvasMin;
        }
        return 0f;
    }

    /// <summary>
    /// Puts the rect's pivot at the mouse position (screen space, as on an overlay canvas).
    /// </summary>
    public static void MoveToMouse(RectTransform rect)
    {
        rect.position = Input.mousePosition;
    }
}
