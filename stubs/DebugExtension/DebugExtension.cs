// Stand-in for the DebugExtension drawing helpers: debug shapes are drawn in the editor only, so these do nothing.
using UnityEngine;

public static class DebugExtension
{
    public static void DebugPoint(Vector3 position, Color color, float scale = 1f, float duration = 0f, bool depthTest = true) { }
}
