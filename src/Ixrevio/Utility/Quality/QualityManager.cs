/*
 * Applies a quality preset globally and passes it on to scene components. SetQualityLevel clamps
 * the level, gets the preset from the QualitySettingsManager singleton, pushes MSAA and shadow
 * resolution into Unity's QualitySettings, then raises OnQualityUpdated. Subscribers apply their
 * part of the preset through the Update overloads. CurrentQualityLevel is shared state, written by
 * QualitySettingsManager.GetSettings, and -1 marks the custom preset.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Valrovel.View;

namespace Ixrevio.Utility.Quality
{
    public static class QualityManager
    {
        public delegate void QualityUpdated(QualitySettingsManager.Settings settings);

        public static event QualityUpdated OnQualityUpdated;

        /// <summary>
        /// -1 means the custom preset; other values are preset indexes. GetSettings keeps this
        /// field up to date.
        /// </summary>
        public static int CurrentQualityLevel;

        public static void SetQualityLevel(int level)
        {
            // Negative levels skip this clamp. For example, with four presets, 7 becomes 3, while
            // -1 is passed on to select the custom preset.
            if (level > -1)
            {
                int maxLevel = ScriptableObjectSingleton<QualitySettingsManager>.instance.Length -1;
                level = Mathf.Clamp(level, 0, maxLevel);
            }

            // GetSettings also updates CurrentQualityLevel, so subscribers that read it during the
            // event see the new level.
            QualitySettingsManager.Settings settings = ScriptableObjectSingleton<QualitySettingsManager>.instance.GetSettings(level);

            QualitySettings.antiAliasing        = GetMSAALevel(settings.msaaLevel);
            QualitySettings.shadowResolution    = settings.shadowResolution;

            // The event is null when no component has subscribed.
            if (OnQualityUpdated != null)
                OnQualityUpdated(settings);
        }

        /// <summary>
        /// Turns the MSAA enum into the sample count Unity expects in QualitySettings.antiAliasing:
        /// 0, 2, 4 or 8.
        /// </summary>
        public static int GetMSAALevel(UserSettings.Msaa level)
        {
            switch (level)
            {
                case UserSettings.Msaa.None:
                    return 0;
                    
                case UserSettings.Msaa.X2:
                    return 2;
                    
                case UserSettings.Msaa.X4:
                    return 4;
                    
                case UserSettings.Msaa.X8:
                    return 8;
                    
                default:
                    // Any other enum value throws instead of falling back to a default.
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }

        public static void Update(PostProcessLayer layer, QualitySettingsManager.Settings settings)
        {
            layer.antialiasingMode  = settings.antialiasing;
        }

        /// <summary>
        /// Switches three effects by the preset's flags. An effect missing from the profile is left
        /// alone.
        /// </summary>
        public static void Update(PostProcessVolume volume, QualitySettingsManager.Settings settings)
        {
            volume.SetActivePostEffect<AmbientOcclusion>(settings.ambientOcclusion);
            volume.SetActivePostEffect<Bloom>(settings.bloom);
            volume.SetActivePostEffect<Vignette>(settings.vignette);
        }

        private static void SetActivePostEffect<T>(this PostProcessVolume volume, bool isEnabled) where  T : PostProcessEffectSettings
        {
            // TryGetSettings finds the effect only if the volume's profile contains it.
            if (volume.profile.TryGetSettings(out T effect))
            {
                effect.enabled.value = isEnabled;
            }
        }

        public static string GetQualityName(int level)
        {
            // Any value other than -1 is used unclamped as an index into Names, so it must be a
            // valid preset index.
            return level != -1 
                ? ScriptableObjectSingleton<QualitySettingsManager>.instance.Names[level] 
                : "Custom";
        }
    }
}
