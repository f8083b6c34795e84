// Stand-in for the Unity engine (UnityEngine): the frame loop and messages (stand-in only), and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameStep = 1f / 60f;
        public static bool quitRequested;

        internal static GameObject constructingOwner;
        internal static int suspended;
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static bool initialisedOnLoad;

        // Runs one frame: input, operations (and the coroutines waiting on them), Start, FixedUpdate, Update, coroutines, LateUpdate,
        // OnGUI, end of frame, destroys, time.
        public static void Step()
        {
            // The devices are read first; the input plug-in's manager updates its actions before the scripts.
            Input.NextFrame();
            InControl.InputManager.Update();
            foreach (AsyncOperation op in operations.ToArray())
                if (op.Tick()) operations.Remove(op);
            // A coroutine that yielded a finished operation goes on at once, before the loaded scene's objects update.
            foreach (Coroutine c in coroutines.ToArray())
                if (c.waitsForFinishedOperation && c.Ready(false)) c.Advance();
            MonoBehaviour[] frame = behaviours.ToArray();
            foreach (MonoBehaviour mb in frame)
            {
                if (mb && mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
            // FixedUpdate runs exactly once per Step here, even when timeScale is 0, and
            // Time.deltaTime keeps the frame's value inside it; Unity runs it zero or more times a
            // frame at fixedDeltaTime intervals and reports fixedDeltaTime as deltaTime there.
            foreach (MonoBehaviour mb in frame)
                if (mb && mb.started && mb.isActiveAndEnabled) Send(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in frame)
                if (mb && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready(false)) c.Advance();
            foreach (MonoBehaviour mb in frame)
                if (mb && mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            // The immediate-mode GUI: OnGUI once for each mouse event of the frame, then to repaint.
            foreach (Event e in Event.OfFrame())
            {
                Event.current = e;
                foreach (MonoBehaviour mb in frame)
                    if (mb && mb.started && mb.isActiveAndEnabled) Send(mb, "OnGUI");
            }
            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready(true)) c.Advance();
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.time > Time.time) continue;
                destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(mb => mb.destroyed);
            gameObjects.RemoveAll(go => go.destroyed);
            scriptableObjects.RemoveAll(so => so.destroyed);
            Time.Advance(frameStep);
        }

        // Destroys every object and resets time and scenes, so that a test can boot afresh.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (go && go.transform.parent == null) DestroyNow(go);
            foreach (ScriptableObject so in scriptableObjects.ToArray()) DestroyNow(so);
            gameObjects.Clear();
            behaviours.Clear();
            scriptableObjects.Clear();
            coroutines.Clear();
            operations.Clear();
            destroyQueue.Clear();
            Resources.ClearCache();
            SceneManager.ResetScenes();
            Time.ResetTime();
            quitRequested = false;
            initialisedOnLoad = false;
        }

        // Calls the [RuntimeInitializeOnLoadMethod] static methods of the game's assemblies, once.
        internal static void InitialiseOnLoad()
        {
            if (initialisedOnLoad) return;
            initialisedOnLoad = true;
            foreach (Assembly assembly in GameAssemblies())
                foreach (Type type in SafeTypes(assembly))
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetParameters().Length == 0 && m.GetCustomAttributes(false).Any(a => a.GetType().Name == "RuntimeInitializeOnLoadMethodAttribute"))
                            Invoke(m, null, null);
        }

        internal static IEnumerable<Assembly> GameAssemblies()
        {
            Assembly stubs = typeof(Engine).Assembly;
            string stubsName = stubs.GetName().Name;
            Func<Assembly, bool> usesStubs = a => a != stubs && !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stubsName);
            // The game's assemblies may not be loaded yet: load those that the loaded ones reference and that lie beside the build.
            HashSet<string> loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            Queue<Assembly> pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => usesStubs(a) || a == Assembly.GetEntryAssembly()));
            while (pending.Count > 0)
            {
                foreach (AssemblyName r in pending.Dequeue().GetReferencedAssemblies())
                {
                    if (loaded.Contains(r.Name) || !System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, r.Name + ".dll"))) continue;
                    loaded.Add(r.Name);
                    try
                    {
                        Assembly a = Assembly.Load(r);
                        if (usesStubs(a)) pending.Enqueue(a);
                    }
                    catch (Exception) { }
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(usesStubs);
        }

        internal static Type[] SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        // Awake (once) and OnEnable for a behaviour whose object is active.
        internal static void Wake(MonoBehaviour mb)
        {
            if (suspended > 0 || mb.destroyed || mb.owner.prefab) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.destroyed || !mb.owner.activeInHierarchy) return;
            if (mb.enabled && !mb.enabledCalled)
            {
                mb.enabledCalled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Send(mb, "OnDisable");
        }

        internal static void ActivateTree(GameObject root)
        {
            if (suspended > 0 || root.prefab) return;
            foreach (GameObject go in root.Walk(false).ToList())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
        }

        internal static void DeactivateTree(GameObject root)
        {
            if (root.prefab) return;
            foreach (GameObject go in Subtree(root, true).ToList())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb)) continue;
                    Disable(mb);
                    foreach (Coroutine co in coroutines)
                        if (co.owner == mb) co.done = true;
                }
            }
        }

        // The root and the descendants whose own active flag is set (those that were active with it).
        static IEnumerable<GameObject> Subtree(GameObject root, bool onlyActiveSelf)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
                if (!onlyActiveSelf || child.gameObject.activeSelf)
                    foreach (GameObject go in Subtree(child.gameObject, onlyActiveSelf)) yield return go;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) DeactivateTree(go);
                    List<GameObject> all = Subtree(go, false).ToList();
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                    go.transform.SetParent(null, false);
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components) c.destroyed = true;
                        g.destroyed = true;
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        Disable(m);
                        foreach (Coroutine co in coroutines)
                            if (co.owner == m) co.done = true;
                        if (m.awoken) Send(m, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        // Calls a message (a method without parameters of this name) by reflection; exceptions are logged.
        internal static object Send(Object target, string message)
        {
            Type type = target.GetType();
            if (!messageCache.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messageCache[(type, message)] = method;
            }
            return method == null ? null : Invoke(method, target, null);
        }

        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static IEnumerable<Type> RequiredComponents(Type type)
        {
            foreach (object a in type.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "RequireComponent") continue;
                foreach (FieldInfo f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.FieldType == typeof(Type) && f.GetValue(a) is Type t) yield return t;
                foreach (PropertyInfo p in a.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.PropertyType == typeof(Type) && p.GetValue(a) is Type t) yield return t;
            }
        }

        static readonly Dictionary<Type, bool> uiTypes = new Dictionary<Type, bool>();

        // UI components live on objects with a RectTransform: the engine's UI kinds, and the game's
        // components made in the UI, those whose inspector fields refer to UI parts.
        internal static bool IsUIType(Type type)
        {
            if (uiTypes.TryGetValue(type, out bool known)) return known;
            bool ui = false;
            for (Type t = type; t != null && !ui; t = t.BaseType)
            {
                string ns = t.Namespace ?? "";
                if (t.Assembly == typeof(Engine).Assembly && (ns.StartsWith("UnityEngine.UI") || ns.StartsWith("UnityEngine.EventSystems") || ns == "TMPro" || t.Name == "Canvas" || t.Name == "CanvasGroup"))
                    ui = true;
            }
            if (!ui && type.Assembly != typeof(Engine).Assembly && typeof(Component).IsAssignableFrom(type))
                ui = Serializer.Fields(type).Select(f => f.FieldType.IsArray || Serializer.IsList(f.FieldType) ? Serializer.ElementType(f.FieldType) : f.FieldType)
                    .Any(ft => ft == typeof(RectTransform) || (ft.Assembly == typeof(Engine).Assembly && typeof(Component).IsAssignableFrom(ft) && IsUIType(ft)));
            return uiTypes[type] = ui;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = Engine.frameStep;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = Engine.frameStep;
        public static float smoothDeltaTime { get; private set; } = Engine.frameStep;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Each frame advances by the fixed step passed in (Engine.frameStep from Step), not by
        /// measured elapsed time as in Unity; with a frameStep of 1/60 and a timeScale of 0.5, time
        /// grows by about 0.0083 a frame.
        /// </summary>
        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            // No smoothing here: it equals this frame's deltaTime, whereas Unity's is averaged
            // over recent frames.
            smoothDeltaTime = deltaTime;
            time += deltaTime;
            unscaledTime += step;
            // Simulated like the other clocks, so it stands still between Step calls; Unity's
            // counts real seconds since the player started.
            realtimeSinceStartup += step;
            frameCount++;
        }

        internal static void ResetTime()
        {
            time = unscaledTime = realtimeSinceStartup = 0f;
            deltaTime = unscaledDeltaTime = smoothDeltaTime = Engine.frameStep;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
