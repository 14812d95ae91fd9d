// Stand-in for the Unity engine: GameObject (components, activation, tags, Find, SendMessage)
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool isPrefab;
        private bool _active = true;
        private Transform _transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = Array.IndexOf(types, typeof(RectTransform)) >= 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform.go = this;
            EngineHost.Register(_transform);
            components.Add(_transform);
            all.Add(this);
            foreach (Type t in types)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; ; t = t.parent)
                {
                    if (!t.go._active || t.go.destroyed)
                    {
                        return false;
                    }
                    if (t.parent == null)
                    {
                        return !t.go.isPrefab;
                    }
                }
            }
        }

        public void SetActive(bool value)
        {
            if (_active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy)
            {
                EngineHost.ActivationChanged(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            Component c = NewComponent(type);
            if (c is RectTransform && !(_transform is RectTransform))
            {
                ((RectTransform)c).TakeOver(_transform);
                components[components.IndexOf(_transform)] = c;
                _transform = (Transform)c;
                return c;
            }
            components.Add(c);
            if (activeInHierarchy)
            {
                EngineHost.Awaken(this, false);
            }
            return c;
        }

        internal Component NewComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            EngineHost.Register(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    return c as T;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() where T : class
        {
            List<T> found = new List<T>();
            Collect(found, false, true);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(found, includeInactive, false);
            }
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive, bool selfOnly) where T : class
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    found.Add(c as T);
                }
            }
            if (selfOnly)
            {
                return;
            }
            foreach (Transform child in _transform.children)
            {
                if (includeInactive || child.go._active)
                {
                    child.go.Collect(found, includeInactive, false);
                }
            }
        }

        public void SendMessage(string method, object arg)
        {
            // When no component has the method, nothing is logged, whereas Unity's default
            // RequireReceiver option logs an error in that case.
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = c is MonoBehaviour && !c.destroyed ? EngineHost.FindMethod(c.GetType(), method) : null;
                if (m != null)
                {
                    EngineHost.Guard(() => m.Invoke(c, m.GetParameters().Length == 1 ? new object[] { arg } : null));
                }
            }
        }

        public static GameObject Find(string name)
        {
            // The leading slash is dropped, so "/A/B" also matches an A that has a parent, whereas
            // in Unity the slash limits the match to root objects.
            string n = name.TrimStart('/');
            int s = n.IndexOf('/');
            foreach (GameObject go in all)
            {
                Transform t = s < 0 ? (go.name == n ? go.transform : null)
                    : (go.name == n.Substring(0, s) ? go.transform.Find(n.Substring(s + 1)) : null);
                if (t != null && t.go.activeInHierarchy)
                {
                    return t.go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that was never defined gives an empty array here, and null from
            // FindGameObjectWithTag, whereas Unity throws for an undefined tag.
            return all.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }
    }
}
