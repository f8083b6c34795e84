using static Valrovel.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Records reward states by id, so the change between two recorded states can be read.
    /// </summary>
    public class MissionRewardChangeTracker
    {
        /// <summary>
        /// Each id can be recorded only once; states are never replaced or removed.
        /// </summary>
        private readonly Dictionary<string, RewardState> trackedRewards = new Dictionary<string, RewardState>();

        /// <summary>
        /// Return Reward State
        /// </summary>
        /// <param name="key">Tracker key</param>
        public RewardState this[string key]
        {
            get
            {
                // An unknown key gives the default state, not an exception.
                return this.trackedRewards.ContainsKey(key) ? this.trackedRewards[key] : default(RewardState);
            }
        }

        /// <summary>
        /// Set value for Reward State
        /// </summary>
        /// <param name="id">Tracker id.</param>
        /// <param name="funds">Funds amount.</param>
        /// <param name="support">Support amount.</param>
        /// <param name="science">Science amount.</param>
        /// <param name="diplomacy">Diplomacy amount.</param>
        /// <param name="upgradeDiplomacy">Upgrade diplomacy.</param>
        public void Track(string id, int funds, int support, int science, int diplomacy, int upgradeDiplomacy)
        {
            // A duplicate id is logged and ignored, so the first recorded state is kept.
            if (this.trackedRewards.ContainsKey(id))
            {
                Debug.LogError("We already have this reward being tracked.");
                return;
            }

            this.trackedRewards.Add(id, new RewardState(funds, support, science, diplomacy, upgradeDiplomacy));
        }

        /// <summary>
        /// Get change delta
        /// </summary>
        /// <param name="fromId">From tracker ID.</param>
        /// <param name="toId">To tracker ID.</param>
        /// <returns>The difference between the two states, or the default state if either is missing.</returns>
        public RewardState GetChangeDelta(string fromId, string toId)
        {
            // If either id was never recorded, the result is the default state rather than a
            // partial difference.
            if (!this.trackedRewards.ContainsKey(fromId) || !this.trackedRewards.ContainsKey(toId))
            {
                return default(RewardState);
            }

            var fromState = this.trackedRewards[fromId];
            var toState = this.trackedRewards[toId];

            // The result is the later state minus the earlier one, e.g. funds 100 then 150 gives
            // +50.
            return toState - fromState;
        }
    }
}
