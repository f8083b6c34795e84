// Stand-in for the Unity engine (UnityEngine.SceneManagement): what a scene file would hold, filled in from the components' fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    internal static class SceneFiller
    {
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        // The game's component class named like the scene, if any; an engine component by its full name (a scene's EventSystem).
        internal static Type ComponentType(string name)
        {
            if (componentTypes.TryGetValue(name, out Type found)) return found;
            found = Engine.GameAssemblies().SelectMany(Engine.SafeTypes)
                .FirstOrDefault(t => (t.Name == name || t.FullName == name) && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(MonoBehaviour).IsAssignableFrom(t))
                ?? typeof(Engine).Assembly.GetType(name);
            return componentTypes[name] = found;
        }

        // The references a prefab's data leaves None on purpose (a field written as null): not filled.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Component, HashSet<string>> none = new System.Runtime.CompilerServices.ConditionalWeakTable<Component, HashSet<string>>();

        internal static void SetNone(Component c, IEnumerable<string> fields)
        {
            HashSet<string> names = new HashSet<string>(fields);
            if (names.Count > 0) none.AddOrUpdate(c, names);
        }

        // Fills the null inspector references of every component of the scene, the new objects too.
        internal static void Fill(SceneData scene)
        {
            Fill(() => Engine.gameObjects.Where(go => go && go.transform.parent == null && go.sceneData == scene));
        }

        // A prefab has no file either: its references are filled the same way, within the prefab,
        // except that a game component already in the loaded scenes (a manager) is referenced, not copied.
        internal static void FillPrefab(GameObject prefab)
        {
            Fill(() => new[] { prefab });
        }

        static void Fill(Func<IEnumerable<GameObject>> roots)
        {
            Queue<Component> queue = new Queue<Component>();
            foreach (GameObject go in Objects(roots))
                foreach (Component c in go.components) queue.Enqueue(c);
            Assembly stubs = typeof(Engine).Assembly;
            while (queue.Count > 0)
            {
                Component c = queue.Dequeue();
                if (!c || c.GetType().Assembly == stubs) continue;
                Serializer.FillDefaults(c);
                FillFields(roots, c, c, queue, 0);
            }
        }

        // The references of a component's fields, and those of the plain serializable classes it holds (as the inspector shows them nested).
        static void FillFields(Func<IEnumerable<GameObject>> roots, Component c, object target, Queue<Component> queue, int depth)
        {
            Assembly stubs = typeof(Engine).Assembly;
            foreach (FieldInfo f in Serializer.Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == stubs || Serializer.IsHiddenInInspector(f)) continue;
                if (!typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    if (depth < 3 && !f.FieldType.IsValueType && Serializer.IsPlainSerializable(f.FieldType) && f.GetValue(target) is object nested)
                        FillFields(roots, c, nested, queue, depth + 1);
                    // A game's serializable struct is filled as a copy and stored back.
                    else if (depth < 3 && f.FieldType.IsValueType && f.FieldType.Assembly != stubs && Serializer.IsPlainSerializable(f.FieldType) && f.GetValue(target) is object boxed)
                    {
                        FillFields(roots, c, boxed, queue, depth + 1);
                        f.SetValue(target, boxed);
                    }
                    continue;
                }
                if (f.GetValue(target) is Object current && current) continue;
                if (target == c && none.TryGetValue(c, out HashSet<string> left) && left.Contains(f.Name)) continue;
                Object value = Resolve(roots, c, f, queue);
                if (value) f.SetValue(target, value);
            }
        }

        static IEnumerable<GameObject> Objects(Func<IEnumerable<GameObject>> roots)
        {
            return roots().SelectMany(go => go.Walk(true)).ToList();
        }

        // A scene's manager of that type: a component on one of its root objects, or on a part made directly under one
        // (the core scene's controller holds its UI and viewer so). A part deeper in belongs to another object.
        static Component Manager(IEnumerable<GameObject> roots, Type type)
        {
            return roots.SelectMany(go => new[] { go }.Concat(Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject)))
                .Select(go => go.GetComponent(type)).FirstOrDefault(x => x != null);
        }

        static Object Resolve(Func<IEnumerable<GameObject>> roots, Component owner, FieldInfo f, Queue<Component> queue)
        {
            Type type = f.FieldType;
            if (type == typeof(GameObject)) return Child(owner, f.Name, false, queue);
            if (typeof(Transform).IsAssignableFrom(type)) return Child(owner, f.Name, type == typeof(RectTransform), queue).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
                // An engine field of an abstract type (a LayoutGroup) holds one of its concrete kinds in a scene.
                if (type.IsAbstract && type.Assembly == typeof(Engine).Assembly)
                    type = Engine.SafeTypes(type.Assembly).FirstOrDefault(t => !t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t)) ?? type;
                if (type.IsAbstract) return null;
                if (type.Assembly != typeof(Engine).Assembly)
                {
                    // A prefab the field names: the asset of that name under Resources.
                    Object prefab = Resources.FindByFileName(f.Name, type);
                    if (prefab) return prefab;
                    // In a scene, the scene's manager of that type. In a prefab each such field refers to its own part:
                    // the screen the owner sits under (a part referring back to its screen), else a manager in the
                    // loaded scenes, else its own new part below.
                    Component existing = owner.gameObject.prefab
                        ? Ancestor(owner, type) ?? Manager(Engine.gameObjects.Where(go => go && go.sceneData != null && go.transform.parent == null), type)
                        : Manager(roots(), type);
                    if (existing != null) return existing;
                }
                GameObject child = Child(owner, f.Name, Engine.IsUIType(type), null);
                // A selectable made in the editor comes with its Image, the target graphic it finds on Awake.
                if (typeof(UI.Selectable).IsAssignableFrom(type)) child.AddComponent<UI.Image>();
                Component added = child.AddComponent(type);
                // The scene's object held the engine parts the component takes from its own object
                // (one graphic at most, as Unity allows).
                foreach (Type sibling in Siblings(type))
                    if (child.GetComponent(sibling) == null && !(typeof(UI.Graphic).IsAssignableFrom(sibling) && child.GetComponent<UI.Graphic>() != null))
                        child.AddComponent(sibling);
                // A virtual camera set up in the editor holds the pipeline stages its owner asks of it.
                if (added is Cinemachine.CinemachineVirtualCamera)
                    foreach (Type stage in PipelineStages(owner.GetType()))
                        if (child.GetComponent(stage) == null) child.AddComponent(stage);
                foreach (Component c in child.components) queue.Enqueue(c);
                return added;
            }
            if (type == typeof(Object)) return null;
            Object asset = Resources.FindByFileName(f.Name, type);
            if (asset) return asset;
            if (type.IsAbstract) return null;
            Object blank = Resources.Blank(type, f.Name);
            Serializer.FillDefaults(blank);
            return blank;
        }

        static readonly Dictionary<Type, List<Type>> siblings = new Dictionary<Type, List<Type>>();

        // The engine component types a game class gets from its own object: GetComponent<T>() called on
        // itself (or on its gameObject), read from the IL of its methods and those of its game base classes.
        static List<Type> Siblings(Type type)
        {
            if (siblings.TryGetValue(type, out List<Type> found)) return found;
            found = new List<Type>();
            Assembly stubs = typeof(Engine).Assembly;
            for (Type t = type; t != null && t.Assembly != stubs; t = t.BaseType)
            {
                foreach (MethodBase m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Cast<MethodBase>()
                    .Concat(t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                {
                    byte[] il;
                    try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { il = null; }
                    if (il == null) continue;
                    for (int i = 0; i + 6 <= il.Length; i++)
                    {
                        if (il[i] != 0x02 || (il[i + 1] != 0x28 && il[i + 1] != 0x6F)) continue;
                        MethodBase called = Called(t, m, il, i + 2);
                        int at = i + 6;
                        if (called != null && called.Name == "get_gameObject" && at + 5 <= il.Length && (il[at] == 0x28 || il[at] == 0x6F))
                            called = Called(t, m, il, at + 1);
                        if (called is MethodInfo mi && mi.Name == "GetComponent" && mi.IsGenericMethod && mi.GetParameters().Length == 0 && mi.DeclaringType.Assembly == stubs)
                        {
                            Type wanted = mi.GetGenericArguments()[0];
                            if (wanted.Assembly == stubs && typeof(Component).IsAssignableFrom(wanted) && !wanted.IsAbstract && !typeof(Transform).IsAssignableFrom(wanted) && !found.Contains(wanted))
                                found.Add(wanted);
                        }
                    }
                }
            }
            return siblings[type] = found;
        }

        // The Cinemachine stages a game class takes from its cameras: GetCinemachineComponent<T>() in the IL of its methods
        // (its coroutines and lambdas are nested classes).
        static List<Type> PipelineStages(Type type, List<Type> found = null)
        {
            found = found ?? new List<Type>();
            foreach (Type nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)) PipelineStages(nested, found);
            foreach (MethodBase m in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                byte[] il;
                try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { il = null; }
                if (il == null) continue;
                for (int i = 0; i + 5 <= il.Length; i++)
                {
                    if (il[i] != 0x28 && il[i] != 0x6F) continue;
                    if (Called(type, m, il, i + 1) is MethodInfo mi && mi.Name == "GetCinemachineComponent" && mi.IsGenericMethod && !found.Contains(mi.GetGenericArguments()[0]))
                        found.Add(mi.GetGenericArguments()[0]);
                }
            }
            return found;
        }

        static MethodBase Called(Type t, MethodBase m, byte[] il, int at)
        {
            try
            {
                return t.Module.ResolveMethod(BitConverter.ToInt32(il, at), t.IsGenericType ? t.GetGenericArguments() : null, m.IsGenericMethod ? m.GetGenericArguments() : null);
            }
            catch (Exception) { return null; }
        }

        // The owner's own object (another component than itself) or one above it holding a component of that type.
        static Component Ancestor(Component owner, Type type)
        {
            Component own = owner.gameObject.components.FirstOrDefault(x => x != owner && type.IsInstanceOfType(x));
            if (own != null) return own;
            for (Transform t = owner.transform.parent; t != null; t = t.parent)
                if (t.gameObject.GetComponent(type) is Component above) return above;
            return null;
        }

        // A scene's component holding a GameObject named root (a scene's controller: everything the scene shows hangs
        // under its root, which shows or hides the scene) has its other parts made under that root.
        static Transform PartsParent(Component owner, string name)
        {
            FieldInfo root = name == "root" || owner.gameObject.prefab ? null : Serializer.Fields(owner.GetType()).FirstOrDefault(f => f.Name == "root" && f.FieldType == typeof(GameObject));
            if (root == null) return owner.transform;
            if (!(root.GetValue(owner) is GameObject go && go))
            {
                go = Child(owner, "root", false, null);
                root.SetValue(owner, go);
            }
            return go.transform;
        }

        static GameObject Child(Component owner, string name, bool rect, Queue<Component> queue)
        {
            GameObject go = new GameObject(name, owner.gameObject.prefab, rect || owner.transform is RectTransform);
            go.transform.SetParent(PartsParent(owner, name), false);
            queue?.Enqueue(go.transform);
            return go;
        }
    }
}
