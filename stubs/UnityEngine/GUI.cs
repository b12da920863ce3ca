// Stand-in for Unity: the immediate-mode GUI. It draws nothing; it records what is drawn each
// frame and takes the host's clicks on buttons (stand-in-only: Click, Labels, Buttons).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color backgroundColor = new Color(1, 1, 1, 1);

        /// <summary>Stand-in only: the texts of the labels and buttons (with the component that drew each) of the last frame.</summary>
        public static List<string> Labels = new List<string>();
        public static List<KeyValuePair<Component, string>> Buttons = new List<KeyValuePair<Component, string>>();

        internal static Component Drawing;

        private static List<string> _Pending = new List<string>();
        private static List<string> _Clicked = new List<string>();

        /// <summary>Stand-in only: the host clicks the button with this text; it fires in the next frame.</summary>
        public static void Click(string text)
        {
            lock (_Pending)
                _Pending.Add(text);
        }

        internal static void BeginFrame()
        {
            Labels = new List<string>();
            Buttons = new List<KeyValuePair<Component, string>>();
            lock (_Pending)
            {
                _Clicked = _Pending;
                _Pending = new List<string>();
            }
        }

        internal static void Reset()
        {
            BeginFrame();
            _Clicked.Clear();
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Labels.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            Buttons.Add(new KeyValuePair<Component, string>(Drawing, text));
            return _Clicked.Remove(text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Button(position, text);
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            func(id);
            return clientRect;
        }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;

        /// <summary>Half the font size a character wide, the font size high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            return new Vector2(fontSize * 0.5f * content.text.Length, fontSize);
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle window = new GUIStyle();
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
    }
}
