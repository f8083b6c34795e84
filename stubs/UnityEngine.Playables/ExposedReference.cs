// Stand-in for the Unity engine (UnityEngine): names of scene references kept outside an asset, resolved through a table such as a PlayableDirector.
namespace UnityEngine
{
    public struct PropertyName : System.IEquatable<PropertyName>
    {
        /// <summary>
        /// Unity keeps only an int id hashed from the name, while this stub keeps the string itself
        /// and compares it, reading null as empty.
        /// </summary>
        private readonly string name;

        public PropertyName(string name)
        {
            this.name = name ?? string.Empty;
        }

        public static implicit operator PropertyName(string name)
        {
            return new PropertyName(name);
        }

        public bool Equals(PropertyName other) { return (name ?? string.Empty) == (other.name ?? string.Empty); }
        public override bool Equals(object other) { return other is PropertyName p && Equals(p); }
        public override int GetHashCode() { return (name ?? string.Empty).GetHashCode(); }
        public override string ToString() { return name ?? string.Empty; }
        public static bool operator ==(PropertyName a, PropertyName b) { return a.Equals(b); }
        public static bool operator !=(PropertyName a, PropertyName b) { return !a.Equals(b); }
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    [System.Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid)
                    return value as T;
            }
            return defaultValue as T;
        }
    }
}
