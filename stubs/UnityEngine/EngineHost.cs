// Stand-in for the Unity engine: the player loop (EngineHost), magic methods, coroutines, Invoke and deferred Destroy
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal double until;
        internal int yieldFrame, yieldTick;
        internal Coroutine waitFor;
    }

    internal enum Wait
    {
        Frame,
        Seconds,
        Fixed,
        EndOfFrame,
        Routine
    }

    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;
        public static bool QuitRequested;
        public static bool Quiet;
        public static List<string> Log = new List<string>();

        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        private static List<GameObject> deferred;
        private static int tick;
        private static double fixedAccum;

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
        }

        internal class Magic
        {
            public Action<MonoBehaviour> Awake, Start, Update, FixedUpdate, LateUpdate, OnEnable, OnDisable, OnDestroy;
            public MethodInfo StartRoutine;
        }

        private static readonly Dictionary<Type, Magic> magics = new Dictionary<Type, Magic>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static readonly Magic none = new Magic();

        public static void Reset(string prefsPath)
        {
            foreach (GameObject go in GameObject.all)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            Camera.all.Clear();
            deferred = null;
            fixedAccum = 0;
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            Screen.width = 1080;
            Screen.height = 1920;
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = -1;
            // A fixed seed makes every run draw the same numbers, whereas Unity seeds its
            // generator differently on each start.
            Random.InitState(0);
            QuitRequested = false;
            Log.Clear();
            PlayerPrefs.Open(prefsPath);
            DG.Tweening.DOTween.Clear();
            Physics2D.ResetState();
        }

        // Builds a scene: Awake and OnEnable of everything created inside wait until it is all built, as when Unity loads a scene.
        public static void Load(Action build)
        {
            deferred = new List<GameObject>();
            try
            {
                build();
            }
            finally
            {
                List<GameObject> list = deferred;
                deferred = null;
                foreach (GameObject go in list)
                {
                    if (go.activeInHierarchy)
                    {
                        Awaken(go, false);
                    }
                }
            }
        }

        // Turns a hierarchy into a prefab asset: out of the scene (no Find, no Awake, no Update), Instantiate gives live copies.
        public static void MakePrefab(GameObject root)
        {
            bool was = root.activeInHierarchy;
            root.isPrefab = true;
            if (was)
            {
                ActivationChanged(root, false);
            }
        }

        public static void Frame()
        {
            Time.Advance();
            Input.FrameUpdate();
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (!b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy)
                {
                    b.started = true;
                    if (b.magic.StartRoutine != null)
                    {
                        Guard(() => b.StartCoroutine((IEnumerator)b.magic.StartRoutine.Invoke(b, null)));
                    }
                    Call(b, b.magic.Start);
                }
            }
            fixedAccum += Time.deltaTime;
            while (fixedAccum >= Time.fixedDeltaTime - 1e-7)
            {
                fixedAccum -= Time.fixedDeltaTime;
                Time.inFixed = true;
                Time.fixedTime += Time.fixedDeltaTime;
                RunAll(m => m.FixedUpdate);
                Guard(() => Physics2D.Step(Time.fixedDeltaTime));
                RunCoroutines(Wait.Fixed);
                Time.inFixed = false;
            }
            RunAll(m => m.Update);
            RunInvokes();
            RunCoroutines(Wait.Frame);
            Guard(() => DG.Tweening.DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime));
            RunAll(m => m.LateUpdate);
            RunDestroys();
            RunCoroutines(Wait.EndOfFrame);
            RunDestroys();
            PlayerPrefs.Flush();
        }

        private static void RunAll(Func<Magic, Action<MonoBehaviour>> pick)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = behaviours[i];
                Action<MonoBehaviour> a = pick(b.magic);
                if (a != null && b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy)
                {
                    Call(b, a);
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (Invocation inv in invokes.FindAll(i => i.due <= Time.timeD + 1e-7))
            {
                if (!invokes.Remove(inv) || inv.owner.destroyed)
                {
                    continue;
                }
                MethodInfo m = FindMethod(inv.owner.GetType(), inv.method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                }
                else
                {
                    Guard(() => m.Invoke(inv.owner, null));
                }
            }
        }

        internal static void Register(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            c.magic = b == null ? none : GetMagic(c.GetType());
            if (b != null)
            {
                behaviours.Add(b);
            }
        }

        // Awake (then OnEnable) of components not yet awoken; when the object was just activated, OnEnable of the others too.
        internal static void Awaken(GameObject go, bool activated)
        {
            if (deferred != null)
            {
                deferred.Add(go);
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed)
                {
                    continue;
                }
                bool enabled = !(c is Behaviour) || ((Behaviour)c).enabled;
                if (!c.awoken)
                {
                    c.awoken = true;
                    Call(c, c.magic.Awake);
                    if (enabled && go.activeInHierarchy)
                    {
                        Call(c, c.magic.OnEnable);
                    }
                }
                else if (activated && enabled)
                {
                    Call(c, c.magic.OnEnable);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.go.activeSelf && go.activeInHierarchy)
                {
                    Awaken(child.go, activated);
                }
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                Awaken(go, true);
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken && c is Behaviour && ((Behaviour)c).enabled)
                {
                    Call(c, c.magic.OnDisable);
                }
                if (c is MonoBehaviour)
                {
                    StopCoroutines((MonoBehaviour)c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.go.activeSelf)
                {
                    ActivationChanged(child.go, false);
                }
            }
        }

        private static void RunDestroys()
        {
            List<KeyValuePair<Object, double>> due = pendingDestroys.FindAll(p => p.Value <= Time.timeD + 1e-7);
            pendingDestroys.RemoveAll(p => p.Value <= Time.timeD + 1e-7);
            foreach (KeyValuePair<Object, double> p in due)
            {
                DestroyNow(p.Key);
            }
            if (due.Count > 0)
            {
                behaviours.RemoveAll(b => b.destroyed);
                coroutines.RemoveAll(c => c.done || c.owner.destroyed);
                invokes.RemoveAll(i => i.owner.destroyed);
                GameObject.all.RemoveAll(g => g.destroyed);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            // A Transform matches none of the branches below, so it is left in place with no
            // message, whereas Unity logs an error when asked to destroy a Transform.
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    ActivationChanged(go, false);
                }
                DestroyTree(go);
                if (go.transform._parent != null)
                {
                    go.transform._parent.children.Remove(go.transform);
                }
            }
            else if (comp != null && !(comp is Transform))
            {
                if (comp.awoken && comp.go.activeInHierarchy && comp is Behaviour && ((Behaviour)comp).enabled)
                {
                    Call(comp, comp.magic.OnDisable);
                }
                if (comp.awoken)
                {
                    Call(comp, comp.magic.OnDestroy);
                }
                comp.destroyed = true;
                comp.go.components.Remove(comp);
                if (comp is MonoBehaviour)
                {
                    StopCoroutines((MonoBehaviour)comp);
                }
            }
            else if (comp == null)
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.go);
            }
            foreach (Component c in go.components)
            {
                if (c.awoken)
                {
                    Call(c, c.magic.OnDestroy);
                }
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        internal static void Call(Component c, Action<MonoBehaviour> a)
        {
            if (a != null)
            {
                Guard(() => a((MonoBehaviour)c));
            }
        }

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                // The exception is first unwrapped from any reflection wrapper and then logged as
                // an error entry holding its text, whereas Unity reports an uncaught script
                // exception as an exception log entry.
                Debug.LogError(e.ToString());
            }
        }

        private static Magic GetMagic(Type t)
        {
            Magic m;
            if (!magics.TryGetValue(t, out m))
            {
                m = new Magic
                {
                    Awake = Bind(t, "Awake"),
                    Start = Bind(t, "Start"),
                    Update = Bind(t, "Update"),
                    FixedUpdate = Bind(t, "FixedUpdate"),
                    LateUpdate = Bind(t, "LateUpdate"),
                    OnEnable = Bind(t, "OnEnable"),
                    OnDisable = Bind(t, "OnDisable"),
                    OnDestroy = Bind(t, "OnDestroy")
                };
                MethodInfo s = FindMethod(t, "Start");
                if (s != null && s.ReturnType == typeof(IEnumerator) && s.GetParameters().Length == 0)
                {
                    m.StartRoutine = s;
                }
                magics[t] = m;
            }
            return m;
        }

        private static Action<MonoBehaviour> Bind(Type t, string name)
        {
            MethodInfo mi = FindMethod(t, name);
            if (mi == null || mi.ReturnType != typeof(void) || mi.GetParameters().Length != 0)
            {
                return null;
            }
            ParameterExpression p = Expression.Parameter(typeof(MonoBehaviour));
            return Expression.Lambda<Action<MonoBehaviour>>(Expression.Call(Expression.Convert(p, t), mi), p).Compile();
        }

        // A method by name on a script class or its script bases, private included, with at most one parameter.
        internal static MethodInfo FindMethod(Type t, string name)
        {
            string key = t.FullName + ":" + name;
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type k = t; k != null && k != typeof(MonoBehaviour) && found == null; k = k.BaseType)
            {
                foreach (MethodInfo mi in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters)
                    {
                        found = mi;
                        if (mi.GetParameters().Length == 0)
                        {
                            break;
                        }
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner)
                {
                    c.done = true;
                }
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner.destroyed)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext());
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                c.yieldFrame = Time.frameCount;
                c.yieldTick = tick;
                c.wait = Wait.Frame;
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is Coroutine)
                {
                    c.waitFor = (Coroutine)y;
                    c.wait = Wait.Routine;
                    if (c.waitFor.done)
                    {
                        continue;
                    }
                }
                else if (y is WaitForSeconds)
                {
                    c.wait = Wait.Seconds;
                    c.until = Time.timeD + ((WaitForSeconds)y).seconds;
                }
                else if (y is WaitForFixedUpdate)
                {
                    c.wait = Wait.Fixed;
                }
                else if (y is WaitForEndOfFrame)
                {
                    c.wait = Wait.EndOfFrame;
                }
                return;
            }
        }

        private static void RunCoroutines(Wait phase)
        {
            int t = ++tick;
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done || c.yieldTick >= t)
                {
                    continue;
                }
                bool ready;
                switch (c.wait)
                {
                    case Wait.Frame: ready = phase == Wait.Frame && c.yieldFrame < Time.frameCount; break;
                    case Wait.Seconds: ready = phase == Wait.Frame && c.yieldFrame < Time.frameCount && Time.timeD >= c.until - 1e-7; break;
                    case Wait.Routine: ready = phase == Wait.Frame && c.waitFor.done; break;
                    default: ready = phase == c.wait; break;
                }
                if (ready)
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
