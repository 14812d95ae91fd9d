// Replacement for DOTween (DG.Tweening): tweens, sequences, loops and the manager the engine's player loop advances.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        FastBeyond360
    }

    public enum PathType
    {
        Linear
    }

    public delegate void TweenCallback();

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();

        // Nothing to set up: the engine calls ManualUpdate each frame.
        public static void Init()
        {
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return Make(null, getter, setter, endValue, duration, Lerp);
        }

        public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(null, getter, setter, endValue, duration, Lerp);
        }

        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
        {
            return Make(null, getter, setter, endValue, duration, Lerp);
        }

        // Kills every tween; "destroy" has nothing more to free here.
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in active)
            {
                t.killed = true;
            }
            active.Clear();
        }

        // Called by the engine's player loop once per frame, after coroutines. Tweens run on scaled time.
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in active.ToArray())
            {
                if (!t.killed && t.playing)
                {
                    t.Advance(deltaTime);
                }
            }
            active.RemoveAll(t => t.killed);
        }

        internal static void Kill(object target)
        {
            foreach (Tween t in active)
            {
                t.killed |= ReferenceEquals(t.target, target);
            }
            active.RemoveAll(t => t.killed);
        }

        internal static void Remove(Tween t)
        {
            active.Remove(t);
        }

        internal static Tweener Make<T>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            return Add(new TweenerCore<T>(getter, setter, endValue, duration, lerp) { target = target });
        }

        static T Add<T>(T t) where T : Tween
        {
            active.Add(t);
            return t;
        }

        // a*(1-t) + b*t gives a at t = 0 and b at t = 1 exactly.
        internal static float Lerp(float a, float b, float t)
        {
            return a * (1 - t) + b * t;
        }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        }

        internal static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, waited;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal bool playing = true, killed;
        internal float at;
        double elapsed;

        public void Play()
        {
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }

        // Puts the tween at "time" (0..duration, already mirrored for a backward Yoyo loop).
        internal abstract void Set(float time);

        internal virtual void Goto(int loop, float pos)
        {
            Set(Mirror(loop, pos));
        }

        protected float Mirror(int loop, float pos)
        {
            return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - pos : pos;
        }

        // Top-level tweens only: waits the delay, then moves on; completes (end value, OnComplete, kill) after all loops.
        internal void Advance(float dt)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                killed = true;
                return;
            }
            if (waited < delay)
            {
                waited += dt;
                if (waited < delay)
                {
                    return;
                }
                dt = waited - delay;
            }
            elapsed += dt;
            bool done = duration <= 0 || (loops >= 0 && elapsed >= (double)duration * loops - 1e-6);
            int loop = done ? Math.Max(loops, 1) - 1 : (int)(elapsed / duration);
            float pos = done ? duration : Math.Clamp((float)(elapsed - (double)loop * duration), 0, duration);
            try
            {
                Goto(loop, pos);
                if (done)
                {
                    killed = true;
                    onComplete?.Invoke();
                }
            }
            catch (Exception e)
            {
                // Like DOTween's safe mode: a tween whose getter, setter or callback fails is killed, not the frame.
                killed = true;
                Debug.Log("DOTween: tween killed after an error: " + e.Message);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    sealed class TweenerCore<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;
        bool started;

        internal TweenerCore(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
            ease = Ease.OutQuad;
        }

        internal override void Set(float time)
        {
            if (!started)
            {
                start = getter();
                started = true;
            }
            setter(lerp(start, end, duration > 0 ? EaseCurves.Evaluate(ease, time / duration) : 1));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        int lastLoop = -1;
        float lastPos;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            t.at = duration;
            duration += t.duration;
            children.Add(t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Goto(int loop, float pos)
        {
            if (lastLoop >= 0 && loop != lastLoop)
            {
                Set(Mirror(lastLoop, duration));
                Set(Mirror(loop, 0));
            }
            lastLoop = loop;
            Set(Mirror(loop, pos));
        }

        // The sequence ease maps its own time; children touched between the last position and the new one are
        // set in the direction of travel, so the one holding the new position is set last.
        internal override void Set(float time)
        {
            float p = duration > 0 ? EaseCurves.Evaluate(ease, time / duration) * duration : 0;
            bool forward = p >= lastPos;
            float lo = forward ? lastPos : p, hi = forward ? p : lastPos;
            for (int n = 0; n < children.Count; n++)
            {
                Tween c = children[forward ? n : children.Count - 1 - n];
                if (c.at <= hi && c.at + c.duration >= lo)
                {
                    c.Set(Math.Clamp(p - c.at, 0, c.duration));
                }
            }
            lastPos = p;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : Math.Max(loops, -1);
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
