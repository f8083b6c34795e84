// Stand-in for the Unity engine (UnityEngine): the serializer's rules (which fields, JSON in and out, defaults).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    internal static class Serializer
    {
        /// <summary>
        /// Nesting is cut off at seven levels in this stub, unlike Unity, whose serializer allows
        /// ten.
        /// </summary>
        internal const int MaxDepth = 7;
        // The prefab whose fields are being read: its own parts are referred to by "./path".
        internal static GameObject prefabRoot;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        static bool HasAttribute(MemberInfo m, string name)
        {
            return m.GetCustomAttributes(true).Any(a => a.GetType().Name == name);
        }

        // The fields Unity serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType)
                        && (f.IsPublic || HasAttribute(f, "SerializeField") || (t.Assembly == typeof(Serializer).Assembly && f.Name.EndsWith("k__BackingField"))))
                        fields.Add(f);
            return fieldCache[type] = fields.ToArray();
        }

        internal static bool IsHiddenInInspector(FieldInfo f) { return HasAttribute(f, "HideInInspector"); }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (IsList(t)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || IsList(t) || t.IsPointer || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return IsPlainSerializable(t);
        }

        // A [Serializable] class or struct of the game, or a value type or class of the engine stand-in.
        internal static bool IsPlainSerializable(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Serializer).Assembly;
        }

        internal static object NewPlain(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // As after Unity deserializes: null strings, lists, arrays and plain classes become empty instances.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (target == null || depth > MaxDepth) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(target);
                if (ft == typeof(string)) { if (v == null) f.SetValue(target, ""); }
                else if (ft.IsArray || IsList(ft))
                {
                    if (v == null) f.SetValue(target, v = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                    // The elements of a list of plain classes are filled too: Unity never leaves them or their fields null.
                    if (IsPlainSerializable(ElementType(ft)) && depth < MaxDepth)
                    {
                        IList items = (IList)v;
                        for (int i = 0; i < items.Count; i++)
                        {
                            object item = items[i] ?? NewPlain(ElementType(ft));
                            FillDefaults(item, depth + 1);
                            items[i] = item;
                        }
                    }
                }
                else if (IsPlainSerializable(ft))
                {
                    if (v == null)
                    {
                        if (depth >= MaxDepth) continue;
                        v = NewPlain(ft);
                    }
                    FillDefaults(v, depth + 1);
                    f.SetValue(target, v);
                }
            }
        }

        internal static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out Type found)) return found;
            foreach (Assembly a in Engine.GameAssemblies().Append(typeof(Serializer).Assembly))
                foreach (Type t in Engine.SafeTypes(a))
                    if (t.FullName == name || t.Name == name || t.FullName?.Replace('+', '.') == name)
                        return typeCache[name] = t;
            return typeCache[name] = null;
        }

        // The type an asset's JSON names with "$type", if it fits the requested type.
        internal static Type DeclaredType(JToken token, Type requested)
        {
            if (token is JObject jo && jo["$type"] is JValue v && v.Type == JTokenType.String)
            {
                Type t = FindType((string)v);
                if (t == null) Debug.LogError("Unknown type '" + (string)v + "' in serialized data");
                else return t;
            }
            return requested;
        }

        internal static object Read(JToken token, Type type, int depth = 0)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                string path = token.Type == JTokenType.String ? (string)token : null;
                if (prefabRoot != null && path != null && (path == "." || path.StartsWith("./")))
                {
                    Transform part = path == "." ? prefabRoot.transform : prefabRoot.transform.Find(path.Substring(2));
                    if (part == null) Debug.LogError("No part '" + path + "' in the prefab '" + prefabRoot.name + "'");
                    return part == null ? null : Resources.Fit(part.gameObject, type);
                }
                return string.IsNullOrEmpty(path) ? null : Resources.Load(path, type);
            }
            if (type == typeof(string)) return token.Type == JTokenType.String ? (string)token : token.ToString();
            if (type.IsEnum)
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, token.ToObject<long>());
            if (type.IsPrimitive) return token.ToObject(type);
            if (type.IsArray || IsList(type))
            {
                Type element = ElementType(type);
                List<object> items = token is JArray ja ? ja.Select(t => Read(t, element, depth + 1)).ToList() : new List<object>();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (!(token is JObject jo) || depth > MaxDepth * 3) return null;
            Type actual = DeclaredType(jo, type);
            object value = NewPlain(actual);
            ReadInto(value, jo, depth + 1);
            return value;
        }

        internal static void ReadInto(object target, JObject jo, int depth = 0)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (jo.TryGetValue(f.Name, out JToken token))
                    f.SetValue(target, Read(token, f.FieldType, depth));
            if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
        }

        internal static JToken Write(object value, Type type, int depth = 0)
        {
            if (value == null) return typeof(Object).IsAssignableFrom(type) ? new JObject { ["instanceID"] = 0 } : (JToken)JValue.CreateNull();
            if (value is Object o) return new JObject { ["instanceID"] = o ? o.GetInstanceID() : 0 };
            if (value is string || value.GetType().IsPrimitive) return new JValue(value);
            if (value.GetType().IsEnum) return new JValue(Convert.ToInt64(value));
            if (value is IList list && (type.IsArray || IsList(type)))
            {
                JArray ja = new JArray();
                foreach (object item in list) ja.Add(Write(item, ElementType(type), depth + 1));
                return ja;
            }
            return WriteObject(value, depth + 1);
        }

        internal static JObject WriteObject(object value, int depth = 0)
        {
            if (value is ISerializationCallbackReceiver receiver) receiver.OnBeforeSerialize();
            JObject jo = new JObject();
            if (depth > MaxDepth) return jo;
            foreach (FieldInfo f in Fields(value.GetType()))
                jo[f.Name] = Write(f.GetValue(value), f.FieldType, depth);
            return jo;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Serializer.WriteObject(obj).ToString(prettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type is made and filled here, unlike Unity, which throws for a MonoBehaviour or
            // ScriptableObject type; those must be filled with FromJsonOverwrite.
            object value = Serializer.NewPlain(type);
            Serializer.ReadInto(value, JObject.Parse(json));
            Serializer.FillDefaults(value);
            return value;
        }

    }
}
