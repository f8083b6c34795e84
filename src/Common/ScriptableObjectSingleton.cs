using UnityEngine;

/// <summary>
/// A settings or data asset that exists once. The first read of instance loads the asset named
/// after the type from Resources (e.g. "ViewData"); without one, a blank instance is made and a
/// warning logged.
/// </summary>
public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
{
    static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<T>(typeof(T).Name);
                if (_instance == null)
                {
                    Debug.LogWarningFormat("No {0} asset in Resources; using a blank one", typeof(T).Name);
                    _instance = ScriptableObject.CreateInstance<T>();
                }
            }
            return _instance;
        }
    }
}
