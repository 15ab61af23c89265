// Stand-in of the Unity engine for running the game's scripts without the engine: input, screen and time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public enum KeyCode { Escape = 27 }

    public struct Touch
    {
        public Touch(TouchPhase phase, Vector2 position)
        {
            this.phase = phase;
            this.position = position;
        }

        public TouchPhase phase { get; }
        public Vector2 position { get; }
    }

    // Holds what the host set for the current frame (Engine.SetTouches, Engine.KeyUp).
    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        public static void ResetInputAxes() => Clear();

        internal static void Clear()
        {
            touches.Clear();
            keysUp.Clear();
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // A fixed frame step of 1/60 s of game time.
    public static class Time
    {
        public static float deltaTime => 1f / 60f;
    }
}
