// Stand-in for the Unity engine: Input and Touch; the touch screen's one finger is put down and lifted by NGUI's UICamera.Tap.
using System;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => Vector3.zero;
        static Touch[] s_Touches = new Touch[0];
        static GameObject s_Touched;
        public static Touch[] touches => s_Touches;
        public static Touch GetTouch(int index) => index < s_Touches.Length ? s_Touches[index] : throw new ArgumentException("Index out of bounds.");

        // Nothing is drawn: the finger goes down on an object at the screen's middle, and the screen keeps what it touched there.
        internal static void Press(GameObject go)
        {
            s_Touches = new[] { new Touch { position = new Vector2(Screen.width / 2, Screen.height / 2), phase = TouchPhase.Began } };
            s_Touched = go;
        }

        // Lifts the finger; false when none was down.
        internal static bool Lift() { bool down = s_Touches.Length > 0; s_Touches = new Touch[0]; return down; }

        // The object last touched at that screen point, or null.
        internal static GameObject TouchedAt(Vector3 position) => position.x == Screen.width / 2 && position.y == Screen.height / 2 ? s_Touched : null;
        public static float GetAxis(string axisName) => 0f;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }
}
