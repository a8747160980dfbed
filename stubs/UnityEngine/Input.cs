// Stand-in for UnityEngine.Input (engine): the mouse position, key presses and typed text, fed by
// the host and tests. A key pressed with PressKey, and text typed with TypeText, belong to the next
// frame only (they advance in EngineLoop.BeforeUpdate).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pending = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static Vector3 s_mousePosition;
        private static string s_pendingText = string.Empty;
        private static string s_inputString = string.Empty;

        static Input()
        {
            EngineLoop.BeforeUpdate += Advance;
        }

        /// <summary>Screen pixels, origin bottom-left.</summary>
        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
        }

        public static bool anyKeyDown
        {
            get { return s_down.Count > 0; }
        }

        /// <summary>Characters typed this frame ('\b' is a backspace).</summary>
        public static string inputString
        {
            get { return s_inputString; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        /// <summary>Stand-in API: moves the mouse.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            s_mousePosition = position;
        }

        /// <summary>Stand-in API: the key is down during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_pending.Add(key);
        }

        /// <summary>Stand-in API: the characters are typed during the next frame.</summary>
        public static void TypeText(string text)
        {
            s_pendingText += text;
        }

        /// <summary>Stand-in API: no key pressed, no text, mouse at the origin.</summary>
        public static void Reset()
        {
            s_pending.Clear();
            s_down.Clear();
            s_pendingText = string.Empty;
            s_inputString = string.Empty;
            s_mousePosition = Vector3.zero;
        }

        private static void Advance()
        {
            s_down.Clear();
            s_down.UnionWith(s_pending);
            s_pending.Clear();
            s_inputString = s_pendingText;
            s_pendingText = string.Empty;
        }
    }
}
