// Stand-in for the Unity engine: immediate-mode GUI (recorded for the host), UI Text/Button and UnityEvent.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static List<string> drawn = new List<string>();
        internal static float layoutX, layoutY, layoutWidth;

        internal static void BeginFrame()
        {
            drawn = new List<string>();
            layoutX = layoutY = 0;
            layoutWidth = Screen.width;
        }

        internal static List<string> EndFrame() { return drawn; }

        internal static void Record(string kind, string text, Rect r)
        {
            drawn.Add(string.Format(CultureInfo.InvariantCulture, "{0} '{1}' ({2},{3},{4},{5})", kind, text, r.x, r.y, r.width, r.height));
        }

        internal static bool Clicked(Rect r) { return Input.GetMouseButtonDown(0) && r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)); }

        public static bool Button(Rect position, string text)
        {
            Record("button", text, position);
            return Clicked(position);
        }

        /// <summary>
        /// The style is ignored and only the text and rectangle are recorded, while Unity draws the
        /// label with the style's colour and font size.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", text, position); }
    }

    public static class GUILayout
    {
        static Rect Next()
        {
            var r = new Rect(GUI.layoutX, GUI.layoutY, GUI.layoutWidth, 20);
            GUI.layoutY += 20;
            return r;
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GUI.Record("window", text, screenRect);
            float x = GUI.layoutX, y = GUI.layoutY, w = GUI.layoutWidth;
            GUI.layoutX = screenRect.x;
            GUI.layoutY = screenRect.y + 20;
            GUI.layoutWidth = screenRect.width;
            try { func(id); }
            finally { GUI.layoutX = x; GUI.layoutY = y; GUI.layoutWidth = w; }
            return screenRect;
        }

        /// <summary>
        /// BeginVertical, EndVertical and FlexibleSpace do nothing here, so GUILayout rows always
        /// stack 20 units apart, while Unity lays them out by their content and styles.
        /// </summary>
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        public static void Label(string text) { GUI.Record("label", text, Next()); }

        public static bool Button(string text)
        {
            var r = Next();
            GUI.Record("button", text, r);
            return GUI.Clicked(r);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        internal override void AfterClone() { onClick = new ButtonClickedEvent(); }
    }
}
