using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    // The one T of the scene, looked up on first use and again once the cached one is destroyed.
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Object.FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
