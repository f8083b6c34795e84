// Stand-in for the Unity engine (UnityEngine): cameras with a plain perspective/orthographic projection; rendering only clears the target.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        // What cameras without a target texture last rendered to (the screen), row by row from the bottom.
        internal static Color[] screenPixels = new Color[0];
        internal static int screenPixelsWidth;

        public Camera() { cameras.Add(this); }

        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                // Unity's main is the first enabled camera tagged MainCamera; no tag is checked
                // here, so any enabled camera on an active object qualifies, the earliest
                // constructed first.
                cameras.RemoveAll(c => c == null);
                foreach (Camera c in cameras)
                    if (c.enabled && c.gameObject.activeInHierarchy) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>
        /// Unity scales these by the camera's normalized viewport rect; this stub has no rect, so
        /// the camera always spans the whole target texture or screen.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture;
            targetDisplay = other.targetDisplay;
            depthTextureMode = other.depthTextureMode;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // No geometry is drawn: the target is cleared to the background colour.
        public void Render()
        {
            if (targetTexture != null)
            {
                if (!targetTexture.IsCreated()) targetTexture.Create();
                Array.Fill(targetTexture.pixels, backgroundColor);
                return;
            }
            if (screenPixels.Length != Screen.width * Screen.height) screenPixels = new Color[Screen.width * Screen.height];
            screenPixelsWidth = Screen.width;
            Array.Fill(screenPixels, backgroundColor);
        }

        // Viewport: (0,0) bottom-left to (1,1) top-right, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : p.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + 0.5f * p.x / (halfHeight * aspect), 0.5f + 0.5f * p.y / halfHeight, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : position.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 p = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(pixelWidth == 0 ? 0f : position.x / pixelWidth, pixelHeight == 0 ? 0f : position.y / pixelHeight, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
    }
}
