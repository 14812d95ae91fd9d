using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

public static class UltraUtils
{
    // Transparent white: a colour faded to it keeps its brightness instead of going through black.
    public static readonly Color TrueClear = new Color(1f, 1f, 1f, 0f);

    // What SetVisible(false) switched off on each hidden object; showing it again switches back on
    // only those, so parts that were already off (a used exit's collider) stay as they were.
    private class HiddenParts
    {
        public List<Renderer> renderers = new List<Renderer>();
        public List<Collider2D> colliders = new List<Collider2D>();
    }

    private static readonly ConditionalWeakTable<GameObject, HiddenParts> hidden = new ConditionalWeakTable<GameObject, HiddenParts>();

    // Hides or shows an object for drawing (its own renderer) and for physics (its own 2D colliders)
    // while it stays active: tags, searches and scripts still find it. Its children stay as they are:
    // the callers fade them out themselves (a touch zone's lines, an exit's number).
    public static void SetVisible(this GameObject _go, bool _visible)
    {
        if (_go == null)
        {
            return;
        }
        HiddenParts _parts;
        if (!_visible)
        {
            if (hidden.TryGetValue(_go, out _parts))
            {
                return;
            }
            _parts = new HiddenParts();
            foreach (Renderer _r in _go.GetComponents<Renderer>())
            {
                if (_r.enabled)
                {
                    _r.enabled = false;
                    _parts.renderers.Add(_r);
                }
            }
            foreach (Collider2D _c in _go.GetComponents<Collider2D>())
            {
                if (_c.enabled)
                {
                    _c.enabled = false;
                    _parts.colliders.Add(_c);
                }
            }
            hidden.Add(_go, _parts);
        }
        else if (hidden.TryGetValue(_go, out _parts))
        {
            hidden.Remove(_go);
            foreach (Renderer _r in _parts.renderers)
            {
                if (_r != null)
                {
                    _r.enabled = true;
                }
            }
            foreach (Collider2D _c in _parts.colliders)
            {
                if (_c != null)
                {
                    _c.enabled = true;
                }
            }
        }
    }

    // Visible unless SetVisible(false) hid it and it was not shown since.
    public static bool IsVisible(this GameObject _go)
    {
        HiddenParts _parts;
        return _go != null && !hidden.TryGetValue(_go, out _parts);
    }

    // Destroys every child of the transform.
    public static void Clear(this Transform _t)
    {
        for (int i = _t.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(_t.GetChild(i).gameObject);
        }
    }

    // Back to the parent's origin: no offset, no turn, unit scale.
    public static void Reset(this Transform _t)
    {
        _t.localPosition = Vector3.zero;
        _t.localRotation = Quaternion.identity;
        _t.localScale = Vector3.one;
    }

    // Rounds each axis to 1/_precision, e.g. 1.234 with 10 gives 1.2.
    public static Vector3 Round(this Vector3 _v, float _precision)
    {
        return new Vector3(Mathf.Round(_v.x * _precision) / _precision, Mathf.Round(_v.y * _precision) / _precision, Mathf.Round(_v.z * _precision) / _precision);
    }

    // Same rounding, without sign (scales are kept positive).
    public static Vector3 RoundAbs(this Vector3 _v, float _precision)
    {
        Vector3 _r = _v.Round(_precision);
        return new Vector3(Mathf.Abs(_r.x), Mathf.Abs(_r.y), Mathf.Abs(_r.z));
    }

    // Adds a T to the object carrying the serialized field values (public or [SerializeField]) of
    // the given instance, as the editor would copy a component.
    public static T AddComponent<T>(GameObject _go, T _source) where T : Component
    {
        T _added = _go.AddComponent<T>();
        if (ReferenceEquals(_source, null))
        {
            return _added;
        }
        for (Type _type = typeof(T); _type != null && _type.Assembly != typeof(MonoBehaviour).Assembly; _type = _type.BaseType)
        {
            foreach (FieldInfo _field in _type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (_field.IsInitOnly || _field.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    continue;
                }
                if (_field.IsPublic || _field.IsDefined(typeof(SerializeField), false))
                {
                    _field.SetValue(_added, _field.GetValue(_source));
                }
            }
        }
        return _added;
    }
}
