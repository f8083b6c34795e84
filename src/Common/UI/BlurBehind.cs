using UnityEngine;

/// <summary>
/// Blurs what the cameras drew behind the UI while enabled (behind an open popup). A camera that
/// should not be blurred brackets its drawing with SetViewport and ResetViewport.
/// </summary>
public class BlurBehind : MonoBehaviour
{
    /// <summary>
    /// True while a camera that is excluded from the blur is drawing.
    /// </summary>
    public static bool ViewportSet { get; private set; }

    public static void SetViewport()
    {
        ViewportSet = true;
    }

    public static void ResetViewport()
    {
        ViewportSet = false;
    }
}
