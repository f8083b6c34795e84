/*
 * Combines the rewards of several mission phases, both cached snapshots and live
 * ModifiedMissionRewards, into totals recomputed on each read. Each total sums both lists, and
 * science is weighted by its turns.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrovel.Model.Modifiers
{
    public class UnifiedMissionRewards
    {
        readonly List<CachedPhaseRewards> cachedRewards = new List<CachedPhaseRewards>();
        readonly List<ModifiedMissionRewards> missionRewards = new List<ModifiedMissionRewards>();

        public int Funds { get => cachedRewards.Sum((reward) => reward.funds) + missionRewards.Sum((reward) => reward.Funds); }

        /// <summary>
        /// Science is counted per turn, so each entry adds its science times its turns: 10 science
        /// over 3 turns plus 5 over 2 gives 40.
        /// </summary>
        public int Science { get => cachedRewards.Sum((reward) => reward.science * reward.scienceTurns) + missionRewards.Sum((reward) => reward.Science * reward.ScienceTurns); }

        public int ScienceTurns { get => cachedRewards.Sum((reward) => reward.scienceTurns) + missionRewards.Sum((reward) => reward.ScienceTurns); }

        public int Support { get => cachedRewards.Sum((reward) => reward.support) + missionRewards.Sum((reward) => reward.Support); }

        public int Diplomacy { get => cachedRewards.Sum((reward) => reward.diplomacy) + missionRewards.Sum((reward) => reward.Diplomacy); }

        /// <summary>
        /// These modifier lists come only from the most recently added ModifiedMissionRewards. When
        /// none has been added, a new empty list is returned, so adding to it changes nothing.
        /// </summary>
        public List<ValueModifier> FundsModifiers
        {
            get => missionRewards.Count != 0 ? missionRewards[missionRewards.Count - 1].FundsModifiers : new List<ValueModifier>();
        }
        public List<ValueModifier> ScienceModifiers
        {
            get => missionRewards.Count != 0 ? missionRewards[missionRewards.Count - 1].ScienceModifiers : new List<ValueModifier>();
        }
        public List<ValueModifier> SupportModifiers
        {
            get => missionRewards.Count != 0 ? missionRewards[missionRewards.Count - 1].SupportModifiers : new List<ValueModifier>();
        }
        public List<ValueModifier> DiplomacyModifiers
        {
            get => missionRewards.Count != 0 ? missionRewards[missionRewards.Count - 1].DiplomacyModifiers : new List<ValueModifier>();
        }

        public void Add(CachedPhaseRewards rewards)
        {
            cachedRewards.Add(rewards);
        }

        public void Add(ModifiedMissionRewards rewards)
        {
            missionRewards.Add(rewards);
        }
    }
}
