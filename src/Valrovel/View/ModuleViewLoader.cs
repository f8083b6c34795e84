/*
 * Keeps one persistent loader object that caches instantiated module views by a lowercased key, so
 * a repeated request reparents and reactivates the cached instance instead of creating another.
 * Init runs when the game loads and creates that object; until it has, the static entry points do
 * nothing or return null. A string id is resolved asynchronously through the Bundles singleton and
 * the view is handed back by callback, while a prefab request is answered synchronously. Every
 * newly instantiated view has its particle emission, playable directors and lights switched off.
 * Unload destroys all cached views and empties the cache.
 */
using UnityEngine;
using UnityEngine.Playables;
using System;
using System.Collections.Generic;

namespace Valrovel.View
{
    public class ModuleViewLoader : MonoBehaviour
    {
        /// <summary>
        /// The single loader created by Init; every static method checks it before forwarding to
        /// the instance methods.
        /// </summary>
        static ModuleViewLoader instance;
        /// <summary>
        /// Keys are the lowercased id, or the prefab name plus suffix. An entry can outlive its
        /// scene and become a destroyed Unity object, which compares equal to null, so readers
        /// check for that.
        /// </summary>
        readonly Dictionary<string, ModuleView> moduleViews = new Dictionary<string, ModuleView>();

        /// <summary>
        /// RuntimeInitializeOnLoadMethod makes Unity call this when the game loads; the null check
        /// keeps a repeated call from creating a second loader.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Init()
        {
            if (instance != null)
            {
                return;
            }

            var viewLoader = new GameObject("[Instance] Module View Loader", typeof(ModuleViewLoader));
            // The loader and its cache survive scene loads, but views are parented under the
            // caller's transform and can be destroyed with their scene.
            DontDestroyOnLoad(viewLoader);
            instance = viewLoader.GetComponent<ModuleViewLoader>();
        }

        /// <summary>
        /// If Init has not run yet, this returns without ever invoking the callback.
        /// </summary>
        public static void Get(string id, Transform parent, Action<ModuleView> callback)
        {
            if (instance == null)
            {
                return;
            }

            instance.Get_INTERNAL(id, parent, callback);
        }

        /// <summary>
        /// Instantiates the supplied prefab if no ModuleViews from it exist.
        /// </summary>
        public static ModuleView Get(ModuleView prefab, Transform parent, string suffix = null)
        {
            if (instance == null)
            {
                return null;
            }

            return instance.Get_INTERNAL(prefab, parent, suffix);
        }

        public static void Unload()
        {
            if (instance == null)
            {
                return;
            }

            // Destroyed entries are skipped, since destroying them again would touch a dead
            // object.
            foreach (var moduleView in instance.moduleViews.Values)
            {
                if (moduleView == null ||
                    moduleView.gameObject == null)
                {
                    continue;
                }

                Destroy(moduleView.gameObject);
            }

            instance.moduleViews.Clear();
        }

        void Get_INTERNAL(string id, Transform parent, Action<ModuleView> callback)
        {
            ModuleView moduleView;

            // A null id becomes the empty string, and lowercasing makes "Door" and "door" share
            // one entry.
            string moduleId = (id ?? string.Empty).ToLowerInvariant();
            if (moduleViews.TryGetValue(moduleId, out moduleView))
            {
                // A cached entry can be a destroyed object; it is dropped and the view is loaded
                // again.
                if (moduleView != null)
                {
                    moduleView.transform.parent = parent;
                    moduleView.gameObject.SetActive(true);

                    callback(moduleView);
                    return;
                }

                moduleViews.Remove(moduleId);
            }

            // The prefab arrives later through the lambda. moduleView is captured so that the
            // catch block can tell whether the instance from this attempt reached the cache.
            MonoBehaviourSingleton<Bundles>.instance.GetModule(moduleId,
                prefab =>
                {
                    try
                    {
                        moduleView = Instantiate(prefab, parent);
                        moduleView.transform.localPosition = Vector3.zero;
                        moduleView.name = prefab.name;

                        // Add throws on a key that is already cached, for example when a second
                        // request for the same id finished first; the catch then reports null. If
                        // the callback itself throws, the catch runs after the entry was added and
                        // the callback is called a second time with null.
                        moduleViews.Add(moduleId, moduleView);
                        DisableModuleViewExtras(moduleView);

                        callback(moduleView);
                    }
                    catch (Exception)
                    {
                        // to tell ourselves that we've failed
                        ModuleView cached;
                        // Only the instance this attempt created is removed, so a view cached by
                        // another request stays.
                        if (moduleViews.TryGetValue(moduleId, out cached) && ReferenceEquals(cached, moduleView))
                        {
                            moduleViews.Remove(moduleId);
                        }

                        callback(null);
                    }
                });
        }

        /// <summary>
        /// Synchronous variant. The key is the prefab name plus the suffix, lowercased: prefab
        /// "Door" with suffix "_B" gives "door_b". Different suffixes therefore give separate
        /// instances of one prefab. The key also becomes the instance name.
        /// </summary>
        ModuleView Get_INTERNAL(ModuleView prefab, Transform parent, string suffix = null)
        {
            if (prefab == null)
            {
                return null;
            }

            suffix = suffix ?? string.Empty;
            string moduleId = (prefab.name + suffix).ToLowerInvariant();

            ModuleView moduleView;
            if (!moduleViews.TryGetValue(moduleId, out moduleView) || moduleView == null)
            {
                moduleView = Instantiate(prefab, parent);
                moduleView.transform.localPosition = Vector3.zero;
                moduleView.name = moduleId;

                // The indexer, unlike Add, replaces a destroyed entry left under the same key.
                moduleViews[moduleId] = moduleView;
                DisableModuleViewExtras(moduleView);
            }

            if (moduleView != null)
            {
                moduleView.transform.parent = parent;
                moduleView.gameObject.SetActive(true);
            }

            return moduleView;
        }

        /// <summary>
        /// GetComponentsInChildren with true also reaches inactive children, so parts enabled later
        /// are silenced too. Particle systems get both playOnAwake and emission turned off.
        /// </summary>
        static void DisableModuleViewExtras(Component moduleView)
        {
            foreach (var ps in moduleView.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.playOnAwake = false;

                var emission = ps.emission;
                emission.enabled = false;
            }

            foreach (var pd in moduleView.GetComponentsInChildren<PlayableDirector>(true))
            {
                pd.enabled = false;
            }

            foreach (var l in moduleView.GetComponentsInChildren<Light>(true))
            {
                l.enabled = false;
            }
        }
    }
}
