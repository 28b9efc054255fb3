/*
 * Keeps one static instance per derived type T: the first component to run Awake claims it, and
 * any later duplicate destroys its own GameObject.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T instance;

    public static bool HasInstance => instance != null;

    protected virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this as T;
    }
}
