// Stand-in for the Unity engine (UnityEngine): the screen, displays, the machine's figures and the input devices, none of which exist headless.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum KeyCode { None = 0, Space = 32, H = 104, P = 112, S = 115, U = 117 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => current.width;
        public static int height => current.height;
        public static Resolution currentResolution => current;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static float dpi => 96f;
        public static Rect safeArea => new Rect(0f, 0f, width, height);

        // The modes of the stand-in monitor, smallest first.
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            current = new Resolution { width = width, height = height, refreshRate = current.refreshRate };
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };

        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;

        // Multiple displays are not supported here, so this is zero, as the engine reports then.
        public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates) => Vector3.zero;
    }

    public static class SystemInfo
    {
        // Megabytes of memory the process can use.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        // There is no graphics device.
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static int processorCount => Environment.ProcessorCount;
    }

    // No keyboard, mouse or gamepad: nothing is ever pressed.
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static bool anyKey => false;
        public static bool anyKeyDown => false;

        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D texture { get; private set; }
        internal static Vector2 hotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }
}
