/*
 * Holds the game's designer-tuned rules and UI assets as one Unity ScriptableObject singleton,
 * with the Inspector filling every serialized field from the asset. Nested serializable classes
 * and structs group the tuning values (launch, flight, research, crew, diplomacy) under the public
 * rules field. Sprite and colour arrays pair a key, such as an id, enum or resource name, with an
 * asset. Most of the code is plain data; FuelCostMultiplier is the one piece of gameplay logic,
 * mapping a fuel kind to its multiplier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel
{
    [Obsolete("Use Data_Rules or ViewData instead")]
    public class GameRules : ScriptableObjectSingleton<GameRules>
    {
        /// <summary>
        /// Rules is [Serializable], so the whole block is stored inline in this asset rather than
        /// as a separate object reference.
        /// </summary>
        public Rules rules;
        /// <summary>
        /// First names come in separate male and female lists, but there is a single shared
        /// last-name list.
        /// </summary>
        [Header("Crew")] [SerializeField] private string[] crewMaleFirstNames;
        [SerializeField] private string[] crewFemaleFirstNames;
        [SerializeField] private string[] crewLastNames;

        [Header("Vehicles")] [SerializeField] string[] randomVehicleNames;
        /// <summary>
        /// ContractorSprite is a private nested type, so this id-to-sprite table can only be read
        /// from inside GameRules.
        /// </summary>
        [Header("Contractors")] [SerializeField] private ContractorSprite[] contractorSprites;

        [Header("Milestone Sprites")] [SerializeField]
        private Sprite milestonePlaceholderSprite;

        [SerializeField] private MileStoneSprite[] milestoneSprites;

        /// <summary>
        /// Both resource tables use ResourceSprite, so their names are picked from the same
        /// resource-name popup.
        /// </summary>
        [Header("ResourceSprites")] [SerializeField]
        ResourceSprite[] resourceSprites;

        [Header("PayloadResourceSprites")] [SerializeField]
        ResourceSprite[] payloadResourceSprites;

        [Header("ModuleTypeSprites")] [SerializeField]
        ModuleTypeSprite[] moduleTypeSprites;

        [Header("AgencyTypeSprites")] [SerializeField]
        AgencyTypeSprite[] agencyTypeSprites;

        [Header("BuildingSprites")] [SerializeField]
        BuildingSprite[] buildingSprites;

        [Header("EventTypeSprites")] [SerializeField]
        Sprite[] eventTypeSprite;

        /// <summary>
        /// The default portraits are separate from the portrait arrays, so a fallback sprite exists
        /// for each gender.
        /// </summary>
        [Header("PortraitSprites")] [SerializeField]
        private Sprite defaultMalePortrait;

        [SerializeField] private Sprite defaultFemalePortrait;
        [SerializeField] private Sprite[] malePortraits;
        [SerializeField] private Sprite[] femalePortraits;
        /// <summary>
        /// Unity does not serialize Dictionary fields, so this lookup is never stored in the asset
        /// and starts null whenever the object is loaded.
        /// </summary>
        private Dictionary<string, Sprite> buildingSpriteLookup;

        /// <summary>
        /// Each OperationUI entry bundles an id, a sprite and several locale keys for one mission
        /// operation.
        /// </summary>
        [Header("Mission Gameplay UI")]
        [SerializeField]
        public OperationUI[] operationUI;

        /// <summary>
        /// Entries are matched by Agency.Type; the array itself does not stop two entries from
        /// sharing a type.
        /// </summary>
        [Header("Agency Colours")]
        public AgencyColor[] agencyColours;

        [Header("Mission Colours")]
        public Color[] missionColours;
        
        /// <summary>
        /// The initializer only supplies the three values for a newly created or reset asset;
        /// values saved in the asset replace them on load.
        /// </summary>
        [Header("Milestone Colours")]
        public Color[] milestoneColours = new Color[]
        {
            new Color(1.0f, 0.6f, 0.01f),
            new Color(0.62f, 0.61f, 0.63f),
            new Color(0.39f, 0.16f, 0.07f)
        };

        /// <summary>
        /// As with milestoneColours, these three defaults (grey, green, red) apply only until the
        /// asset stores its own values.
        /// </summary>
        [Header("Budget Colours")]
        public Color[] budgetColours = new Color[]
        {
            new Color(0.58f, 0.6f, 0.62f),
            new Color(0.13f, 0.94f, 0.02f),
            new Color(0.87f, 0.0f, 0.0f)
        };

        [Header("Advance Time")]
        [Tooltip(
            "During NextEvent Mode, this is the time the game waits after advancing to a new month, before attempting to move to the next)")]
        public float advanceToNextEventInterval;


        /// <summary>
        /// Constructing List&lt;T&gt; over these two serializable structs makes those generic
        /// instantiations exist for ahead-of-time builds, and logging each Count gives every list a
        /// use.
        /// </summary>
        public void UsedOnlyForAOTCodeGeneration()
        {
            List<DiplomaticEffects> diplomaticEffects = new List<DiplomaticEffects>();
            Debug.Log($"Count: {diplomaticEffects.Count}");
            List<DiplomaticEffectLocaliation> localisations = new List<DiplomaticEffectLocaliation>();
            Debug.Log($"Count: {localisations.Count}");
        }
        #region Nested

        [Serializable]
        public class Rules
        {
            public Date startingDate;
            public Research research;
            public Building building;
            public List<Rect> landPlots;
            public FuelCostMultipliers fuelCostMultipliers;
            public AgencyTraits agencyTraits;
            /// <summary>
            /// Starts as an empty array rather than null, so code can iterate it on a fresh Rules
            /// with no entries.
            /// </summary>
            public LaunchWindowDefault[] primaryBodyLaunchWindows = new LaunchWindowDefault[0];

            [Header("Agency")]  public int maximumVehicleSlots = 4;
            public int maximumMissionSlots = 4;
            /// <summary>
            /// Measured in turns, like requestExpiryTurns below.
            /// </summary>
            [Tooltip("The number of turns between funding reviews")]
            public int fundingReviewInterval = 12;

            [Header("Mission")]
            public MissionGameplayRules missionGameplayRules;
            public LaunchWindowDefault defaultLaunchWindow;
            public Launch launch;
            public Flight flight;

            [Header("Mission Requests")]
            public int[] eraRequestLimit = new int[] {0, 4, 6, 8};
            [Tooltip("The number of turns before a request mission expires")]
            public int requestExpiryTurns = 24;
            /// <summary>
            /// [Range] only clamps the Inspector slider; code that assigns these fields directly
            /// can still set values outside 0 to 1.
            /// </summary>
            [Range(0.0f, 1.0f)] public float jointMissionChance = 0.1f;
            [Range(0.0f, 1.0f)] public float diplomacyOfficeIncrease = 0.05f;
            
            [Header("Crew")]  public int startingAstronautRecruits = 3;
            public int astronautRecruitPoolLimit = 6;
            public RecruitGeneration astronautRecruitGeneration;
            [Range(0.0f, 1.0f)] public float diplomacyFundingFluctuation = 0.1f;
            
            [Header("Test Scenarios")]
            public Scenario[] scenarios;
            
            [Header("Diplomacy")]
            public AIDiplomaticFluctuation aiDiplomaticFluctuation;
            public DiplomaticEffects[] diplomaticEffects;
            public DiplomaticEffectLocaliation[] diplomacyEffectLocalisations;
            [Header("Road To Mars")]
            public MarsReadiness marsReadinessTarget;

            [Header("Mission Gameplay")]
            public List<MissionResource> unusedActionBonus = new List<MissionResource>();
            /// <summary>
            /// The four fitting values are fractions in 0 to 1, with separate settings for vehicles
            /// and shuttles.
            /// </summary>
            [Header("Vehicle Fitting")]
            [SerializeField]
            [Range(0.0f,1.0f)]
            public float vehicleFittingTime = 0.5f;
            [SerializeField]
            [Range(0.0f, 1.0f)]
            public float shuttleFittingTime = 0.5f;
            [SerializeField]
            [Range(0.0f, 1.0f)]
            public float vehicleFittingCost = 0.1f;
            [SerializeField]
            [Range(0.0f,1.0f)]
            public float shuttleFittingCost = 0.5f;
            

            /// <summary>
            /// Checks the fuel against the four known kinds in turn and returns the matching field
            /// of fuelCostMultipliers; for example, Cryogenic returns
            /// fuelCostMultipliers.cryogenic.
            /// </summary>
            public float FuelCostMultiplier(VehiclePart.Fuel fuel)
            {
                if (fuel == VehiclePart.Fuel.Solid) return fuelCostMultipliers.solid;
                if (fuel == VehiclePart.Fuel.Liquid) return fuelCostMultipliers.liquid;
                if (fuel == VehiclePart.Fuel.Hypergolic) return fuelCostMultipliers.hypergolic;
                if (fuel == VehiclePart.Fuel.Cryogenic) return fuelCostMultipliers.cryogenic;

                // Any fuel value outside the four checked kinds gets 0, so any cost multiplied by
                // it becomes zero.
                return 0.0f;
            }
        }

        /// <summary>
        /// Holds only an Inspector note: trait bonuses act as multipliers, so 1 means no change and
        /// 0 would wipe the stat out.
        /// </summary>
        [Serializable]
        public class AgencyTraits
        {
            [TextArea]
            [Tooltip("Doesn't do anything. Just comments shown in inspector.")]
            public string notes = "If you want to remove a bonus, set to 1, NOT to 0.\nAll values are multiplied to their current stat. This means a 40% reduction should be 0.6 and 40% increase 1.4 etc.";
        }
        
        [Serializable]
        public class MissionGameplayRules
        {
            [MissionGameplay(null, false, "Events")]
            [Range(0.0f, 1.0f)]
            public float positiveEventOccurrence;

            /// <summary>
            /// Still serialized with a default of 20 but marked obsolete.
            /// </summary>
            [Obsolete]
            public int extendedMissionReliabilityPenaltyPerTurn = 20;
        }

        /// <summary>
        /// Pairs a planetary body with its launch window; the Rules field defaultLaunchWindow uses
        /// the same shape.
        /// </summary>
        [Serializable]
        public class LaunchWindowDefault
        {
            public PlanetaryBody body;
            public MissionTemplate.LaunchWindow window;
        }
        
        [Serializable]
        public class Launch
        {


            /// <summary>
            /// Both comparisons are strict, so with the defaults a rating from 55 to 130 inclusive
            /// triggers neither negative nor positive events; a rating of 54 counts as negative and
            /// 131 as positive.
            /// </summary>
            [Header("NEW Launch Events")] 
            public int numberOfEvents = 3;
            [Tooltip("Negative events will occur if rating BELOW this threshold")] 
            public int negativeEventThreshold = 55;
            [Tooltip("Positive events will occur if rating ABOVE this threshold")]
            public int positiveEventThreshold = 130;

            [Header("Launch Mechanics")] 
            public int duration = 30;
            public float holdDuration = 5.0f;
            public float errorPeriod = 5.0f;
            /// <summary>
            /// Module check duration is a range of 10 to 20; nothing here keeps the minimum at or
            /// below the maximum.
            /// </summary>
            public int minModuleCheckDuration = 10;
            public int maxModuleCheckDuration = 20;
            public int hiddenReliabilityChangeRange = 5;

            [Space]
            [Header("Launch Rewards")]
            
            [Header("Part XP Modifiers")]
            public int defaultPartXP = 100;
            public float partXPFailureMultiplier = 1.5f;
            public float partXPDiagnosticUpgradeMultiplier = 1.5f;
            public float partXPCrewedMultiplier = 1.5f;
            
            [Header("Support Modifier")]
            public int defaultLaunchSupport = 10;
            public float supportMediumRocketMultiplier = 1.2f;
            public float supportLargeRocketMultiplier = 1.5f;
            public float supportCrewedMultiplier = 1.5f;
            [Tooltip("Applies to sum of the above when a launch fails. E.G. if total Support gained for success is 20,and Lost multiplier is 0.5, the player will LOSE 10 support on failure.")]
            public float supportLaunchFailureMultiplier = 0.5f;
        }

        [Serializable]
        public class Flight
        {
            /// <summary>
            /// Flight has its own errorPeriod, separate from Launch.errorPeriod, so the two phases
            /// can be tuned on their own.
            /// </summary>
            [Tooltip("The mission duration is split into durations of this length, at the beginning of which errors are generated and scheduled to occur inside")]
            public float errorPeriod = 5.0f;
            [Tooltip("If an module error occurs, the probability that the error will be major")] [Range(0.0f, 1.0f)]
            public float errorMajorChance = 0.33f;
            public float fatigueAccrueRate = 0.125f;
            public float fatigueRecoverRate = 0.25f;
            public float courseCorrectAccuracyBoostMax = 0.25f;
            public float repairModuleDuration = 5.0f;
            /// <summary>
            /// An integer percentage, limited to 0 to 100 in the Inspector.
            /// </summary>
            [Range(0,100)]
            public int dockingTargetAccuracy = 90;
        }
        
        [Serializable]
        public class Research
        {
            [Tooltip("Percentage of research (rounded down) that needs to be completed to unlock the next era")]
            [Range(0.0f,1.0f)]
            public float eraUnlockPercentage;
        }

        [Serializable]
        public class Building
        {
            /// <summary>
            /// Holds plot prices as an integer array with no default, so it is null until the asset
            /// supplies it.
            /// </summary>
            public int[] plotPriceProgression;
            public float rebuildCostMultiplier = 0.5f;
        }

        [Serializable]
        public class FuelCostMultipliers
        {
            public float solid;
            public float liquid;
            public float hypergolic;
            public float cryogenic;
        }
        
        /// <summary>
        /// Holds min and max pairs for recruit count and age; nothing here enforces that each min
        /// is at or below its max.
        /// </summary>
        [Serializable]
        public class RecruitGeneration
        {
            [Range(0.0f,1.0f)]
            public float chancePerTurn;
            public int minAmount;
            public int maxAmount;
            public int minAge;
            public int maxAge;
        }

        [Serializable]
        private class ContractorSprite
        {
            public string contractorID;
            public Sprite sprite;
        }

        [Serializable]
        private class MileStoneSprite
        {
            public string milestoneID;
            public Sprite sprite;
        }

        [Serializable]
        public class ResourceSprite
        {
            /// <summary>
            /// The Popup argument names the private method below as a string, so renaming that
            /// method would break the link.
            /// </summary>
            [Popup("GetResourceNames")]
            public string name;
            public Sprite sprite;
            private IEnumerable<string> GetResourceNames()
            {
                // Re-yields each name from MissionResource.GetResourceNames, building the list
                // lazily whenever the popup enumerates it.
                foreach (string s in MissionResource.GetResourceNames())
                    yield return s;
            }
        }

        [Serializable]
        public class ModuleTypeSprite
        {
            public Payload.Module.EType type;
            public Sprite sprite;
        }

        [Serializable]
        public class AgencyTypeSprite
        {
            public Agency.Type type;
            public Sprite icon;
            public Sprite flag;
        }

        [Serializable]
        public class BuildingSprite
        {
            [Popup("GetBuildingIds")]
            public string id;
            public Sprite sprite;
            private IEnumerable<string> GetBuildingIds()
            {
                // Returns the DataUtility sequence directly, with no wrapping.
                return DataUtility.GetBuildingIds();
            }
        }
        
        [System.Serializable]
        public class OperationUI
        {
            public string id;
            public Sprite sprite;
            public string nameLocale;
            public string descriptionLocale;
            //Other Stuff
            public string effectLocale;
            public string outcomeLocale;
            public string breakLocale;
            public string forcedBreakLocale;
        }

        [System.Serializable]
        public struct AIDiplomaticFluctuation
        {
            public int maxStatusPointChange;
        }

        /// <summary>
        /// Each entry maps one diplomatic status to a set of effects; every effect listed under a
        /// status applies together.
        /// </summary>
        [System.Serializable]
        public struct DiplomaticEffects
        {
            public enum EffectType
            {
                JointMissionBudget,
                Research,
                IncreasedFunding,
                IncreasedFundingRoadToMars
            }
            
            [Tooltip("The diplomatic status, used as a lookup key")]
            public Data.Diplomacy.Status diplomaticStatus;
            
            [Tooltip("The effects to be applied when this status is met - these effects will stack")]
            public AppliedEffect[] effects;
            
            [System.Serializable]
            public struct AppliedEffect
            {
                [Tooltip("The effect that we want to be applied - IncreasedFundingRoadToMars is the only conditional effect")]
                public EffectType effect;
                
                /// <summary>
                /// A signed fraction from -1 to 1, so an effect can reduce as well as increase.
                /// </summary>
                [Range(-1.0f,1.0f)]
                [Tooltip("The percentage that will be applied. Effects will return a stacked value of this.")]
                public float appliedPercentage;
            }
        }

        [System.Serializable]
        public struct AgencyColor
        {
            /// <summary>
            /// Uses the same Agency.Type key as AgencyTypeSprite.
            /// </summary>
            public Agency.Type agency;
            public Color color;
        }
        
        /// <summary>
        /// Maps each EffectType to the localisation tag used when showing that effect as text.
        /// </summary>
        [System.Serializable]
        public struct DiplomaticEffectLocaliation
        {
            [Tooltip("The effect type, used as a lookup key")]
            public DiplomaticEffects.EffectType effectType;
            
            [Tooltip("The localisation string to used for the effect")]
            public string localisationTag;

        }
        #endregion Nested
    }
}
