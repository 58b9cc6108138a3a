// Stand-in for Unity's Time and Input: a clock the host advances 1/60 s a frame, and the touch and keys
// the host queued for the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The game clock: the host's frames are 1/60 s of unscaled time each.
    /// </summary>
    public static class Time
    {
        private static double clock;
        private static double unscaled;
        private static double fixedTime;
        private static double delta;
        private static float scale = 1f;
        private static int frames;
        internal static bool inFixedStep;

        internal static void Reset()
        {
            clock = 0;
            unscaled = 0;
            fixedTime = 0;
            delta = 0;
            scale = 1f;
            frames = 0;
            inFixedStep = false;
        }

        internal static void BeginFrame()
        {
            frames++;
            delta = Engine.FrameTime * scale;
            clock += delta;
            unscaled += Engine.FrameTime;
        }

        /// <summary>
        /// True while fixed time may take another 0.02 s step without passing the frame's time.
        /// </summary>
        internal static bool NextFixedStep()
        {
            if (fixedTime + fixedDeltaTime > clock + 1e-9)
            {
                return false;
            }
            fixedTime += fixedDeltaTime;
            return true;
        }

        /// <summary>
        /// The exact clock that WaitForSeconds counts on.
        /// </summary>
        internal static double Now { get { return inFixedStep ? fixedTime : clock; } }

        /// <summary>
        /// 1/60 s times timeScale; fixedDeltaTime inside FixedUpdate and the physics step.
        /// </summary>
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : (float)delta; } }
        public static float smoothDeltaTime { get { return (float)delta; } }
        public static float unscaledDeltaTime { get { return frames > 0 ? (float)Engine.FrameTime : 0f; } }
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get { return (float)Now; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        public static float realtimeSinceStartup { get { return (float)unscaled; } }
        public static int frameCount { get { return frames; } }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    /// <summary>
    /// What the host queued with Engine.Touch and Engine.Key, seen during one frame.
    /// </summary>
    public static class Input
    {
        private static bool queuedTouch;
        private static Touch nextTouch;
        private static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        private static bool hasTouch;
        private static Touch touch;
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        internal static void Reset()
        {
            queuedTouch = false;
            hasTouch = false;
            nextKeys.Clear();
            keys.Clear();
        }

        internal static void QueueTouch(TouchPhase phase, Vector2 position)
        {
            nextTouch = new Touch { position = position, phase = phase, fingerId = 0 };
            queuedTouch = true;
        }

        internal static void QueueKey(KeyCode key)
        {
            nextKeys.Add(key);
        }

        internal static void BeginFrame()
        {
            hasTouch = queuedTouch;
            touch = nextTouch;
            queuedTouch = false;
            keys.Clear();
            keys.UnionWith(nextKeys);
            nextKeys.Clear();
        }

        internal static void EndFrame()
        {
            hasTouch = false;
            keys.Clear();
        }

        public static int touchCount { get { return hasTouch ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (!hasTouch || index != 0)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return touch;
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }
    }
}
