/*
 * Loads Unity scenes additively, finds the enabled SceneController on each scene's root objects,
 * and records it in name-to-controller and controller-to-name lookups so scenes can later be
 * shown, layered or hidden without reloading. PreloadScene is the core coroutine; LoadAndSwitch,
 * LoadBaseScene and the type-based Switch and Add helpers route through it and then either make
 * one controller current or add it to the additive set. Concurrent requests for the same name wait
 * on the in-progress set instead of loading twice, and every load stalls while UnloadNotRequired's
 * cleanup runs. Preload or PreloadAndInitialise must run first because they create the lookups,
 * and controllers loaded before astroController is set need Initialise.
 */
namespace Valrovel.View {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.Serialization;
    using Object = UnityEngine.Object;

    public class Scenes : MonoBehaviour {

        [Serializable]
        private struct PreloadSceneInfo {
            /// <summary>
            /// The popup lists the names produced by GetSceneNames; requiredImmediately makes
            /// PreloadAndInitialise load the scene up front and keep it in memory.
            /// </summary>
            [Popup("GetSceneNames", null, false)]
            public string name;
            public bool requiredImmediately;

            /// <summary>
            /// Yields each build-settings scene as a bare file name, so a path such as
            /// "Assets/Scenes/Menu.unity" gives "Menu", the form PreloadScene expects.
            /// </summary>
            private IEnumerable<string> GetSceneNames() {
                for (int i = 0; i < SceneManager.sceneCountInBuildSettings; ++i) {
                    yield return System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
                }
            }
        }
        
        /// <summary>
        /// Keeps string data serialized under the old field name; Preload reads this list, while
        /// PreloadAndInitialise reads the struct array below.
        /// </summary>
        [FormerlySerializedAs("preloadScenes")]
        [HideInInspector] public string[] preloadScenesLegacy;
        [SerializeField] private PreloadSceneInfo[] preloadScenes;

        /// <summary>
        /// Names present here are skipped by UnloadNotRequired; only the key's presence is checked,
        /// and only PreloadAndInitialise adds entries.
        /// </summary>
        private Dictionary<string, bool> keepSceneInMemory = new Dictionary<string, bool>();

        /// <summary>
        /// Created by Preload or PreloadAndInitialise rather than at declaration, so lookups and
        /// GetControllers fail until one of those has run.
        /// </summary>
        private Dictionary<string, SceneController> sceneControllerLookup;
        private Dictionary<SceneController, string> sceneNameLookup;
        /// <summary>
        /// Reused buffer for GetRootGameObjects so each load does not allocate a new list.
        /// </summary>
        private List<GameObject> roots = new List<GameObject>();
        /// <summary>
        /// Names whose async load is under way; a second request for the same name waits here
        /// instead of loading another copy.
        /// </summary>
        private HashSet<string> scenesLoading = new HashSet<string>();
        /// <summary>
        /// Names whose load finished, including scenes where no matching controller was found;
        /// UnloadNotRequired walks this set.
        /// </summary>
        private HashSet<string> scenesLoaded = new HashSet<string>();
        /// <summary>
        /// Controllers shown on top of current by Add; Unload and UnloadAll remove them.
        /// </summary>
        private HashSet<SceneController> additiveScenes = new HashSet<SceneController>();
        private Controller astroController;
        private UIStateController uiController;
        /// <summary>
        /// True while CleanupOnUnloadComplete waits for scenes to leave memory; PreloadScene waits
        /// on it before starting a load.
        /// </summary>
        private bool unloadingScenes;
        
        /// <summary>
        /// The one controller last passed to Switch; switching deactivates the previous one.
        /// </summary>
        public SceneController current { get; private set; }

        /// <summary>
        /// Loads the legacy list strictly one scene after another; astroController is not set here,
        /// so controllers are only initialised if it was set earlier.
        /// </summary>
        public IEnumerator Preload() {
            this.sceneControllerLookup = new Dictionary<string, SceneController>();
            this.sceneNameLookup = new Dictionary<SceneController, string>();
            for (int i = 0; i < this.preloadScenesLegacy.Length; ++i) {
                string sceneName = this.preloadScenesLegacy[i];
                yield return this.StartCoroutine(this.PreloadScene(sceneName));
            }
        }

        /// <summary>
        /// Starts all required loads at once, then polls each frame until every required name
        /// appears in scenesLoaded; non-required entries are not loaded here.
        /// </summary>
        public IEnumerator PreloadAndInitialise(Controller astroController, UIStateController uiController) {
            this.astroController = astroController;
            this.uiController = uiController;
            this.sceneControllerLookup = new Dictionary<string, SceneController>();
            this.sceneNameLookup = new Dictionary<SceneController, string>();
            for (int i = 0; i < this.preloadScenes.Length; ++i) {
                if (this.preloadScenes[i].requiredImmediately) {
                    this.keepSceneInMemory[this.preloadScenes[i].name] = true;
                    this.StartCoroutine(this.PreloadScene(this.preloadScenes[i].name));
                }
            }
            bool requiredLoaded = false;
            while (!requiredLoaded) {
                requiredLoaded = true;
                for (int i = 0; i < this.preloadScenes.Length; ++i) {
                    if (this.preloadScenes[i].requiredImmediately && !this.scenesLoaded.Contains(this.preloadScenes[i].name)) {
                        requiredLoaded = false;
                        break;
                    }
                }
                // Yields once per pass, so this takes at least one frame even when nothing is
                // required.
                yield return null;
            }
        }

        /// <summary>
        /// SceneController as the type accepts whatever controller the scene holds, and no callback
        /// is needed.
        /// </summary>
        public IEnumerator PreloadScene(string name) {
            yield return this.PreloadScene<SceneController>(name, null);
        }

        public IEnumerator PreloadScene<TRoot>(string name, Action<TRoot> onLoaded) where TRoot : SceneController {
            Debug.Log("PRELOADING: "+name);
            SceneController controller;
            // Fast path only when the registered controller is of the requested type; the callback
            // then runs synchronously.
            if (this.sceneControllerLookup.TryGetValue(name, out controller) && controller is TRoot) {
                Debug.Log("ALREADY LOADED: "+name);
                onLoaded?.Invoke(controller as TRoot);
                yield break;
            }
            while (this.unloadingScenes) yield return null;
            // Another coroutine is loading this name, so wait for it and retry from the top, where
            // the fast path hands over its controller.
            if (this.scenesLoading.Contains(name)) {
                while (this.scenesLoading.Contains(name)) {
                    yield return null;
                }
                yield return this.PreloadScene<TRoot>(name, onLoaded);
                yield break;
            }
            this.scenesLoading.Add(name);
            var scene = SceneManager.GetSceneByName(name);
            Debug.Log("START ASYNC LOAD: "+name);
            // Yielding the AsyncOperation resumes this coroutine once the scene has loaded.
            yield return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            Debug.Log("SCENE LOADED ASYNC, SETUP TIME: "+name);
            // Looks the scene up again now that the load is done; an invalid result means no scene
            // of that name was loaded.
            scene = SceneManager.GetSceneByName(name);
            if (!scene.IsValid()) {
                Debug.LogError($"Unable to preload scene '{name}' - scene not found in manager.");
                this.scenesLoading.Remove(name);
                yield break;
            }
            scene.GetRootGameObjects(this.roots);
            controller = null;
            // Takes the first root object, in root order, that carries an enabled SceneController.
            for (int i = 0; i < this.roots.Count; ++i) {
                var c = this.roots[i].GetComponents<SceneController>().FirstOrDefault(x=>x.enabled);
                if (c != null) {
                    controller = c;
                    break;
                }
            }
            // The controller is registered in both lookups and deactivated, so it stays hidden
            // until Switch or Add activates it.
            if (controller != null && controller is TRoot) {
                this.sceneControllerLookup.Add(name, controller);
                this.sceneNameLookup.Add(controller, name);
                controller.SetActive(false);
                // Initialised now only if astroController is already known; otherwise Initialise
                // covers it later.
                if (this.astroController != null) {
                    yield return this.StartCoroutine(controller.Initialise(this.astroController, this.uiController));
                }
                onLoaded?.Invoke(controller as TRoot);
            } else {
                // The scene still counts as loaded below, but no controller is registered for it.
                Debug.LogError($"Unable to preload scene '{name}' - no SceneController of type '{typeof(TRoot)}' found on root object.");
            }
            this.scenesLoading.Remove(name);
            this.scenesLoaded.Add(name);
        }

        /// <summary>
        /// Stores the controllers and initialises every registered controller in turn, each
        /// finishing before the next starts.
        /// </summary>
        public IEnumerator Initialise(Controller astroController, UIStateController uiController) {
            this.astroController = astroController;
            this.uiController = uiController;
            foreach (var controller in this.sceneControllerLookup.Values) {
                yield return this.StartCoroutine(controller.Initialise(astroController, uiController));
            }
        }

        /// <summary>
        /// Builds the scene name from the id, so "Mars" loads "BaseScene_Mars"; the callback runs
        /// once the BaseScene controller is ready.
        /// </summary>
        public void LoadBaseScene(string id, Action<BaseScene> callback) {
            Debug.Log("LOADING SCENE: "+ "BaseScene_"+id);
            this.StartCoroutine(this.PreloadScene<BaseScene>("BaseScene_"+id, callback));
        }

        /// <summary>
        /// Returns the first match or null; dictionary order decides which one when several
        /// controllers share a type.
        /// </summary>
        public TRoot GetController<TRoot>(Func<TRoot, bool> predicate = null) where TRoot : SceneController {
            return this.GetControllers<TRoot>(predicate).FirstOrDefault();
        }
        public SceneController GetController(string sceneName) {
            return this.GetControllers((n,c) => n == sceneName).FirstOrDefault();
        }
        
        /// <summary>
        /// Lazily filters registered controllers by type and then by the optional predicate.
        /// </summary>
        public IEnumerable<TRoot> GetControllers<TRoot>(Func<TRoot, bool> predicate = null) where TRoot : SceneController {
            foreach (var val in this.sceneControllerLookup.Values.OfType<TRoot>()) {
                if (predicate == null || predicate(val)) {
                    yield return val;
                }
            }
        }
        
        public IEnumerable<SceneController> GetControllers(Func<string, SceneController, bool> predicate = null) {
            foreach (var kvp in this.sceneControllerLookup) {
                if (predicate == null || predicate(kvp.Key, kvp.Value)) {
                    yield return kvp.Value;
                }
            }
        }

        /// <summary>
        /// An already-registered scene is switched or added immediately; otherwise input is
        /// blocked, the scene loads, and the same switch or add runs from the load callback.
        /// </summary>
        public void LoadAndSwitch<TRoot>(string sceneName, Action<TRoot> onLoaded, bool isAdditive = false, bool showLoading = true) where TRoot : SceneController {
            {
                var controller = this.GetController(sceneName);
                // Unity's bool conversion treats a destroyed controller as false.
                if (controller && controller is TRoot) {
                    if (isAdditive) {
                        this.Add((TRoot)controller, onLoaded);
                    } else {
                        this.Switch((TRoot)controller, onLoaded);
                    }
                    return;
                }    
            }
            Blackout.instance.SetInteractable(true);
            bool preloaded = false;
            // The blocker is shown only if loading is still pending when the delay fires, so quick
            // loads never show it.
            this.Delay(1, () => {
                if (!preloaded) {
                    this.astroController.SetLoadingBlocker(true);
                }
            });
            this.StartCoroutine(this.PreloadScene<TRoot>(
                sceneName,
                (controller) => {
                    preloaded = true;
                    Blackout.instance.SetInteractable(false);
                    this.astroController.SetLoadingBlocker(false);
                    if (isAdditive) {
                        this.Add(controller, onLoaded);
                    } else {
                        this.Switch(controller, onLoaded);
                    }
                }));
        }

        /// <summary>
        /// When no controller of this type is registered, the blocker stays up while CoSwitch loads
        /// the scene named by MapTypeToSceneName.
        /// </summary>
        public void Switch<TRoot>(Action<TRoot> callback = null) where TRoot : SceneController {
            if (this.GetController<TRoot>() == null) {
                this.astroController.SetLoadingBlocker(true);
                this.StartCoroutine(this.CoSwitch<TRoot>(callback));
            } else {
                this.Switch(this.GetController<TRoot>(), callback);
            }
        }

        public void Add<TRoot>(Action<TRoot> callback = null) where TRoot : SceneController {
            var currentOfType = this.GetController<TRoot>();
            if (currentOfType == null) {
                this.astroController.SetLoadingBlocker(true);
                this.StartCoroutine(this.CoAdd<TRoot>(callback));
            } else {
                this.Add(currentOfType, callback);
            }
        }

        /// <summary>
        /// Does nothing when no controller of this type is registered.
        /// </summary>
        public void Unload<TRoot>(Action<TRoot> callback = null) where TRoot : SceneController {
            var currentOfType = this.GetController<TRoot>();
            if (currentOfType != null) {
                this.Unload(currentOfType, callback);
            }
        }

        /// <summary>
        /// Switching to the current controller again leaves it active; making its scene Unity's
        /// active scene decides where newly created objects go.
        /// </summary>
        public void Switch<TRoot>(TRoot controller, Action<TRoot> callback = null) where TRoot : SceneController {
            if (this.current != null && this.current != controller) {
                this.current.SetActive(false);
            }
            this.current = controller;
            SceneManager.SetActiveScene(controller.scene);
            controller.SetActive(true);
            callback?.Invoke(controller);
        }

        /// <summary>
        /// A controller already in the additive set is ignored and the callback is not called.
        /// </summary>
        public void Add<TRoot>(TRoot controller, Action<TRoot> callback = null) where TRoot : SceneController {
            if (this.additiveScenes.Contains(controller)) {
                return;
            }
            controller.SetActive(true);
            this.additiveScenes.Add(controller);
            callback?.Invoke(controller);
        }

        /// <summary>
        /// Only deactivates and forgets the controller; its scene stays loaded. Controllers not in
        /// the additive set are ignored without a callback.
        /// </summary>
        public void Unload<TRoot>(TRoot controller, Action<TRoot> callback = null) where TRoot : SceneController {
            if (!this.additiveScenes.Contains(controller)) {
                return;
            }
            controller.SetActive(false);
            this.additiveScenes.Remove(controller);
            callback?.Invoke(controller);
        }
        
        /// <summary>
        /// Every loaded scene not in keepSceneInMemory, and optionally every name starting with
        /// "BaseScene", has its controller object destroyed, its lookup entries removed and an
        /// async unload started.
        /// </summary>
        public IEnumerator UnloadNotRequired(bool keepBaseScene = false) {
            var unloading = new List<Scene>();
            var unloaded = new List<string>();
            foreach (var scene in this.scenesLoaded) {
                if (!this.keepSceneInMemory.ContainsKey(scene)) {
                    if (keepBaseScene && scene.StartsWith("BaseScene")) continue;
                    Debug.Log("UNLOAD: "+scene);
                    var sceneToUnload = SceneManager.GetSceneByName(scene);
                    unloading.Add(sceneToUnload);
                    unloaded.Add(scene);
                    SceneController controller;
                    this.sceneControllerLookup.TryGetValue(scene, out controller);
                    this.sceneControllerLookup.Remove(scene);
                    if (controller) {
                        this.sceneNameLookup.Remove(controller);
                        Destroy(controller.gameObject);
                    }
                    SceneManager.UnloadSceneAsync(sceneToUnload);
                }
            }
            // Removal waits until after the loop because changing a HashSet while enumerating it
            // throws.
            for (int i = 0; i < unloaded.Count; ++i) {
                this.scenesLoaded.Remove(unloaded[i]);
            }
            yield return this.StartCoroutine(this.CleanupOnUnloadComplete(unloading));
        }
        
        /// <summary>
        /// Holds new loads off until each scene reports it is no longer loaded, then releases
        /// unused assets; if the active scene was unloaded, switches to DefaultScene.
        /// </summary>
        private IEnumerator CleanupOnUnloadComplete(List<Scene> unloading) {
            bool wasActiveScene = false;
            if (unloading.Count > 0) {
                var activeScene = SceneManager.GetActiveScene();
                this.unloadingScenes = true;
                for (int i = 0; i < unloading.Count; ++i) {
                    var scene = unloading[i];
                    if (activeScene == scene) {
                        wasActiveScene = true;
                    }
                    while (scene.isLoaded) {
                        yield return null;
                    }
                }
                Debug.Log("Scene unload complete unloaded");
                this.unloadingScenes = false;
                // Runs after the scenes are gone so their assets are no longer referenced and can
                // be freed.
                var unload = Resources.UnloadUnusedAssets();
                while (!unload.isDone) {
                    yield return null;
                }
            }
            if (wasActiveScene) {
                this.Switch<DefaultScene>();
            }
        }

        /// <summary>
        /// Deactivates every additive controller and empties the set; current is untouched and the
        /// scenes stay loaded.
        /// </summary>
        public void UnloadAll() {
            foreach (var scene in this.additiveScenes) {
                scene.SetActive(false);
            }
            this.additiveScenes.Clear();
        }

        /// <summary>
        /// Waits for the load, clears the blocker set by Switch, then switches to the
        /// now-registered controller.
        /// </summary>
        private IEnumerator CoSwitch<TRoot>(Action<TRoot> callback = null) where TRoot : SceneController {
            yield return this.PreloadScene(this.MapTypeToSceneName(typeof(TRoot).Name));
            this.astroController.SetLoadingBlocker(false);
            this.Switch(this.GetController<TRoot>(), callback);
        }

        private IEnumerator CoAdd<TRoot>(Action<TRoot> callback = null) where TRoot : SceneController {
            yield return this.PreloadScene(this.MapTypeToSceneName(typeof(TRoot).Name));
            this.astroController.SetLoadingBlocker(false);
            this.Add(this.GetController<TRoot>(), callback);
        }

        /// <summary>
        /// Maps a controller type name to its scene name, so "MissionControlCinematicScene" gives
        /// "Cinematic_MissionControl"; any other name is used as-is, as "DefaultScene" is by
        /// CleanupOnUnloadComplete.
        /// </summary>
        private string MapTypeToSceneName(string typeName) {
            switch (typeName) {
                case "EarthLaunchSmallCinematicScene": return "Cinematic_Launch_Earth_Small";
                case "EarthLaunchMediumCinematicScene": return "Cinematic_Launch_Earth_Medium";
                case "EarthLaunchLargeCinematicScene": return "Cinematic_Launch_Earth_Large";
                case "EarthTundraLandingCinematicScene": return "Cinematic_Landing_Earth_Ground";
                case "MissionControlCinematicScene": return "Cinematic_MissionControl";
                default: return typeName;
            }
        }
    }
}
