using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using static Valrovel.View.Simulation;
using UnityEngine;
using UnityEngine.Serialization;
#if UNITY_EDITOR
using UnityEditor;
#endif
using static Valrovel.Mission.LaunchResult;
using MathUtility = Valrovel.Common.Utilities.MathUtility;
using Valrovel.Model.AstronautTraits;
using Valrovel.Model.MilestoneChallenge;
using Valrovel.Model;
using Valrovel.View.Cinematics;
using Valrovel.Model.ConstructionTraits;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using System.Threading.Tasks;
using Valrovel.Model.GameCreditData;

namespace Valrovel
{
    [Serializable]
    [JsonObject(IsReference = false)]
    public partial class Data
    {
        public string version;

        [NonSerialized][JsonIgnore]
        public string json;

        public Rules rules;
        public VehiclePart[] vehicleParts;
        public VehicleUpgrade[] vehicleUpgrades;
        [MissionGameplay("payloads", order:-10)]
        public Payload[] payloads;
        public Research[] researchRework;
        public Blueprint[] blueprints;
        public AgencyTrait[] agencyTraits;
        public AstronautTrait[] astronautTraits;
        public ConstructionTrait[] constructionTraits;
        public MilestoneChallenge[] milestoneChallenges;
        public MissionTraining[] missionTrainings;
        public GameCreditData[] creditData;

        [MissionGameplay("modules", order:-20)]
        public Payload.Module[] modules = new Payload.Module[0];
        [MissionGameplay(order:-1)]
        public MissionTemplate[] missionTemplates;
        [MissionGameplay(null, false, "Events")]
        public MissionEvent[] missionEvents;
        [MissionGameplay]
        public CustomMissionResource[] customResources;
        [MissionGameplay]
        public MissionRule[] missionRules;

        [MissionGameplay]
        public Installation[] installations;

        public Milestone[] milestones;
        public EventPack[] eventPacks;
        public TechTreeData[] techTrees;


        [Serializable]
        public class HistoricalEvent 
        { 
            public enum EType
            {
                ArtificialSatellite,
                HumanInSpace, 
                HumanEva,
                HumanMoonLanding,
                SpaceStation,
            }
            public EType type;
            public Agency.Type agency;
            public Date date;
        }

        public HistoricalEvent[] historicalEvents;
        [JsonIgnore]
        public EventImages eventImages = null;

        [NonSerialized]
        internal Dictionary<string, Research> researchCache = new Dictionary<string, Research>();
        [NonSerialized]
        internal Dictionary<string, MissionTemplate> missionTemplateCache = new Dictionary<string, MissionTemplate>();

        public Scenario[] scenarios;

        [FormerlySerializedAs("contractorsNEW")]
        public Contractor[] contractors;

        public LaunchEvent[] launchEvents;


        [Serializable]
        public abstract class Difficulty
        {

        }

        [Serializable]
        public class DifficultyInt : Difficulty<int>
        {
            public DifficultyInt() { }
            public DifficultyInt(int value) : base(value) { }
        }

        [Serializable]
        public class DifficultyUint : Difficulty<uint>
        {
            public DifficultyUint() { }
            public DifficultyUint(uint value) : base(value) { }
        }

        [Serializable]
        public class DifficultyFloat : Difficulty<float>
        {
            public DifficultyFloat() { }
            public DifficultyFloat(float value) : base(value) { }
        }

        [Serializable]
        public class DifficultyString : Difficulty<string>
        {
            public DifficultyString() { }
            public DifficultyString(string value) : base(value) { }
        }

        [Serializable]
        public class DifficultyBool : Difficulty<bool>
        {
            public DifficultyBool() { }
            public DifficultyBool(bool value) : base(value) { }
        }

        [Serializable]
        public abstract class Difficulty<T> : Difficulty, ISerializationCallbackReceiver
        {
            [JsonProperty]
            public List<T> values = new List<T>();

            public Difficulty()
            {
                Refresh();
            }

            public Difficulty(T value)
            {
                Refresh();

                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = value;
                }
            }

            public T Get(EDifficulty difficulty)
            {
                return values[(int)difficulty];
            }

            public void Set(EDifficulty difficulty, T value)
            {
                values[(int)difficulty] = value;
            }

            private void Refresh()
            {
                int valuesCount = values.Count;
                int enumsCount = Enum.GetValues(typeof(EDifficulty)).Length;
                for (int i = 0; i < Mathf.Max(valuesCount, enumsCount); i++)
                {
                    if (i >= enumsCount)
                    {
                        values.RemoveAt(0);
                    }
                    else if (i >= values.Count)
                    {
                        values.Add(default);
                    }
                }
            }

            void ISerializationCallbackReceiver.OnAfterDeserialize()
            {
                
            }

            void ISerializationCallbackReceiver.OnBeforeSerialize()
            {
                Refresh();
            }
        }


        [Serializable]
        public class Date
        {
            public Month month;
            public int year;
            public int turn;

            public override string ToString()
            {
                return string.Format("{0} {1} (Turn {2})", month, year, turn);
            }

            public string ToStringSimple()
            {
                return string.Format("{0} {1}", month, year);
            }

            public Date Copy()
            {
                return new Date()
                {
                    month = this.month,
                    year = this.year,
                    turn = this.turn
                };
            }
        }

        [Serializable]
        public class FundingTier
        {
            public FundingTier() { }
            public FundingTier(FundingTier fundingTier) 
            {
                this.tier = fundingTier.tier;
                this.requiredSupport = fundingTier.requiredSupport;
                this.monthlyIncome = fundingTier.monthlyIncome;
            }
            public int tier;
            public int requiredSupport;
            public int monthlyIncome;
        }

        public class Effect
        {
            public enum Type
            {
                None,
                Income_Funds,
                Income_Science,
                Income_Support,
                Income_Science_Boosters,
                Income_Science_Probes,
                Income_Science_Payloads,
                Launch_Small,
                Launch_Medium,
                Launch_Large,
                Launch_Discount,
                Launch_Reliability,
                Launch_XP,
                Launch_SurgeonReliability,
                Mission_Slots,
                Astronaut_Slots,
                Mission_Support,
                Rocket_Discount,
                Rocket_NewXP,
                Astronaut_TrainingSpeed,
                Interplanetary_Reliability,
                Interplanetary_Comm,
                Contractor_Build_Time,
                Contractor_Build_Cost,
                Contractor_Reliability,
                Contractor_Support,
                Contractor_Science,
                Contractor_XP,
                Vehicle_Inventory,
                EVA_OperationBonus,
                Mission_CrewedDockingBonus,
                Launch_Support,
                Support_Tiers,
                Support_Decay,
                Contractor_RelationshipBonus,
                Diplomacy_RelationshipBonus,
                Training_Speed,
                Mission_Add_Science,
                Add_Science_Payload,
                Launch_Escape,
                Booster_Reliability,
                Upper_Reliability,
                Booster_Mass,
                Payload_Capacity,
                Launch_Initial_Drift,
                Launch_Diagnostic,
                Build_Time,
                Launch_PR,
                Add_Science_Booster,
                Add_Science_Upper,
                Launch_Cost,
                Recruit_Talent_Tier,
                Recruit_Pool_Limit,
                Request_Mission_Boost,
                Joint_Mission_Diplomacy,
                Contractor_Effect_Boost,
                Joint_Mission_Boost,
                Joint_Mission_Penalties,
                Shuttle_Cost_Time,
                Shuttle_Support_Reward,
                Mission_Science,
                Payload_Reliability,
                Mars_Experience,
                Vehicle_Reliability,
                Unlock_Training_Science,
                Unlock_Training_LaunchReliability,
                Unlock_Training_PayloadReliability,
                Unlock_Training_Support,
                Research_Boost_Buildings,
                Research_Boost_Missions,
                Research_Boost_Vehicles,
                Payload_Cost
            }

            public Type type;
            public int strength;

            public bool IsEffectNegative()
            {
                switch (type)
                {
                    case Type.Rocket_Discount: // Negative is good
                    case Type.Build_Time:
                    case Type.Joint_Mission_Penalties:
                    case Type.Shuttle_Cost_Time:
                        return strength > 0;
                    case Type.None:
                    case Type.Unlock_Training_Science:
                    case Type.Unlock_Training_LaunchReliability:
                    case Type.Unlock_Training_PayloadReliability:
                    case Type.Unlock_Training_Support:
                    case Type.Research_Boost_Buildings:
                    case Type.Research_Boost_Missions:
                    case Type.Research_Boost_Vehicles:
                    case Type.Payload_Cost:
                        return false;
                    default:
                        return strength < 0;
                }
            }

            public override string ToString()
            {
                return ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{type}", "strength", strength);
            }
        }

        public static Data instance => Controller.Instance ? Controller.Instance.GameData : ScriptableObjectSingleton<GameDataLoader>.instance.GameData;

        [JsonIgnore]
        public List<BaseLayoutAsset> baseLayoutAssets = new List<BaseLayoutAsset>(); 

        public bool HasMinVersion(string minVersion)
        {
            try 
            {
                version = version.Replace("X", "");
                version = version.Replace("S", "");
                version = version.Replace("P", "");

                minVersion = minVersion.Replace("X", "");
                minVersion = minVersion.Replace("S", "");
                minVersion = minVersion.Replace("P", "");

                int[] versionArr = version.Replace("v", "").Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToArray();
                int[] minVersionArr = minVersion.Replace("v", "").Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToArray();

                for(int i = 0; i < Math.Max(versionArr.Length, minVersionArr.Length); i++)
                {
                    int v = i < versionArr.Length ? versionArr[i] : 0;
                    int m = i < minVersionArr.Length ? minVersionArr[i] : 0;
                    if(v > m) break;
                    if (v < m) return false;
                }

                return true;
            }
            catch (Exception err)
            { 
                Debug.Log(err);
            }

            return false;
        }

        public void OnValidate()
        {
            foreach(var missionTemplate in missionTemplates)
            {
                Data.ThresholdGroup.Refresh(missionTemplate.marsMissionDefaultPayloads);

                for (int i = 0; i < missionTemplate.requestMissionTypes.Length; ++i)
                {
                }

                foreach (var phase in missionTemplate.phases)
                {
                    foreach (var task in phase.tasks)
                    {
                        Data.ThresholdGroup.Refresh(task.marsMissionRequirements);
                    }
                }
            }

            foreach(Payload payload in payloads)
            {
                Data.ThresholdGroup.Refresh(payload.marsMissionMaxCrew);
                Data.ThresholdGroup.Refresh(payload.marsMissionReliability);
                Data.ThresholdGroup.Refresh(payload.marsMissionPowerCapacity);
            }
        }

        public void AOTCompilationOnly() {
            List<Data.Payload.Module.EType> eTypeList = new List<Data.Payload.Module.EType>();
			Debug.Log(eTypeList.Count);
			
			CollectionWrapper<Data.Event.Condition.Type> cw = new CollectionWrapper<Data.Event.Condition.Type>(new List<Data.Event.Condition.Type>());
			Debug.Log(cw.Count);
			CollectionWrapper<IntVector2> civ2 = new CollectionWrapper<IntVector2>(new List<IntVector2>());
			Debug.Log(civ2.Count);
			CollectionWrapper<Cheat> ccheat = new CollectionWrapper<Cheat>(new List<Cheat>());
			Debug.Log(ccheat.Count);
			
			List<Payload.CinematicOverride> pcoList = new List<Payload.CinematicOverride>();
			Debug.Log(pcoList.Count);
			List<MissionTemplate.PayloadThreshold.PayloadMapper> ptpmList = new List<MissionTemplate.PayloadThreshold.PayloadMapper>();
			Debug.Log(ptpmList.Count);
			List<Payload.LocalisationOverride> plocList = new List<Payload.LocalisationOverride>();
			Debug.Log(plocList.Count);
			List<Payload.ModelOverride> pmoList = new List<Payload.ModelOverride>();
			Debug.Log(pmoList.Count);
			
			List<CinematicSetup.ECategory> csecList = new List<CinematicSetup.ECategory>();
			Debug.Log(csecList.Count);
            List<MissionTemplate.Phase.Task.TurnBonus> tbList = new List<MissionTemplate.Phase.Task.TurnBonus>();
            Debug.Log(tbList.Count);
			List<Installation.Localisations> ilList = new List<Installation.Localisations>();
            Debug.Log(ilList.Count);
			
			CollectionWrapper<Agency.Type> cwa = new CollectionWrapper<Agency.Type>(new List<Agency.Type>());
			Debug.Log(cwa.Count);
			
			List<Rules.Blocker.CostMapper> rbList = new List<Rules.Blocker.CostMapper>();
			Debug.Log(rbList.Count);
			List<AgencyBehaviour.AIMissionTrainingWeighting> abList = new List<AgencyBehaviour.AIMissionTrainingWeighting>();
			Debug.Log(abList.Count);
		}

        public BaseLayout GetBaseLayout(string name)
        {
            BaseLayoutAsset layout = baseLayoutAssets.Find(a => a.name == name);
            return layout ? layout.layout : default;
        }

        public partial struct Plot : IEquatable<Plot>
        {
            public int x;
            public int y;
            public int w;
            public int h;

            [JsonIgnore]
            public IEnumerable<IntVector2> cells
            {
                get
                {
                    for (int i = 0; i < w; i++)
                    {
                        for (int j = 0; j < h; j++)
                        {
                            yield return new IntVector2(x + i, y + j);
                        }
                    }
                }
            }

            [JsonIgnore]
            public IEnumerable<IntVector2> adjacentCells
            {
                get
                {
                    for (int i = 0; i < w; i++)
                    {
                        yield return new IntVector2(x + i, y - 1);
                        yield return new IntVector2(x + i, y + h);
                    }
                    for (int j = 0; j < h; j++)
                    {
                        yield return new IntVector2(x - 1, y + j);
                        yield return new IntVector2(x + w, y + j);
                    }
                }
            }

            [JsonIgnore]
            public Vector2 center
            {
                get
                {
                    return new Vector2
                   (
                       0.5f * w + x,
                       0.5f * h + y
                    );
                }
            }

            public bool Contains(IntVector2 cell)
            {
                int maxX = x + w;
                int maxY = y + h;
                return (cell.x >= x && cell.y >= y && cell.x < maxX && cell.y < maxY);
            }

            public override string ToString()
            {
                return $"{w}x{h} at {x},{y}";
            }

            public override bool Equals(object obj)
            {
                return obj is Plot plot && Equals(plot);
            }

            public bool Equals(Plot other)
            {
                return (other.x == this.x && other.y == this.y && other.h == this.h && other.w == this.w);
            }

            public override int GetHashCode()
            {
                var hashCode = ((17 * 23 + x.GetHashCode()) * 23 + y.GetHashCode());
                return hashCode;
            }
        }

        public class ResearchID : Popup<string>
        {
            protected override IEnumerable<string> GetOptions()
            {
                foreach (Research data in GameDataLoader.instance.GameData.researchRework)
                {
                    yield return data.id;
                }
            }
        }


        public Date GetDate(int turn)
        {
            Date date = new Date() { turn = turn };

            int t = turn - this.rules.startingDate.turn;

            date.month = (Data.Month)Modulo((int)this.rules.startingDate.month + t, 12);

            int year = Mathf.FloorToInt(((int)this.rules.startingDate.month + t) / 12f);
            date.year = this.rules.startingDate.year + year;

            return date;
        }

        public int GetTurn(int year, Month month)
        {
            return this.rules.startingDate.turn + (12 * (year - this.rules.startingDate.year)) + ((int)month - (int)this.rules.startingDate.month);
        }


        public bool HasSovietUnionFallen(int turn)
        {
            return turn >= this.rules.fallOfSovietUnionTurn;
        }

        private int Modulo(int x, int m)
        {
            return (x % m + m) % m;
        }

        public string FormatDate(int turn)
        {
            return this.FormatDate(this.GetDate(turn));
        }

        public string FormatDate(Date date)
        {
            return ScriptableObjectSingleton<Localisation>.instance.Localise("Month_Year", "month", ScriptableObjectSingleton<Localisation>.instance.Localise($"Month_{date.month}"), "year", date.year);
        }

        public string FormatTurnDuration(int turns, bool useYears = true)
        {
            if (!useYears)
            {
                return turns.ToString() + " " + ScriptableObjectSingleton<Localisation>.instance.Localise(turns == 1 ? "Month_Singular" : "Month_Plural");
            }

            int years = Mathf.FloorToInt(turns / 12f);
            int months = turns % 12;

            var parts = new List<string>();
            if(years > 0)
            {
                parts.Add(years.ToString() + " " + ScriptableObjectSingleton<Localisation>.instance.Localise(years == 1 ? "Year_Singular" : "Year_Plural"));
            }

            if(months > 0)
            {
                parts.Add(months.ToString() + " " + ScriptableObjectSingleton<Localisation>.instance.Localise(months == 1 ? "Month_Singular" : "Month_Plural"));
            }

            return parts.Count > 0 ? string.Join(", ", parts.ToArray()) : "-";
        }

        public string FormatCost(int cost, bool includeSign = false, bool small = false)
        {
            string modifier = includeSign && cost >= 0 ? "+" : string.Empty;
            if(small)
            {
                return cost < 0 ? string.Format("<sprite name=\"FundsSmall\"> -{0:N0}K", Mathf.Abs(cost)) : string.Format("<sprite name=\"FundsSmall\"> {1}{0:N0}K", cost, modifier);
            }
            return cost < 0 ? string.Format("<sprite name=\"Funds\"> -{0:N0}K", Mathf.Abs(cost)) : string.Format("<sprite name=\"Funds\"> {1}{0:N0}K", cost, modifier);
        }

        public string FormatCostWithoutSprite(int cost, bool includeSign = false)
        {
            string modifier = includeSign && cost >= 0 ? "+" : string.Empty;
            return cost < 0 ? string.Format("-{0:N0}K", Mathf.Abs(cost)) : string.Format("{1}{0:N0}K", cost, modifier);
        }

        public string FormatSupport(int support, bool includeSign = false, bool flipSpriteOrder = false)
        {
            string modifier = includeSign ? (support >= 0 ? "+" : "-") : string.Empty;
            return string.Format(flipSpriteOrder ? "{1}{0} <sprite name=\"Support\">" : "<sprite name=\"Support\"> {1}{0}", support.ToString("N0"), modifier);
        }

        public string FormatSupportChange(int support, bool includeSign = false)
        {
            string modifier = includeSign ? (support >= 0 ? "+" : "-") : string.Empty;
            return string.Format("{1}{0:N0} <sprite name=\"Support\">", support, modifier);
        }

        public string FormatScience(int science, bool includeSign = false, bool flipSpriteOrder = false)
        {
            string modifier = includeSign ? (science >= 0 ? "+" : "-") : string.Empty;
            return string.Format(flipSpriteOrder ? "{1}{0} <sprite name=\"Science\">" : "<sprite name=\"Science\"> {1}{0}", science.ToString("N0"), modifier);
        }

        public string FormatScience(int science, int turns, bool includeSign = false, bool flipSpriteOrder = false)
        {
            return ScriptableObjectSingleton<Localisation>.instance.Localise("Tooltip_Reward_Science_Value"
                , new Dictionary<string, string>()
                {
                    {"value", FormatScience(science, includeSign, flipSpriteOrder)},
                    {"duration", FormatTurnDuration(turns, false) }
                });
        }

        public string FormatLaunchReliability(float value, bool includeSign = false)
        {
            string modifier = includeSign ? (value >= 0 ? "+" : "-") : string.Empty;
            return string.Format("<sprite name=\"LaunchReliability\"> {1}{0}", MathUtility.RoundToInt(value), modifier);
        }

        public string FormatPayloadReliability(int value, bool includeSign = false)
        {
            string modifier = includeSign ? (value >= 0 ? "+" : "-") : string.Empty;
            return string.Format("<sprite name=\"PayloadReliability\"> {1}{0}", value, modifier);
        }

        public string FormatDiplomacy(int value, Agency otherAgency, bool includeSign = false)
        {
            string modifier = includeSign ? (value >= 0 ? "+" : "-") : string.Empty;
            return string.Format("<sprite name=\"Agency{2}\"> {1}{0:N0}", value, modifier, otherAgency.type);
        }

        public string FormatWeight(int weight)
        {
            return string.Format("{0:n0} Kg", weight);
        }

        public string GetMissionTrainingSpriteName(MissionTraining missionTraining)
        {
            string spriteName = string.Empty;
            switch (missionTraining.type)
            {
                case MissionTraining.EType.Science:
                    spriteName = "<sprite name=\"Science\">"; break;
                case MissionTraining.EType.Support:
                    spriteName = "<sprite name=\"Support\">"; break;
                case MissionTraining.EType.Funds:
                    spriteName = "<sprite name=\"Funds\">"; break;
                case MissionTraining.EType.Diplomacy:
                    spriteName = "<sprite name=\"Diplomacy\">"; break;
                case MissionTraining.EType.PayloadReliability:
                    spriteName = "<sprite name=\"PayloadReliability\">"; break;
                case MissionTraining.EType.LaunchReliability:
                    spriteName = "<sprite name=\"LaunchReliability\">"; break;
            }
            return spriteName;
        }

        public float GetMilestoneRewardBonus(Agency agency, int rank)
        {
            var isLimitedRank = agency.HasTrait(AgencyTrait.EAgencyTrait.OnlyMilestoneFirstRankSupport);
            switch (rank)
            {
                case 1: return rules.milestoneFirstBonus;
                case 2: return isLimitedRank ? 0 : rules.milestoneSecondBonus;
                case 3: return isLimitedRank ? 0 : rules.milestoneThirdBonus;
            }
            return 0;
        }

        public static bool TryGetDefaultAgencyTraits(Agency.Type type, out List<AgencyTrait> traits)
        {
            traits = new List<AgencyTrait>();
            foreach (var a in instance.rules.defaultAgencyTraits)
            {
                if (a.agency == type)
                {
                    traits.AddRange(a.traits);
                    return true;
                }
            }
            return false;
        }

        public static bool TryGetDefaultAgencyTrait(Agency.Type type, AgencyTrait.EAgencyTrait traitType, out AgencyTrait trait)
        {
            trait = default;
            foreach (var a in instance.rules.defaultAgencyTraits)
            {
                if (a.agency == type)
                {
                    foreach (var t in a.traits) 
                    { 
                        if (t.trait == traitType)
                        {
                            trait = t;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public string GetDiplomaticEffectLocalisation(Rules.DiplomaticEffects.EffectType effect)
        {
            return Array.Find(rules.diplomacyEffectLocalisations, x => x.effectType == effect).localisationTag;
        }

        public Rules.DiplomaticEffects GetDiplomacyEffects(Diplomacy.Status diplomaticStatus)
        {
            return Array.Find(rules.diplomaticEffects, x => x.diplomaticStatus == diplomaticStatus).Copy();
        }

        public int GetEraRequestLimit(int era)
        {
            try
            {
                return rules.eraRequestLimit[(int)era];
            }
            catch
            {
                return 8;
            }
        }

        public List<AstronautTrait> GetValidAstronautTraits(int level)
        {
            return astronautTraits.Where(a => a.Level <= level).ToList();
        }


        public static int GetCrewRecuperationTime()
        {
            if(instance == null)
            {
                return 6;
            }
            return instance.rules.crewRecuperationLength;
        }

        public static int GetCrewSpaceStationTime()
        {
            if (instance == null)
            {
                return 12;
            }
            return instance.rules.crewSpaceStationLength;
        }

        public static int GetCrewMarsStayTime()
        {
            if (instance == null)
            {
                return 1;
            }
            return instance.rules.crewMarsStayLength;
        }

        public static int GetCrewMarsReturnTime()
        {
            if (instance == null)
            {
                return 9;
            }
            return instance.rules.crewMarsReturnLength;
        }

        public void UsedOnlyForAOTCodeGeneration()
        {
            List<Rules.DiplomaticEffects> diplomaticEffects = new List<Rules.DiplomaticEffects>();
            Debug.Log($"Count: {diplomaticEffects.Count}");

            List<Rules.DiplomaticEffectLocaliation> diplomaticEffectLocalisations = new List<Rules.DiplomaticEffectLocaliation>();
            Debug.Log($"Count: {diplomaticEffectLocalisations.Count}");
        }
    }
}
