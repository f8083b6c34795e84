/*
 * Switches between a low- and a high-quality particle object based on the optimisedParticles flag
 * of the active quality preset, and re-applies it whenever QualityManager raises OnQualityUpdated.
 */
using UnityEngine;

namespace Ixrevio.Utility.Quality
{
    public class ParticleQualitySelector : MonoBehaviour
    {
        public GameObject lowQuality;
        public GameObject highQuality;

        private void UpdateSettings(QualitySettingsManager.Settings settings)
        {
            // Exactly one of the two objects ends up active.
            lowQuality.SetActive(settings.optimisedParticles);
            highQuality.SetActive(!settings.optimisedParticles);
        }

        private void OnEnable()
        {
            // The current preset is applied at once, so the object is right before any later
            // quality change.
            UpdateSettings(ScriptableObjectSingleton<QualitySettingsManager>.instance.GetSettings(QualityManager.CurrentQualityLevel));
            QualityManager.OnQualityUpdated += UpdateSettings;
        }

        private void OnDisable()
        {
            // The event is static, so without this a disabled or destroyed object would keep
            // receiving quality updates.
            QualityManager.OnQualityUpdated -= UpdateSettings;
        }
        
    }
}
