// Stand-in for the Unity engine: Time, and Input (touches, mouse, keys) fed by the host
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Host code drives everything here: Advance moves the clocks by EngineHost.FrameTime, and
    /// FrameUpdate turns queued host events into this frame's state, with pressed keys lasting one
    /// frame and mouse presses and releases taken from changes of the held state. Reset restores
    /// the start values.
    /// </summary>
    public static class Time
    {
        internal static double timeD, unscaledTimeD;
        internal static bool inFixed;
        internal static float fixedTime;
        private static float _deltaTime;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;
        public static float unscaledDeltaTime;

        public static float deltaTime { get { return inFixed ? fixedDeltaTime : _deltaTime; } }
        public static float time { get { return inFixed ? fixedTime : (float)timeD; } }
        public static float unscaledTime { get { return (float)unscaledTimeD; } }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = EngineHost.FrameTime;
            _deltaTime = EngineHost.FrameTime * timeScale;
            timeD += _deltaTime;
            unscaledTimeD += EngineHost.FrameTime;
        }

        internal static void Reset()
        {
            timeD = unscaledTimeD = 0;
            inFixed = false;
            _deltaTime = unscaledDeltaTime = fixedTime = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        // Host events wait in order; each frame takes at most one press or release, so nothing is lost between frames.
        private static Queue<KeyValuePair<int, Vector2>> touchEvents = new Queue<KeyValuePair<int, Vector2>>();
        private static Queue<bool> mouseEvents = new Queue<bool>();
        private static HashSet<KeyCode> keysPending = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        private static bool touching, mouseHeld, mouseDown, mouseUp;
        private static Touch touch;
        private static Vector2 touchPos;
        private static Touch[] current = new Touch[0];

        /// <summary>
        /// Only stored; nothing here reads it. In Unity, setting it makes touches drive the mouse.
        /// </summary>
        public static bool simulateMouseWithTouches;
        public static Vector3 mousePosition;

        /// <summary>
        /// At most one touch exists here, so this is 0 or 1, while Unity reports every finger.
        /// </summary>
        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        /// <summary>
        /// Any button other than 0 always gives false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        public static void HostTouchDown(Vector2 screenPos) { touchEvents.Enqueue(new KeyValuePair<int, Vector2>(0, screenPos)); }
        public static void HostTouchMove(Vector2 screenPos) { touchEvents.Enqueue(new KeyValuePair<int, Vector2>(1, screenPos)); }
        public static void HostTouchUp() { touchEvents.Enqueue(new KeyValuePair<int, Vector2>(2, Vector2.zero)); }
        public static void HostKey(KeyCode k) { keysPending.Add(k); }

        public static void HostMouse(Vector2 screenPos, bool leftDown)
        {
            mousePosition = screenPos;
            mouseEvents.Enqueue(leftDown);
        }

        internal static void FrameUpdate()
        {
            keysDown = keysPending;
            keysPending = new HashSet<KeyCode>();
            bool was = mouseHeld;
            if (mouseEvents.Count > 0)
            {
                mouseHeld = mouseEvents.Dequeue();
            }
            mouseDown = mouseHeld && !was;
            mouseUp = !mouseHeld && was;

            if (touching && touch.phase == TouchPhase.Ended)
            {
                touching = false;
            }
            Vector2 last = touchPos;
            TouchPhase? phase = null;
            while (touchEvents.Count > 0 && phase == null)
            {
                KeyValuePair<int, Vector2> e = touchEvents.Peek();
                if (e.Key == 0 && touching)
                {
                    phase = TouchPhase.Ended;
                    break;
                }
                touchEvents.Dequeue();
                if (e.Key == 0)
                {
                    touching = true;
                    touchPos = last = e.Value;
                    phase = TouchPhase.Began;
                }
                else if (e.Key == 1 && touching)
                {
                    touchPos = e.Value;
                }
                else if (e.Key == 2 && touching)
                {
                    phase = TouchPhase.Ended;
                }
            }
            if (touching)
            {
                touch.phase = phase ?? (touchPos != last ? TouchPhase.Moved : TouchPhase.Stationary);
                touch.position = touchPos;
            }
            current = touching ? new[] { touch } : new Touch[0];
        }

        internal static void Reset()
        {
            touchEvents.Clear();
            mouseEvents.Clear();
            keysPending.Clear();
            keysDown.Clear();
            touching = mouseHeld = mouseDown = mouseUp = false;
            touch = new Touch();
            touchPos = Vector2.zero;
            current = new Touch[0];
            mousePosition = Vector3.zero;
            simulateMouseWithTouches = false;
        }
    }
}
