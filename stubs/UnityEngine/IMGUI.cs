// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUILayout, styles, Event); with no input device no control is ever clicked and layout draws nothing.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }

    public class Event
    {
        // Without input the only events are layout and repaint.
        public static Event current { get; } = new Event { type = EventType.Repaint };

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent();

        public string text { get; set; } = "";
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            richText = other.richText;
        }

        public static GUIStyle none => new GUIStyle();

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public bool richText { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; } = new GUIStyle { name = "label" };
        public GUIStyle button { get; } = new GUIStyle { name = "button" };
        public GUIStyle box { get; } = new GUIStyle { name = "box" };
        public GUIStyle verticalScrollbar { get; } = new GUIStyle { name = "verticalscrollbar" };

        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { label, button, box, verticalScrollbar })
                if (string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            return GUIStyle.none;
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;

        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; set; } = new GUISkin();

        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) => scrollPosition;
        public static void EndScrollView() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption("MaxWidth", maxWidth);

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
