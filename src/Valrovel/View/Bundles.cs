/*
 * Loads eight Unity asset bundles from the platform folder under StreamingAssets, builds a
 * manifest for each that maps a lowercase file name (no folder or extension) to its full asset
 * path, and hands assets to callers through callbacks. Setup has to finish before any getter is
 * used, because it fills the bundle fields and manifests, then sets IsLoaded and raises OnLoaded.
 * Every getter ends in GetBundleObject. It lowercases the id, checks a per-kind cache, and
 * otherwise starts a LoadAssetAsync coroutine on this component, caching either the result or a
 * fallback. Sprite getters pass the texture through CreateSpriteFromTexture, which keeps a second
 * cache keyed by texture name. Clear and ClearVehicles destroy cached objects, unload bundles
 * together with their loaded assets, reload the same files and empty the caches, so the manifests
 * stay valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Being a MonoBehaviour is required here because GetBundleObject runs its loads through
    /// StartCoroutine on this instance.
    /// </summary>
    public class Bundles : MonoBehaviourSingleton<Bundles>
    {
        public delegate void LoadComplete();

        /// <summary>
        /// Starts with an empty handler, so Setup can call OnLoaded() without a null check. Being
        /// static, it can be subscribed to without an instance reference.
        /// </summary>
        public static event LoadComplete OnLoaded = () => { };

        /// <summary>
        /// Becomes true only at the end of Setup, after every bundle has loaded and every manifest
        /// is filled.
        /// </summary>
        public bool IsLoaded { get; private set; } = false;

        /// <summary>
        /// These are the inspector-assigned objects returned when an id is missing or a load fails.
        /// Clear and ClearVehicles skip them when destroying, so they outlive a clear.
        /// </summary>
        public ModuleView fallbackModule;
        public Texture2D fallbackBlueprint;
        public Texture2D fallbackPortrait;
        public Sprite fallbackPortraitSprite;
        public Texture2D fallbackInstallation;
        public Texture2D fallbackSpacepedia;
        /// <summary>
        /// Not serialized. Only WaitForStationLoad assigns it, to the last station it finishes
        /// loading, so until then GetStation falls back to null.
        /// </summary>
        GameObject fallbackStation;

        /// <summary>
        /// Object caches are keyed by the lowercased id that GetBundleObject builds. A key may hold
        /// the fallback when the id was missing from the manifest.
        /// </summary>
        public readonly Dictionary<string, ModuleView> modules = new Dictionary<string, ModuleView>();
        public readonly Dictionary<string, BuildingObject> buildings = new Dictionary<string, BuildingObject>();
        readonly Dictionary<string, BlockerObject> baseBlockers = new Dictionary<string, BlockerObject>();
        readonly Dictionary<string, GameObject> stations = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds coroutine handles.
        /// </summary>
        readonly List<Coroutine> loads = new List<Coroutine>();

        /// <summary>
        /// The manifest maps a lowercase asset name to the bundle path. The texture cache is keyed
        /// by the lowercased request id. The sprite cache is keyed by tex.name, which is a
        /// different key.
        /// </summary>
        readonly Dictionary<string, string> blueprintManifest = new Dictionary<string, string>();
        readonly Dictionary<string, Texture2D> blueprintTextures = new Dictionary<string, Texture2D>();
        readonly Dictionary<string, Sprite> blueprintSprites = new Dictionary<string, Sprite>();

        readonly Dictionary<string, string> portraitManifest = new Dictionary<string, string>();
        readonly Dictionary<string, Sprite> portraitSprites = new Dictionary<string, Sprite>();
        readonly Dictionary<string, Texture2D> portraitTextures = new Dictionary<string, Texture2D>();

        readonly Dictionary<string, string> installationsManifest = new Dictionary<string, string>();
        readonly Dictionary<string, Texture2D> installationTextures = new Dictionary<string, Texture2D>();

        readonly Dictionary<string, string> spacepediaManifest = new Dictionary<string, string>();
        readonly Dictionary<string, Sprite> spacepediaSprites = new Dictionary<string, Sprite>();
        readonly Dictionary<string, Texture2D> spacepediaTextures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Every bundle opened by LoadBundleContents is kept here.
        /// </summary>
        readonly List<AssetBundle> bundles = new List<AssetBundle>();
        /// <summary>
        /// Request lists that LoadBundleContents fills, one per content kind.
        /// </summary>
        readonly List<AssetBundleRequest> moduleRequests = new List<AssetBundleRequest>();
        readonly List<AssetBundleRequest> baseEnvironmentRequests = new List<AssetBundleRequest>();
        readonly List<AssetBundleRequest> buildingRequests = new List<AssetBundleRequest>();
        readonly List<AssetBundleRequest> baseBlockerRequests = new List<AssetBundleRequest>();
        readonly List<AssetBundleRequest> planetRequests = new List<AssetBundleRequest>();
        readonly List<AssetBundleRequest> stationRequests = new List<AssetBundleRequest>();

        /// <summary>
        /// Holds an asset request only while a WaitFor coroutine is waiting on it.
        /// </summary>
        readonly HashSet<AssetBundleRequest> activeRequests = new HashSet<AssetBundleRequest> ();

        /// <summary>
        /// Filled by GenerateManifest in Setup. Clear reloads the same bundle files, so these are
        /// never rebuilt.
        /// </summary>
        readonly Dictionary<string, string> rocketsManifest = new Dictionary<string, string>();
        readonly Dictionary<string, string> buildingsManifest = new Dictionary<string, string>();
        readonly Dictionary<string, string> baseBlockerManifest = new Dictionary<string, string>();
        readonly Dictionary<string, string> stationsManifest = new Dictionary<string, string>();

        /// <summary>
        /// Assigned in Setup, and replaced by Clear and ClearVehicles after each reload.
        /// </summary>
        AssetBundle blueprintsBundle;
        AssetBundle portraitsBundle;
        AssetBundle installationsBundle;
        AssetBundle spacepediaBundle;
        AssetBundle rocketsBundle;
        AssetBundle buildingsBundle;
        AssetBundle baseBlockerBundle;
        AssetBundle stationsBundle;

        #region Load
        /// <summary>
        /// A name that is absent or fails to load resolves to fallbackModule.
        /// </summary>
        public void GetModule(string id, Action<ModuleView> callback)
        {
            GetBundleObject(id, rocketsManifest, rocketsBundle, modules, fallbackModule, callback);
        }

        /// <summary>
        /// No fallback is given, so a missing building reaches the callback as null.
        /// </summary>
        public void GetBuilding(string id, Action<BuildingObject> callback)
        {
            GetBundleObject(id, buildingsManifest, buildingsBundle, buildings, null, callback);
        }

        public void GetBaseBlocker(string id, Action<BlockerObject> callback)
        {
            GetBundleObject(id, baseBlockerManifest, baseBlockerBundle, baseBlockers, null, callback);
        }

        /// <summary>
        /// Uses fallbackStation as read at call time, which is null unless a station has passed
        /// through WaitForStationLoad.
        /// </summary>
        public void GetStation(string id, Action<GameObject> callback)
        {
            GetBundleObject(id, stationsManifest, stationsBundle, stations, fallbackStation, callback);
        }

        #region Installation
        /// <summary>
        /// If installation is null, the null-conditional skips the whole call, including
        /// agency.type, so the id is null. GetBundleObject then answers null at once instead of the
        /// fallback.
        /// </summary>
        public void GetInstallation(
            Agency agency,
            Installation installation,
            Action<Texture2D> callback
        ) => GetInstallation(installation?.StationAsset(agency.type), callback);

        void GetInstallation(
            string id,
            Action<Texture2D> callback
        ) => GetBundleObject(id, installationsManifest, installationsBundle, installationTextures, fallbackInstallation, callback);
        #endregion

        #region Blueprint
        /// <summary>
        /// Works from a finished id: the vehicle and payload overloads build it first.
        /// </summary>
        void GetBlueprint(string id, Action<Texture2D> callback)
        {
            GetBundleObject(id, blueprintManifest, blueprintsBundle, blueprintTextures, fallbackBlueprint, callback);
        }

        /// <summary>
        /// The texture is cached under the id in blueprintTextures and the sprite under the
        /// texture's name in blueprintSprites. Every id that falls back therefore shares one
        /// fallback sprite.
        /// </summary>
        public void GetBlueprintSprite(string id, Action<Sprite> callback)
        {
            GetBundleObject(id, blueprintManifest, blueprintsBundle, blueprintTextures, fallbackBlueprint,
                (tex) => CreateSpriteFromTexture(tex, blueprintSprites, callback)
            );
        }

        public void GetBlueprint(Vehicle vehicle, Action<Texture2D> callback)
        {
            GetBlueprint(BlueprintTextureId(vehicle), callback);
        }

        public void GetBlueprintSprite(Vehicle vehicle, Action<Sprite> callback)
        {
            GetBlueprintSprite(BlueprintTextureId(vehicle), callback);
        }

        /// <summary>
        /// Appends the variant to the payload id. For example, id "probe" with VariantIndex 2 gives
        /// "probe_2", and useVariant false gives "probe_-1". VariantIndex is read only when
        /// useVariant is true, so payload must be non-null in that case.
        /// </summary>
        public void GetBlueprint(Data.Payload payload, bool useVariant, Action<Texture2D> callback)
        {
            var id = PayloadTextureId(payload);

            if (useVariant)
            {
                id += $"_{payload.VariantIndex}";
            }
            else
            {
                id += "_-1";
            }

            GetBlueprint(id, callback);
        }

        /// <summary>
        /// Builds the same id as the texture overload above but returns a sprite, so the two share
        /// the blueprint texture cache.
        /// </summary>
        public void GetBlueprintSprite(Data.Payload payload, bool useVariant, Action<Sprite> callback)
        {
            var id = PayloadTextureId(payload);

            if (useVariant)
            {
                id += $"_{payload.VariantIndex}";
            }
            else
            {
                id += "_-1";
            }

            GetBlueprintSprite(id, callback);
        }

        /// <summary>
        /// A part counts as absent when it is null, has an empty id, or has the id "none" in any
        /// letter case. Upper "u1", booster "b1" and supplementary "s1" give "u1_b1_s1". Without a
        /// supplementary part the result is "u1_b1", and without an upper part it is "_b1". A
        /// singular vehicle returns only the booster id.
        /// </summary>
        static string BlueprintTextureId(Vehicle vehicle)
        {
            if (vehicle == null) return "";
            var booster = vehicle.booster != null && !string.IsNullOrEmpty(vehicle.booster.id) && !String.Equals(vehicle.booster.id, "none", StringComparison.OrdinalIgnoreCase) ? vehicle.booster.id : "";
            if (vehicle.singular) return booster;

            var upper = vehicle.upper != null && !string.IsNullOrEmpty(vehicle.upper.id) && !String.Equals(vehicle.upper.id, "none", StringComparison.OrdinalIgnoreCase) ? vehicle.upper.id : "";
            var supplementary = vehicle.supplementary != null && !string.IsNullOrEmpty(vehicle.supplementary.id) && !String.Equals(vehicle.supplementary.id, "none", StringComparison.OrdinalIgnoreCase) ? "_" + vehicle.supplementary.id : "";
            return upper + "_" + booster + supplementary;
        }

        #endregion

        #region Portraits
        /// <summary>
        /// Only picks an id and loads nothing. With no portrait bundle loaded it returns an empty
        /// string.
        /// </summary>
        public string GeneratePortraitID(CrewMember.Gender gender)
            => GeneratePortraitID(gender, null);

        /// <summary>
        /// Returns the fallback sprite and an empty id when the portrait bundle is absent.
        /// Otherwise it picks at random among manifest keys containing "_" plus the lowercase
        /// gender name, so Gender.Female matches keys containing "_female".
        /// </summary>
        string GeneratePortraitID(CrewMember.Gender gender, Action<Sprite> callback)
        {
            if (!portraitsBundle)
            {
                callback?.Invoke(fallbackPortraitSprite);
                return string.Empty;
            }

            // Matching is a substring test on manifest keys, which are already lowercase, so the
            // gender text is lowercased to match.
            var available = portraitManifest.Keys.Where(x => x.Contains("_" + gender.ToString().ToLowerInvariant())).ToArray();
            var f = available.RandomElement();

            if (callback != null)
            {
                GetPortrait(f, callback);
            }

            return f;
        }

        /// <summary>
        /// The callback is invoked directly here, so it must be non-null. An empty or null id gives
        /// the fallback sprite at once without touching the bundle.
        /// </summary>
        public void GetPortrait(string id, Action<Sprite> callback)
        {
            if (portraitSprites == null)
            {
                Debug.LogError("'GetPortrait' Failed. Try Rebuilding bundles.");
                callback(fallbackPortraitSprite);
                return;
            }

            if (string.IsNullOrEmpty(id))
            {
                callback(fallbackPortraitSprite);
                return;
            }

            // The texture is cached under the id and the sprite under the texture name. With no
            // portrait bundle, a lookup gives fallbackPortrait, which is then wrapped in its own
            // sprite.
            GetBundleObject(id, portraitManifest, portraitsBundle, portraitTextures, fallbackPortrait,
                (tex) => CreateSpriteFromTexture(tex, portraitSprites, callback)
            );
        }
        #endregion

        #region PartSprites

        /// <summary>
        /// Part sprites come from the blueprint bundle and share its texture and sprite caches.
        /// </summary>
        public void GetPartSprite(string id, Action<Sprite> callback)
        {
            GetBlueprintSprite(id, callback);
        }

        public void GetPartSprite(VehiclePart part, Action<Sprite> callback)
        {
            GetBlueprintSprite(PartTextureId(part), callback);
        }

        /// <summary>
        /// A null part becomes an empty id, which the blueprint lookup then treats like any other
        /// name not in the manifest.
        /// </summary>
        static string PartTextureId(VehiclePart part)
        {
            return part != null ? part.id : string.Empty;
        }

        #endregion PartSprites

        #region Payloads
        /// <summary>
        /// The order is: preview override if non-empty, then modelName if non-empty, then id. For
        /// example, override null, modelName "" and id "x" give "x". A null payload gives an empty
        /// string.
        /// </summary>
        public static string PayloadTextureId(Data.Payload payload)
        {
            if (payload == null)
            {
                return String.Empty;
            }

            if (!String.IsNullOrEmpty(payload.modelNamePreviewOverride))
            {
                return payload.modelNamePreviewOverride;
            }

            return String.IsNullOrEmpty(payload.modelName)
                ? payload.id
                : payload.modelName;
        }
        #endregion

        #region Spacepedia Sprites
        /// <summary>
        /// The prefix is added before GetBundleObject lowercases the key, so "Mars" is looked up as
        /// "spr_spacepedia_mars".
        /// </summary>
        public void GetSpacepediaImage(string id, Action<Sprite> callback)
        {
            var bundleId = "Spr_Spacepedia_" + id;
            GetBundleObject(bundleId, spacepediaManifest, spacepediaBundle, spacepediaTextures, fallbackSpacepedia,
                (tex) => CreateSpriteFromTexture(tex, spacepediaSprites, callback)
            );
        }
        #endregion Spacepedia Sprites

        #endregion

        #region Init
        /// <summary>
        /// The request stays in activeRequests while it is pending. The module is then indexed by
        /// its lowercased object name, and a later asset with the same name replaces it. Once an
        /// entry is here, GetModule returns it from the cache without loading.
        /// </summary>
        IEnumerator WaitForModuleLoad(AssetBundleRequest request)
        {
            activeRequests.Add(request);
            yield return request;
            activeRequests.Remove(request);

            if (request.asset is GameObject rocket)
            {
                var module = rocket.GetComponent<ModuleView>();
                if (module != null)
                {
                    modules[module.name.ToLowerInvariant()] = module;
                }
            }
        }

        /// <summary>
        /// Same pattern as the module wait, registering BuildingObject components by lowercased
        /// name.
        /// </summary>
        IEnumerator WaitForBuildingLoad(AssetBundleRequest request)
        {
            activeRequests.Add(request);
            yield return request;
            activeRequests.Remove(request);
            if (request.asset is GameObject go)
            {
                var building = go.GetComponent<BuildingObject>();
                if (building != null)
                {
                    buildings[building.name.ToLowerInvariant()] = building;
                }
            }
        }

        /// <summary>
        /// Same pattern again, for BlockerObject components.
        /// </summary>
        IEnumerator WaitForBaseBlockerLoad(AssetBundleRequest request)
        {
            activeRequests.Add(request);
            yield return request;
            activeRequests.Remove(request);
            if (request.asset is GameObject go)
            {
                var baseBlocker = go.GetComponent<BlockerObject>();
                if (baseBlocker != null)
                {
                    baseBlockers[baseBlocker.name.ToLowerInvariant()] = baseBlocker;
                }
            }
        }

        /// <summary>
        /// Every station that finishes loading overwrites fallbackStation, so the fallback ends up
        /// as whichever station completed last.
        /// </summary>
        IEnumerator WaitForStationLoad(AssetBundleRequest request)
        {
            activeRequests.Add(request);
            yield return request;
            activeRequests.Remove(request);
            if (request.asset is GameObject go)
            {
                fallbackStation = go;
                stations[go.name.ToLowerInvariant()] = go;
            }
        }

        #endregion

        /// <summary>
        /// Waits a frame, opens the bundle synchronously, and then queues an async load for each
        /// asset, one frame apart, appending each request to the given list. A missing file throws,
        /// which ends the coroutine.
        /// </summary>
        IEnumerator LoadBundleContents(string file, List<AssetBundleRequest> requests)
        {
            var platform = GetActivePlatform(Application.platform);
            string path = Application.streamingAssetsPath + "/Bundles/" + platform + "/base/" + file;

            yield return null;

            var bundle = AssetBundle.LoadFromFile(path);

            if (bundle != null)
            {
                bundles.Add(bundle);

                foreach (var assetName in bundle.GetAllAssetNames())
                {
                    yield return null;
                    requests.Add(bundle.LoadAssetAsync(assetName));
                }
            }
            else
            {
                throw new Exception("Failed to load asset bundle at path " + path);
            }
        }

        /// <summary>
        /// Starts all eight async bundle loads before waiting on any, so the total wait is roughly
        /// that of the slowest. The ids are file names under the platform's base folder.
        /// </summary>
        public IEnumerator Setup()
        {
            var bundleIds = new[]
            {
                "blockers",     "blueprints",
                "buildings",    "installations",
                "portraits",    "rockets",
                "spacepedia",   "stations"
            };

            var requests = new Dictionary<string, AssetBundleCreateRequest>();

            foreach (var id in bundleIds)
            {
                requests[id] = LoadBundleAsync(id);
            }

            // Yields the requests in turn. A request that is already done lets the loop continue
            // on the next frame.
            foreach (var id in bundleIds)
            {
                yield return requests[id];
            }

            // Each bundle must have loaded: GenerateManifest reads asset names from it, so a
            // failed bundle stops Setup before IsLoaded and OnLoaded are reached.
            baseBlockerBundle   = requests["blockers"].assetBundle;
            blueprintsBundle    = requests["blueprints"].assetBundle;
            buildingsBundle     = requests["buildings"].assetBundle;
            installationsBundle = requests["installations"].assetBundle;
            portraitsBundle     = requests["portraits"].assetBundle;
            rocketsBundle       = requests["rockets"].assetBundle;
            spacepediaBundle    = requests["spacepedia"].assetBundle;
            stationsBundle      = requests["stations"].assetBundle;

            GenerateManifest(baseBlockerBundle,     baseBlockerManifest);
            GenerateManifest(blueprintsBundle,      blueprintManifest);
            GenerateManifest(buildingsBundle,       buildingsManifest);
            GenerateManifest(installationsBundle,   installationsManifest);
            GenerateManifest(portraitsBundle,       portraitManifest);
            GenerateManifest(rocketsBundle,         rocketsManifest);
            GenerateManifest(spacepediaBundle,      spacepediaManifest);
            GenerateManifest(stationsBundle,        stationsManifest);

            // IsLoaded is set before OnLoaded is raised, so handlers see it as true.
            IsLoaded = true;
            OnLoaded();
        }

        /// <summary>
        /// Synchronous counterpart of LoadBundleAsync, built on the same path.
        /// </summary>
        static AssetBundle LoadBundle(string file)
        {
            var platform = GetActivePlatform(Application.platform);
            return AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/Bundles/" + platform + "/base/" + file);
        }

        /// <summary>
        /// On Windows, for example, "rockets" resolves to streamingAssetsPath +
        /// "/Bundles/Windows/base/rockets".
        /// </summary>
        static AssetBundleCreateRequest LoadBundleAsync(string file)
        {
            var platform = GetActivePlatform(Application.platform);
            return AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/Bundles/" + platform + "/base/" + file);
        }

        /// <summary>
        /// Resets only modules and spacepedia images. Each of these kinds is unloaded with its
        /// loaded assets and reloaded from the same file, so the manifests still match. The cache
        /// is emptied even when no reload happened.
        /// </summary>
        public IEnumerator ClearVehicles()
        {
            #region Modules
            if (rocketsBundle && modules.Count > 0)
            {
                foreach (var module in modules)
                {
                    // fallbackModule is skipped because it is an inspector reference that must
                    // survive the clear.
                    if (module.Value != fallbackModule) Destroy(module.Value.gameObject);
                }

                // Unload(true) also unloads assets already loaded from this bundle. The field
                // points at the unloaded bundle until the reload below finishes.
                rocketsBundle.Unload(true);
                var req = LoadBundleAsync("rockets");
                yield return req;
                rocketsBundle = req.assetBundle;
            }

            modules.Clear();
            #endregion

            #region Space Pedia
            // Sprites are destroyed first, along with any non-fallback texture under them. Then
            // the sprite cache is emptied before the textures are handled.
            foreach (var spacepediaSprite in spacepediaSprites.Values)
            {
                if (spacepediaSprite.texture != fallbackSpacepedia)
                {
                    Destroy(spacepediaSprite.texture);
                }
                Destroy(spacepediaSprite);
            }
            spacepediaSprites.Clear();

            if (spacepediaBundle && spacepediaTextures.Count > 0)
            {
                foreach (var spacepediaTexture in spacepediaTextures)
                {
                    if (spacepediaTexture.Value != fallbackSpacepedia) Destroy(spacepediaTexture.Value);
                }
                spacepediaBundle.Unload(true);
                var req = LoadBundleAsync("spacepedia");
                yield return req;
                spacepediaBundle = req.assetBundle;
            }

            spacepediaTextures.Clear();
            #endregion
        }

        /// <summary>
        /// Resets every content kind in turn. For each kind, it destroys cached objects other than
        /// the fallback, unloads the bundle with its assets, reloads the same file and empties the
        /// cache. A kind whose cache is empty, or whose bundle is missing, only has its cache
        /// cleared.
        /// </summary>
        public IEnumerator Clear()
        {
            #region Blueprint
            foreach (var blueprintSprite in blueprintSprites.Values)
            {
                if (blueprintSprite.texture != fallbackBlueprint)
                {
                    Destroy(blueprintSprite.texture);
                }
                Destroy(blueprintSprite);
            }
            blueprintSprites.Clear();

            // Blueprint textures are not destroyed one by one: Unload(true) releases assets loaded
            // from the bundle.
            if (blueprintsBundle && blueprintTextures.Count > 0)
            {
                blueprintsBundle.Unload(true);
                var req = LoadBundleAsync("blueprints");
                yield return req;
                blueprintsBundle = req.assetBundle;
            }
            blueprintTextures.Clear();
            #endregion

            #region Potraits
            foreach (var portraitSprite in portraitSprites.Values)
            {
                if (portraitSprite.texture != fallbackPortrait)
                {
                    Destroy(portraitSprite.texture);
                }
                Destroy(portraitSprite);
            }
            portraitSprites.Clear();

            if (portraitsBundle && portraitTextures.Count > 0)
            {
                portraitsBundle.Unload(true);
                var req = LoadBundleAsync("portraits");
                yield return req;
                portraitsBundle = req.assetBundle;
            }
            portraitTextures.Clear();
            #endregion

            #region Installations
            if (installationsBundle && installationTextures.Count > 0)
            {
                foreach (var installationTexture in installationTextures)
                {
                    if (installationTexture.Value != fallbackInstallation) Destroy(installationTexture.Value);
                }
                installationsBundle.Unload(true);
                var req = LoadBundleAsync("installations");
                yield return req;
                installationsBundle = req.assetBundle;
            }
            installationTextures.Clear();
            #endregion

            #region Space Pedia
            // If ClearVehicles already ran, these caches are empty, so this block does nothing.
            foreach (var spacepediaSprite in spacepediaSprites.Values)
            {
                if (spacepediaSprite.texture != fallbackSpacepedia)
                {
                    Destroy(spacepediaSprite.texture);
                }
                Destroy(spacepediaSprite);
            }
            spacepediaSprites.Clear();

            if (spacepediaBundle && spacepediaTextures.Count > 0)
            {
                foreach (var spacepediaTexture in spacepediaTextures)
                {
                    if (spacepediaTexture.Value != fallbackSpacepedia) Destroy(spacepediaTexture.Value);
                }
                spacepediaBundle.Unload(true);
                var req = LoadBundleAsync("spacepedia");
                yield return req;
                spacepediaBundle = req.assetBundle;
            }

            spacepediaTextures.Clear();
            #endregion

            #region Modules
            if (rocketsBundle && modules.Count > 0)
            {
                foreach (var module in modules)
                {
                    if (module.Value != fallbackModule) Destroy(module.Value.gameObject);
                }

                rocketsBundle.Unload(true);
                var req = LoadBundleAsync("rockets");
                yield return req;
                rocketsBundle = req.assetBundle;
            }

            modules.Clear();
            #endregion

            #region BuildingObjects
            // Buildings have no fallback, so every cached entry is destroyed.
            if (buildingsBundle && buildings.Count > 0)
            {
                foreach (var building in buildings)
                {
                    Destroy(building.Value.gameObject);
                }

                buildingsBundle.Unload(true);
                var req = LoadBundleAsync("buildings");
                yield return req;
                buildingsBundle = req.assetBundle;
            }

            buildings.Clear();
            #endregion

            #region Base Blockers
            if (baseBlockerBundle && baseBlockers.Count > 0)
            {
                foreach (var baseBlocker in baseBlockers)
                {
                    Destroy(baseBlocker.Value.gameObject);
                }

                baseBlockerBundle.Unload(true);
                var req = LoadBundleAsync("blockers");
                yield return req;
                baseBlockerBundle = req.assetBundle;
            }

            baseBlockers.Clear();
            #endregion

            #region Stations
            if (stationsBundle && stations.Count > 0)
            {
                foreach (var station in stations)
                {
                    Destroy(station.Value.gameObject);
                }
                stationsBundle.Unload(true);
                var req = LoadBundleAsync("stations");
                yield return req;
                stationsBundle = req.assetBundle;
            }

            stations.Clear();
            #endregion
        }

        #region Load Helpers

        /// <summary>
        /// Maps the Unity runtime platform to the bundle folder name. Editor and player builds
        /// share a folder. Any other platform throws NotImplementedException, which stops the load
        /// that asked for the path.
        /// </summary>
        static string GetActivePlatform(RuntimePlatform rp)
        {
            switch (rp)
            {
                case RuntimePlatform.PS4:
                    return "PS4";
                case RuntimePlatform.XboxOne:
                    return "XboxOne";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                case RuntimePlatform.Switch:
                    return "Switch";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "Linux";
                default:
                    throw new NotImplementedException($"Bundles not implemented for runtime platform '{rp}'");
            }
        }

        /// <summary>
        /// A null texture gives a null sprite. Otherwise the sprite covers the whole texture with a
        /// centred pivot: a 256x128 texture gets rect (0,0,256,128) and pivot (0.5,0.5). The cache
        /// is keyed by tex.name, so two textures with the same name share the first sprite made.
        /// </summary>
        static void CreateSpriteFromTexture(Texture2D tex, IDictionary<string, Sprite> cache, Action<Sprite> callback)
        {
            Sprite sprite;
            if (tex == null)
            {
                sprite = null;
            }
            else if (cache.ContainsKey(tex.name))
            {
                sprite = cache[tex.name];
            }
            else
            {
                cache[tex.name] = sprite = Sprite.Create(tex, new Rect(new Vector2(0, 0), new Vector2(tex.width, tex.height)), new Vector2(0.5f, 0.5f));
            }

            callback(sprite);
        }

        /// <summary>
        /// Removes the folder, cuts at the first dot, and lowercases. For example,
        /// "assets/art/probe_2.png" becomes "probe_2", and "a.b.png" becomes "a". When two paths
        /// reduce to the same name, the later one overwrites the earlier.
        /// </summary>
        static void GenerateManifest(AssetBundle bundle, IDictionary<string, string> manifest)
        {
            foreach (var assetPath in bundle.GetAllAssetNames())
            {
                var file = assetPath;

                var nameBeginning = assetPath.LastIndexOf('/');

                if (nameBeginning != -1)
                {
                    file = assetPath.Substring(nameBeginning + 1);
                }

                nameBeginning = file.IndexOf('.');

                if (nameBeginning != -1)
                {
                    file = file.Substring(0, nameBeginning);
                }

                file = file.ToLowerInvariant();

                manifest[file] = assetPath;
            }
        }

        /// <summary>
        /// A null key answers null, not the fallback. The key is lowercased before both the cache
        /// and manifest lookups. A cache hit calls back synchronously, while an actual load calls
        /// back on a later frame, so callers must handle either.
        /// </summary>
        void GetBundleObject<T>(
            string key,
            IDictionary<string, string> manifest,
            AssetBundle bundle,
            IDictionary<string, T> cache,
            T fallback,
            Action<T> callback
        )
            where T : UnityEngine.Object
        {
            if (key == null)
            {
                callback(null);
                return;
            }

            key = key.ToLowerInvariant();

            if (cache != null && cache.ContainsKey(key))
            {
                callback(cache[key]);
                return;
            }

            // For component types, loads the GameObject without a cache or fallback, then takes
            // the component from it. The component, or the fallback if the component is missing,
            // is cached under the same key.
            if (typeof(MonoBehaviour).IsAssignableFrom(typeof(T)))
            {
                GetBundleObject<GameObject>(key, manifest, bundle, null, null,
                    (go) =>
                    {
                        if (go != null)
                        {
                            var component = go.GetComponent<T>();
                            if (component == null)
                            {
                                Debug.LogError($"Could not load: '{key}' as {typeof(T)} in bundle: '{bundle.name}' using fallback");
                                component = fallback;
                            }
                            if (cache != null)
                            {
                                cache[key] = component;
                            }
                            callback(component);
                        }
                        else
                        {
                            // With no bundle, the fallback is returned but not cached, so a later
                            // call made once a bundle exists tries the lookup again.
                            if (bundle == null)
                            {
                                callback(fallback);
                            }
                            else
                            {
                                Debug.LogError($"Could not load: '{key}' gameObject in bundle: '{bundle.name}' using fallback");
                                if (cache != null)
                                {
                                    cache[key] = fallback;
                                }
                                callback(fallback);
                            }
                        }
                    }
                );
                return;
            }

            // A name missing from the manifest caches the fallback under that key, so later
            // requests for the same id skip the lookup and the error log. With a null bundle the
            // fallback is returned without being cached, matching the GameObject path above.
            if (!manifest.ContainsKey(key))
            {
                if (bundle == null)
                {
                    callback(fallback);
                    return;
                }
                Debug.LogError($"Could not load: '{key}' in bundle: '{bundle.name}' using fallback");
                if (cache != null)
                {
                    cache[key] = fallback;
                }
                callback(fallback);
                return;
            }

            // The cache is written only when the load completes. Two requests for the same key
            // made before that both load the asset, and the last one to finish sets the entry.
            var assetName = manifest[key];
            StartCoroutine(
                LoadAssetAsync<T>(bundle, assetName, (tex) =>
                        {
                            // A null result with no bundle gives the fallback uncached. With a
                            // bundle, the fallback is logged, cached and returned.
                            if (tex == null)
                            {
                                if (bundle == null)
                                {
                                    callback(fallback);
                                    return;
                                }

                                Debug.LogError($"Could not load {typeof(T)} with file '{assetName}' in bundle '{bundle}' = got null");
                                tex = fallback;
                            }

                            if (cache != null)
                            {
                                cache[key] = tex;
                            }

                            callback(tex);
                        }
                    )
            );
        }

        /// <summary>
        /// Waits for the typed async request, then passes the asset to the callback. The try covers
        /// the callback as well, so an exception thrown inside it is logged and the callback is
        /// called a second time with null.
        /// </summary>
        static IEnumerator LoadAssetAsync<T>(AssetBundle bundle, string name, Action<T> callback)
            where T : UnityEngine.Object
        {
            var exists = bundle.Contains(name);

            var request = bundle.LoadAssetAsync<T>(name);

            yield return request;

            try
            {
                var asset = (T)request.asset;
                callback(asset);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error loading asset '" + name + "' from bundle: '" + bundle + "': " + ex);
                callback(null);
            }
        }

        #endregion Load Helpers
    }
}
