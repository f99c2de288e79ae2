// Stand-in for the Unity engine (UnityEngine): input. The host sets what the user does; the code
// reads it as it reads Unity's Input.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Six of Unity's key codes, with Unity's numbers.
    /// </summary>
    public enum KeyCode { UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, S = 115, W = 119 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        public static readonly List<Touch> touches = new List<Touch>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly bool[] mouseHeld = new bool[3], mousePressed = new bool[3];

        public static bool touchSupported { get; set; }
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mousePressed[button];
        /// <summary>
        /// An unset axis gives 0 here, unlike Unity, which throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        // Releases everything: keys, buttons, touches and axes.
        public static void Clear()
        {
            heldKeys.Clear();
            touches.Clear();
            axes.Clear();
            System.Array.Clear(mouseHeld);
            System.Array.Clear(mousePressed);
        }
    }
}
