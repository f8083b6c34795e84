// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes built from component classes, no scene files.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int nextHandle;
        internal readonly int handle = ++nextHandle;
        internal string name;
        internal int buildIndex = -1;
        internal bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data?.name; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        public int handle { get { return data != null ? data.handle : 0; } }
        public bool IsValid() { return data != null; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Engine.gameObjects.Where(go => go && go.transform.parent == null && go.sceneData == d).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public bool Equals(Scene other) { return data == other.data; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < SceneManager.buildScenes.Count ? "Assets/Scenes/" + SceneManager.buildScenes[buildIndex] + ".unity" : "";
        }
    }

    public static class SceneManager
    {
        // The build list: scene names by build index (filled by the start).
        public static List<string> buildScenes = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData activeScene;
        static SceneData loadingScene;
        internal static SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };

        // The scene new objects go to: the one being loaded, else the active one.
        internal static SceneData creationScene
        {
            get
            {
                if (loadingScene != null) return loadingScene;
                if (activeScene == null)
                {
                    activeScene = new SceneData { name = "Untitled", isLoaded = true };
                    scenes.Add(activeScene);
                }
                return activeScene;
            }
        }

        public static int sceneCountInBuildSettings { get { return buildScenes.Count; } }

        public static Scene GetActiveScene()
        {
            if (activeScene == null && loadingScene == null) return new Scene(creationScene);
            return new Scene(activeScene ?? loadingScene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scenes.FirstOrDefault(s => new Scene(s) == scene);
            if (d == null || !d.isLoaded) return false;
            activeScene = d;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(scenes.FirstOrDefault(s => s.isLoaded && s.name == name));
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(scenes.FirstOrDefault(s => s.isLoaded && s.buildIndex == buildIndex));
        }

        /// <summary>
        /// Loads the scene at once, building its objects from component classes and text resources;
        /// Unity finishes a LoadScene call only in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Resolve(sceneBuildIndex, null, out string name, out int index)) Load(name, index, mode);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Resolve(-1, sceneName, out string name, out int index)) Load(name, index, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Resolve(sceneBuildIndex, null, out string name, out int index)) return null;
            return Queue(() => Load(name, index, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Resolve(-1, sceneName, out string name, out int index)) return null;
            return Queue(() => Load(name, index, mode));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scenes.FirstOrDefault(s => new Scene(s) == scene);
            // Any loaded scene is queued for unloading here, whereas Unity refuses to unload the
            // last loaded scene.
            if (d == null || !d.isLoaded) return null;
            return Queue(() => Unload(d));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        static AsyncOperation Queue(Action action)
        {
            AsyncOperation op = new AsyncOperation { onActivate = action };
            Engine.operations.Add(op);
            return op;
        }

        // A scene is known by its build index, by its name in the build list, or by a component class of that name.
        static bool Resolve(int buildIndex, string sceneName, out string name, out int index)
        {
            name = sceneName;
            index = -1;
            if (sceneName == null)
            {
                if (buildIndex >= 0 && buildIndex < buildScenes.Count)
                {
                    name = buildScenes[buildIndex];
                    index = buildIndex;
                    return true;
                }
                Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            index = buildScenes.IndexOf(sceneName);
            // A name missing from the build list still counts here if a component class or a roots
            // text resource has that name; Unity would report such a scene as not added to the
            // build settings.
            if (index >= 0 || SceneFiller.ComponentType(sceneName) != null || Resources.Load<TextAsset>("Scenes/" + sceneName + ".roots") != null) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        static void Load(string name, int index, LoadSceneMode mode)
        {
            Engine.InitialiseOnLoad();
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in scenes.ToArray()) Unload(old);
            SceneData d = new SceneData { name = name, buildIndex = index };
            scenes.Add(d);
            List<GameObject> roots;
            loadingScene = d;
            Engine.suspended++;
            try
            {
                Type type = SceneFiller.ComponentType(name);
                if (type != null) new GameObject(name).AddComponent(type);
                // The scene's other root objects, by component class, one a line (Resources/Scenes/<scene>.roots.txt).
                TextAsset others = Resources.Load<TextAsset>("Scenes/" + name + ".roots");
                if (others != null)
                    foreach (string line in others.text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                        new GameObject(line).AddComponent(SceneFiller.ComponentType(line));
                // The scene's own values (Resources/Scenes/<scene>.json): the fields and child objects of its root
                // component of the type the file names, read with the prefab reader.
                TextAsset values = Resources.Load<TextAsset>("Scenes/" + name);
                if (values != null)
                {
                    JObject jo = JObject.Parse(values.text);
                    Type root = Serializer.DeclaredType(jo, type);
                    Component c = Engine.gameObjects.Where(go => go.sceneData == d && go.transform.parent == null).Select(go => go.GetComponent(root)).FirstOrDefault(x => x != null)
                        ?? new GameObject(root.Name).AddComponent(root);
                    Resources.ReadObject(c, jo);
                }
                SceneFiller.Fill(d);
                roots = Engine.gameObjects.Where(go => go.sceneData == d && go.transform.parent == null).ToList();
            }
            finally
            {
                Engine.suspended--;
                loadingScene = null;
            }
            d.isLoaded = true;
            if (mode == LoadSceneMode.Single || activeScene == null || !activeScene.isLoaded) activeScene = d;
            foreach (GameObject root in roots)
                if (root && root.activeInHierarchy) Engine.ActivateTree(root);
            sceneLoaded?.Invoke(new Scene(d), mode);
        }

        static void Unload(SceneData d)
        {
            if (!d.isLoaded && !scenes.Contains(d)) return;
            foreach (GameObject root in new Scene(d).GetRootGameObjects()) Engine.DestroyNow(root);
            d.isLoaded = false;
            scenes.Remove(d);
            if (activeScene == d) activeScene = scenes.FirstOrDefault(s => s.isLoaded);
            sceneUnloaded?.Invoke(new Scene(d));
        }

        internal static void MoveToScene(GameObject root, SceneData d)
        {
            root.sceneData = d;
        }

        internal static void ResetScenes()
        {
            scenes.Clear();
            activeScene = null;
            loadingScene = null;
        }
    }
}
