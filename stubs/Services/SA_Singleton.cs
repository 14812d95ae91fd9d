// Stand-in for Stan's Assets' singleton base (SA_Singleton<T>) of the billing and game-service plug-ins, plus the frame loop their stand-ins answer on.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    // The scene's T, or a new object holding one; made again after the engine destroyed it.
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = UnityEngine.Object.FindObjectOfType<T>();
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }
}

// Runs the services' answers on the next frame, as a device service answers after the call returns.
// It lives on an engine object, so an engine reset drops whatever was still pending.
internal class ServiceLoop : SA_Singleton<ServiceLoop>
{
    private readonly List<Action> pending = new List<Action>();

    public static void Later(Action _action)
    {
        Instance.pending.Add(_action);
    }

    void Update()
    {
        if (pending.Count == 0)
        {
            return;
        }
        Action[] _due = pending.ToArray();
        pending.Clear();
        foreach (Action _a in _due)
        {
            _a();
        }
    }

    // Handlers of objects the engine already destroyed (left by an earlier scene) are skipped.
    public static bool IsLive(Delegate _handler)
    {
        UnityEngine.Object _target = _handler.Target as UnityEngine.Object;
        return !(_handler.Target is UnityEngine.Object) || _target != null;
    }
}
