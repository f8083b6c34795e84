/*
 * Stores per-payload camera framing values (bounds and distance scales, selection and resolution
 * angles, an auto-rotate axis and bounds) that are edited in the inspector. Context-menu commands
 * capture the bounds from renderers, and a gizmo draws them while the object is selected.
 */
using System;
using UnityEngine;

namespace Valrovel.View
{
    public class PayloadCameraSettings : MonoBehaviour
    {
        [Serializable]
        public class PayloadCameraSettingsData
        {
            public float selectionBoundsScaling = 1.5f;
            public float selectionDistanceScaling = 2f;
            public float resolutionBoundsScaling = 1f;
            public Vector3 selectionEulerAngle = new Vector3(60f, 0f, 70f);
            public Vector3 resolutionEulerAngle = new Vector3(45f, 0f, 60f);
            public Vector3 autoRotateAxis = new Vector3(0f, 1f, 0f);

            public Bounds payloadBounds;

            /// <summary>
            /// Puts back the same values as the field initialisers and an empty Bounds.
            /// </summary>
            public void RestoreDefaults()
            {
                selectionBoundsScaling = 1.5f;
                selectionDistanceScaling = 2f;
                resolutionBoundsScaling = 1f;
                selectionEulerAngle = new Vector3(60f, 0f, 70f);
                resolutionEulerAngle = new Vector3(45f, 0f, 60f);
                autoRotateAxis = new Vector3(0f, 1f, 0f);
                payloadBounds = new Bounds();
            }
        }

        public PayloadCameraSettingsData payloadCameraSettings;

        [ContextMenu("Set Bounds to Skinned Mesh Renderer Bounds")]
        public void SetBoundsToSkinnedMeshBounds()
        {
            // When this object has no SkinnedMeshRenderer, the stored bounds stay unchanged.
            var skin = GetComponent<SkinnedMeshRenderer>();
            if (skin == null)
            {
                return;
            }

            payloadCameraSettings.payloadBounds = skin.bounds;
        }

        [ContextMenu("Set Bounds to encapsulate all renderers")]
        public void SetBoundsToEncapsulateAllRenderers()
        {
            // Starts from a zero-size box at the transform's position, so the world-space result
            // always contains that point, even when every renderer lies elsewhere or there are
            // none.
            Bounds bounds = new Bounds(transform.position, Vector3.zero);
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                bounds.Encapsulate(renderer.bounds);
            }

            payloadCameraSettings.payloadBounds = bounds;
        }

        // Implemented so we can see where the camera bounds are exactly.
        private void OnDrawGizmosSelected()
        {
            // Draws the stored bounds as a green wire box only while the object is selected in the
            // editor.
            Gizmos.color = Color.green;
            Bounds bounds = payloadCameraSettings.payloadBounds;
            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }
}
