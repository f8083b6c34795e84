namespace Valrovel.View.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Used for helping implement resolution selection for players.
    /// </summary>
    public static class ResolutionUtility
    {
        /// <summary>
        /// Cached resolutions for the display.
        /// </summary>
        private static readonly List<Resolution> supportedResolutionsCache = new List<Resolution>();

        /// <summary>
        /// Returns a list of valid resolutions for the display.
        /// </summary>
        /// <returns>A unique list of screen resolutions.</returns>
        public static List<UserSettings.Display.ScreenResolution> GetSupportedResolutions()
        {
            // Entries that differ only in refresh rate collapse to one width and height after
            // Distinct. The list is sorted by pixel count, largest first, so 1920x1080 (2,073,600)
            // comes before 1600x900 (1,440,000).
            return INTERNAL_GetSupportedResolutions().Select(r => new UserSettings.Display.ScreenResolution(r.width, r.height)).Distinct().OrderByDescending(r => r.width * r.height).ToList();
        }

        /// <summary>
        /// Returns a list of Resolutions.
        /// </summary>
        private static List<Resolution> INTERNAL_GetSupportedResolutions()
        {
            // Fills the cache once before it is read below.
            CacheResolutions();

            List<Resolution> resolutions = new List<Resolution>();

            foreach (var r in supportedResolutionsCache)
            {
                resolutions.Add(r);
            }

            // Fallback for the display not supporting the current refresh rate.
            if (resolutions.Count == 0)
            {
                // Falls back to the live Screen.resolutions source.
                resolutions.AddRange(Screen.resolutions);
            }

            return resolutions;
        }

        /// <summary>
        /// Store the current platform display resolutions to the cache in case the platform changes them when calling the Screen.resolutions getter.
        /// https://support.unity3d.com/hc/en-us/articles/206360945-Screen-resolutions-changes-after-fullscreen-mode-is-triggered-in-Mac-OS-X
        /// </summary>
        public static void CacheResolutions()
        {
            // Filled only while empty, so the first snapshot stays in place even if
            // Screen.resolutions later reports something else.
            if (supportedResolutionsCache.Count == 0)
            {
                supportedResolutionsCache.AddRange(Screen.resolutions);
            }
        }
    }
}
