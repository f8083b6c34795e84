/*
 * Keeps the anti-aliasing mode of this object's PostProcessLayer in line with the active quality
 * preset. It applies the preset on enable and again on each OnQualityUpdated event through
 * QualityManager.Update.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Ixrevio.Utility.Quality
{
    /// <summary>
    /// The required component means the GetComponent call in Awake finds a layer.
    /// </summary>
    [RequireComponent(typeof(PostProcessLayer))]
    public class PostLayerQuality : MonoBehaviour
    {
        private PostProcessLayer layer;

        private void UpdateSettings(QualitySettingsManager.Settings settings)
        {
            QualityManager.Update(layer, settings);
        }

        private void Awake()
        {
            // Unity runs Awake before OnEnable, so the layer is cached before the first
            // UpdateSettings call uses it.
            layer = GetComponent<PostProcessLayer>();
        }

        private void OnEnable()
        {
            UpdateSettings(ScriptableObjectSingleton<QualitySettingsManager>.instance.GetSettings(QualityManager.CurrentQualityLevel));
            QualityManager.OnQualityUpdated += UpdateSettings;           
        }

        private void OnDisable()
        {
            // Unsubscribing stops the static event from calling into a disabled component.
            QualityManager.OnQualityUpdated -= UpdateSettings;
        }
    }
}
