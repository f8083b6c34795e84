/*
 * Holds the game's presentation data in one singleton asset reached through `instance`: icons,
 * sprites, colours, textures, name tables, notification setups and spacepedia unlock lists. Many
 * static accessors scan a serialized array for the first entry whose key matches and fall back to
 * null, false, a placeholder or a default asset. The ApplySwatch methods write textures onto
 * renderers, and `blockRegister` caches one property block per renderer until
 * RemoveRendererReference drops it. Refresh runs on enable and on inspector validation to keep
 * `milestoneSprites` aligned with the mission template ids. The nested NameData classes turn a CSV
 * asset into per-agency name lists, which must be filled by RecordToNames or RecordToNamesCo
 * before random crew or vehicle names are drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Control;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.LaunchConditions;
using Valrovel.Model.PayloadVariation;
using Valrovel.View;
using static Valrovel.Data;
using static Valrovel.Mission;
using static Valrovel.Mission.LaunchResult;
using Spreadsheets;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valrovel
{
    public class ViewData : ScriptableObjectSingleton<ViewData>
    {
        [Header("Icons")]
        [SerializeField]
        private Sprite fundsIcon;
        [SerializeField]
        private Sprite fundsIconSmall;

        [SerializeField]
        private Sprite scienceIcon;
        [SerializeField]
        private Sprite supportIcon;
        [SerializeField]
        private Sprite diplomacyIcon;

        [SerializeField]
        private Sprite payloadReliabilityIcon;
        [SerializeField]
        private Sprite vehicleReliabilityIcon;
        
        [SerializeField]
        private Sprite reliabilityFailureIcon;
        [SerializeField]
        private Sprite reliabilityWarningIcon;
        [SerializeField]
        private Sprite reliabilitySuccessIcon;
        [SerializeField]
        private Sprite reliabilityOutstandingSuccessIcon;

        [SerializeField]
        private Sprite weightIcon;
        [SerializeField]
        private Sprite payloadCapacityIcon;
        [SerializeField]
        private Sprite liftCapacityIcon;
        [SerializeField]
        private Sprite sizeIcon;
        [SerializeField]
        private Sprite destinationIcon;
        [SerializeField]
        private Sprite turnIcon;
        [SerializeField]
        private Sprite upgradePointsIcon;
        [SerializeField]
        private Sprite buildingsIcon;
        [SerializeField]
        private Sprite missionsIcon;
        [SerializeField]
        private Sprite astronautsIcon;
        [SerializeField]
        private Sprite installationsIcon;
        [SerializeField, FormerlySerializedAs("positiveAgencyTraitIcon")]
        private Sprite positiveTraitIcon;
        [SerializeField]
        private Sprite neutralTraitIcon;
        [SerializeField, FormerlySerializedAs("negativeAgencyTraitIcon")]
        private Sprite negativeTraitIcon;
        [SerializeField]
        private Sprite contractorIcon;
        [SerializeField]
        private Sprite crewIcon;
        /// <summary>
        /// Static shortcuts read the serialized icon fields through the singleton, so each one
        /// requires `instance` to be loaded and returns whatever sprite was assigned, which can be
        /// null.
        /// </summary>
        public static Sprite FundsIcon => instance.fundsIcon;
        public static Sprite FundsIconSmall => instance.fundsIconSmall;
        public static Sprite ScienceIcon => instance.scienceIcon;
        public static Sprite SupportIcon => instance.supportIcon;
        public static Sprite DiplomacyIcon => instance.diplomacyIcon;
        public static Sprite PayloadReliabilityIcon => instance.payloadReliabilityIcon;
        public static Sprite LaunchReliabilityIcon => instance.vehicleReliabilityIcon;
        public static Sprite ReliabilityFailureIcon => instance.reliabilityFailureIcon;
        public static Sprite ReliabilityWarningIcon => instance.reliabilityWarningIcon;
        public static Sprite ReliabilitySuccessIcon => instance.reliabilitySuccessIcon;
        public static Sprite ReliabilityOutstandingSuccessIcon => instance.reliabilityOutstandingSuccessIcon;
        public static Sprite WeightIcon => instance.weightIcon;
        public static Sprite PayloadCapacityIcon => instance.payloadCapacityIcon;
        public static Sprite LiftCapacityIcon => instance.liftCapacityIcon;
        public static Sprite SizeIcon => instance.sizeIcon;
        public static Sprite DestinationIcon => instance.destinationIcon;
        public static Sprite TurnIcon => instance.turnIcon;
        public static Sprite UpgradePointsIcon => instance.upgradePointsIcon;
        public static Sprite BuildingsIcon => instance.buildingsIcon;
        public static Sprite MissionsIcon => instance.missionsIcon;
        public static Sprite AstronautsIcon => instance.astronautsIcon;
        public static Sprite InstallationsIcon => instance.installationsIcon;
        public static Sprite PositiveTraitIcon => instance.positiveTraitIcon;
        public static Sprite NeutralTraitIcon => instance.neutralTraitIcon;
        public static Sprite NegativeTraitIcon => instance.negativeTraitIcon;
        public static Sprite ContractorIcon => instance.contractorIcon;
        public static Sprite CrewIcon => instance.crewIcon;

        [Header("Launch Events Icons")]
        [SerializeField]
        private Sprite criticalLaunchEventIcon;
        
        [SerializeField]
        private Sprite negativeLaunchEventIcon;
        
        [SerializeField]
        private Sprite successLaunchEventIcon;
        
        [SerializeField]
        private Sprite positiveLaunchEventIcon;

        public static Sprite CriticalLaunchEventIcon => instance.criticalLaunchEventIcon;
        public static Sprite NegativeLaunchEventIcon => instance.negativeLaunchEventIcon;
        public static Sprite SuccessLaunchEventIcon => instance.successLaunchEventIcon;
        public static Sprite PositiveLaunchEventIcon => instance.positiveLaunchEventIcon;

        /// <summary>
        /// Returned by GetNotificationDefaultSprite.
        /// </summary>
        [SerializeField]
        private Sprite defaultImage;        
        /// <summary>
        /// Searched by GetNotificationSetup, where the first entry with a matching notification
        /// type wins.
        /// </summary>
        [SerializeField]
        private NotificationSetup[] notificationSetups;

        [Header("Crew")]
        public CrewNames crewNames;
        [SerializeField, HideInInspector]
        private string[] crewMaleFirstNames;
        [SerializeField, HideInInspector]
        private string[] crewFemaleFirstNames;
        [SerializeField, HideInInspector]
        private string[] crewLastNames;

        [Header("Vehicles")]
        public VehicleNames vehicleNames;
        [SerializeField, HideInInspector, FormerlySerializedAs("randomVehicleNames")]
        private string[] randomVehicleNamesLegacy;

        [Header("Contractors")]
        [SerializeField]
        private StringSpritePair[] contractorSprites;
        
        [Header("Research Era Icons")]
        [SerializeField]
        private StringSpritePair[] researchEraSprites;
        
        [Header("Vehicle Upgrades")]
        [SerializeField]
        private VehicleUpgradeSprite[] vehicleUpgradeSprites;
        
        /// <summary>
        /// Returned when no upgrade is given or its id is empty. It is not used when an id simply
        /// has no entry.
        /// </summary>
        [SerializeField]
        private Sprite vehicleUpgradeSpriteNone;

        [Header("Milestone Sprites")]
        [SerializeField]
        private Sprite milestonePlaceholderSprite;        

        [SerializeField]
        private Sprite milestonePlaceholderBadge;
        
        [SerializeField]
        private Sprite milestoneLocked;        
        
        [SerializeField]
        private Sprite requestMissionSprite;        
        
        [SerializeField]
        private Sprite jointMissionSprite;
        
        /// <summary>
        /// Indexed by rank minus one in GetCompletedSprite, so rank 1 reads element 0.
        /// </summary>
        [SerializeField]
        private Sprite[] milestoneCompletedRanks;
        
        /// <summary>
        /// Rebuilt by Refresh to hold exactly one entry per mission template id, in the order
        /// DataUtility returns the ids.
        /// </summary>
        [SerializeField]
        private MileStoneSprite[] milestoneSprites;

        [Header("ResourceSprites")]
        [SerializeField]
        private ResourceSprite[] resourceSprites;

        [Header("PayloadResourceSprites")]
        [SerializeField]
        private ResourceSprite[] payloadResourceSprites;

        [Header("Module Type Sprites")]
        [SerializeField, FormerlySerializedAs("moduleTypeSpritesAndColors")]
        private ModuleTypeSprite[] moduleTypeSprites;
        /// <summary>
        /// Shared by the background colour lookup and the background sprite lookup. One entry per
        /// type supplies both values.
        /// </summary>
        [SerializeField]
        private ModuleTypeBackground[] moduleTypeBackgrounds;
        
        [Header("Custom Resource Type Backgrounds")]
        [SerializeField]
        private CustomResourceBackground[] customResourceBackgrounds;

        /// <summary>
        /// Linear scan for the first exact name match. A miss returns false silently, and a match
        /// returns true even when its sprite is unassigned.
        /// </summary>
        public static bool TryGetResourceSprite(string resourceName, out Sprite sprite)
        {
            sprite = null;

            foreach (var item in instance.resourceSprites)
            {
                if (item.name == resourceName)
                {
                    sprite = item.sprite;
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Same scan as TryGetResourceSprite but over the payload list. A miss is logged as an
        /// error before returning false.
        /// </summary>
        public static bool TryGetPayloadResourceSprite(string resourceName, out Sprite sprite)
        {
            sprite = null;

            foreach (var item in instance.payloadResourceSprites)
            {
                if (item.name == resourceName)
                {
                    sprite = item.sprite;
                    return true;
                }
            }

            Debug.LogErrorFormat("[GameRules] Error: Sprite not found for resource {0}", resourceName);
            return false;
        }

        /// <summary>
        /// The first entry with a matching type decides the result. If that entry's sprite is
        /// unassigned, the method returns false without trying any later entries of the same type.
        /// </summary>
        public static bool TryGetModuleTypeSprite(Payload.Module.EType type, out Sprite sprite)
        {
            sprite = null;

            foreach (var item in instance.moduleTypeSprites)
            {
                if (item.type == type)
                {
                    sprite = item.sprite;
                    return sprite != null;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Resource names are compared with an ordinal, case-insensitive comparison, so "Fuel" and
        /// "fuel" select the same entry.
        /// </summary>
        public static bool TryGetCustomResourceBackground(string resourceName, out Sprite sprite)
        {
            sprite = null;

            foreach (var item in instance.customResourceBackgrounds)
            {
                if (string.Equals(item.resourceName, resourceName, StringComparison.OrdinalIgnoreCase))
                {
                    sprite = item.sprite;
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// A matched entry whose colour equals default(Color), which is all four channels at zero,
        /// counts as unset and yields false. Callers therefore cannot use a fully transparent black
        /// as a real background colour.
        /// </summary>
        public static bool TryGetModuleTypeBackgroundColor(Payload.Module.EType type, out Color color)
        {
            color = default;
            
            foreach (var item in instance.moduleTypeBackgrounds)
            {
                if (item.type == type)
                {
                    color = item.color;
                    return !color.Equals(default(Color));
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same first-match rule as the colour lookup but reports whether the sprite is
        /// assigned, so one entry can supply a colour and no sprite.
        /// </summary>
        public static bool TryGetModuleTypeBackgroundSprite(Payload.Module.EType type, out Sprite sprite)
        {
            sprite = null;
            
            foreach (var item in instance.moduleTypeBackgrounds)
            {
                if (item.type == type)
                {
                    sprite = item.sprite;
                    return sprite != null;
                }
            }

            return false;
        }

        [Header("AgencyTypeSprites")]
        [SerializeField]
        private AgencyTypeSprite[] agencyTypeSprites;
        [SerializeField, FormerlySerializedAs("russiaSprites")]
        private AgencyTypeSprite russiaOnlySprites;
        [SerializeField]
        private AgencyTypeSprite sovietUnionAndRussiaSprites;

        public CustomAgencySprite[] customAgencySprites;

        /// <summary>
        /// Reads `agencyColours`, not `agencySprites`. On a miss the out colour stays white, so a
        /// caller that ignores the return value still gets a usable colour.
        /// </summary>
        public static bool TryGetAgencyTypeColor(Agency.Type type, out Color color)
        {
            color = Color.white;
            
            foreach (var item in instance.agencyColours)
            {
                if (item.agency == type)
                {
                    color = item.color;
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// `getFlag` picks flag over icon and `small` picks the small variant, so the two flags
        /// select one of four sprites. For example, getFlag true with small false returns the large
        /// flag. The Russia-after-fall branch returns true even when the chosen sprite is
        /// unassigned.
        /// </summary>
        public static bool TryGetAgencyTypeSprite(Agency.Type type, bool hasSovietUnionFallen, out Sprite sprite, bool getFlag = false, bool small = false)
        {
            sprite = null;
			
            if (type == Agency.Type.Russia && hasSovietUnionFallen)
            {
                if (getFlag)
                {
                    sprite = small ? instance.russiaOnlySprites.flagSmall : instance.russiaOnlySprites.flag;
                }
                else
                {
                    sprite = small ? instance.russiaOnlySprites.iconSmall : instance.russiaOnlySprites.icon;
                }
                return true;
            }

            // For every other case, including Russia when `hasSovietUnionFallen` is false, the
            // first entry of the matching type is used and true is returned whether or not the
            // sprite is set.
            foreach (var item in instance.agencyTypeSprites)
            {
                if (item.type == type)
                {
                    if (getFlag)
                    {
                        sprite = small ? item.flagSmall : item.flag;
                    }
                    else
                    {
                        sprite = small ? item.iconSmall : item.icon;
                    }
                    return true;
                }
            }

            return false;        
        }

        /// <summary>
        /// Applies the same getFlag/small selection to the fixed combined set. No agency type is
        /// involved and no lookup can fail.
        /// </summary>
        public static Sprite GetSovietUnionAndRussiaSprite(bool getFlag = false, bool small = false)
        {
            if (getFlag)
            {
                return small
                    ? instance.sovietUnionAndRussiaSprites.flagSmall
                    : instance.sovietUnionAndRussiaSprites.flag;
            }

            return small
                ? instance.sovietUnionAndRussiaSprites.iconSmall
                : instance.sovietUnionAndRussiaSprites.icon;
        }
        
        /// <summary>
        /// Lazily yields one sprite per custom agency entry in array order, including null sprites,
        /// so the count always equals the number of entries.
        /// </summary>
        public static IEnumerable<Sprite> GetCustomAgencySprites(bool getFlag = false, bool small = false)
        {
            foreach (var item in instance.customAgencySprites)
            {
                if (getFlag)
                {
                    yield return small ? item.flagSmall : item.flag;
                }
                else
                {
                    yield return small ? item.iconSmall : item.icon;
                }
            }
        }
        
        /// <summary>
        /// Matches custom agencies by exact id and otherwise behaves like TryGetAgencyTypeSprite
        /// without the Russia special case.
        /// </summary>
        public static bool TryGetCustomAgencySprite(string id, out Sprite sprite, bool getFlag = false, bool small = false)
        {
            sprite = null;
            
            foreach (var item in instance.customAgencySprites)
            {
                if (item.id == id)
                {
                    if (getFlag)
                    {
                        sprite = small ? item.flagSmall : item.flag;
                    }
                    else
                    {
                        sprite = small ? item.iconSmall : item.icon;
                    }
                    return true;
                }
            }

            return false;      
        }

        /// <summary>
        /// Unlike the sprite lookup, the array branch returns false when the decal texture is
        /// unassigned. The Russia-after-fall branch still returns true regardless.
        /// </summary>
        public static bool TryGetAgencyTypeDecalFlag(Agency.Type type, bool hasSovietUnionFallen, out Texture2D texture)
        {
            texture = null;
			
            if (type == Agency.Type.Russia && hasSovietUnionFallen)
            {
                texture = instance.russiaOnlySprites.decalFlag;
                return true;
            }

            foreach (var item in instance.agencyTypeSprites)
            {
                if (item.type == type)
                {
                    texture = item.decalFlag;
                    return texture != null;
                }
            }

            return false;    
        }
        
        /// <summary>
        /// Exact id match against the custom agency entries, returning true only if that entry has
        /// a decal texture.
        /// </summary>
        public static bool TryGetCustomAgencyDecalFlag(string id, out Texture2D texture)
        {
            texture = null;
            
            foreach (var item in instance.customAgencySprites)
            {
                if (item.id == id)
                {
                    texture = item.decalFlag;
                    return texture != null;
                }
            }

            return false;    
        }

        [Header("BaseTexturesSprites")]
        [SerializeField]
        private BaseTexture[] baseTextures;
        
        /// <summary>
        /// Unity's implicit bool on the texture skips entries with no texture assigned and
        /// continues scanning. A second entry of the same type can therefore still supply the
        /// texture.
        /// </summary>
        public static bool TryGetBaseTexture(Agency.Type agencyType, out Texture2D texture)
        {
            foreach (var item in instance.baseTextures)
            {
                if (item.type == agencyType 
                    && item.texture)
                {
                    texture = item.texture;
                    return true;
                }
            }

            texture = null;
            return false;
        }

        [Header("BuildingSprites")]
        [SerializeField]
        private BuildingSprite[] buildingSprites;
        [SerializeField]
        private Sprite fallbackBuildingSprite;

        /// <summary>
        /// Not serialized. It is built on the first TryGetBuildingSprite call and reused
        /// afterwards, so later edits to `buildingSprites` go unseen while this dictionary exists.
        /// </summary>
        private Dictionary<string, Sprite> buildingSpriteLookup;

        /// <summary>
        /// Builds the lookup once, keeping the first sprite for any duplicate id and logging the
        /// rest. Unknown ids get `fallbackBuildingSprite`, so false means neither a mapped sprite
        /// nor the fallback exists.
        /// </summary>
        public static bool TryGetBuildingSprite(string id, out Sprite sprite)
        {
            if (instance.buildingSpriteLookup == null)
            {
                instance.buildingSpriteLookup = new Dictionary<string, Sprite>();
                foreach (var item in instance.buildingSprites)
                {
                    if (!instance.buildingSpriteLookup.ContainsKey(item.id))
                    {
                        instance.buildingSpriteLookup.Add(item.id, item.sprite);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Duplicate Building Sprite for '{0}'", item.id);
                    }
                }
            }

            if (!instance.buildingSpriteLookup.TryGetValue(id, out sprite))
            {
                sprite = instance.fallbackBuildingSprite;
            }

            return sprite != null;
        }

        [Header("EventTypeSprites")]
        [SerializeField]
        private Sprite[] eventTypeSprite;

        /// <summary>
        /// The enum value is used directly as an array index, so the array must be ordered like
        /// EventImages.EImageType. A value past the end throws inside the try and returns false,
        /// while a null slot still returns true.
        /// </summary>
        public static bool TryGetEventTypeSprite(EventImages.EImageType type, out Sprite sprite)
        {
            sprite = null;
            try
            {
                var idx = (int)type;
                sprite = instance.eventTypeSprite[idx];
                return true;
            }
            catch
            {
                return false;
            }
        }

        [Header("Mission Modifier Sprites")]
        [SerializeField]
        private MissionModifierSprite[] missionModifierSprites;
        [SerializeField]
        private Sprite missionModifierFallback;

        [Header("Mission Training Sprites")]
        [SerializeField]
        private MissionTrainingSprite[] missionTrainingSprites;
        [SerializeField]
        private Sprite missionTrainingFallback;

        [Header("Diplomacy Status Sprites")]
        [SerializeField]
        private DiplomacyStatusSprite[] diplomacyStatusSprites;

        [Header("PortraitSprites")]
        [SerializeField]
        private Sprite defaultMalePortrait;
        [SerializeField]
        private Sprite defaultFemalePortrait;
        [SerializeField]
        private Sprite[] malePortraits;
        [SerializeField]
        private Sprite[] femalePortraits;

        [Header("MarsReadinessSprites")]
        [SerializeField]
        private Sprite marsExperience;
        [SerializeField]
        private Sprite marsExpertise;
        [SerializeField]
        private Sprite marsPreparation;
        [SerializeField]
        private Sprite marsTotal;

        [Header("Payload Variants")]
        [SerializeField]
        private PayloadVariantSwatches[] payloadSwatches;
        [SerializeField]
        private Sprite[] variantIcons;
        [SerializeField]
        private Sprite defaultVariantIcon;
        
        [Header("Effect Sprites")]
        [SerializeField]
        private ConstructionTraitPolaritySprite[] constructionTraitPolaritySprites;
        [SerializeField]
        private VehicleUpgradePolaritySprite[] vehicleUpgradePolaritySprites;

        [Header("Mission Gameplay UI")]
        [SerializeField]
        public OperationUI[] operationUI;
        
        [Header("Agency Colours")]
        public AgencyColor[] agencyColours;

        [Header("Mission Colours")]
        public Color[] missionColours;

        [Header("Notifications")]
        [Tooltip("The higher the number, the later in the queue this popup appears.")]
        [SerializeField]
        private int fundingNotificationQueuePriority = -1;
        
        [Tooltip("The higher the number, the later in the queue this popup appears.")]
        [SerializeField]
        private int eventNotificationQueuePriority = 50;

        /// <summary>
        /// Used before the asset is loaded, this returns 1 rather than the serialized value. The
        /// tooltip rule still applies: higher numbers appear later in the queue.
        /// </summary>
        public static int GetEventQueuePriority
        {
            get
            {
                if (instance == null)
                    return 1;
                return instance.eventNotificationQueuePriority;
            }
        }
        
        /// <summary>
        /// Falls back to -1 when no instance exists, the same as the field's initial value.
        /// </summary>
        public static int GetFundingReviewQueuePriority
        {
            get
            {
                if (instance == null)
                    return -1;
                return instance.fundingNotificationQueuePriority;
            }
        }

        /// <summary>
        /// Indexed by GetBudgetColour: element 0 for zero, 1 for positive, 2 for negative values.
        /// </summary>
        [Header("Budget Colours")]
        public Color[] budgetColours = {
                                       new Color(0.58f, 0.60f, 0.62f), 
                                       new Color(0.13f, 0.94f, 0.02f), 
                                       new Color(0.87f, 0f, 0f)
                                   };

        /// <summary>
        /// Only the sign of `value` matters. For example, -5 reads index 2 and 12 reads index 1. If
        /// the array has been shortened in the inspector, the out-of-range read is caught and white
        /// is returned.
        /// </summary>
        public Color GetBudgetColour(int value)
        {
            try
            {
                if (value == 0)
                    return budgetColours[0];
                if (value > 0)
                    return budgetColours[1];
                return budgetColours[2];
            }
            catch
            {
                return Color.white;
            }
        }

        [Header("Milestone Award Sprites")]
        public Sprite[] milestoneAwardSprites;
        [Header("Milestone Challenge Spawn Delay")]
        [SerializeField]
        public int milestoneChallengeDelay = 3;

        [Header("Rating Thresholds")]
        [SerializeField]
        private RatingThreshold[] ratingThresholds;
        [SerializeField]
        private Color fallbackThresholdColour;

        [Header("Launch Condition Sprites")]
        [Tooltip("There should be one of these for each state (5 at the time of writing)")]
        [SerializeField, HideInInspector, FormerlySerializedAs("launchConditionSprites")]
        private Sprite[] launchConditionSpritesLegacy;
        [Tooltip("There should be one of these for each state (5 at the time of writing)")]
        [SerializeField]
        private LaunchConditionSprite[] launchConditionSprites;

        [Header("Launch Rating Colors")]
        [SerializeField]
        private LaunchRatingColors[] launchRatingColors;

        [Header("Advance Time")]
        [Tooltip("During NextEvent Mode, this is the time the game waits after advancing to a new month, before attempting to move to the next)")]
        public float advanceToNextEventInterval;

        [Header("Event Log Icons")]
        [SerializeField]
        private GameEventLogIcon[] eventLogIcons;
        [SerializeField]
        private Sprite fallbackEventLogIcon;

        [Header("Building Colour Variants")]
        [SerializeField]
        private BuildingSwatch[] buildingSwatches;

        [Header("Spacepedia Era Unlocks")]
        [SerializeField]
        private EraSpacepediaUnlock[] spacepediaEraUnlocks;

        [Header("Spacepedia Default Unlocks")]
        [SerializeField]
        private string[] spacepediaDefaultUnlocks;

        [Header("Spacepedia Agency Unlocks")]
        [SerializeField]
        private AgencySpacepediaUnlock[] spacepediaAgencyUnlocks;

        [Header("Game Credits")]
        [SerializeField]
        
        public Model.GameCreditData.GameCreditData[] gameCreditData;

        [Header("Spacepedia Agency Unlocks")]
        [SerializeField]
        private AgencyMilestoneSpacepediaUnlock[] spacepediaAgencyMilestoneUnlocks;

        [Header("SaveInfoImage")]
        [SerializeField, FormerlySerializedAs("saveInfoEraImages")]
        private Texture[] saveInfoEraTextures;
        [SerializeField, FormerlySerializedAs("saveInfoMissionImage")]
        private Texture saveInfoMissionTexture;
        [SerializeField]
        private Sprite[] saveInfoEraSprites;
        [SerializeField]
        private Sprite saveInfoMissionSprite;

        /// <summary>
        /// Normalises the portrait id to lower case and adds the prefix only if missing. For
        /// example, "Crew01" becomes "tex_icon_crew01" and "tex_icon_crew01" stays unchanged. The
        /// sprite is delivered through `callback` by Bundles, not returned.
        /// </summary>
        public void GetCrewMemberIcon(CrewMember crewMember, Action<Sprite> callback)
        {
            var assetName = crewMember.portraitAssetId.ToLowerInvariant();
            if (!assetName.Contains("tex_icon_")) assetName = "tex_icon_" + assetName;

            Bundles.instance.GetPortrait(assetName, callback);
        }
        
        /// <summary>
        /// Item1 is the first name and Item2 the surname. Each is drawn independently from the crew
        /// name tables.
        /// </summary>
        public Tuple<string, string> GenerateCrewMemberName(Agency agency, CrewMember.Gender gender)
        {
            return new Tuple<string, string>(crewNames.GenerateRandomName(agency, CrewNames.EType.Firstname, gender),
                crewNames.GenerateRandomName(agency, CrewNames.EType.Surname, gender));
        }
        
        /// <summary>
        /// A null agency makes the vehicle table return the literal "Vehicle".
        /// </summary>
        public string GenerateRandomVehicleName(Agency agency = null)
        {
            return vehicleNames.GenerateRandomName(agency);
        }

        /// <summary>
        /// Returns the first entry's sprite for the id, even if unassigned, and the placeholder
        /// only when the id has no entry at all.
        /// </summary>
        public static Sprite GetMilestoneSprite(string milestoneID)
        {
            var i = instance;
            foreach (var item in i.milestoneSprites)
            {
                if (item.milestoneID == milestoneID)
                {
                    return item.sprite;
                }
            }

            return i.milestonePlaceholderSprite;
        }

        /// <summary>
        /// Same lookup as GetMilestoneSprite but returns the badge, with the placeholder badge as
        /// fallback.
        /// </summary>
        public static Sprite GetMilestoneBadge(string milestoneID)
        {
            var i = instance;
            foreach (var item in i.milestoneSprites)
            {
                if (item.milestoneID == milestoneID)
                {
                    return item.badge;
                }
            }

            return i.milestonePlaceholderBadge;
        }

        /// <summary>
        /// Ranks are 1-based. Rank 1 reads element 0, while rank 0 or a rank past the array length
        /// throws inside the try and yields the placeholder sprite.
        /// </summary>
        public static Sprite GetCompletedSprite(int rank)
        {
            try
            {
                return instance.milestoneCompletedRanks[rank - 1];
            }
            catch
            {
                return instance.milestonePlaceholderSprite;
            }
        }

        public static Sprite MilestoneLockedSprite => instance.milestoneLocked;
        public static Sprite RequestMissionSprite => instance.requestMissionSprite;
        public static Sprite JointMissionSprite => instance.jointMissionSprite;

        /// <summary>
        /// Ranks 1 to 3 map to elements 0 to 2. Every other rank, including 0 and negatives, reads
        /// element 3. An array shorter than needed is logged and gives null.
        /// </summary>
        public static Sprite GetMilestoneAwardSprite(int rank)
        {
            try
            {
                switch (rank)
                {
                    case 1:
                        return instance.milestoneAwardSprites[0];
                    case 2:
                        return instance.milestoneAwardSprites[1];
                    case 3:
                        return instance.milestoneAwardSprites[2];
                    default:
                        return instance.milestoneAwardSprites[3];
                }
            }
            catch
            {
                Debug.LogErrorFormat("We haven't set up the milestone award sprites correctly in ViewData for rank '{0}'", rank);
                return null;
            }
        }

        /// <summary>
        /// Ranks 1 to 4 get their own localisation key. Any other rank, such as 0 or 7, uses the
        /// "Position_5" key.
        /// </summary>
        public static string GetMilestoneRankText(int rank)
        {
            switch (rank)
            {
                case 1:
                    return Localisation.instance.Localise("Position_1");
                case 2:
                    return Localisation.instance.Localise("Position_2");
                case 3:
                    return Localisation.instance.Localise("Position_3");
                case 4:
                    return Localisation.instance.Localise("Position_4");
                default:
                    return Localisation.instance.Localise("Position_5");
            }
        }

        public static Sprite GetMarsReadinessExperienceSprite => instance.marsExperience;

        public static Sprite GetMarsReadinessExpertiseSprite => instance.marsExpertise;

        public static Sprite GetMarsReadinessPreparationSprite => instance.marsPreparation;

        public static Sprite GetMarsReadinessOverallSprite => instance.marsTotal;

        public static Sprite GetNotificationDefaultSprite => instance.defaultImage;

        /// <summary>
        /// Returns null when no setup has the requested type, since NotificationSetup is a class.
        /// </summary>
        public static NotificationSetup GetNotificationSetup(Data.Notification.EType notification)
        {
            return Array.Find(instance.notificationSetups, setup => setup.type == notification);
        }

        /// <summary>
        /// LaunchConditionSprite is a struct, so a state with no entry gives a default struct and
        /// the method returns null rather than throwing.
        /// </summary>
        public static Sprite GetLaunchConditionsSprite(LaunchConditions.State state)
        {
            return instance.launchConditionSprites.FirstOrDefault(x => x.state == state).sprite;
        }

        public static Tuple<Color, Color> GetLaunchRatingGradientColors(LaunchEvent.Rating rating)
        {
            // The first entry with the rating supplies both gradient colours, top then bottom,
            // packed into the tuple in that order.
            var data = instance.launchRatingColors.FirstOrDefault(x => x.rating == rating);
            var colorGradientTop = data.colorGradientTop;
            var colorGradientBottom = data.colorGradientBottom; 

            return new Tuple<Color, Color>(colorGradientTop, colorGradientBottom);
        }

        /// <summary>
        /// A null contractor or an id without an entry yields null. The null-conditional guards the
        /// missing-entry case because StringSpritePair is a class.
        /// </summary>
        public static Sprite GetContractorSprite(Contractor contractor)
        {
            if (contractor == null)
                return null;

            return Array.Find(instance.contractorSprites, s => s.id == contractor.id)?.sprite;
        }
        
        /// <summary>
        /// Forwards the research's id to the string overload, returning null for a null research.
        /// </summary>
        public static Sprite GetResearchEraSprite(Research research)
        {
            if (research != null)
                return GetResearchEraSprite(research.id);
            
            return null;
        }

        /// <summary>
        /// Null or empty ids return null before any search. Otherwise this is an exact id match
        /// with null on a miss.
        /// </summary>
        public static Sprite GetResearchEraSprite(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            
            return Array.Find(instance.researchEraSprites, s => s.id == id)?.sprite;
        }

        /// <summary>
        /// Empty ids get the none sprite. Otherwise the first entry with the id whose agencyType is
        /// None, meaning any agency, or equals the given type wins. For example, with entries [id
        /// A/None, id A/USA], a USA lookup of A returns the None entry.
        /// </summary>
        public static Sprite GetVehicleUpgradeSprite(string upgradeId, Agency.Type agencyType = Agency.Type.None)
        {
            if (string.IsNullOrEmpty(upgradeId))
                return instance.vehicleUpgradeSpriteNone;

            return Array.Find(instance.vehicleUpgradeSprites,
                s => s.vehicleUpgradeId == upgradeId && (s.agencyType == Agency.Type.None || s.agencyType == agencyType))?.sprite;
        }

        /// <summary>
        /// Same matching as the string overload, but the agency type comes from the upgrade's
        /// `effect.otherAgency`.
        /// </summary>
        public static Sprite GetVehicleUpgradeSprite(VehicleUpgrade upgrade)
        {
            if (upgrade == null)
                return instance.vehicleUpgradeSpriteNone;
            
            var agencyType = upgrade.effect.otherAgency;
            return Array.Find(instance.vehicleUpgradeSprites,
                s => s.vehicleUpgradeId == upgrade.id && (s.agencyType == Agency.Type.None || s.agencyType == agencyType))?.sprite;
        }

        /// <summary>
        /// Clamps to 0–100, then walks from the last threshold down and returns the first whose
        /// rating is strictly below the value, or element 0 if none is. With ratings [0, 40, 70],
        /// 55 gives the 40 colour, exactly 40 gives the 0 colour, and 150 clamps to 100 and gives
        /// the 70 colour. The fallback is only reached when the array is empty.
        /// </summary>
        public static Color GetRatingThresholdColour(float value)
        {
            value = Mathf.Clamp(value, 0, 100);
            
            var thresholds = instance.ratingThresholds;
            for (var i = thresholds.Length - 1; i >= 0; i--)
            {
                var t = thresholds[i];
                if (value > t.rating || i == 0)
                {
                    return t.color;
                }
            }

            return instance.fallbackThresholdColour;
        }
        
        /// <summary>
        /// One property block per renderer, reused across swatch applications. Entries stay until
        /// RemoveRendererReference drops them, and nothing else removes them.
        /// </summary>
        private Dictionary<Renderer, MaterialPropertyBlock> blockRegister = new Dictionary<Renderer, MaterialPropertyBlock>();

        /// <summary>
        /// Forgets the cached property blocks of the given renderers. Null renderers and renderers
        /// never registered are ignored, and an empty or null argument does nothing.
        /// </summary>
        public static void RemoveRendererReference(params Renderer[] renderers)
        {
            if (renderers == null || renderers.Length == 0)
            {
                return;
            }

            foreach (var r in renderers)
            {
                if (r == null) continue;
                if (instance.blockRegister.ContainsKey(r))
                {
                    instance.blockRegister.Remove(r);
                }
            }
        }
        
        /// <summary>
        /// Asks the view to populate its main renderers when the list is empty, then applies the
        /// swatch to each non-null renderer.
        /// </summary>
        public static void ApplySwatchToPayload(ModuleView view, Payload payload)
        {
            if (view.mainRenderers == null || view.mainRenderers.Length == 0)
            {
                view.SetMainRenderers();
            }

            foreach (var rend in view.mainRenderers)
            {
                if (rend == null) continue;
                
                ApplySwatchToPayload(rend, payload);
            }
        }

        /// <summary>
        /// Applies the swatch to each non-null renderer in the array. The array itself must not be
        /// null.
        /// </summary>
        public static void ApplySwatchToPayload(Renderer[] renderers, Payload payload)
        {
            foreach (var rend in renderers)
            {
                if (rend == null) continue;
                
                ApplySwatchToPayload(rend, payload);
            }
        }

        /// <summary>
        /// Gets or creates the renderer's cached block, then either sets `_MainTex` from the swatch
        /// for the payload's variant type or clears the block. Clearing removes the override so the
        /// material's own texture shows. The block is always pushed back to the renderer, even when
        /// cleared.
        /// </summary>
        public static void ApplySwatchToPayload(Renderer renderer, Payload payload)
        {
            MaterialPropertyBlock propertyBlock;
            if (instance.blockRegister.ContainsKey(renderer))
            {
                propertyBlock = instance.blockRegister[renderer];
            }
            else
            {
                propertyBlock = new MaterialPropertyBlock();
                instance.blockRegister.Add(renderer, propertyBlock);
            }
            
            if (payload.TryGetVariant(out var variant))
            {
                // The first swatch with a matching variant type is used. A missing swatch or a
                // swatch without a texture is handled the same as having no variant.
                var swatch = Array.Find(instance.payloadSwatches, s => s.type == variant.VariantType);
                var texture2D = swatch?.texture;
                if (texture2D != null)
                {
                    propertyBlock.SetTexture("_MainTex", texture2D);
                }
                else
                {
                    propertyBlock.Clear();
                }
            }
            else
            {
                propertyBlock.Clear();
            }

            renderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Any index outside the array, including a negative one, gets the default icon instead of
        /// throwing.
        /// </summary>
        public static Sprite GetPayloadVariantIcon(int variantIndex)
        {
            if (variantIndex < 0 || variantIndex >= instance.variantIcons.Length)
                return instance.defaultVariantIcon;
            return instance.variantIcons[variantIndex];
        }

        /// <summary>
        /// MissionModifierSprite is a struct, so a missing type gives a default value with a null
        /// sprite, and `??` then substitutes the fallback. An entry whose sprite is unassigned also
        /// falls back.
        /// </summary>
        public static Sprite GetMissionModifierSprite(MissionTemplate.RequestMissionType.EType type)
        {
            return Array.Find(instance.missionModifierSprites, x => x.type == type).sprite ?? instance.missionModifierFallback;
        }
		
        /// <summary>
        /// Same struct-default-then-fallback pattern as GetMissionModifierSprite, applied to
        /// training types.
        /// </summary>
        public static Sprite GetMissionTrainingSprite(MissionTraining.EType type)
        {
            return Array.Find(instance.missionTrainingSprites, x => x.type == type).sprite ?? instance.missionTrainingFallback;
        }
        
        /// <summary>
        /// A status with no entry returns null because the struct default carries no sprites. There
        /// is no fallback sprite here.
        /// </summary>
        public static Sprite GetDiplomacyStatusSprite(Data.Diplomacy.Status status, bool small = false)
        {
            return small ? 
                Array.Find(instance.diplomacyStatusSprites, x => x.status == status).spriteSmall : 
	            Array.Find(instance.diplomacyStatusSprites, x => x.status == status).sprite;
        }

        /// <summary>
        /// GameEventLogIcon is a class, so Array.Find returns null on a miss and the fallback icon
        /// is used. A matched entry with no sprite still returns null.
        /// </summary>
        public static Sprite GetGameEventLogIcon(GameEventLog.GameEvent.EType type)
        {
            var eventIcon = Array.Find(instance.eventLogIcons, eli => eli.type == type);

            if (eventIcon == null)
                return instance.fallbackEventLogIcon;

            return eventIcon.sprite;
        }

        /// <summary>
        /// Keeps milestone entries in step with the mission templates whenever the asset loads.
        /// </summary>
        private void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// Also runs after inspector edits, which is why milestone ids are hidden in the inspector
        /// and managed here.
        /// </summary>
        private void OnValidate()
        {
            Refresh();
        }

        /// <summary>
        /// Indexes existing entries by id, then rebuilds the array in mission template order. Known
        /// ids keep their sprites and badges, new ids get empty entries, and ids no longer returned
        /// are dropped. Duplicate milestone ids already in the array would make ToDictionary throw
        /// before anything is rebuilt.
        /// </summary>
        private void Refresh()
        {
            var stored = milestoneSprites.ToDictionary(x => x.milestoneID, x => x);
            var ids = DataUtility.GetMissionTemplateIds().ToArray();

            milestoneSprites = new MileStoneSprite[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                if (!stored.TryGetValue(ids[i], out var sprite))
                {
                    sprite = new MileStoneSprite
                    {
                        milestoneID = ids[i],
                        sprite = null
                    };
                }

                milestoneSprites[i] = sprite;
            }
        }

        /// <summary>
        /// Does nothing for a null agency or building. The agency-type swatch texture and the
        /// agency decal are applied independently, so either can apply without the other.
        /// </summary>
        public static void ApplySwatchToBuilding(BuildingObject buildingObject, Agency agency)
        {
            if (agency == null)
            {
                return;
            }
            
            if (buildingObject == null)
            {
                return;
            }
            
            var swatch = Array.Find(instance.buildingSwatches, s => s.agencyType == agency.type);

            var texture = swatch?.texture;
            if (texture != null)
            {
                foreach (var r in buildingObject.mainRenderers)
                {
                    // Unlike the payload path, this assigns through `material`, which gives each
                    // renderer its own material instance instead of using cached property blocks.
                    r.material.SetTexture("_MainTex", texture);
                }
            }
            
            if (agency.TryGetDecal(out var decalTexture))
            {
                foreach (var r in buildingObject.decalRenderers)
                {
                    r.material.SetTexture("_MainTex", decalTexture);
                }
            }
        }
        
        /// <summary>
        /// Every entry whose era matches is unlocked, not just the first. A missing instance or
        /// list simply skips unlocking.
        /// </summary>
        public static void TryUnlockSpacepediaArticles(int era)
        {
            if (instance == null || instance.spacepediaEraUnlocks == null)
            {
                return;
            }

            foreach (var eraUnlock in instance.spacepediaEraUnlocks)
            {
                if (eraUnlock.era == era)
                {
                    Controller.Instance.spacepedia.UnlockArticle(true, eraUnlock.unlocks);
                }
            }
        }
        
        /// <summary>
        /// Unlocks the article lists of every entry for the agency's type. The agency itself must
        /// be non-null once the list exists.
        /// </summary>
        public static void TryUnlockSpacepediaArticles(Agency agency)
        {
            if (instance == null || instance.spacepediaAgencyUnlocks == null)
            {
                return;
            }

            foreach (var agencyUnlock in instance.spacepediaAgencyUnlocks)
            {
                if (agencyUnlock.type == agency.type)
                {
                    Controller.Instance.spacepedia.UnlockArticle(false, agencyUnlock.unlocks);
                }
            }
        }
        
        /// <summary>
        /// Unlocks each default article id one call at a time.
        /// </summary>
        public static void TryUnlockSpacepediaArticles()
        {
            if (instance == null || instance.spacepediaDefaultUnlocks == null)
            {
                return;
            }

            foreach (var articleID in instance.spacepediaDefaultUnlocks)
            {
                Controller.Instance.spacepedia.UnlockArticle(false, articleID);
            }
        }
        
        /// <summary>
        /// Always assigns `extraArticles`. On a match it receives the configured array itself, so
        /// changes to it alter this asset's data; otherwise it receives a new empty array. Only the
        /// first entry matching both agency type and milestone id counts.
        /// </summary>
        public static void GetAdditionalMissionUnlocks(Agency agency, Milestone milestone, out string[] extraArticles)
        {
            if (instance == null || instance.spacepediaAgencyMilestoneUnlocks == null)
            {
                extraArticles = new string[0];
                return;
            }

            foreach (var agencyUnlock in instance.spacepediaAgencyMilestoneUnlocks)
            {
                if (agencyUnlock.type == agency.type && milestone.id == agencyUnlock.milestoneID)
                {
                    extraArticles = agencyUnlock.unlocks;
                    return;
                }
            }

            extraArticles = new string[0];
            return;
        }

        /// <summary>
        /// A save taken mid-mission uses the single mission texture. Otherwise the era number is
        /// used directly as an index, so it must lie within `saveInfoEraTextures`.
        /// </summary>
        public static Texture GetSaveInfoTexture(SaveInfo saveInfo)
        {
            if (saveInfo.midMission)
            {
                return instance.saveInfoMissionTexture;
            }
            
            return instance.saveInfoEraTextures[saveInfo.era];
        }
        
        /// <summary>
        /// Sprite counterpart of GetSaveInfoTexture with the same era-as-index rule.
        /// </summary>
        public static Sprite GetSaveInfoSprite(SaveInfo saveInfo)
        {
            if (saveInfo.midMission)
            {
                return instance.saveInfoMissionSprite;
            }
            
            return instance.saveInfoEraSprites[saveInfo.era];
        }

        /// <summary>
        /// Generic id-to-sprite entry used for both contractors and research eras.
        /// </summary>
        [Serializable]
        private class StringSpritePair
        {
            [FormerlySerializedAs("contractorID")]
            public string id;
            public Sprite sprite;
        }
        
        /// <summary>
        /// An agencyType of None makes the entry apply to any agency in GetVehicleUpgradeSprite.
        /// </summary>
        [Serializable]
        private class VehicleUpgradeSprite
        {
            public string vehicleUpgradeId;
            public Agency.Type agencyType;
            public Sprite sprite;
        }

        /// <summary>
        /// Entries are created and ordered by Refresh. Only the sprite and badge are meant to be
        /// edited.
        /// </summary>
        [Serializable]
        private class MileStoneSprite
        {
            [HideInInspector]
            public string milestoneID;
            public Sprite sprite;
            public Sprite badge;
        }

        [Serializable]
        public class ResourceSprite
        {
            /// <summary>
            /// The Popup attribute offers the names from GetResourceNames in the inspector, so the
            /// stored name matches what the lookups compare against.
            /// </summary>
            [Popup(nameof(GetResourceNames))]
            public string name;
            public Sprite sprite;

            private IEnumerable<string> GetResourceNames()
            {
                foreach (var name in MissionResource.GetResourceNames())
                    yield return name;
            }
        }

        [Serializable]
        public class ModuleTypeSprite
        {
            public Payload.Module.EType type;
            public Sprite sprite;
        }

        /// <summary>
        /// One entry per module type supplies both a background sprite and a colour. The colour
        /// counts as unset while it is default(Color).
        /// </summary>
        [Serializable]
        public class ModuleTypeBackground
        {
            public Payload.Module.EType type;
            public Sprite sprite;
            public Color color;
        }
        
        [Serializable]
        public class CustomResourceBackground
        {
            public string resourceName;
            public Sprite sprite;
        }

        /// <summary>
        /// A struct, read by TryGetAgencyTypeColor through `agencyColours`.
        /// </summary>
        [Serializable]
        public struct AgencyColor
        {
            public Agency.Type agency;
            public Color color;
        }

        /// <summary>
        /// Keyed by a free-form string id instead of an agency type.
        /// </summary>
        [Serializable]
        public class CustomAgencySprite
        {
            public string id;
            public Sprite icon;
            public Sprite iconSmall;
            public Sprite flag;
            public Sprite flagSmall;
            public Texture2D largeFlag;
            public Texture2D decalFlag;
        }
        
        /// <summary>
        /// Holds four sprite variants selected by getFlag and small, plus the decal texture read by
        /// the decal flag lookups.
        /// </summary>
        [Serializable]
        public class AgencyTypeSprite
        {
            public Agency.Type type;
            public Sprite icon;
            public Sprite iconSmall;
            public Sprite flag;
            public Sprite flagSmall;
            public Texture2D largeFlag;
            public Texture2D decalFlag;
        }

        [Serializable]
        public class BaseTexture
        {
            public Agency.Type type;
            public Texture2D texture;
        }

        /// <summary>
        /// The inspector popup offers the ids from DataUtility.GetBuildingIds, matching the keys
        /// TryGetBuildingSprite expects.
        /// </summary>
        [Serializable]
        public class BuildingSprite
        {
            [Popup(nameof(GetBuildingIds))]
            public string id;
            public Sprite sprite;

            private IEnumerable<string> GetBuildingIds()
            {
                return DataUtility.GetBuildingIds();
            }
        }
        
        [Serializable]
        public class BuildingSwatch
        {
            public Agency.Type agencyType;
            public Texture2D texture;
        }

        [Serializable]
        public class OperationUI
        {
            public string id;
            public Sprite sprite;
            public string nameLocale;
            public string descriptionLocale;
            public string effectLocale;
            public string outcomeLocale;
            public string breakLocale;
            public string forcedBreakLocale;
        }

        [Serializable]
        public class GameEventLogIcon
        {
            public GameEventLog.GameEvent.EType type;
            public Sprite sprite;
        }

        /// <summary>
        /// Found by `type` through GetNotificationSetup. Only the first setup per type is
        /// reachable.
        /// </summary>
        [Serializable]
        public class NotificationSetup
        {
            public string key;
            public Data.Notification.EType type;
            
            public Sprite notificationImage;
            public Sprite milestoneIcon;
            public string topicLocalisationTag;
            public string titleNotificationTag;
            public string descriptionNotificationTag;
            public ButtonAction[] buttonActions;
            public int priority;
        }

        /// <summary>
        /// Being a struct, a failed Array.Find yields this type's default with null sprites instead
        /// of null.
        /// </summary>
        [Serializable]
        public struct DiplomacyStatusSprite
        {
            public Data.Diplomacy.Status status;
            public Sprite sprite;
            public Sprite spriteSmall;
        }

        /// <summary>
        /// Matched against the payload variant's type in ApplySwatchToPayload.
        /// </summary>
        [Serializable]
        public class PayloadVariantSwatches
        {
            public PayloadVariant.Type type;
            public Texture2D texture;
        }
        [Serializable]
        public class ButtonAction
        {
            public string buttonTag;
            public NotificationPopupElement.NotificationAction action;
            public UIAction uiAction;
        }
        
        [Serializable]
        public class VehicleUpgradePolaritySprite
        {
            public VehicleUpgrade.Effect.EPolarity polarity;
            public Sprite sprite;
        }
        [Serializable]
        public class ConstructionTraitPolaritySprite
        {
            public ConstructionTraitEffect.EPolarity polarity;
            public Sprite sprite;
        }

        [Serializable]
        public class LaunchRatingColors
        {
            public Mission.LaunchResult.LaunchEvent.Rating rating;
            public Color colorGradientTop;
            public Color colorGradientBottom;
        }
        
        /// <summary>
        /// First throws when no entry has the polarity, and the catch turns that into false. A
        /// matched entry with a null sprite still returns true.
        /// </summary>
        public static bool TryGetPolaritySprite(VehicleUpgrade.Effect.EPolarity polarity, out Sprite sprite)
        {
            sprite = null;
            try
            {
                sprite = instance.vehicleUpgradePolaritySprites.First(x => x.polarity == polarity).sprite;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same First-or-catch pattern as the vehicle upgrade overload, applied to construction
        /// trait polarities.
        /// </summary>
        public static bool TryGetPolaritySprite(ConstructionTraitEffect.EPolarity polarity, out Sprite sprite)
        {
            sprite = null;
            try
            {
                sprite = instance.constructionTraitPolaritySprites.First(x => x.polarity == polarity).sprite;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Base for the CSV-driven name tables. Subclasses describe which columns to read through
        /// GetQuery, and the records end up in `nameMappings` keyed by a lowercase column name.
        /// </summary>
        public abstract class NameData
        {
            public TextAsset CSVAsset;

            public NameMapping[] nameMappings;

            #region Query
            
            /// <summary>
            /// Yields one mapping per CSV column. Because it is an iterator, nothing is read from
            /// the CSV until the result is enumerated.
            /// </summary>
            protected abstract IEnumerable<NameMapping> GetQuery();
            
            #endregion

            #region Methods

            /// <summary>
            /// Picks a random mapping among those named `mappingName`, then prefers names not in
            /// `tryAvoid`. If every name is to be avoided, or no list is given, any name from the
            /// mapping may be returned, so duplicates are only avoided where possible.
            /// </summary>
            protected string GenerateRandomName(string mappingName, List<string> tryAvoid = null)
            {
                var mappings = nameMappings.Where(x => x.name == mappingName).RandomElement();

                if (tryAvoid != null)
                {
                    var tryUse = new List<string>();
                    foreach (var name in mappings.names)
                    {
                        if (!tryAvoid.Contains(name))
                        {
                            tryUse.Add(name);
                        }
                    }

                    if (tryUse.Count > 0)
                    {
                        // Unity's integer Random.Range excludes the upper bound, so every index
                        // from 0 to Count-1 is possible.
                        return tryUse[UnityEngine.Random.Range(0, tryUse.Count)];
                    }
                    
                }
                
                return mappings.names[UnityEngine.Random.Range(0, mappings.names.Length)];
            }

            protected virtual void LoadHistory()
            {
                
            }

            /// <summary>
            /// `name` is the lowercase CSV column header that GenerateRandomName searches for, and
            /// `names` holds that column's non-empty cells.
            /// </summary>
            [Serializable]
            public struct NameMapping
            {
                [HideInInspector]
                public string name;
                public Agency.Type agencyType;
                public string[] names;
            }

            /// <summary>
            /// Enumerates GetQuery into `nameMappings`. While playing, LoadHistory is removed
            /// before being added, so repeated calls leave it subscribed to Host.onAfterHistory
            /// only once.
            /// </summary>
            public virtual void RecordToNames()
            {
                var query = GetQuery();
                nameMappings = query.ToArray();

                if (Application.isPlaying)
                {
                    Host.onAfterHistory -= LoadHistory;
                    Host.onAfterHistory += LoadHistory;
                }
            }
            
            /// <summary>
            /// Coroutine form of RecordToNames. The mappings are assigned through the callback once
            /// ToArrayCO finishes, and only then is the history handler subscribed.
            /// </summary>
            public virtual IEnumerator RecordToNamesCo()
            {
                var query = GetQuery();

                yield return Controller.Instance.StartCoroutine(query.ToArrayCO(m => nameMappings = m, 0.01f));   

                if (Application.isPlaying)
                {
                    Host.onAfterHistory -= LoadHistory;
                    Host.onAfterHistory += LoadHistory;
                }
            }
            #endregion
        }

        /// <summary>
        /// One column per agency, with the header being the lowercased agency type name.
        /// </summary>
        [Serializable]
        public class VehicleNames : NameData
        {
            /// <summary>
            /// Only these five agency types get vehicle name tables, so other types find no mapping
            /// when a name is generated.
            /// </summary>
            protected override IEnumerable<NameMapping> GetQuery()
            {
                yield return CreateMapping(Agency.Type.Europe);
                yield return CreateMapping(Agency.Type.USA);
                yield return CreateMapping(Agency.Type.Russia);
                yield return CreateMapping(Agency.Type.China);
                yield return CreateMapping(Agency.Type.Japan);
            }

            /// <summary>
            /// The enum name lowercased is both the CSV column read and the mapping key. For
            /// example, Agency.Type.USA reads column "usa". Rows with an empty cell in that column
            /// are skipped.
            /// </summary>
            private NameMapping CreateMapping(Agency.Type agencyType)
            {
                var reference = agencyType.ToString().ToLowerInvariant();

                // Re-parses the whole CSV text for every mapping.
                var names = CSV.RecordsFromCSV(CSVAsset.text)
                    .Where(record => !string.IsNullOrEmpty(record[reference])).Select(record => record[reference]).ToArray();

                return new NameMapping
                {
                    name = reference,
                    agencyType = agencyType,
                    names = names,
                };
            }
            
            /// <summary>
            /// Collects names already used by the agency's vehicle designs and by vehicles of its
            /// unfinished missions, then draws from the agency's column, steering away from those
            /// names when others remain.
            /// </summary>
            public string GenerateRandomName(Agency agency)
            {
                if (agency == null)
                    return "Vehicle";

                var tryAvoid = new List<string>();

                foreach (var vehicleDesign in agency.vehicleDesigns)
                {
                    if (vehicleDesign != null)
                    {
                        var vehicleName = vehicleDesign.localisedName;
                        if (!string.IsNullOrEmpty(vehicleName))
                        {
                            tryAvoid.Add(vehicleName);
                        }
                    }
                }
                
                foreach (var mission in agency.missions)
                {
                    if (mission?.vehicle != null && !mission.IsComplete)
                    {
                        var vehicleName = mission.vehicle.localisedName;
                        if (!string.IsNullOrEmpty(vehicleName))
                        {
                            tryAvoid.Add(vehicleName);
                        }
                    }
                }

                // Must produce the same lowercase key that CreateMapping used, for example "usa".
                var agencyType = agency.type.ToString().ToLowerInvariant();
                return GenerateRandomName(agencyType, tryAvoid);
            }
        }

        /// <summary>
        /// Column headers combine agency, optional gender and name type, all lowercased.
        /// </summary>
        [Serializable]
        public class CrewNames : NameData
        {
            public enum EType
            {
                Firstname,
                Surname,
            }

            /// <summary>
            /// Surnames are split by gender only for Russia. Every other agency has one shared
            /// surname column.
            /// </summary>
            protected override IEnumerable<NameMapping> GetQuery()
            {
                yield return CreateMapping(Agency.Type.Europe, EType.Firstname, CrewMember.Gender.Male);
                yield return CreateMapping(Agency.Type.Europe, EType.Firstname, CrewMember.Gender.Female);
                yield return CreateMapping(Agency.Type.Europe, EType.Surname);

                yield return CreateMapping(Agency.Type.USA, EType.Firstname, CrewMember.Gender.Male);
                yield return CreateMapping(Agency.Type.USA, EType.Firstname, CrewMember.Gender.Female);
                yield return CreateMapping(Agency.Type.USA, EType.Surname);
                
                yield return CreateMapping(Agency.Type.Russia, EType.Firstname, CrewMember.Gender.Male);
                yield return CreateMapping(Agency.Type.Russia, EType.Firstname, CrewMember.Gender.Female);
                yield return CreateMapping(Agency.Type.Russia, EType.Surname, CrewMember.Gender.Male);
                yield return CreateMapping(Agency.Type.Russia, EType.Surname, CrewMember.Gender.Female);
                
                yield return CreateMapping(Agency.Type.China, EType.Firstname, CrewMember.Gender.Male);
                yield return CreateMapping(Agency.Type.China, EType.Firstname, CrewMember.Gender.Female);
                yield return CreateMapping(Agency.Type.China, EType.Surname);
                
                yield return CreateMapping(Agency.Type.Japan, EType.Firstname, CrewMember.Gender.Male);
                yield return CreateMapping(Agency.Type.Japan, EType.Firstname, CrewMember.Gender.Female);
                yield return CreateMapping(Agency.Type.Japan, EType.Surname);
            }

            /// <summary>
            /// Builds the column key as agency, an optional gender, then name type, lowercased. For
            /// example, Russia/Female/Surname gives "russia female surname" and USA/Surname with no
            /// gender gives "usa surname".
            /// </summary>
            private NameMapping CreateMapping(Agency.Type agencyType, EType nameType, CrewMember.Gender? gender = null)
            {
                var reference = GetReference();

                var names = CSV.RecordsFromCSV(CSVAsset.text)
                    .Where(record => !string.IsNullOrEmpty(record[reference])).Select(record => record[reference]).ToArray();

                return new NameMapping
                {
                    name = reference,
                    agencyType = agencyType,
                    names = names,
                };

                //local functions
                string GetReference()
                {
                    return $"{agencyType}{(gender.HasValue ? $" {gender}" : string.Empty)} {nameType}".ToLowerInvariant();
                }
            }
            
            /// <summary>
            /// Includes the gender for first names and for Russian surnames only, which mirrors the
            /// columns GetQuery creates. For example, Japan, Surname, Male gives "japan surname".
            /// Without the tryAvoid list, repeated names are possible.
            /// </summary>
            public string GenerateRandomName(Agency agency, EType nameType, CrewMember.Gender gender)
            {
                var useGender = nameType is EType.Firstname || agency.type is Agency.Type.Russia;
                
                var reference = $"{agency.type}{(useGender ? $" {gender}" : string.Empty)} {nameType}".ToLowerInvariant();

                return GenerateRandomName(reference);
            }
        }

        /// <summary>
        /// Era-keyed article lists read by TryUnlockSpacepediaArticles(int).
        /// </summary>
        [Serializable]
        private class EraSpacepediaUnlock
        {
            public int era;
            public string[] unlocks;
        }

        [Serializable]
        private class AgencySpacepediaUnlock
        {
            public Agency.Type type;
            public string[] unlocks;
        }

        /// <summary>
        /// Read by GetAdditionalMissionUnlocks, where both agency type and milestone id must match.
        /// </summary>
        [Serializable]
        private class AgencyMilestoneSpacepediaUnlock
        {
            public Agency.Type type;
            public string milestoneID;
            public string[] unlocks;
        }

        /// <summary>
        /// A struct, so a state without an entry gives a default with a null sprite.
        /// </summary>
        [Serializable]
        public struct LaunchConditionSprite
        {
            public LaunchConditions.State state;
            public Sprite sprite;
        }

        [Serializable]
        public struct MissionModifierSprite
        {
            public MissionTemplate.RequestMissionType.EType type;
            public Sprite sprite;
        }
        
        [Serializable]
        public struct MissionTrainingSprite
        {
            public MissionTraining.EType type;
            public Sprite sprite;
        }

        /// <summary>
        /// `rating` is limited to 0–100 in the inspector, the same range GetRatingThresholdColour
        /// clamps its input to.
        /// </summary>
        [Serializable]
        private struct RatingThreshold
        {
            [Range(0, 100)]
            public int rating;
            public Color color;
        }
    }
}
