// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUILayout, styles, Event); a button answers the
// mouse fed to Input, layout draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        /// <summary>
        /// Outside OnGUI Unity gives null here, but in this stub there is always an event, starting
        /// as a repaint.
        /// </summary>
        public static Event current { get; internal set; } = new Event { type = EventType.Repaint };

        public EventType type { get; set; }
        // In GUI space: pixels from the top left.
        public Vector2 mousePosition { get; set; }

        // The events of this frame: a mouse button pressed or let go, then the repaint.
        internal static IEnumerable<Event> OfFrame()
        {
            Vector2 position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            for (int button = 0; button < 3; button++)
            {
                if (Input.GetMouseButtonDown(button)) yield return new Event { type = EventType.MouseDown, mousePosition = position };
                if (Input.GetMouseButtonUp(button)) yield return new Event { type = EventType.MouseUp, mousePosition = position };
            }
            yield return new Event { type = EventType.Repaint, mousePosition = position };
        }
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

        public static bool Button(Rect position, string text) => Clicked(position);
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked(position);

        // A button is clicked when the mouse is let go over it; the event is then used.
        static bool Clicked(Rect position)
        {
            Event e = Event.current;
            // Any release inside the rectangle counts as a click here, even one whose press began
            // elsewhere; Unity also requires the press to have started on the same button.
            if (!enabled || e.type != EventType.MouseUp || !position.Contains(e.mousePosition)) return false;
            e.type = EventType.Used;
            return true;
        }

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
        /// <summary>
        /// Always false here, so layout buttons never report a click, unlike Unity, which returns
        /// true when the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        /// <summary>
        /// The value comes back unchanged; Unity flips it when the toggle is clicked.
        /// </summary>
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
