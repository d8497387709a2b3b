/*
 * Loads a ScriptableObject asset named after the type from Resources on first access and caches
 * it.
 */
using UnityEngine;

public class SOSingleton<T> : ScriptableObject where T : ScriptableObject
{
    private static T instance;

    public static T I
    {
        get
        {
            if (instance == null)
                instance = Resources.Load<T>(typeof(T).Name);
            return instance;
        }
    }
}
