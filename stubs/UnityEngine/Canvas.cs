// Stand-in for the Unity engine (UnityEngine): UI canvases and their helpers (Canvas, CanvasGroup, RectTransformUtility, UIVertex).
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public int targetDisplay { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        // The outermost canvas this one is nested in, or itself.
        public Canvas rootCanvas
        {
            get
            {
                Canvas[] canvases = GetComponentsInParent<Canvas>(true);
                return canvases.Length > 0 ? canvases[canvases.Length - 1] : this;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv2;
    }

    public static class RectTransformUtility
    {
        // Casts the screen point onto the rectangle's plane (straight along z when there is no camera,
        // as for an overlay canvas) and gives the hit in the rectangle's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(ray.direction, normal);
            if (Math.Abs(denominator) < 1E-06f) return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
            if (distance < 0f) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }

        // Without a camera (an overlay canvas) world space is screen space.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x, worldPoint.y);
        }
    }
}
