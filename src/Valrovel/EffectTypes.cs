/*
 * Builds a static catalogue describing, for each event effect Type, the labels of its integer and
 * string parameters and, for some integer slots, an enum-based choice list. The static constructor
 * registers every entry once through AddEntry, which fills both the ordered entries list and the
 * type-keyed mapping. GetEntry reads the mapping and falls back to a parameter-less entry for
 * unregistered types. Entries are mutable objects shared through both collections, so changes made
 * by a caller are seen by every later lookup.
 */
using System.Collections.Generic;
using Valrovel;
using static Valrovel.Data.Event;
using static Valrovel.Data.Event.Effect;

namespace Valrovel {
    public static class EffectTypes {
        public static List<Entry> entries = new List<Entry> ();
        public static Dictionary<Type, Entry> mapping = new Dictionary<Type, Entry> ();
        static EffectTypes () {
            entries.Clear ();
            mapping.Clear ();

            // Each comma-separated name becomes one parameter label, and its position is the index
            // of the matching int or string value: for example, "funds,duration" gives intNames
            // ["funds","duration"], so int value 0 is funds and int value 1 is duration.
            AddEntry (Type.Add_Funds, "funds", "");
            AddEntry (Type.Add_Support, "support", "");
            AddEntry (Type.Add_FundsIncome_ForXTurns, "funds,duration", "");
            AddEntry (Type.Add_FundsIncome_UntilTurnX, "funds,turn", "");
            AddEntry (Type.Add_ScienceIncome_ForXTurns, "science,duration", "");
            AddEntry (Type.Add_ScienceIncome_UntilTurnX, "science,turn", "");
            AddEntry (Type.CompleteResearch_ByID, "", "research");
            AddEntry (Type.DiplomaticRating_Target_Set, "status points", "");
            AddEntry (Type.DiplomaticRating_Target_Improve, "status points", "");
            AddEntry (Type.DiplomaticRating_Target_Worsen, "status points", "");
            AddEntry (Type.DiplomaticRating_All_Set, "status points", "");
            AddEntry (Type.DiplomaticRating_All_Improve, "status points", "");
            AddEntry (Type.DiplomaticRating_All_Worsen, "status points", "");
            AddEntry (Type.Filtered_Crew_Fire, "", "");
            AddEntry (Type.Filtered_Crew_Hire, "count", "");
            // SetEnum(0) makes int slot 0 ("type") a dropdown listing the CrewMember.Type names,
            // while "count" at slot 1 stays a plain number.
            AddEntry (Type.CrewPool_AddXRandom, "type,count", "").SetEnum<CrewMember.Type> (0);
            AddEntry (Type.CrewPool_RemoveXRandom, "type,count", "").SetEnum<CrewMember.Type> (0);
            AddEntry (Type.CrewPool_LimitToRange, "type,min,max", "").SetEnum<CrewMember.Type> (0);
            AddEntry (Type.Legacy_CrewPool_Unused1, "count", "");
            AddEntry (Type.Legacy_ContractorPool_AddRandom, "count", "");
            AddEntry (Type.Legacy_ContractorPool_RemoveRandom, "count", "");
            AddEntry (Type.MemorySwitch_Global_SetOn, "", "switch");
            AddEntry (Type.MemorySwitch_Global_SetOff, "", "switch");
            AddEntry (Type.MemorySwitch_Global_Toggle, "", "switch");
            AddEntry (Type.MemorySwitch_Agency_SetOn, "", "switch");
            AddEntry (Type.MemorySwitch_Agency_SetOff, "", "switch");
            AddEntry (Type.MemorySwitch_Agency_Toggle, "", "switch");
            AddEntry (Type.MemoryValue_Global_Set, "", "name");
            AddEntry (Type.MemoryValue_Global_Add, "", "name");
            AddEntry (Type.MemoryValue_Agency_Set, "", "name");
            AddEntry (Type.MemoryValue_Agency_Add, "", "name");
            AddEntry (Type.Filtered_Buildings_AdvanceConstructionXTurns, "turns", "");
            // Slot 0 ("group") chooses a Context.Group by name, and slot 1 holds the amount.
            AddEntry (Type.Filtered_Any_AddFundsPerMatch, "group,funds", "").SetEnum<Context.Group> (0);
            AddEntry (Type.Filtered_Any_AddSupportPerMatch, "group,support", "").SetEnum<Context.Group> (0);
            AddEntry (Type.AI_TryCreateBuilding_LEGACY, "", "building id");
            AddEntry (Type.AI_TryBuildVehicle_LEGACY, "", "vehicle id");
            AddEntry (Type.AI_RequestMission_TrySchedule_LEGACY, "", "mission id");
            AddEntry (Type.Add_Science, "science", "");
            AddEntry (Type.Add_MarsExperience, "experience", "");
            AddEntry (Type.Add_MarsExpertise, "expertise", "");
            AddEntry (Type.Filtered_Missions_AddPayloadReliabilityMutator, "strength", "");
            AddEntry (Type.Filtered_Missions_AddVehicleReliabilityMutator, "strength", "");
            // The six comma-separated labels give this effect six string parameters, one per
            // switch name.
            AddEntry (Type.MemorySwitch_Global_SetOnRandom, "", "Switch 1,Switch 2,Switch 3,Switch 4,Switch 5,Switch 6");
            AddEntry (Type.CrewPool_Regenerate, "New Recruits", "");
            AddEntry (Type.Filtered_Mission_AddTurnsScienceIncome, "turns", "");
            AddEntry (Type.Filtered_Mission_AddValueScienceIncome, "value", "");
            AddEntry (Type.MemorySwitch_Global_SetTemporary, "Turns", "Switch");
        }

        /// <summary>
        /// The fallback entry is not stored in mapping or entries, so every miss for the same type
        /// returns a new object with empty name arrays and no dropdowns.
        /// </summary>
        public static Entry GetEntry (Type type) {
            if (!mapping.TryGetValue (type, out var entry)) {
                entry = new Entry () { type = type, intNames = new string[0], strNames = new string[0] };
            }
            return entry;
        }

        /// <summary>
        /// RemoveEmptyEntries makes an empty spec string yield a zero-length array rather than one
        /// empty label. Registering the same type twice replaces its mapping value, while both
        /// entries remain in the list.
        /// </summary>
        private static Entry AddEntry (Type type, string ints, string strs) {
            var entry = new Entry () {
                type = type,
                intNames = ints.Split (new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries),
                strNames = strs.Split (new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
            };
            entries.Add (entry);
            mapping[type] = entry;
            return entry;
        }

        public class Entry {
            public Type type;
            public string[] intNames;
            public string[] strNames;

            /// <summary>
            /// Keyed by position in intNames; int slots without a key have no choice list.
            /// </summary>
            public Dictionary<int, string[]> intDropdowns = new Dictionary<int, string[]> ();

            public Entry SetEnum<TEnum> (int index) {
                // Enum.GetNames orders names by underlying value; calling again for the same index
                // replaces the earlier list.
                intDropdowns[index] = System.Enum.GetNames (typeof (TEnum));
                return this;
            }

        }
    }
}
