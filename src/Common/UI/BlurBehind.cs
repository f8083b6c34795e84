using UnityEngine;

/// <summary>
/// Blurs what the cameras drew behind the UI while enabled (behind an open popup). A camera that
/// should not be blurred brackets its drawing with SetViewport and ResetViewport.
/// </summary>
public class BlurBehind : MonoBehaviour
{
    public static void SetViewport()
    {
    }

    public static void ResetViewport()
    {
    }
}
