using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixrevio.Multiplatform
{
    /// <summary>
    /// The platform side of achievements. The platform is Steam, which only takes awards once it
    /// is initialised; every award is also kept in a file of the game's data folder
    /// (stats/achievements.txt, one name a line), which is what is read back here.
    /// </summary>
    public class AchievementManager : MonoBehaviour
    {
        private const string path = "stats/achievements.txt";

        private static HashSet<EAchievement> awarded;

        public void Initialise()
        {
            Load();

            if (!SteamManager.Initialized)
            {
                Debug.Log("[AchievementManager] platform not initialised; achievements are kept locally");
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
            if (achievement == EAchievement.None)
            {
                return;
            }

            Load();
            if (awarded.Add(achievement))
            {
                Save();
            }
        }

        public static void ResetAchievements()
        {
            awarded = new HashSet<EAchievement>();
            SaveLoad.instance.Delete(path, outcome => { });
        }

        private static void Load()
        {
            if (awarded != null)
            {
                return;
            }

            awarded = new HashSet<EAchievement>();
            SaveLoad.instance.LoadString(path, (outcome, text) =>
            {
                if (outcome != SaveLoad.Outcome.Success || text == null)
                {
                    return;
                }

                foreach (string line in text.Split('\n'))
                {
                    if (Enum.TryParse(line.Trim(), out EAchievement achievement) && achievement != EAchievement.None)
                    {
                        awarded.Add(achievement);
                    }
                }
            });
        }

        private static void Save()
        {
            string text = string.Join("\n", awarded.OrderBy(a => a).Select(a => a.ToString()));
            SaveLoad.instance.SaveString(path, text, outcome =>
            {
                if (outcome != SaveLoad.Outcome.Success)
                {
                    Debug.LogWarning("[AchievementManager] could not save the awarded achievements");
                }
            });
        }
    }
}
