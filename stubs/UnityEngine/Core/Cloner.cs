// Stand-in for the Unity engine (UnityEngine): Instantiate's copy of an object, its hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? at)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = ScriptableObject.Create(so.GetType());
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                ScriptableObject.Awaken(copy);
                return copy;
            }
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null) return original.CloneAsset();
            GameObject root;
            Engine.suspended++;
            try
            {
                root = CloneTree(source, map);
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                root.name = source.name + "(Clone)";
                if (at.HasValue)
                {
                    root.transform.SetParent(parent, false);
                    root.transform.position = at.Value.position;
                    root.transform.rotation = at.Value.rotation;
                }
                else if (parent != null)
                {
                    if (worldPositionStays)
                    {
                        root.transform.position = source.transform.position;
                        root.transform.rotation = source.transform.rotation;
                    }
                    root.transform.SetParent(parent, worldPositionStays);
                }
            }
            finally { Engine.suspended--; }
            if (root.activeInHierarchy) Engine.ActivateTree(root);
            return original is Component ? map[original] : root;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false, source.transform is RectTransform);
            copy.active = source.activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.isStatic = source.isStatic;
            copy.transform.CopyLocal(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || !c) continue;
                Component cc = copy.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children.ToArray())
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Serializer.Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (value is string || t.IsPrimitive || t.IsEnum) return value;
            if (t.IsArray)
            {
                Array from = (Array)value;
                Array to = Array.CreateInstance(t.GetElementType(), from.Length);
                for (int i = 0; i < from.Length; i++) to.SetValue(Copy(from.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return to;
            }
            if (Serializer.IsList(t))
            {
                IList to = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) to.Add(Copy(item, t.GetGenericArguments()[0], map, depth + 1));
                return to;
            }
            // Past Serializer.MaxDepth, or for a type Serializer does not treat as plain
            // serializable, the clone shares the original's instance; Unity copies through
            // serialization, so such a value is not carried into its clone.
            if (depth > Serializer.MaxDepth || !Serializer.IsPlainSerializable(t)) return value;
            object copy = Serializer.NewPlain(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
