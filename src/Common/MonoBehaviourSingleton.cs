using UnityEngine;

/// <summary>
/// A component that exists once. instance is the object that woke first; if none has, the scene
/// is searched, and failing that a new object is made. A second copy destroys itself on Awake.
/// Subclasses extend Awake or Initialise, which runs once the instance is set.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    // AddComponent runs Awake, which sets _instance.
                    T created = new GameObject(typeof(T).Name).AddComponent<T>();
                    if (_instance == null)
                    {
                        _instance = created;
                    }
                }
            }
            return _instance;
        }
    }

    public virtual void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Debug.LogWarningFormat("A second {0} was destroyed; {1} is the instance", typeof(T).Name, _instance.name);
            Destroy(gameObject);
            return;
        }

        _instance = this as T;
        Initialise();
    }

    public virtual void Initialise()
    {
    }
}
