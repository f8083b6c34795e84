// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components in the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        internal bool prefab;
        internal bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool prefab, bool rect = false)
        {
            this.name = name;
            this.prefab = prefab;
            Engine.constructingOwner = this;
            components.Add(rect ? new RectTransform() : new Transform());
            Engine.constructingOwner = null;
            if (!prefab)
            {
                sceneData = SceneManager.creationScene;
                Engine.gameObjects.Add(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is kept as the tag in this stub, while Unity throws when the tag has not been
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 through 31 and
        /// reports an error otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene { get { return new Scene(transform.root.gameObject.sceneData); } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            if (value) Engine.ActivateTree(this);
            else Engine.DeactivateTree(this);
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        /// <summary>
        /// Only an empty object named after the primitive type is made here, with a Transform
        /// alone. Unity also adds a MeshFilter with the primitive's mesh, a MeshRenderer and a
        /// matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (!go || !go.activeInHierarchy || go.name != path[0]) continue;
                if (path.Length == 1) return go;
                if (go.transform.parent != null) continue;
                Transform found = go.transform.Find(string.Join("/", path.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform(true);
                return transform;
            }
            foreach (Type required in Engine.RequiredComponents(componentType))
                if (GetComponent(required) == null) AddComponent(required);
            if (Engine.IsUIType(componentType) && !(transform is RectTransform)) ReplaceTransform(true);
            return CreateComponent(componentType);
        }

        internal Component CreateComponent(Type componentType)
        {
            Engine.constructingOwner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { Engine.constructingOwner = null; }
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb && !prefab)
            {
                Engine.behaviours.Add(mb);
                if (Engine.suspended == 0 && activeInHierarchy) Engine.Wake(mb);
            }
            return c;
        }

        internal void ReplaceTransform(bool rect)
        {
            Transform old = transform;
            Engine.constructingOwner = this;
            Transform t = rect ? new RectTransform() : new Transform();
            Engine.constructingOwner = null;
            t.CopyFrom(old);
            components[0] = t;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && c) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && c) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() { return components.Where(c => c).OfType<T>().ToArray(); }

        public Component[] GetComponents(Type type) { return components.Where(c => c && type.IsInstanceOfType(c)).ToArray(); }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in Walk(includeInactive))
            {
                T t = go.GetComponent<T>();
                if (t != null) return t;
            }
            return default(T);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in Walk(includeInactive))
            {
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Walk(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Walk(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        // This object and its descendants, depth first; inactive branches only when asked.
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t || (!includeInactive && !t.gameObject.activeSelf)) continue;
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }
    }
}
