using UnityEngine;

/// <summary>
/// Base for the one-of-a-kind systems: each registers itself with SetSingleton, and Get returns it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
    protected static T m_instance;

    public static T Get {
        get { return m_instance; }
    }

    protected void SetSingleton() {
        m_instance = this as T;
    }
}
