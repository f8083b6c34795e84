/*
 * Builds a preview vehicle from module prefabs picked in inspector popups: a booster, an upper
 * stage and a fairing, the connectors found between them, and a chosen number of supplementary
 * parts. RefreshConnections looks up the bottom and then the top connector through VehicleUtility
 * callbacks. Inside those callbacks it replaces each child instance with a fresh copy of its
 * prefab and passes all instances to VehicleUtility.RefreshConnections. It then recomputes the
 * bounds that are drawn as a red gizmo when the object is selected.
 */
using Valrovel.View;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel
{
    public class VehicleConnectionTest : MonoBehaviour
    {
        /// <summary>
        /// Choices come from GetFairings and are labelled by FormatModelName; the other selectors
        /// follow the same pattern with their own part type.
        /// </summary>
        [Popup(nameof(GetFairings), nameof(FormatModelName))]
        public ModuleView fairing;


        /// <summary>
        /// Hidden because RefreshConnections uses the connector returned by the lookup; this field
        /// is not read there.
        /// </summary>
        [HideInInspector]
        [Popup(nameof(GetConnectors), nameof(FormatModelName))]
        public ModuleView connectorTop;

        [Popup(nameof(GetUppers), nameof(FormatModelName))]
        public ModuleView upper;

        [HideInInspector]
        [Popup(nameof(GetConnectors), nameof(FormatModelName))]
        public ModuleView connectorBottom;

        [Popup(nameof(GetBoosters), nameof(FormatModelName))]
        public ModuleView booster;

        /// <summary>
        /// Number of supplementary copies made; 0 yields an empty array.
        /// </summary>
        [Range(0, 8)]
        public int supplementaryCount = 2;

        [Popup(nameof(GetSupplementary), nameof(FormatModelName))]
        public ModuleView supplementary;

        /// <summary>
        /// Spawned children are serialized, so the next refresh can still find and destroy them.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private ModuleView fairingInstance;

        [HideInInspector]
        [SerializeField]
        private ModuleView connectorTopInstance;

        [HideInInspector]
        [SerializeField]
        private ModuleView upperInstance;

        [HideInInspector]
        [SerializeField]
        private ModuleView connectorBottomInstance;

        [HideInInspector]
        [SerializeField]
        private ModuleView boosterInstance;

        [HideInInspector]
        [SerializeField]
        private ModuleView[] supplementaryInstances;

        /// <summary>
        /// Not serialized, so it stays at its default until RefreshConnections runs.
        /// </summary>
        private Bounds vehicleBounds;

        private IEnumerable<ModuleView> GetFairings()
        {
            return DataUtility.GetVehiclePartsView(ModuleView.EType.Fairing);
        }

        private IEnumerable<ModuleView> GetBoosters()
        {
            return DataUtility.GetVehiclePartsView(ModuleView.EType.Booster);
        }

        private IEnumerable<ModuleView> GetConnectors()
        {
            return DataUtility.GetVehiclePartsView(ModuleView.EType.Connector);
        }

        private IEnumerable<ModuleView> GetUppers()
        {
            return DataUtility.GetVehiclePartsView(ModuleView.EType.Upper);
        }

        private IEnumerable<ModuleView> GetSupplementary()
        {
            return DataUtility.GetVehiclePartsView(ModuleView.EType.Supplementary);
        }

        /// <summary>
        /// Popup items arrive as object and are cast to ModuleView, so any other type throws
        /// InvalidCastException.
        /// </summary>
        private string FormatModelName(object @object)
        {
            return ((ModuleView)@object).name;
        }

        public void RefreshConnections()
        {
            // All rebuilding happens inside both callbacks, so the booster-to-upper connector and
            // the upper-to-fairing connector are known before anything is replaced.
            VehicleUtility.GetConnector(booster, upper, bottomConnector =>
            {
                VehicleUtility.GetConnector(upper, fairing, topConnector =>
                {
                    // Current model is selected
                    if (TryReplaceModel(booster, ref boosterInstance))
                    {
                        // Only the booster is pinned to the origin here; the other instances are
                        // left for the RefreshConnections call below.
                        boosterInstance.transform.localPosition = Vector3.zero;
                    }

                    // A null connector only destroys the previous instance, and the field then
                    // compares equal to null.
                    TryReplaceModel(bottomConnector, ref connectorBottomInstance);
                    TryReplaceModel(upper, ref upperInstance);
                    TryReplaceModel(topConnector, ref connectorTopInstance);
                    TryReplaceModel(fairing, ref fairingInstance);
                    TryReplaceModel(supplementary, supplementaryCount, ref supplementaryInstances);

                    VehicleUtility.RefreshConnections(boosterInstance, upperInstance, fairingInstance, connectorBottomInstance, connectorTopInstance, supplementaryInstances);

                    vehicleBounds = GenerateBounds();
                });
            });
        }

        private bool TryReplaceModel(ModuleView prefab, ref ModuleView instance)
        {
            // The old instance is removed before the new copy is made, so the two never coexist
            // under this transform.
            if (instance)
            {
                DestroyImmediate(instance.gameObject);
            }

            if (prefab)
            {
                instance = Instantiate(prefab, transform);
                instance.transform.SetParent(transform, false);
                // Copying the name drops the "(Clone)" suffix that Instantiate adds.
                instance.name = prefab.name;

                return true;
            }

            return false;
        }

        private bool TryReplaceModel(ModuleView prefab, int count, ref ModuleView[] instances)
        {
            if (instances != null)
            {
                foreach (var instance in instances)
                {
                    if (instance != null)
                        DestroyImmediate(instance.gameObject);
                }
            }

            // Resize allocates when the array is null and copies old entries, so with a null
            // prefab the slots keep destroyed references or stay null.
            System.Array.Resize(ref instances, count);

            if (prefab)
            {
                for (int i = 0; i < count; ++i)
                {
                    instances[i] = Instantiate(prefab, transform);
                    instances[i].transform.SetParent(transform, false);
                    instances[i].name = prefab.name;
                }
            }

            // Reports array length, not whether copies were made: count 3 with no prefab still
            // returns true.
            return (instances != null && instances.Length > 0);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(vehicleBounds.center, vehicleBounds.size);
        }

        private Bounds GenerateBounds()
        {
            // Starting from a zero-size box at the root position means that point is always
            // included; with no renderers, the result is just that point.
            Bounds bounds = new Bounds(transform.position, Vector3.zero);

            var renderers = gameObject.GetComponentsInChildren<Renderer>();

            // Renderer.bounds is in world space, so the box is axis-aligned in world coordinates,
            // which matches the gizmo drawn without a matrix.
            foreach (var renderer in renderers)
                bounds.Encapsulate(renderer.bounds);

            return bounds;
        }
    }
}
