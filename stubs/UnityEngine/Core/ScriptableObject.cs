// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a data object that lives outside the hierarchy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in Engine.SafeTypes(assembly))
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Create(type);
            Awaken(so);
            return so;
        }

        // A new instance without its messages yet (the loader fills its fields first).
        internal static ScriptableObject Create(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.scriptableObjects.Add(so);
            return so;
        }

        internal static void Awaken(ScriptableObject so)
        {
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
        }
    }
}
