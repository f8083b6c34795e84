/*
 * Builds a static catalogue that describes, for each event condition type, the labels of its
 * integer and string parameters and optional enum-name dropdowns for integer slots. The static
 * constructor registers the entries through AddEntry. AddEntry splits comma-separated label
 * strings and records each entry both in the ordered entries list and in the mapping dictionary
 * keyed by type. GetEntry reads that dictionary and falls back to an empty description. ForceLast
 * flags three random-pick filters. The tables are filled in the static constructor, so they are
 * complete before any member of the class is first used.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.AstronautTraits;
using Data = Valrovel.Data;

namespace Valrovel
{
    public static class ConditionTypes
    {
        /// <summary>
        /// Describes one condition type's parameters: intNames[i] labels the i-th integer argument,
        /// strNames[i] labels the i-th string argument, and intDropdowns can supply selectable
        /// names for an integer slot at the same index.
        /// </summary>
        public class Entry
        {
            public Data.Event.Condition.Type type;
            public string[] intNames;
            public string[] strNames;

            /// <summary>
            /// Stores the names of TEnum, from Enum.GetNames, as the dropdown for integer slot
            /// index, replacing any earlier dropdown for that slot, and returns the entry so calls
            /// can chain. For example, Filter_Mission_StateOrState chains index 0 and index 1, so
            /// both of its integer labels get Mission.EState names. The index is not checked
            /// against intNames.
            /// </summary>
            public Entry SetEnum<TEnum>(int index)
            {
                intDropdowns[index] = Enum.GetNames(typeof(TEnum));
                return this;
            }

            /// <summary>
            /// Keyed by integer slot index; a slot without a key has no dropdown.
            /// </summary>
            public Dictionary<int, string[]> intDropdowns = new Dictionary<int, string[]>();
        }

        /// <summary>
        /// Entries in registration order, one per AddEntry call.
        /// </summary>
        public static List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Lookup by type used by GetEntry. If a type is registered twice, the later AddEntry wins
        /// here while entries keeps both.
        /// </summary>
        public static Dictionary<Data.Event.Condition.Type, Entry> mapping = new Dictionary<Data.Event.Condition.Type, Entry>();

        static ConditionTypes()
        {
            // Empties both collections before registering, so the tables hold only the entries
            // added below.
            entries.Clear();
            mapping.Clear();

            // Label strings are comma-separated, and an empty string means no parameters of that
            // kind, so this entry has one integer labelled rank and no strings.
            AddEntry(Data.Event.Condition.Type.ScoreRank_Is, "rank", "");
            AddEntry(Data.Event.Condition.Type.ScoreRank_Better, "rank", "");
            AddEntry(Data.Event.Condition.Type.ScoreRank_Worse, "rank", "");
            AddEntry(Data.Event.Condition.Type.CurrentEra_Is, "era", "");
            AddEntry(Data.Event.Condition.Type.CurrentEra_After, "era", "");
            AddEntry(Data.Event.Condition.Type.CurrentEra_Before, "era", "");

            AddEntry(Data.Event.Condition.Type.Research_Active, "", "research");
            AddEntry(Data.Event.Condition.Type.Research_Complete, "", "research");
            AddEntry(Data.Event.Condition.Type.Research_Incomplete, "", "research");
            AddEntry(Data.Event.Condition.Type.Milestone_Active, "", "milestone");
            AddEntry(Data.Event.Condition.Type.Milestone_Complete, "", "milestone");
            AddEntry(Data.Event.Condition.Type.Milestone_Incomplete, "", "milestone");

            AddEntry(Data.Event.Condition.Type.Funds_Above, "funds", "");
            AddEntry(Data.Event.Condition.Type.Funds_Below, "funds", "");
            AddEntry(Data.Event.Condition.Type.FundsIncome_Above, "income", "");
            AddEntry(Data.Event.Condition.Type.FundsIncome_Below, "income", "");
            AddEntry(Data.Event.Condition.Type.Support_Above, "support", "");
            AddEntry(Data.Event.Condition.Type.Support_Below, "support", "");
            AddEntry(Data.Event.Condition.Type.ScienceIncome_Above, "income", "");
            AddEntry(Data.Event.Condition.Type.ScienceIncome_Below, "income", "");

            AddEntry(Data.Event.Condition.Type.DiplomaticRating_Is, "status points", "");
            AddEntry(Data.Event.Condition.Type.DiplomaticRating_Better, "status points", "");
            AddEntry(Data.Event.Condition.Type.DiplomaticRating_Worse, "status points", "");

            AddEntry(Data.Event.Condition.Type.Turn_After, "turn", "");
            AddEntry(Data.Event.Condition.Type.Turn_Before, "turn", "");
            // The comma splits this into two integer labels, so Turn_Between takes two integer
            // arguments.
            AddEntry(Data.Event.Condition.Type.Turn_Between, "min turn (inclusive),max turn (inclusive)", "");

            AddEntry(Data.Event.Condition.Type.MemorySwitch_Global_IsOn, "", "switch");
            AddEntry(Data.Event.Condition.Type.MemorySwitch_Global_IsOff, "", "switch");
            // An entry may take both kinds: here one integer labelled value and one string
            // labelled name.
            AddEntry(Data.Event.Condition.Type.MemoryValue_Global_Equal, "value", "name");
            AddEntry(Data.Event.Condition.Type.MemoryValue_Global_Above, "limit", "name");
            AddEntry(Data.Event.Condition.Type.MemoryValue_Global_Below, "limit", "name");

            AddEntry(Data.Event.Condition.Type.MemorySwitch_Agency_IsOn, "", "switch");
            AddEntry(Data.Event.Condition.Type.MemorySwitch_Agency_IsOff, "", "switch");
            AddEntry(Data.Event.Condition.Type.MemoryValue_Agency_Equal, "value", "name");
            AddEntry(Data.Event.Condition.Type.MemoryValue_Agency_Above, "limit", "name");
            AddEntry(Data.Event.Condition.Type.MemoryValue_Agency_Below, "limit", "name");

            AddEntry(Data.Event.Condition.Type.Filter_Buildings_ID, "", "building id");
            AddEntry(Data.Event.Condition.Type.TargetAgency_Building_NotCompleted, "", "building id");
            AddEntry(Data.Event.Condition.Type.Filter_Buildings_PickXRandom, "count", "");
            // SetEnum(0) attaches the CrewMember.State names to the first integer slot, state, so
            // that slot gets a list of names alongside its integer label.
            AddEntry(Data.Event.Condition.Type.Filter_Crew_State, "state", "")
                .SetEnum<CrewMember.State>(0);
            AddEntry(Data.Event.Condition.Type.Filter_Crew_EmploymentLength, "min,max", "");
            AddEntry(Data.Event.Condition.Type.Filter_Crew_PostEmploymentLength, "min,max", "");
            AddEntry(Data.Event.Condition.Type.Filter_Crew_PickXRandom, "count", "");
            AddEntry(Data.Event.Condition.Type.Filter_Vehicles_DesignAvailable, "", "vehicle id");
            AddEntry(Data.Event.Condition.Type.Legacy_Filter_Vehicles_State_Is, "state", "");
            AddEntry(Data.Event.Condition.Type.Legacy_Filter_Vehicles_State_Isnt, "state", "");
            AddEntry(Data.Event.Condition.Type.Filter_Vehicles_PickXRandom, "count", "");
            AddEntry(Data.Event.Condition.Type.Legacy_Filter_Mission_RequestMissionAvailable, "", "mission id");

            AddEntry(Data.Event.Condition.Type.Filter_Mission_Id, "", "mission id");
            AddEntry(Data.Event.Condition.Type.AI_Milestone_Complete, "", "milestone");
            AddEntry(Data.Event.Condition.Type.AI_Milestone_Incomplete, "", "milestone");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_State, "state", "")
                .SetEnum<Mission.EState>(0);
            AddEntry(Data.Event.Condition.Type.Filter_Mission_StateOrState, "State A,State B", "")
                .SetEnum<Mission.EState>(0).SetEnum<Mission.EState>(1);
            AddEntry(Data.Event.Condition.Type.Filter_Mission_RequestContext, "", "request context");
            AddEntry(Data.Event.Condition.Type.Request_Context_Success, "", "request context");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_CompletedWithinXTurns, "turns", "");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_LaunchResultState, "state", "")
                .SetEnum<Mission.LaunchResult.State>(0);
            AddEntry(Data.Event.Condition.Type.TargetAgency_TypeIs, "type", "")
                .SetEnum<Agency.Type>(0);
            AddEntry(Data.Event.Condition.Type.TargetAgency_TypeIsNot, "type", "")
                .SetEnum<Agency.Type>(0);
            AddEntry(Data.Event.Condition.Type.Filter_Mission_CompletedWithinRange, "min,max", "");
            AddEntry(Data.Event.Condition.Type.Milestone_Rank, "rank", "milestone id");
            // Both strings are empty, so this condition takes no parameters and both label arrays
            // are empty.
            AddEntry(Data.Event.Condition.Type.TargetAgency_UnlockedRaceToMars, "", "");
            AddEntry(Data.Event.Condition.Type.Copy_MissionAstronautsToContext, "", "");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_IsCrewed, "", "");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_PickXRandom, "count", "");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_IsMilestone, "", "");
            AddEntry(Data.Event.Condition.Type.Filter_Crew_IsNotState, "state", "")
                .SetEnum<CrewMember.State>(0);
            AddEntry(Data.Event.Condition.Type.Filter_Crew_Trait, "trait", "")
                .SetEnum<AstronautTrait.TraitId>(0);
            AddEntry(Data.Event.Condition.Type.Copy_EventContextToContext, "", "id");
            AddEntry(Data.Event.Condition.Type.Event_OccurredWithinRange, "min,max", "id");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_IdIsNot, "", "id");
	        AddEntry(Data.Event.Condition.Type.DiplomaticStatus_Is, "status", "")
		        .SetEnum<Data.Diplomacy.Status>(0);
	        AddEntry(Data.Event.Condition.Type.DiplomaticStatus_IsNot, "status", "")
		        .SetEnum<Data.Diplomacy.Status>(0);
            AddEntry(Data.Event.Condition.Type.Filter_ScienceIncomes_Context, "phase", "context");
            AddEntry(Data.Event.Condition.Type.Filter_ScienceIncomes_TurnsRemainingGreaterThan, "turns", "");
            AddEntry(Data.Event.Condition.Type.Filter_ScienceIncomes_TurnsRemainingLessThan, "turns", "");
            AddEntry(Data.Event.Condition.Type.Filter_ScienceIncomes_ValueGreaterThan, "value", "");
            AddEntry(Data.Event.Condition.Type.Filter_ScienceIncomes_ValueLessThan, "value", "");
            AddEntry(Data.Event.Condition.Type.Filter_ScienceIncomes_PickXRandom, "count", "");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_IsNotMilestone, "", "");
            AddEntry(Data.Event.Condition.Type.Filter_Mission_MilestoneRank, "rank", "");
            AddEntry(Data.Event.Condition.Type.Copy_EventTargetAgency2, "", "id");
        }

        /// <summary>
        /// Splits each label string on commas with RemoveEmptyEntries, so "" yields an empty array
        /// and "min,max" yields two names. Spaces are kept, so "State A,State B" gives "State A"
        /// and "State B". Adds the entry to both collections and returns it so SetEnum can be
        /// chained.
        /// </summary>
        static Entry AddEntry(Data.Event.Condition.Type type, string ints, string strings)
        {
            var entry = new Entry
            {
                type = type,
                intNames = ints.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                strNames = strings.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
            };

            entries.Add(entry);
            mapping[type] = entry;

            return entry;
        }

        /// <summary>
        /// Returns true only for the building, crew and vehicle PickXRandom filters; every other
        /// type returns false.
        /// </summary>
        public static bool ForceLast(Data.Event.Condition.Type type)
        {
            switch (type)
            {
                case Data.Event.Condition.Type.Filter_Buildings_PickXRandom:
                case Data.Event.Condition.Type.Filter_Crew_PickXRandom:
                case Data.Event.Condition.Type.Filter_Vehicles_PickXRandom:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks the type up in mapping. For an unregistered type it builds a fresh entry with
        /// empty label arrays and no dropdowns. That entry is not stored, so each such call returns
        /// a new object, and callers never receive null.
        /// </summary>
        public static Entry GetEntry(Data.Event.Condition.Type type)
        {
            if (!mapping.TryGetValue(type, out var entry))
            {
                entry = new Entry
                {
                    type = type,
                    intNames = new string[0],
                    strNames = new string[0],
                };
            }
            return entry;
        }
    }
}
