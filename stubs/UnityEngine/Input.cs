// Stand-in of Unity's Input: the host sets the pointer, the touches and the keys for a frame; the game reads them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static Touch[] currentTouches = new Touch[0];
        static bool held, wasHeld;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Unity's touchSupported is read-only and reflects the device; here the host sets it, and
        /// it starts true.
        /// </summary>
        public static bool touchSupported { get; set; } = true;
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch[] touches { get { return currentTouches.ToArray(); } }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 is modelled: buttons 1 and 2 always read false here, while Unity reports
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && held && !wasHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !held && wasHeld; }
        internal static bool MouseDownThisFrame { get { return held && !wasHeld; } }
        internal static bool MouseUpThisFrame { get { return !held && wasHeld; } }

        public static void SetMouse(Vector3 position, bool pressed) { mousePosition = position; held = pressed; }
        public static void SetTouches(params Touch[] list) { currentTouches = list ?? new Touch[0]; }
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        internal static void EndFrame()
        {
            wasHeld = held;
            keysDown.Clear();
            currentTouches = currentTouches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }
        internal static void Clear() { keysDown.Clear(); currentTouches = new Touch[0]; held = wasHeld = false; mousePosition = Vector3.zero; }
    }
}
