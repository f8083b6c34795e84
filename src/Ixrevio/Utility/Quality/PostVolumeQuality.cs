/*
 * Turns the ambient occlusion, bloom and vignette effects in this object's PostProcessVolume
 * profile on or off to match the active quality preset. It applies them on enable and on each
 * OnQualityUpdated event.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Ixrevio.Utility.Quality
{
    [RequireComponent(typeof(PostProcessVolume))]
    public class PostVolumeQuality : MonoBehaviour
    {
        private PostProcessVolume volume;

        private void UpdateSettings(QualitySettingsManager.Settings settings)
        {
            QualityManager.Update(volume, settings);
        }

        private void Awake()
        {
            // Cached in Awake because OnEnable, which runs after it, applies the settings at once.
            volume = GetComponent<PostProcessVolume>();
        }

        private void OnEnable()
        {
            // Applying the preset on enable also covers volumes that are enabled after a quality
            // change.
            UpdateSettings(ScriptableObjectSingleton<QualitySettingsManager>.instance.GetSettings(QualityManager.CurrentQualityLevel));
            QualityManager.OnQualityUpdated += UpdateSettings;
        }

        private void OnDisable()
        {
            QualityManager.OnQualityUpdated -= UpdateSettings;
        }
    }
}
