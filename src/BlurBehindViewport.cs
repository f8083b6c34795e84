using UnityEngine;

// Just a helper GameObject class that automatically calls "BlurBehind.SetViewport" in its pre-rendering
// and "BlurBehind.ResetViewport" in its post-rendering.

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Blur Behind Viewport")]
public class BlurBehindViewport : MonoBehaviour
{
    /// <summary>
    /// Unity calls this only on a camera object; the viewport set here is undone in OnPostRender
    /// below.
    /// </summary>
    void OnPreRender()
    {
        // calling SetViewport to BlurBehind shader.
        BlurBehind.SetViewport();
    }

    void OnPostRender()
    {
        // resetting viewport paramters
        BlurBehind.ResetViewport();
    }
}
