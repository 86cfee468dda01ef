// Stand-in for UnityEngine's immediate-mode GUI (the engine cannot be had here; nothing is drawn):
// each frame's windows, labels and buttons are recorded as text, buttons numbered in draw order,
// and the host may click button N of the next frame. Layout calls only keep the calls valid.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class GUI
    {
        private static List<string> lines = new List<string>();
        private static int buttons, clickNow, clickNext;

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>Host: the text of the last frame's GUI, one entry a label or "[N] button".</summary>
        public static IReadOnlyList<string> LastFrame { get; private set; } = new List<string>();

        /// <summary>Host: button N (from 1, in draw order) of the next frame is clicked.</summary>
        public static void Click(int button) => clickNext = button;

        internal static void BeginFrame()
        {
            lines = new List<string>();
            buttons = 0;
            clickNow = clickNext;
            clickNext = 0;
        }

        internal static void EndFrame() => LastFrame = lines;

        internal static string Plain(string richText) => Regex.Replace(richText ?? "", "</?(color|b|i|size)(=[^>]*)?>", "");

        internal static void Text(string text) { if (!string.IsNullOrEmpty(text)) lines.Add(Plain(text)); }

        internal static bool NextButton(string text)
        {
            lines.Add("[" + ++buttons + "] " + Plain(text));
            return buttons == clickNow;
        }

        public delegate void WindowFunction(int id);

        /// <summary>
        /// The given rect comes back unchanged and DragWindow does nothing, so windows never move,
        /// unlike Unity, which returns the rect as the user drags it.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Text("== " + text + " ==");
            func(id);
            return clientRect;
        }

        public static bool Button(Rect position, string text) => NextButton(text);
        public static void Label(Rect position, string text, GUIStyle style) => Text(text);
        public static void Box(Rect position, GUIContent content) => Text(content.text);
        public static void DragWindow(Rect position) { }
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.NextButton(text);
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Text(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Text(text);
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// The scroll position comes back unchanged, so views never scroll, unlike Unity, where
        /// user input moves it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public bool richText, wordWrap;
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            richText = other.richText; wordWrap = other.wordWrap; alignment = other.alignment;
            fontSize = other.fontSize; fontStyle = other.fontStyle;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle box = new GUIStyle();
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent();
        public string text = "";
    }
}
