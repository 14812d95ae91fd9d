// Stand-in for the Unity engine: Object.Instantiate, a deep copy of a hierarchy that remaps references inside it
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Object.Instantiate copies a GameObject, or a component's whole GameObject tree. CopyTree
    /// builds the new objects and records each original-to-copy pair in a map. Every component's
    /// fields then go through CopyValue, which swaps references to copied objects for their copies
    /// and deep-copies arrays, lists and serializable classes. EngineHost.Awaken runs on the new
    /// root only if it is active.
    /// </summary>
    internal static class Cloner
    {
        private static readonly object Keep = new object();
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).go : null);
            if (src == null)
            {
                // Any other Object gets only a shallow field copy here, so its arrays and lists
                // stay shared with the original, unlike Unity's serialized copy.
                Object copy = (Object)MemberwiseCopy(original);
                copy.id = ++Object.nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component[]> pairs = new List<Component[]>();
            GameObject root = CopyTree(src, null, map, pairs);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = position ?? src.transform.position;
            root.transform.localRotation = rotation ?? src.transform.rotation;
            foreach (Component[] p in pairs)
            {
                for (Type t = p[0].GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in Fields(t))
                    {
                        object v = CopyValue(f.GetValue(p[0]), map);
                        if (v != Keep)
                        {
                            f.SetValue(p[1], v);
                        }
                    }
                }
            }
            if (root.activeInHierarchy)
            {
                EngineHost.Awaken(root, false);
            }
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component[]> pairs)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = src.tag;
            go.layer = src.layer;
            if (!src.activeSelf)
            {
                go.SetActive(false);
            }
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            // Only sizeDelta is copied from a RectTransform here, while Unity also copies its
            // anchors, pivot and other RectTransform values.
            if (st is RectTransform)
            {
                ((RectTransform)t).sizeDelta = ((RectTransform)st).sizeDelta;
            }
            if (parent != null)
            {
                t._parent = parent;
                parent.children.Add(t);
            }
            foreach (Component c in src.components)
            {
                if (c != st && !c.destroyed)
                {
                    Component copy = go.NewComponent(c.GetType());
                    go.components.Add(copy);
                    map[c] = copy;
                    pairs.Add(new[] { c, copy });
                }
            }
            foreach (Transform child in st.children)
            {
                CopyTree(child.go, t, map, pairs);
            }
            return go;
        }

        private static FieldInfo[] Fields(Type t)
        {
            FieldInfo[] fs;
            if (!fieldCache.TryGetValue(t, out fs))
            {
                fs = Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                    f => !f.IsDefined(typeof(NonSerializedAttribute), false));
                fieldCache[t] = fs;
            }
            return fs;
        }

        // The copy of a field value; Keep when the copy's own value stays (types Unity would not serialize: dictionaries, delegates...).
        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null)
            {
                return null;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string)
            {
                return v;
            }
            if (v is Object)
            {
                object m;
                return map.TryGetValue(v, out m) ? m : v;
            }
            if (t.IsValueType)
            {
                foreach (FieldInfo f in AllFields(t))
                {
                    object fv = CopyValue(f.GetValue(v), map);
                    if (fv != Keep)
                    {
                        f.SetValue(v, fv);
                    }
                }
                return v;
            }
            object done;
            if (map.TryGetValue(v, out done))
            {
                return done;
            }
            if (t.IsArray)
            {
                Array a = (Array)v, c = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = c;
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map);
                    c.SetValue(e == Keep ? a.GetValue(i) : e, i);
                }
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)v, c = (IList)Activator.CreateInstance(t);
                map[v] = c;
                foreach (object item in l)
                {
                    object e = CopyValue(item, map);
                    c.Add(e == Keep ? item : e);
                }
                return c;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                object c = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = c;
                foreach (FieldInfo f in AllFields(t))
                {
                    object fv = CopyValue(f.GetValue(v), map);
                    f.SetValue(c, fv == Keep ? f.GetValue(v) : fv);
                }
                return c;
            }
            return Keep;
        }

        private static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in Fields(t))
                {
                    yield return f;
                }
            }
        }

        private static object MemberwiseCopy(object o)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
        }
    }
}
