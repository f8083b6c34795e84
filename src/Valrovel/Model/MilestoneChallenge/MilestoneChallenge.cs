/*
 * Describes a milestone challenge: a goal kind chosen from EType, a level, a milestone count, a
 * rank, a turn limit, a status that starts Incomplete, and funds or science rewards stored per
 * era. Four constructors fill the same fields to different depths. Only the first builds the era
 * lists itself, the second adopts the lists passed in, and the other two leave them empty. The two
 * tag properties turn Id and Reward into localisation keys and are kept out of JSON.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace Valrovel.Model.MilestoneChallenge
{
    [Serializable]
    public class MilestoneChallenge
    {
        [JsonProperty]
        public string Id { get; set; }
        [JsonProperty] 
        public EType Type { get; set; }
        [JsonProperty]
        public int Level { get; set; }
        [Obsolete]
        public float RewardMultiplier { get; set; }
        [JsonProperty]
        public int MilestoneCount { get; set; }
        [JsonProperty]
        public int RankToAchieve { get; set; }
        [JsonProperty]
        public int TurnLimit { get; set; }
        
        [HideInInspector]        
        public EStatus Status;
        [HideInInspector]        
        public int MaxLevel = 4;
        [HideInInspector]
        public string MissionID;

        [HideInInspector]
        public RewardType Reward;
        [JsonProperty]
        [HideInInspector]
        public int FundsReward;
        [HideInInspector]
        [JsonProperty]
        public int ScienceReward;
        [HideInInspector]
        [JsonProperty]
        public float ScienceCostReduction;
        /// <summary>
        /// Holds one entry per era, in era order. The first constructor always fills four entries,
        /// the second replaces the list with the caller's, and the other two leave it empty.
        /// </summary>
        public List<int> EraFundsReward = new List<int>();
        public List<int> EraScienceReward = new List<int>();
        public List<float> EraScienceReduction = new List<float>();
        public int nodeDistanceLimit = 6;
        [JsonProperty]
        public Agency rivalAgency;
        public int TurnBuffer = 2;
        public bool ChallengeIsNew = true;

        /// <summary>
        /// Science reward and cost reduction arguments are added alternately, but each goes to its
        /// own list, so both lists still end up in era order: EraScienceReward becomes
        /// [scienceeraone, scienceeratwo, scienceerathree, scienceerafour]. Reward is fixed to
        /// Funds here.
        /// </summary>
        public MilestoneChallenge(string id, EType type, int level, int milestoneCount, int rankToAchieve, int turnLimit, int withinNodes, int fundseraone, int fundseratwo, int fundserathree, int fundserafour, int scienceeraone, float reductioneraone, int scienceeratwo, float reductioneratwo, int scienceerathree, float reductionerathree, int scienceerafour, float reductionerafour)
        {
            Id = id;
            Type = type;
            Level = level;
            MilestoneCount = milestoneCount;
            RankToAchieve = rankToAchieve;
            TurnLimit = turnLimit;
            this.nodeDistanceLimit = withinNodes;
            this.MissionID = "";
            this.Status = EStatus.Incomplete;
            this.Reward = RewardType.Funds;

            EraFundsReward.Add(fundseraone);
            EraFundsReward.Add(fundseratwo);
            EraFundsReward.Add(fundserathree);
            EraFundsReward.Add(fundserafour);
            EraScienceReward.Add(scienceeraone);
            EraScienceReduction.Add(reductioneraone);
            EraScienceReward.Add(scienceeratwo);
            EraScienceReduction.Add(reductioneratwo);
            EraScienceReward.Add(scienceerathree);
            EraScienceReduction.Add(reductionerathree);
            EraScienceReward.Add(scienceerafour);
            EraScienceReduction.Add(reductionerafour);

        }

        /// <summary>
        /// Assigns the given lists directly, so the challenge and the caller share the same list
        /// objects and later changes by either are seen by both; a null argument leaves that field
        /// null. Reward is not set and keeps its default, Funds, the first RewardType member.
        /// </summary>
        public MilestoneChallenge(string id, EType type, int level, int milestoneCount, int rankToAchieve, int turnLimit, int withinNodes, List<int> fundingRewards, List<int> scienceRewards, List<float> scienceReductions)
        {
            Id = id;
            Type = type;
            Level = level;
            MilestoneCount = milestoneCount;
            RankToAchieve = rankToAchieve;
            TurnLimit = turnLimit;
            this.nodeDistanceLimit = withinNodes;
            this.MissionID = "";
            this.Status = EStatus.Incomplete;
            this.EraFundsReward = fundingRewards;
            this.EraScienceReward = scienceRewards;
            this.EraScienceReduction = scienceReductions;
            ChallengeIsNew = true;


        }

        /// <summary>
        /// Leaves the era lists empty, nodeDistanceLimit at its initializer value 6 and Reward at
        /// its default Funds.
        /// </summary>
        public MilestoneChallenge(string id, EType type, int level, int milestoneCount, int rankToAchieve, int turnLimit)
        {
            Id = id;
            Type = type;
            Level = level;
            MilestoneCount = milestoneCount;
            RankToAchieve = rankToAchieve;
            TurnLimit = turnLimit;
            MissionID = "";
            Status = EStatus.Incomplete;
            ChallengeIsNew = true;
        }

        /// <summary>
        /// Newtonsoft.Json uses a public parameterless constructor when one exists, so these
        /// defaults stand only for members the stored data does not supply.
        /// </summary>
        public MilestoneChallenge()
        {
            Id = string.Empty;
            Type = EType.CompleteMilestones;
            Level = 1;
            MilestoneCount = 1;
            RankToAchieve = 0;
            TurnLimit = 120;
            nodeDistanceLimit = 6;
            MissionID = "";
            Status = EStatus.Incomplete;
            Reward = RewardType.Funds;
            ChallengeIsNew = true;
        }

        /// <summary>
        /// Built on each read from Id, so Id "7" gives "Milestone_7". JsonIgnore keeps both tags
        /// out of serialized data.
        /// </summary>
        [JsonIgnore]
        public string ChallengeSummaryLocalisationTag => "Milestone_" + Id;
        /// <summary>
        /// Inserts the enum name of Reward, so VehicleResearch gives
        /// "MilestoneChallenge_Reward_VehicleResearch"; renaming a RewardType member changes its
        /// key.
        /// </summary>
        [JsonIgnore]
        public string ChallengeRewardLocalisationTag => $"MilestoneChallenge_Reward_{Reward}";

        public enum EStatus
        {
            Incomplete,
            Succeeded,
            Failed
        }

        public enum EType
        {
            CompleteMilestones,
            CompleteMilestonesAtRank,
            CompleteMilestoneNamed,
            CompleteMilestoneBeforeAgency,
            CompleteMilestoneNamedAtRank
        }
        public enum RewardType
        {
            Funds,
            VehicleResearch,
            BaseResearch,
            MissionResearch
        }
    }
}
