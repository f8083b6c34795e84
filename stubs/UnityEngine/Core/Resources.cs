// Stand-in for the Unity engine (UnityEngine): Resources, TextAsset and AssetBundle, read from JSON files beside the build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;

using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data = new byte[0];

        public TextAsset() { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }

        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static ILookup<string, string> allFiles;

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path.Replace('\\', '/').Trim('/');
            if (cache.TryGetValue(key.ToLowerInvariant(), out Object cached) && cached) return Fit(cached, systemTypeInstance);
            string file = FindFile(key, systemTypeInstance);
            return file == null ? null : Fit(LoadFile(file, key, systemTypeInstance), systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path.Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return new Object[0];
            List<Object> found = new List<Object>();
            var byAsset = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .GroupBy(f => Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/'))
                .OrderBy(g => g.Key, StringComparer.Ordinal);
            foreach (var group in byAsset)
            {
                string file = group.FirstOrDefault(f => f.EndsWith(".json")) ?? group.First();
                if (!cache.TryGetValue(group.Key.ToLowerInvariant(), out Object o) || !o)
                {
                    Type declared = DeclaredType(file, systemTypeInstance);
                    if (declared == null || !Fits(declared, systemTypeInstance)) continue;
                    o = LoadFile(file, group.Key, systemTypeInstance);
                }
                Object fit = o ? Fit(o, systemTypeInstance) : null;
                if (fit) found.Add(fit);
            }
            return found.ToArray();
        }

        /// <summary>
        /// This stub frees nothing: it only queues an operation, unlike Unity, where this call
        /// unloads assets that nothing references any longer.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            Engine.operations.Add(op);
            return op;
        }

        internal static void ClearCache()
        {
            cache.Clear();
            allFiles = null;
        }

        // The asset whose file name (without extension) is this name, anywhere under Resources, if its type fits.
        internal static Object FindByFileName(string name, Type type)
        {
            if (allFiles == null)
                allFiles = Directory.Exists(Root) ? Directory.GetFiles(Root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToLookup(f => Path.GetFileNameWithoutExtension(f)) : Enumerable.Empty<string>().ToLookup(f => f);
            foreach (string file in allFiles[name])
            {
                Type declared = DeclaredType(file, type);
                if (declared == null || !Fits(declared, type)) continue;
                Object o = Load(Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace('\\', '/'), type);
                if (o) return o;
            }
            return null;
        }

        static string FindFile(string key, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, key));
            string baseName = Path.GetFileName(key);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (files.Length == 0) return null;
            string exact = files.Where(f => Path.GetFileNameWithoutExtension(f) == baseName).DefaultIfEmpty(files[0]).First();
            if (type == typeof(TextAsset)) return exact;
            return files.FirstOrDefault(f => f.EndsWith(".json") && Path.GetFileNameWithoutExtension(f) == baseName)
                ?? files.FirstOrDefault(f => f.EndsWith(".json")) ?? exact;
        }

        static Type DeclaredType(string file, Type requested)
        {
            if (!file.EndsWith(".json") || requested == typeof(TextAsset)) return IsImage(file) && requested != typeof(TextAsset) ? requested : typeof(TextAsset);
            try { return Serializer.DeclaredType(JToken.Parse(File.ReadAllText(file)), requested); }
            catch (Exception) { return typeof(TextAsset); }
        }

        static bool IsImage(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".tga" || ext == ".psd" || ext == ".wav" || ext == ".ogg" || ext == ".mp3";
        }

        static bool Fits(Type declared, Type requested)
        {
            if (requested.IsAssignableFrom(declared)) return true;
            if (typeof(Component).IsAssignableFrom(declared) && (requested == typeof(GameObject) || typeof(Component).IsAssignableFrom(requested))) return true;
            return declared == typeof(GameObject) && typeof(Component).IsAssignableFrom(requested);
        }

        // A prefab's component stands for its GameObject and the other way round, as Unity's loads allow.
        internal static Object Fit(Object o, Type type)
        {
            if (!o) return null;
            if (o is Component c && !typeof(Component).IsAssignableFrom(type)) return type.IsAssignableFrom(typeof(GameObject)) ? c.gameObject : null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is Component other && typeof(Component).IsAssignableFrom(type)) return other.GetComponent(type);
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        static Object LoadFile(string file, string key, Type requested)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Object o;
            if (!file.EndsWith(".json") || requested == typeof(TextAsset))
            {
                // An image or audio file gives a blank object of the requested type, with no
                // pixels or samples, unlike Unity, which imports the file's contents.
                o = IsImage(file) && requested != typeof(TextAsset) && requested != typeof(Object) ? Blank(requested, name) : new TextAsset(File.ReadAllBytes(file), name);
                cache[key.ToLowerInvariant()] = o;
                return o;
            }
            JToken token = JToken.Parse(File.ReadAllText(file));
            Type type = Serializer.DeclaredType(token, requested);
            if (type == typeof(Object) || type.IsAbstract)
            {
                Debug.LogError("The asset '" + key + "' does not name its type");
                return null;
            }
            return Deserialize(token as JObject ?? new JObject(), type, name, obj => cache[key.ToLowerInvariant()] = obj);
        }

        // Makes an asset from its serialized fields; a component type gives a prefab holding that component.
        internal static Object Deserialize(JObject jo, Type type, string name, Action<Object> register)
        {
            if (type == typeof(GameObject))
            {
                List<(Component, JObject)> pending = new List<(Component, JObject)>();
                GameObject go = new GameObject(name, true, Uses(jo["components"]));
                register(go);
                AddComponents(go, jo["components"] as JArray, pending);
                BuildChildren(go, jo["children"], pending);
                ReadPrefab(go, pending);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, true, Engine.IsUIType(type));
                Component c = go.AddComponent(type);
                register(c);
                ReadObject(c, jo);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.Create(type);
                so.name = name;
                register(so);
                Serializer.ReadInto(so, jo);
                Serializer.FillDefaults(so);
                ScriptableObject.Awaken(so);
                return so;
            }
            Object o = Blank(type, name);
            register(o);
            Serializer.ReadInto(o, jo);
            return o;
        }

        // A component's fields and its "$children", read into its object: a prefab's, or a scene's root
        // object as the scene file would hold it (Resources/Scenes/<scene>.json).
        internal static void ReadObject(Component c, JObject jo)
        {
            List<(Component, JObject)> pending = new List<(Component, JObject)> { (c, jo) };
            BuildChildren(c.gameObject, jo["$children"], pending);
            ReadPrefab(c.gameObject, pending);
        }

        // A prefab's own hierarchy: "children" (or "$children" beside a component's fields) lists
        // { "name", "active", "localPosition", "components": [...], "children": [...] }; inside the prefab a reference
        // "./a/b" is to the object at that path ("." the prefab itself), as a prefab file links its parts.
        static void BuildChildren(GameObject parent, JToken children, List<(Component, JObject)> pending)
        {
            if (!(children is JArray list)) return;
            foreach (JObject cj in list.OfType<JObject>())
            {
                GameObject go = new GameObject((string)cj["name"] ?? "GameObject", parent.prefab, parent.transform is RectTransform || Uses(cj["components"]));
                go.transform.SetParent(parent.transform, false);
                if (cj["localPosition"] is JObject at) go.transform.localPosition = (Vector3)Serializer.Read(at, typeof(Vector3));
                AddComponents(go, cj["components"] as JArray, pending);
                BuildChildren(go, cj["children"], pending);
                if (cj["active"] is JValue active && active.Type == JTokenType.Boolean && !(bool)active) go.SetActive(false);
            }
        }

        static bool Uses(JToken components)
        {
            return components is JArray list && list.OfType<JObject>().Any(cj => Serializer.DeclaredType(cj, null) is Type t && Engine.IsUIType(t));
        }

        static void AddComponents(GameObject go, JArray components, List<(Component, JObject)> pending)
        {
            if (components == null) return;
            foreach (JObject cj in components.OfType<JObject>())
            {
                Type ct = Serializer.DeclaredType(cj, null);
                if (ct == null || !typeof(Component).IsAssignableFrom(ct)) continue;
                Component c = go.GetComponent(ct) ?? go.AddComponent(ct);
                pending.Add((c, cj));
            }
        }

        // The fields are read once the whole hierarchy exists, so that references inside it resolve.
        static void ReadPrefab(GameObject root, List<(Component, JObject)> pending)
        {
            GameObject outer = Serializer.prefabRoot;
            Serializer.prefabRoot = root;
            try
            {
                foreach ((Component c, JObject cj) in pending)
                {
                    Serializer.ReadInto(c, cj);
                    Serializer.FillDefaults(c);
                    SceneFiller.SetNone(c, cj.Properties().Where(p => p.Value.Type == JTokenType.Null).Select(p => p.Name));
                }
            }
            finally { Serializer.prefabRoot = outer; }
            // A scene's objects are filled with the rest of the scene once it is built.
            if (root.prefab) SceneFiller.FillPrefab(root);
        }

        // A blank asset of this type, named.
        internal static Object Blank(Type type, string name)
        {
            Object o;
            if (type == typeof(GameObject) || type == typeof(Object)) o = new GameObject(name, true);
            else if (typeof(Component).IsAssignableFrom(type)) o = new GameObject(name, true, Engine.IsUIType(type)).AddComponent(type);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
            else o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            o.name = name;
            return o;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // An asset bundle file is a JSON object: asset name (a path such as "assets/x/name.prefab") to that asset's serialized fields.
    public class AssetBundle : Object
    {
        readonly JObject assets;
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        AssetBundle(JObject assets, string name)
        {
            this.assets = assets;
            this.name = name;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            // A file that is not valid JSON makes the parse throw here, unlike Unity, which logs
            // an error and returns null for a file it cannot open as a bundle.
            return new AssetBundle(JObject.Parse(File.ReadAllText(path)), Path.GetFileName(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.onActivate = () => request.assetBundle = LoadFromFile(path);
            Engine.operations.Add(request);
            return request;
        }

        public string[] GetAllAssetNames() { return assets.Properties().Select(p => p.Name.ToLowerInvariant()).ToArray(); }

        public bool Contains(string name) { return Property(name) != null; }

        JProperty Property(string name)
        {
            return assets.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? assets.Properties().FirstOrDefault(p => string.Equals(AssetName(p.Name), name, StringComparison.OrdinalIgnoreCase));
        }

        static string AssetName(string path)
        {
            string file = path.Substring(path.LastIndexOf('/') + 1);
            int dot = file.IndexOf('.');
            return dot < 0 ? file : file.Substring(0, dot);
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            JProperty p = Property(name);
            if (p == null || destroyed) return null;
            string key = p.Name.ToLowerInvariant();
            if (!loaded.TryGetValue(key, out Object o) || !o)
            {
                JObject jo = p.Value as JObject ?? new JObject();
                Type declared = Serializer.DeclaredType(jo, null);
                if (declared == null)
                {
                    string ext = Path.GetExtension(key);
                    declared = ext == ".prefab" ? typeof(GameObject) : type != typeof(Object) ? type : ext == ".png" || ext == ".jpg" || ext == ".tga" ? Serializer.FindType("UnityEngine.Texture2D") : typeof(TextAsset);
                }
                o = Resources.Deserialize(jo, declared, AssetName(p.Name), obj => loaded[key] = obj);
            }
            return Resources.Fit(o, type);
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.onActivate = () => request.asset = LoadAsset(name, type);
            Engine.operations.Add(request);
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in loaded.Values) Engine.DestroyNow(o is Component c ? c.gameObject : o);
            loaded.Clear();
            destroyed = true;
        }
    }
}
