using UnityEngine;

public class SSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T I
    {
        get
        {
            if (instance == null)
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return instance;
        }
    }

    public static bool Exists
    {
        get { return instance != null; }
    }
}
