// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout): records what is drawn, presses come from UnityStub.Gui.
using System.Collections.Generic;
using UnityStub;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>
        /// The rectangle is ignored and only the text is recorded. Unity draws the text inside that
        /// rectangle.
        /// </summary>
        public static void Label(Rect position, string text) { Gui.Draw(text); }
    }

    public static class GUILayout
    {
        public static bool Button(string text) { Gui.Draw(text); return Gui.Take(text); }
        public static bool Toggle(bool value, string text) { Gui.Draw(text); return Gui.Take(text) ? !value : value; }
        public static void Space(float pixels) { }
        /// <summary>
        /// The position comes back unchanged. In Unity, user scrolling can change it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}

namespace UnityStub
{
    public static class Gui
    {
        static readonly List<string> s_Presses = new List<string>();
        static List<string> s_Pass = new List<string>(), s_Active = new List<string>();

        public static List<string> LastLabels { get; private set; } = new List<string>();
        public static void Press(string label) { s_Presses.Add(label); }

        internal static void Draw(string label) { s_Pass.Add(label); }
        internal static bool Take(string label) { return s_Active.Remove(label); }
        internal static void BeginPass() { s_Pass = new List<string>(); s_Active = new List<string>(s_Presses); s_Presses.Clear(); }
        internal static void EndPass() { LastLabels = s_Pass; }
        internal static void Reset() { s_Presses.Clear(); s_Active.Clear(); s_Pass = new List<string>(); LastLabels = new List<string>(); }
    }
}
