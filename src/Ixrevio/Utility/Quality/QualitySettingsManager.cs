/*
 * Holds the quality presets as a singleton asset and resolves a level number to a Settings object.
 * A level of -1 returns the shared custom preset, which SetCustomSettings fills from user graphics
 * options. Any other level is clamped to the preset array. Each GetSettings call records the
 * resolved level in QualityManager.CurrentQualityLevel. CheckSystemInfo compares the machine's
 * RAM, core count, shader level and video memory against the thresholds here to pick a starting
 * level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Valrovel.View;

namespace Ixrevio.Utility.Quality
{
    [CreateAssetMenu(fileName = "Quality Settings", menuName = "Singletons/Quality Settings", order = 1)]
    public class QualitySettingsManager : ScriptableObjectSingleton<QualitySettingsManager>
    {
        /// <summary>
        /// RAM thresholds are compared with SystemInfo.systemMemorySize, which Unity reports in
        /// megabytes.
        /// </summary>
        [SerializeField]
        private int LowRamTarget = 5000;
        [SerializeField]
        private int HighRamTarget = 8000;
        [SerializeField]
        private int MinimumProcessorCount = 2;
        /// <summary>
        /// Compared with SystemInfo.graphicsShaderLevel, where 45 stands for shader model 4.5.
        /// </summary>
        [SerializeField]
        private int TargetShaderLevel = 45;
        [SerializeField]
        private int LowVRamTarget = 800;
        [SerializeField]
        private int HighVRamTarget = 4000;

        [Space(), SerializeField]
        private Settings[] qualitySettings;

        [Space(), SerializeField]
        private Settings switchQualitySettings;
        [SerializeField]
        private Settings xboxOneQualitySettings;
        [SerializeField]
        private Settings ps4QualitySettings;
        
        public int Length => qualitySettings.Length;

        /// <summary>
        /// A new array is built on every access.
        /// </summary>
        public string[] Names => qualitySettings.Select(s => s.quality).ToArray();

        /// <summary>
        /// One instance is shared for the whole asset. Callers that got it from GetSettings(-1) see
        /// later SetCustomSettings changes.
        /// </summary>
        private readonly Settings customSettings = new Settings();

        /// <summary>
        /// For example, with four presets, level 9 resolves to index 3 and -5 resolves to 0, and
        /// either writes the resolved index to CurrentQualityLevel.
        /// </summary>
        public Settings GetSettings(int level)
        {
            if (level == -1)
            {
                QualityManager.CurrentQualityLevel = level;
                return customSettings;
            }
            else 
            {
                level = Mathf.Clamp(level, 0, qualitySettings.Length - 1);
            }

            QualityManager.CurrentQualityLevel = level;
            return qualitySettings[level];
        }

        public Settings GetDefaultSettings()
        {
            
            return GetSettings(CheckSystemInfo());
        }

        /// <summary>
        /// Vignette is not copied, so the custom preset keeps its initial false.
        /// </summary>
        public void SetCustomSettings(UserSettings.Graphics custom)
        {
            customSettings.msaaLevel            = custom.msaa;
            customSettings.antialiasing         = custom.antiAliasing;
            customSettings.shadowResolution     = custom.shadowResolution;
            customSettings.ambientOcclusion     = custom.ambientOcclusion;
            customSettings.bloom                = custom.bloom;
            customSettings.optimisedParticles = custom.optimisedParticles;
        }

        public int CheckSystemInfo()
        {
            // Any one weak metric chooses the lowest preset. For example, 4096 MB RAM returns 0
            // however strong the GPU is.
            if(SystemInfo.systemMemorySize <= LowRamTarget ||
              SystemInfo.processorCount <= MinimumProcessorCount ||
              SystemInfo.graphicsShaderLevel < TargetShaderLevel ||
              SystemInfo.graphicsMemorySize <= LowVRamTarget)
            {
                Debug.Log($"ram = {SystemInfo.systemMemorySize}, processor count = {SystemInfo.processorCount}, shader level = {SystemInfo.graphicsShaderLevel}, v-ram = {SystemInfo.graphicsMemorySize}");
                return 0; //max 0 is low
            }
            else if(SystemInfo.systemMemorySize < HighRamTarget ||
                    SystemInfo.graphicsMemorySize < HighVRamTarget)
            {
                Debug.Log($"ram = {SystemInfo.systemMemorySize}, processor count = {SystemInfo.processorCount}, shader level = {SystemInfo.graphicsShaderLevel}, v-ram = {SystemInfo.graphicsMemorySize}");
                // Detection never returns 1. GetSettings clamps 2 or 3 when there are fewer
                // presets.
                return 2;
            }
            Debug.Log($"ram = {SystemInfo.systemMemorySize}, processor count = {SystemInfo.processorCount}, shader level = {SystemInfo.graphicsShaderLevel}, v-ram = {SystemInfo.graphicsMemorySize}");
            return 3;
        }

        /// <summary>
        /// Serializable so presets can be edited in the Inspector as array entries.
        /// </summary>
        [System.Serializable]
        public class Settings
        {
            [Tooltip("The name of the quality setting, used for localisation")]
            public string quality;

            [Tooltip("The level of MSAA Sampling")]
            public UserSettings.Msaa msaaLevel;

            [Tooltip("The anti-aliasing settings for Post Process Layers to use")]
            public PostProcessLayer.Antialiasing antialiasing;

            [Tooltip("The resolution of the shadows")]
            public ShadowResolution shadowResolution;

            [Tooltip("Enables or disables AO via PP2")]
            public bool ambientOcclusion;

            [Tooltip("Enables or disables Bloom via PP2")]
            public bool bloom;

            [Tooltip("Enables or disables Vignette via PP2")]
            public bool vignette;

            [Tooltip("Enables or disables Optimised particle systems for launch")]
            public bool optimisedParticles;
        }
    }
}
