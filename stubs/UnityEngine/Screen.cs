// Stand-in for the Unity engine (UnityEngine): the screen, displays, the machine's figures and the input devices, none of which exist headless
// (keys and clicks are fed to Input).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    // The engine's key codes of a keyboard and mouse (the input plug-in reads its keys by these names).
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310, AltGr = 313,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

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
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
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

    // The keyboard and mouse. No device is attached: what a player would press is fed here (Press, Click) and the
    // frame loop reads it at the start of the next frame, held for that frame and let go the frame after.
    public static class Input
    {
        static HashSet<KeyCode> fed = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static bool anyKeyDown => held.Any(k => !last.Contains(k));

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && last.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => 0f;

        // Presses a key for the next frame.
        public static void Press(KeyCode key) => fed.Add(key);

        // Moves the mouse to a screen position (pixels from the bottom left, as mousePosition) and presses a button there for the next frame.
        public static void Click(Vector2 position, int button = 0)
        {
            mousePosition = position;
            fed.Add(KeyCode.Mouse0 + button);
        }

        // The start of a frame: what was fed is held now, what was held before is let go.
        internal static void NextFrame()
        {
            (last, held) = (held, last);
            held.Clear();
            held.UnionWith(fed);
            fed.Clear();
        }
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
