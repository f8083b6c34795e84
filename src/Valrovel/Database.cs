/*
 * Defines part of the nested game-data types: rectangle cell enumeration for plots, research
 * entries and their agency-dependent cost, a legacy research record, and payload definitions.
 * Research cost starts from the base cost, applies the agency multiplier, then gathers percentage
 * modifiers whose values are summed onto that scaled cost. Payload stats (modules, cost, build
 * time, reliability, crew, power) first check a variant chosen by variantIndex and fall back to
 * base fields. Mars mission payloads read threshold groups when a MarsReadiness is supplied.
 * Construction state lives in one integer: negative means temporary, zero means ready and positive
 * means under construction.
 */
using Valrovel.Common.Utilities;
using Valrovel.Model;
using Valrovel.View;
using Valrovel.View.Cinematics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valrovel
{
    public partial class Data
    {
        public partial struct Plot : System.IEquatable<Data.Plot>
        {
            /// <summary>
            /// Yields each cell of the w by h rectangle whose lower corner is (x, y), row by row
            /// with y outer and x inner. For example, x=2, y=3, w=2, h=1 gives (2,3) then (3,3). A
            /// zero or negative width or height yields nothing. Cells are produced lazily as the
            /// caller enumerates.
            /// </summary>
            public IEnumerable<IntVector2> GetCoordinates()
            {
                for(int y = this.y; y < this.y + h; y++)
                {
                    for(int x = this.x; x < this.x + w; x++)
                    {
                        yield return new IntVector2(x, y);
                    }
                }
            }

            /// <summary>
            /// Yields the ring of cells just outside the rectangle, without its four diagonal
            /// corners: the rows y+h and y-1 across the width, then the columns x+w and x-1 across
            /// the height. For x=0, y=0, w=2, h=1 this gives (0,1), (0,-1), (1,1), (1,-1), (2,0),
            /// (-1,0), which is 2w+2h cells. Nothing is clipped, so coordinates may be negative.
            /// </summary>
            public IEnumerable<IntVector2> GetBoundaryCoordinates()
            {
                for(int i = x; i < x + w; i++)
                {
                    yield return new IntVector2(i, y + h);
                    yield return new IntVector2(i, y - 1);
                }

                for(int i = y; i < y + h; i++)
                {
                    yield return new IntVector2(x + w, i);
                    yield return new IntVector2(x - 1, i);
                }
            }
        }

        [System.Serializable]
        public class Research
        {
            /// <summary>
            /// Matched against blueprint ids and passed to the simulation to find this research's
            /// tech-tree node.
            /// </summary>
            public string id;
            public bool unlockAtStart;
            public int cost;
            public int expertise;

            public float value;

            public string[] SpacepediaIDs;

            /// <summary>
            /// An empty set means no restriction, so every agency type passes IsValidForAgency.
            /// </summary>
            public HashSet<Agency.Type> validAgencies = new HashSet<Agency.Type>();

            public bool IsValidForAgency(Agency.Type type)
            {
                if(validAgencies.Count == 0)
                {
                    return true;
                }

                return validAgencies.Contains(type);
            }

            /// <summary>
            /// Convenience overload that discards the modifier breakdown and returns only the final
            /// cost.
            /// </summary>
            public int GetCost(Agency agency, Simulation sim, bool includeBoosts = true)
            {
                List<Model.Modifiers.ValueModifier> modifiers;
                return GetCost(agency, sim, out modifiers, includeBoosts);
            }

            /// <summary>
            /// Every modifier is built from the same scaled cost, newCost, so percentages add up
            /// instead of compounding. Their ModifiedValue amounts, whatever sign each one carries,
            /// are then summed onto it. For example, a scaled cost of 120 with modifier values of
            /// -12 and -6 returns 102. The out list lets callers show each contribution.
            /// </summary>
            public int GetCost(Agency agency, Simulation sim, out List<Model.Modifiers.ValueModifier> modifiers, bool includeBoosts = true)
            {
                modifiers = new List<Model.Modifiers.ValueModifier>();

                int newCost = cost;

                float agencyCostMultiplier = agency.researchCostMultiplier;

                // The agency multiplier is applied to the base cost before any modifier, and the
                // rounded result becomes the base value of every modifier created below.
                newCost = MathUtility.RoundToNearestInt(newCost * agencyCostMultiplier, 5);

                // Only research whose id matches a blueprint id gets the BuildingResearchScience
                // traits. This scans the whole blueprint list on each call.
                if(Data.instance.blueprints.Any(b => b.id == id))
                {
                    var agencyTraits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.BuildingResearchScience).ToList();
                    
                    foreach(var agencyTrait in agencyTraits)
                    {
                        modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.AgencyTrait, Model.Modifiers.EModifierCalc.Percentage, newCost, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
                    }
                }

                // With includeBoosts false, the node lookup, the milestone bonus and all
                // tree-specific modifiers are skipped, so only the blueprint trait modifiers can
                // apply.
                if(includeBoosts)
                {
                    var node = sim.GetNodeFromResearch(id);

                    if(agency.milestoneChallengeResearchBonus.IsNodeInTree(node))
                    {
                        float reductionMultiplier = sim.GetMilestoneChallengeResearchCostModifier(agency);

                        // This modifier has no id and is always given positive polarity, whatever
                        // multiplier the simulation returns.
                        modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.MilestoneChallenge, Model.Modifiers.EModifierCalc.Percentage, newCost, reductionMultiplier, null, Model.Modifiers.EPolarity.Positive));
                    }

                    TechTrees.TechTree.Type techTreeType = sim.GetTechTreeType(node);
                    // There is no default case, so a node in any other tree type gets no
                    // building-effect or trait modifiers from this switch.
                    switch(techTreeType)
                    {
                        case TechTrees.TechTree.Type.Base:

                            // The effect strength is divided by 100 to make it a fraction, so a
                            // strength of 20 becomes 0.2. The same conversion is used in the
                            // Missions and Vehicles cases.
                            float researchBoost = sim.GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Research_Boost_Buildings) / 100f;

                            modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.BuildingEffect, Model.Modifiers.EModifierCalc.Percentage, newCost, researchBoost));

                            var agencyTraitsBaseCosts = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.BaseResearchCosts).ToList();

                            foreach(var agencyTrait in agencyTraitsBaseCosts)
                            {
                                modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.AgencyTrait, Model.Modifiers.EModifierCalc.Percentage, newCost, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
                            }

                            break;

                        case TechTrees.TechTree.Type.Missions:

                            float missionsResearchBoost = sim.GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Research_Boost_Missions) / 100f;
                            
                            modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.BuildingEffect, Model.Modifiers.EModifierCalc.Percentage, newCost, missionsResearchBoost));

                            var agencyTraitsMissionCosts = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.MissionsResearchCosts).ToList();

                            foreach(var agencyTrait in agencyTraitsMissionCosts)
                            {
                                modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.AgencyTrait, Model.Modifiers.EModifierCalc.Percentage, newCost, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
                            }

                            break;

                        case TechTrees.TechTree.Type.Vehicles:

                            float vehiclesResearchEffectBoost = sim.GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Research_Boost_Vehicles) / 100f;
                            
                            modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.BuildingEffect, Model.Modifiers.EModifierCalc.Percentage, newCost, vehiclesResearchEffectBoost));

                            var agencyTraitsVehicleCosts = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.VehicleResearchCosts).ToList();

                            foreach(var agencyTrait in agencyTraitsVehicleCosts)
                            {
                                modifiers.Add(new Model.Modifiers.ValueModifier(Model.Modifiers.EModifierSource.AgencyTrait, Model.Modifiers.EModifierCalc.Percentage, newCost, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
                            }
                            break;
                    }
                }

                // An empty modifier list sums to zero, leaving the scaled cost unchanged.
                newCost += GetModifiersSum(modifiers);

                return newCost; 
            }
            
            private int GetModifiersSum(IEnumerable<Model.Modifiers.ValueModifier> modifiers)
            {
                return modifiers.Sum(modifier => modifier.ModifiedValue);
            }
        }

        /// <summary>
        /// Older research record kept alongside Research. It carries tree position, era,
        /// dependencies and an optional repeatable effect.
        /// </summary>
        [System.Obsolete]
        public class Research_Legacy
        {
            public string id;

            public int era;

            public string[] dependencies;

            [JsonProperty]
            public int cost;

            public int x;
            public int y;

            public enum Type
            {
                Booster,
                Supplementary,
                Upper_Stage,
                Payload,
                Rocket_Upgrade,
                Base_Tech,
                Crew_Payload,
                Initial,
                Vehicle_Upgrade
            }
            public Type type;

            public float expertise;

            public enum RepeatableEffect
            {
                Repeatable_None,
                Repeatable_Mars,
                Repeatable_Funds
            }

            public class Repeatable
            {
                public RepeatableEffect effect;
                public int value;
            }
            public Repeatable repeatable;

            public bool IsRepeatable
            {
                // True only when a repeatable entry exists and its effect is not Repeatable_None.
                get { return repeatable != null && repeatable.effect != RepeatableEffect.Repeatable_None; }
            }

            public void SetCost(int cost)
            {
                this.cost = cost;
            }

            /// <summary>
            /// Shows the localised name for the key "Name_" plus the id, followed by the raw id in
            /// parentheses.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} ({1})",
                    ScriptableObjectSingleton<Localisation>.instance.Localise(string.Concat("Name_", id)), id);

            }
        }

        [Serializable]
        public partial class Payload
        {
            /// <summary>
            /// Also serves as the default ResearchId and as part of the localisation key in
            /// ToString.
            /// </summary>
            public string id;

            [HideInInspector]
            public string guid;

            [Popup("GetPayloadNames")]
            public string modelName;

            [Popup("GetPayloadPreviewNames", convertObjectToStringMethodName: "FormatModelName")]
            public string modelNamePreviewOverride;
            
            [System.Obsolete]
            [FormerlySerializedAs("researchDepencies"), Popup("GetResearchIds", multiSelect: false)]
            public string[] researchDependencies = new string[0];

            /// <summary>
            /// When non-empty, this replaces id as the value returned by ResearchId.
            /// </summary>
            public string researchIdOverride;

            public Agency.Type[] agencyTypeDependencies;

            [Popup("GetFairingNames")]
            public string fairing;

            /// <summary>
            /// When set, reliability, crew and power come from the mars threshold groups, but only
            /// if a MarsReadiness is passed to the getter.
            /// </summary>
            public bool isMarsMissionPayload;
            [JsonProperty]
            public int cost;
            public int weight;

            /// <summary>
            /// These ids are resolved into Module objects by Modules and BaseModules. The Get…
            /// methods named in Popup attributes are referenced by string, so a rename must also be
            /// made in the attribute.
            /// </summary>
            [Popup("GetModuleIds", multiSelect: false)]
            public string[] moduleIds = new string[0];

            [JsonProperty]
            public CinematicOverride[] cinematicOverrides = new CinematicOverride[0];

            public int reliability;

            public PayloadReliabilityThresholdGroup marsMissionReliability;
            public int maxCrew;

            public PayloadCrewThresholdGroup marsMissionMaxCrew;
            public int powerCapacity;

            public PayloadPowerThresholdGroup marsMissionPowerCapacity;

            [HeaderAttribute("Payload Variants")]
            public Model.PayloadVariation.PayloadVariant[] variants;
            
            /// <summary>
            /// No range check is done here. Out-of-range values, including the default -1, make
            /// TryGetVariant return false.
            /// </summary>
            [JsonIgnore]
            public int VariantIndex
            {
                get { return variantIndex; }
                set { variantIndex = value; }
            }

            /// <summary>
            /// The base module lookup is cached in the modules field. It is rebuilt only while the
            /// cache is null or empty, so later edits to moduleIds are not seen once something has
            /// matched. If nothing matches, the lookup repeats on every read.
            /// </summary>
            [JsonIgnore]
            public Module[] Modules
            {
                get
                {
                    if(modules == null || modules.Length == 0)
                    {
                        modules = GameDataLoader.instance.GameData.modules.Where(
                            m => moduleIds.Any(
                                i => i == m.id)).ToArray();
                    }

                    Model.PayloadVariation.PayloadVariant variant;

                    // The variant works on a new list: modules matching its predicate are removed
                    // and its own modules are appended. The cached base array itself is never
                    // altered.
                    if(TryGetVariant(out variant) && variant.UseIfModules())
                    {
                        var originalModules = new List<Module>(modules);

                        Func<Module, bool> predicate = variant.GetModulePredicate();
                        
                        originalModules.RemoveAll(
                            m => predicate.Invoke(m));

                        originalModules.AddRange(variant.GetModules);

                        return originalModules.ToArray();
                    }

                    return modules;
                }
            }

            /// <summary>
            /// Unlike Modules, this lookup is uncached and ignores any variant.
            /// </summary>
            public Module[] BaseModules
            {
                get
                {
                    return GameDataLoader.instance.GameData.modules.Where(
                            m => moduleIds.Any(
                                i => i == m.id)).ToArray();
                }
            }
            
            /// <summary>
            /// Lazily filled by Modules and not set by Copy, so a copy rebuilds it on first use.
            /// </summary>
            private Module[] modules;
            
            /// <summary>
            /// Returns the cinematic id of the first override whose category matches, or null when
            /// none does.
            /// </summary>
            public string GetCinematicAssetOverrideId(CinematicSetup.ECategory category)
            {
                foreach(var cinematicOverride in this.cinematicOverrides)
                {
                    if(cinematicOverride.category == category)
                    {
                        return cinematicOverride.cinematicId;
                    }
                }

                return null;
            }

            /// <summary>
            /// Uses the stored variantIndex. A null or empty variants array, or an index outside 0
            /// to Length-1, returns false with a null variant.
            /// </summary>
            public bool TryGetVariant(out Model.PayloadVariation.PayloadVariant variant)
            {
                variant = null;

                if(variants == null || variants.Length == 0)
                {
                    return false;
                }

                if(variantIndex >= 0 && variantIndex < variants.Length)
                {
                    variant = variants[variantIndex];

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same checks as the overload above, but against the given index. It does not change
            /// variantIndex.
            /// </summary>
            public bool TryGetVariant(int index, out Model.PayloadVariation.PayloadVariant variant)
            {
                variant = null;

                if(variants == null || variants.Length == 0)
                {
                    return false;
                }

                if(index >= 0 && index < variants.Length)
                {
                    variant = variants[index];

                    return true;
                }

                return false;
            }

            [JsonIgnore]
            public Model.PayloadVariation.IPayloadVariation SelectedVaration
            {
                // A null array or negative index returns a new PayloadStandard on every read. An
                // index past the end falls back to the first variant: with two variants and index
                // 5, variants[0] is returned. With an empty array and index 0, FirstOrDefault
                // returns null.
                get
                {
                    if(variants == null || VariantIndex < 0)
                    {
                        return new Model.PayloadVariation.PayloadStandard();
                    }
                    else if(VariantIndex < 0 || VariantIndex >= variants.Length)
                    {
                        return variants.FirstOrDefault();
                    }
                    else
                    {
                        return variants[VariantIndex];
                    }
                }
            }

            [ObsoleteAttribute, HideInInspector, JsonIgnore]
            public Property[] properties = new Property[0];

            /// <summary>
            /// Used as the build time when no variant overrides it.
            /// </summary>
            [JsonProperty]
            public int buildTime = 1;

            /// <summary>
            /// A negative value means no modified time is set, so ModifiedBuildTime falls back to
            /// DefaultBuildTime.
            /// </summary>
            [JsonProperty]
            [HideInInspector]
            public int modifiedBuildTime = -1;

            /// <summary>
            /// -1 selects no variant, so every stat getter uses the base fields.
            /// </summary>
            [JsonProperty]
            public int variantIndex = -1;

            [JsonIgnore]
            public int DefaultBuildTime
            {
                get
                {
                    Model.PayloadVariation.PayloadVariant variant;

                    if(TryGetVariant(out variant) && variant.UseIfBuildTime())
                    {
                        return variant.GetBuildTime;
                    }

                    return buildTime;
                }
            }

            /// <summary>
            /// Assigning any negative value restores the fallback to DefaultBuildTime.
            /// </summary>
            [JsonIgnore]
            public int ModifiedBuildTime
            {
                get
                {
                    if(modifiedBuildTime < 0)
                    {
                        return DefaultBuildTime;
                    }
                    return modifiedBuildTime;
                }
                set
                {
                    modifiedBuildTime = value;
                }
            }

            [JsonProperty]
            public int remainingConstructionTime = -1;

            [JsonIgnore]
            public int RemainingConstructionTime
            {
                get
                {
                    return remainingConstructionTime;
                }
                // The setter is private. Outside code changes this value only through
                // SetRemainingConstructionTime and TickRemainingConstructionTime.
                private set
                {
                    remainingConstructionTime = value;
                }
            }

            /// <summary>
            /// IsTemp (negative), IsReady (zero) and IsUnderConstruction (positive) split every
            /// integer value, so exactly one of them is true at any time.
            /// </summary>
            [JsonIgnore]
            public bool IsTemp
            {
                get
                {
                    return RemainingConstructionTime < 0;
                }
            }

            [JsonIgnore]
            public bool IsReady
            {
                get
                {
                    return RemainingConstructionTime == 0;
                }
            }

            [JsonIgnore]
            public bool IsUnderConstruction { get { return RemainingConstructionTime > 0; } }

            [JsonProperty]
            public Model.ConstructionTraits.ConstructionTrait constructionTrait;

            /// <summary>
            /// Reading returns null until the payload is ready. Writing always stores the value, so
            /// a trait set during construction appears once the remaining time reaches zero.
            /// </summary>
            [JsonIgnore]
            public Model.ConstructionTraits.ConstructionTrait ConstructionTrait
            {
                get
                {
                    if(!IsReady)
                    {
                        return null;
                    }

                    return constructionTrait;
                }
                set
                {
                    constructionTrait = value;
                }
            }

            [System.Serializable]
            public class Module
            {
                public string id;

                public EType type;

                /// <summary>
                /// Range limits only the inspector slider. Values set from code or data are not
                /// clamped.
                /// </summary>
                [Range(0, 6)]
                public int rating;

                public bool isHiddenAtStart = false;

                public MissionAction[] actions;

                /// <summary>
                /// Actions are copied one by one through MissionAction.Copy, so the copy's array is
                /// independent of the original. isHiddenAtStart is not assigned, so the copy has
                /// false. A null actions array throws on Length.
                /// </summary>
                public Module Copy()
                {
                    Module module = new Module()
                    {
                        id = this.id,
                        type = this.type,
                        rating = this.rating,
                        actions = new MissionAction[this.actions.Length],
                    };

                    for(int i = 0; i < this.actions.Length; i++)
                    {
                        module.actions[i] = MissionAction.Copy(this.actions[i]);
                    }

                    return module;
                }

                /// <summary>
                /// Values are distinct powers of two, so types combine bitwise. For example, Crew |
                /// MarsFinal is 192.
                /// </summary>
                [System.Flags]
                public enum EType
                {
                    ShortRangeComms = 1,
                    LongRangeComms = 2,
                    OrbitalNavigation = 4,
                    TransferNavigation = 8,
                    PlanetaryObservation = 16,
                    StellarObservation = 32,
                    Crew = 64,
                    MarsFinal = 128
                }
            }

            public class Modifier
            {
                public EType type;
                public int amount;

                public Modifier(EType type, int amount)
                {
                    this.type = type;
                    this.amount = amount;
                }

                public enum EType
                {
                    Reliability
                }
            }

            [Serializable]
            public struct CinematicOverride
            {
                public CinematicSetup.ECategory category;

                [Popup("GetCinematicAssets", multiSelect: false)]
                public string cinematicId;

                private IEnumerable<string> GetCinematicAssets()
                {
                    return DataUtility.GetCinematicAssetIds(ModuleView.EType.Payload);
                }
            }

            [Serializable]
            public partial struct ModelOverride
            {
                [Popup("GetPayloadNames", multiSelect: false)]
                public string modelName;

                [Popup("GetPayloadNames", multiSelect: false)]
                public string modelNameOverride;

                /// <summary>
                /// Ids are lowercased, so the stored names compare in lower case.
                /// </summary>
                private IEnumerable<string> GetPayloadNames()
                {
                    foreach(string item in DataUtility.GetVehiclePartViewIds(ModuleView.EType.Payload))
                    {
                        yield return item.ToLowerInvariant();
                    }
                }
            }

            /// <summary>
            /// Offers the ids from the researchRework list as choices for researchDependencies.
            /// </summary>
            private IEnumerable<string> GetResearchIds()
            {
                foreach(Data.Research item in GameDataLoader.instance.GameData.researchRework)
                {
                    yield return item.id;
                }
            }
            
            private IEnumerable<string> GetModuleIds()
            {
                return DataUtility.GetModuleIds();
            }

            private IEnumerable<string> GetPayloadNames()
            {
                foreach(string item in DataUtility.GetVehiclePartViewIds(ModuleView.EType.Payload))
                {
                    yield return item.ToLowerInvariant();
                }
            }
            
            /// <summary>
            /// Offers part view ids first, then cinematic asset ids, all lowercased. An id found in
            /// both sources appears twice.
            /// </summary>
            private IEnumerable<string> GetPayloadPreviewNames()
            {
                foreach(string item in DataUtility.GetVehiclePartViewIds(ModuleView.EType.Payload))
                {
                    yield return item.ToLowerInvariant();
                }

                foreach(string item in DataUtility.GetCinematicAssetIds(ModuleView.EType.Payload))
                {
                    yield return item.ToLowerInvariant();
                }
            }

            private IEnumerable<string> GetModelNames()
            {
                foreach(string item in DataUtility.GetVehiclePartViewIds())
                {
                    yield return item.ToLowerInvariant();
                }
            }
            
            /// <summary>
            /// Keeps any lowercased model name containing "fairing". Because the names are already
            /// lowercased, matching does not depend on the original casing.
            /// </summary>
            private IEnumerable<string> GetFairingNames()
            {
                foreach(string item in GetModelNames())
                {
                    if(item.Contains("fairing"))
                    {
                        yield return item;
                    }
                }
            }

            /// <summary>
            /// Named as the converter on modelNamePreviewOverride's Popup. The argument is cast to
            /// string, so a non-string value throws.
            /// </summary>
            private string FormatModelName(object @object)
            {
                return ((string)@object).ReplaceFirst("_", "/");
            }
            
            public override string ToString()
            {
                return string.Format("PAYLOAD {0}",
                    ScriptableObjectSingleton<Localisation>.instance.Localise(string.Concat("Name_", id)));
            }

            /// <summary>
            /// Affordable when the simulation's payload cost for this mission is at most the
            /// agency's funds, so an exact match counts as ready.
            /// </summary>
            public bool IsReadyToBuild(Simulation simulation, Mission mission)
            {
                return simulation.GetMissionPayloadCost(mission.agency, this, mission) <= mission.agency.funds;
            }
            
            /// <summary>
            /// The mars threshold group wins only when a readiness is given and this is a mars
            /// payload. Otherwise a variant that UseIfReliability accepts overrides the base value.
            /// GetMaxCrew follows the same order.
            /// </summary>
            public int GetReliability(MarsReadiness marsReadiness)
            {
                if(marsReadiness != null)
                {
                    if(isMarsMissionPayload)
                    {
                        return marsMissionReliability.GetCurrent(marsReadiness).reliability;
                    }
                }

                Model.PayloadVariation.PayloadVariant variant;

                if(TryGetVariant(out variant) && variant.UseIfReliability())
                {
                    return variant.GetReliability;
                }

                return reliability;
            }

            public int GetMaxCrew(MarsReadiness marsReadiness)
            {
                if(marsReadiness != null)
                {
                    if(isMarsMissionPayload)
                    {
                        return marsMissionMaxCrew.GetCurrent(marsReadiness).maxCrew;
                    }
                }

                Model.PayloadVariation.PayloadVariant variant;

                if(TryGetVariant(out variant) && variant.UseIfCrew())
                {
                    return variant.GetMaxCrew;
                }

                return maxCrew;
            }

            /// <summary>
            /// The base or variant value, or the mars group value, is chosen first. Then every
            /// "Power" entry of a PayloadModification launch event is added. For example, a base of
            /// 10 with entries 5 and -3 returns 12. Other event types are ignored.
            /// </summary>
            public int GetPowerCapacity(MarsReadiness marsReadiness, Mission.LaunchResult.LaunchEvent launchEvent = null)
            {
                int output = powerCapacity;
                                
                if(marsReadiness != null && isMarsMissionPayload)
                {
                    output = marsMissionPowerCapacity.GetCurrent(marsReadiness).powerCapacity;
                }
                else
                {
                    Model.PayloadVariation.PayloadVariant variant;

                    if(TryGetVariant(out variant) && variant.UseIfPower())
                    {
                        output = variant.GetPower;
                    }
                }

                if(launchEvent != null && launchEvent.type == Mission.LaunchResult.LaunchEvent.Type.PayloadModification)
                {
                    foreach(var eventData in launchEvent.eventDatas)
                    {
                        if(eventData.target == "Power")
                        {
                            output += eventData.value;
                        }
                    }
                }

                return output;
            }

            /// <summary>
            /// Arrays and reference-typed fields such as variants, moduleIds, cinematicOverrides,
            /// the threshold groups and constructionTrait are shared with the original, not
            /// duplicated. The modules cache is not copied, and properties gets a fresh empty
            /// array.
            /// </summary>
            public Payload Copy()
            {
                return new Payload()
                {
                    id = this.id,
                    guid = Guid.NewGuid().ToString(),
                    modelName = this.modelName,
                    modelNamePreviewOverride = this.modelNamePreviewOverride,
                    agencyTypeDependencies = this.agencyTypeDependencies,
                    researchDependencies = this.researchDependencies,
                    moduleIds = this.moduleIds,
                    cinematicOverrides = this.cinematicOverrides,
                    fairing = this.fairing,
                    isMarsMissionPayload = this.isMarsMissionPayload,
                    buildTime = this.buildTime,
                    modifiedBuildTime = this.modifiedBuildTime,
                    RemainingConstructionTime = this.RemainingConstructionTime,
                    cost = this.cost,
                    reliability = this.reliability,
                    marsMissionReliability = marsMissionReliability,
                    weight = this.weight,
                    maxCrew = this.maxCrew,
                    marsMissionMaxCrew = this.marsMissionMaxCrew,
                    powerCapacity = this.powerCapacity,
                    marsMissionPowerCapacity = this.marsMissionPowerCapacity,
                    variants = this.variants,
                    variantIndex = this.variantIndex,
                    constructionTrait = this.constructionTrait,
                    researchIdOverride = this.researchIdOverride
                };
            }

            /// <summary>
            /// Any value is accepted. A negative one turns the payload back into a temporary one.
            /// </summary>
            public void SetRemainingConstructionTime(int newBuildTime)
            {
                RemainingConstructionTime = newBuildTime;
            }

            /// <summary>
            /// Clamped at zero: 3 ticked by 5 becomes 0. A temporary payload at -1 ticked by 1 also
            /// becomes 0 and so reads as ready.
            /// </summary>
            public void TickRemainingConstructionTime(int tick = 1)
            {
                RemainingConstructionTime = Mathf.Max(0, RemainingConstructionTime - tick);
            }

            [JsonIgnoreAttribute]
            public int Cost
            {
                // Returns the variant's cost when UseIfCost accepts the selected variant,
                // otherwise the base cost field.
                get
                {
                    Model.PayloadVariation.PayloadVariant variant;

                    if(TryGetVariant(out variant) && variant.UseIfCost())
                    {
                        return variant.GetCost;
                    }

                    return cost;
                }
            }

            public string ResearchId
            {
                get
                {
                    if(!string.IsNullOrEmpty(researchIdOverride))
                    {
                        return researchIdOverride;
                    }

                    return id;
                }
            }
        }
    }
}
