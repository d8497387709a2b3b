/*
 * Gives each MonoBehaviour type T one static instance: Awake stores this object, and I, while none
 * is stored, looks one up in the scene.
 */
using UnityEngine;

public class SingleScript<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T I
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<T>();
            return instance;
        }
    }

    protected void Awake()
    {
        InitInstance();
    }

    protected void InitInstance()
    {
        instance = this as T;
    }
}
