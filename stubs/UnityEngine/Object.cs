// Stand-in for the Unity engine: Object, Component, Behaviour and MonoBehaviour (messages, Invoke, coroutines)
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base classes for engine objects. A destroyed Object compares equal to null, Destroy only
    /// queues the object with a due time for EngineHost, and Instantiate hands off to Cloner.
    /// MonoBehaviour starts coroutines and Invoke calls through EngineHost's lists, and stopping a
    /// coroutine only flags it as done.
    /// </summary>
    public class Object
    {
        internal static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        private string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        public int GetInstanceID()
        {
            return id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object o)
        {
            return ReferenceEquals(this, o) || (o == null && destroyed);
        }

        public override int GetHashCode()
        {
            return id;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            if ((object)a == null || (object)b == null)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj != null)
            {
                EngineHost.pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t));
            }
        }

        public static T FindObjectOfType<T>() where T : class
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// T may be any class or interface here, and only components are searched, so
        /// FindObjectsOfType&lt;GameObject&gt;() gives an empty array, unlike Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all)
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is T && !c.destroyed)
                        {
                            found.Add(c as T);
                        }
                    }
                }
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;
        internal EngineHost.Magic magic;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : class { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (awoken && go.activeInHierarchy)
                {
                    EngineHost.Call(this, value ? magic.OnEnable : magic.OnDisable);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name);
                return null;
            }
            object r = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
            return EngineHost.StartCoroutine(this, (IEnumerator)r, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineHost.coroutines)
            {
                if (c.owner == this && c.root == routine)
                {
                    c.done = true;
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineHost.coroutines)
            {
                if (c.owner == this && c.methodName == methodName)
                {
                    c.done = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            EngineHost.StopCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, method = methodName, due = Time.timeD + time });
        }
    }
}
