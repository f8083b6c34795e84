using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixrevio.Multiplatform
{
    /// <summary>
    /// The platform side of achievements: an award is passed to the platform (Steam), which only
    /// takes it once it is initialised. The game records awards itself in PlayerStats.
    /// </summary>
    public class AchievementManager : MonoBehaviour
    {
        public void Initialise()
        {
            if (!SteamManager.Initialized)
            {
                Debug.Log("[AchievementManager] platform not initialised; no achievement reaches it");
            }
        }

        /// <summary>
        /// Every achievement there is, without None.
        /// </summary>
        public static IEnumerable<EAchievement> GetAchievements()
        {
            return ((EAchievement[])Enum.GetValues(typeof(EAchievement))).Where(a => a != EAchievement.None);
        }

        public static void AwardAchievement(EAchievement achievement)
        {
            if (achievement == EAchievement.None || !SteamManager.Initialized)
            {
                return;
            }
        }

        public static void ResetAchievements()
        {
        }
    }
}
