/*
 * Fills a tooltip section with label and value rows for either a vehicle part in the designer or a
 * research item in the tech tree. Initialise must run first to build the two row pools under
 * contentParent. Each refresh then runs SetDirty, one or more SetContent calls, then Clean, which
 * hides the whole object unless a setup method set hasContent. SetContent picks a path by context
 * type: part contexts read reliability from the designer state, and research contexts look up the
 * research's tech-tree node in the live simulation and pick a setup method by node type. Rows are
 * then striped with alternating colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using Valrovel.View.VehicleDesigner;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStats : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Parent under which both pools place their rows.
        /// </summary>
        [Header("Stats")]
        [SerializeField]
        private RectTransform contentParent;
        [SerializeField]
        private TutorialTooltipStatItem statItemTemplate;
        [SerializeField]
        private TutorialTooltipSliderStatItem statSliderItemTemplate;
        /// <summary>
        /// Alternating row backgrounds; SetBackgroundColors gives the first row colorA, the second
        /// colorB, and so on.
        /// </summary>
        [SerializeField]
        private Color colorA;
        [SerializeField]
        private Color colorB;

        /// <summary>
        /// Created in Initialise and used without null checks by every other method, so Initialise
        /// must run before SetDirty, Clean or SetContent.
        /// </summary>
        private ReusableSimplePooler<TutorialTooltipStatItem> statItemPooler;
        private ReusableSimplePooler<TutorialTooltipSliderStatItem> statSliderItemPooler;
        
        /// <summary>
        /// Cleared by SetDirty and set by any setup method that adds rows; Clean uses it to show or
        /// hide the whole section.
        /// </summary>
        private bool hasContent;
        
        #endregion
        
        #region Methods

        /// <summary>
        /// Both pools share contentParent, so stat rows and slider rows are siblings under one
        /// layout.
        /// </summary>
        public void Initialise()
        {
            statItemPooler = new ReusableSimplePooler<TutorialTooltipStatItem>(statItemTemplate, contentParent, 0, null);
            statSliderItemPooler = new ReusableSimplePooler<TutorialTooltipSliderStatItem>(statSliderItemTemplate, contentParent, 0, null);
        }
        
        /// <summary>
        /// Starts a refresh: marks both pools dirty and clears hasContent, so Clean hides this
        /// object unless a SetContent call in between adds rows.
        /// </summary>
        public void SetDirty()
        {
            statItemPooler.SetDirty();
            statSliderItemPooler.SetDirty();
            hasContent = false;
        }
        
        /// <summary>
        /// Ends a refresh. The object's active state follows hasContent, so a refresh that added no
        /// rows leaves the section hidden.
        /// </summary>
        public void Clean()
        {
            statItemPooler.Clean();
            statSliderItemPooler.Clean();
            
            gameObject.SetActive(hasContent);
        }

        /// <summary>
        /// A null context, or a context of any type other than the two handled below, adds no rows
        /// and leaves hasContent as SetDirty left it.
        /// </summary>
        public void SetContent(TutorialTooltipStatContext context)
        {
            if (context == null)
            {
                return;
            }

            // Each case binds a variable of the concrete type, so the call resolves to the
            // matching private overload instead of calling this method again.
            switch (context)
            {
                case TutorialTooltipResearchStatContext researchContext:
                    SetContent(researchContext);
                    break;
                case TutorialTooltipVehiclePartStatContext partLevelContext:
                    SetContent(partLevelContext);
                    break;
            }
        }

        /// <summary>
        /// Both the part and the designer state must be bound; if either is missing, no rows are
        /// added and the section stays hidden.
        /// </summary>
        private void SetContent(TutorialTooltipVehiclePartStatContext context)
        {
            var part = context.part;
            if (part == null)
            {
                return;
            }
            
            var state = context.state;
            if (state == null)
            {
                return;
            }
            
            SetupVehiclePartLevel(state, part);
        }

        /// <summary>
        /// Research rows need the running simulation from Controller.Instance; without it this
        /// returns before any rows are added or recoloured.
        /// </summary>
        private void SetContent(TutorialTooltipResearchStatContext context)
        {
            var research = context.research;
            if (research == null)
            {
                return;
            }
            
            if (!TryGetSimulation(out var sim))
            {
                return;
            }
            
            // A null node skips the switch, but SetBackgroundColors still runs below on whatever
            // rows already exist.
            var node = sim.GetNodeFromResearch(research, true);
            if (node != null)
            {
                // Cases are tested from top to bottom and the first type match wins.
                // Building-limit and mechanic nodes add no rows, so for them hasContent stays
                // false and Clean hides the section.
                switch (node)
                {
                    case BoosterTechNodeData _:
                        SetupResearchBooster(sim, context.agency, research);
                        break;
                    case BuildingLimitTechNodeData _:
                        SetupResearchBuildingLimit();
                        break;
                    case BuildingTechNodeData _:
                        SetupResearchBuilding(sim, context.agency, research);
                        break;
                    case MechanicTechNodeData _:
                        SetupResearchMechanic();
                        break;
                    case MissionTechNodeData _:
                        SetupResearchMission(sim, research);
                        break;
                    case PayloadTechNodeData _:
                        SetupResearchPayload(sim, context.agency, research);
                        break;
                    case SupplementaryTechNodeData _:
                        SetupResearchSupplementary(sim, context.agency, research);
                        break;
                    case UpperTechNodeData _:
                        SetupResearchUpper(sim, context.agency, research);
                        break;
                    case VehicleTechNodeData _:
                        SetupResearchVehicle(sim, context.agency, research);
                        break;
                    case EraNodeData eraNode:
                        SetupResearchEra(eraNode, sim, context.agency, research);
                        break;
                }
            }
            
            // Runs after all rows for this research are added, so every row gets its stripe
            // colour.
            SetBackgroundColors();
        }

        /// <summary>
        /// Shows the stats of the vehicle part whose id equals the research id. This lookup is an
        /// exact, case-sensitive match, while the mission, payload, supplementary, upper and
        /// vehicle lookups ignore case. If no part matches, nothing is added and hasContent is
        /// unchanged.
        /// </summary>
        private void SetupResearchBooster(Simulation sim, Agency agency, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;

            var vehiclePart = System.Array.Find(sim.gamedata.vehicleParts, p => p.id == research.id);
            if (vehiclePart != null)
            {
                var capacity = vehiclePart.capacity;
                // The simulation gives reliability as a percentage number; dividing by 100 lets
                // the {0:0%} format print it, so 85 becomes 0.85 and shows as "85%".
                var reliability = sim.GetAgencyPartBaseReliability(agency, vehiclePart) / 100f;
                var ratingIncrease = vehiclePart.ratingIncrease / 100f;
                // The last argument is true only when the part's type is Rocket.
                var buildTime = sim.GetAgencyPartBuildTime(agency, vehiclePart, null, vehiclePart.type == Data.VehiclePart.Type.Rocket);
                var buildCost = sim.GetAgencyPartBuildCost(agency, vehiclePart, null, null);
                
                // The size label is looked up by a key built from the part's size, in the form
                // "Module_Size_" followed by the size value.
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Size"), localisation.Localise($"Module_Size_{vehiclePart.size}"));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(capacity));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Reliability"), string.Format("<sprite name=LaunchReliability> {0:0%}", reliability));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_RatingIncrease"), string.Format("<sprite name=LaunchReliability> +{0:0%}", ratingIncrease));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost, false, true));
                
                // The upgrade points row only appears when the agency has at least one vehicle
                // upgrade.
                var upgrades = sim.GetAgencyVehicleUpgrades(agency);
                if (upgrades.Any())
                {
                    statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Upgrade_Points"), vehiclePart.upgradePoints.ToString());
                }

                hasContent = true;
            }
        }

        /// <summary>
        /// Adds no rows, so a building-limit node leaves the section hidden unless other rows were
        /// added in the same refresh.
        /// </summary>
        private void SetupResearchBuildingLimit()
        {
            return;
        }

        /// <summary>
        /// Shows cost, upkeep and construction time for the blueprint whose id exactly equals the
        /// research id. Unlike the other setups, it has no branch for a missing match and always
        /// sets hasContent.
        /// </summary>
        private void SetupResearchBuilding(Simulation sim, Agency agency, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            
            var building = System.Array.Find(sim.gamedata.blueprints, b => b.id == research.id);
            var buildingCost = sim.GetAgencyBuildingCost(agency, building, false);
            var buildingUpkeepCost = sim.GetAgencyBuildingUpkeepCost(agency, building);
            var buildingConstructionTime = sim.GetAgencyBuildingBuildTime(agency, building);
            
            statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_BuildingCost"), data.FormatCost(buildingCost, false, true));
            statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_BuildingUpkeep"), data.FormatCost(buildingUpkeepCost, false, true));
            statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_BuildingConstruction"), data.FormatTurnDuration(buildingConstructionTime, false));
            
            hasContent = true;
        }

        /// <summary>
        /// Adds no rows, for mechanic nodes and for era rewards of the Mechanic type.
        /// </summary>
        private void SetupResearchMechanic()
        {
            return;
        }

        /// <summary>
        /// Finds the mission template whose id matches the research id, ignoring case. Each reward
        /// row appears only when that reward is above zero, but the destination row is always added
        /// once a template is found.
        /// </summary>
        private void SetupResearchMission(Simulation sim, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            
            var missionTemplate = System.Array.Find(sim.gamedata.missionTemplates, m => string.Equals(m.id, research.id, StringComparison.OrdinalIgnoreCase));
            if (missionTemplate != null)
            {
                var totalRewards = missionTemplate.GetTotalMissionRewards();
                var rewardScience = totalRewards.science;
                var rewardPr = totalRewards.pr;
                var rewardFunds = totalRewards.funds;

                if (rewardScience > 0)
                {
                    // The science value and its turn count go into the localised sentence as named
                    // arguments. For example, 30 science over 3 turns passes value "30" and turns
                    // "3", after the Science sprite tag.
                    statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_MissionReward_Science"), "<sprite name=\"Science\"> " + localisation.Localise("MissionReward_TotalScience", new Dictionary<string, string>
                    {
                        { "value", rewardScience.ToString() },
                        { "turns", totalRewards.scienceTurns.ToString() }
                    }));
                }

                if (rewardPr > 0)
                {
                    statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_MissionReward_Support"), data.FormatSupport(rewardPr, false, false));
                }

                if (rewardFunds > 0)
                {
                    statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_MissionReward_Funds"), data.FormatCost(rewardFunds, false, true));
                }
                
                // The destination text key is built from the template's distance, in the form
                // "Distance_" followed by the distance and "_Long".
                statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_MissionDestination"), localisation.Localise($"Distance_{missionTemplate.distance}_Long"));
                
                hasContent = true;
            }
        }

        /// <summary>
        /// Finds the payload whose ResearchId matches the research id, ignoring case. The agency is
        /// read directly for marsReadinessCurrent, so the context must carry a non-null agency for
        /// payload research.
        /// </summary>
        private void SetupResearchPayload(Simulation sim, Agency agency, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            
            var payload = System.Array.Find(sim.gamedata.payloads, p => string.Equals(p.ResearchId, research.id, StringComparison.OrdinalIgnoreCase));
            if (payload != null)
            {
                // A percentage number divided by 100 for the percent format; 90 shows as "90%".
                var reliability = sim.GetAgencyPayloadReliability(agency, payload, null, default, null) / 100f;
                var maxCrew = payload.GetMaxCrew(agency.marsReadinessCurrent);
                var powerCapacity = payload.GetPowerCapacity(agency.marsReadinessCurrent, null);
                var buildTime = sim.GetAgencyPayloadBuildTime(agency, payload);

                statItemPooler.Reuse().Set(localisation.Localise("Payload_Reliability_Header"), string.Format("<sprite name=PayloadReliability> {0:0%}", reliability));
                statItemPooler.Reuse().Set(localisation.Localise("Payload_Stat_Mission_CrewCapacity"), string.Format("<sprite name=Crew> {0}", maxCrew));
                statItemPooler.Reuse().Set(localisation.Localise("Payload_Stat_Mission_Power"), string.Format("<sprite name=Power> {0}", powerCapacity));
                statItemPooler.Reuse().Set(localisation.Localise("Payload_Stat_Mission_Weight"), data.FormatWeight(payload.weight));
                statItemPooler.Reuse().Set(localisation.Localise("Payload_Stat_Mission_BuildTime"), data.FormatTurnDuration(buildTime, false));
                statItemPooler.Reuse().Set(localisation.Localise("Payload_Stat_Mission_Cost"), data.FormatCost(payload.Cost, false, true));
                
                hasContent = true;
            }
        }

        /// <summary>
        /// Unlike the booster, upper and vehicle setups, this shows the part's own reliability
        /// value as a bonus, not the agency's base reliability, and adds no size, rating or upgrade
        /// rows.
        /// </summary>
        private void SetupResearchSupplementary(Simulation sim, Agency agency, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            
            var vehiclePart = System.Array.Find(sim.gamedata.vehicleParts, p => string.Equals(p.id, research.id, StringComparison.OrdinalIgnoreCase));
            if (vehiclePart != null)
            {
                var capacity = vehiclePart.capacity;
                var buildTime = sim.GetAgencyPartBuildTime(agency, vehiclePart, null, vehiclePart.type == Data.VehiclePart.Type.Rocket);
                var buildCost = sim.GetAgencyPartBuildCost(agency, vehiclePart, null, null);
                
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(capacity));
                // The plus sign is part of the format text, so a reliability of 5 shows as "+5%".
                statItemPooler.Reuse().Set(localisation.Localise("ResearchTree_Stat_BonusReliability"), string.Format("<sprite name=LaunchReliability> +{0:0%}", vehiclePart.reliability / 100f));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost, false, true));
                
                hasContent = true;
            }
        }

        /// <summary>
        /// Uses the same rows as the vehicle setup except size, and adds a mass row before the
        /// destination row.
        /// </summary>
        private void SetupResearchUpper(Simulation sim, Agency agency, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            
            var vehiclePart = System.Array.Find(sim.gamedata.vehicleParts, p => string.Equals(p.id, research.id, StringComparison.OrdinalIgnoreCase));
            if (vehiclePart != null)
            {
                var capacity = vehiclePart.capacity;
                var reliability = sim.GetAgencyPartBaseReliability(agency, vehiclePart) / 100f;
                var ratingIncrease = vehiclePart.ratingIncrease / 100f;
                var buildTime = sim.GetAgencyPartBuildTime(agency, vehiclePart, null, vehiclePart.type == Data.VehiclePart.Type.Rocket);
                var buildCost = sim.GetAgencyPartBuildCost(agency, vehiclePart, null, null);
                
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(capacity));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Reliability"), string.Format("<sprite name=LaunchReliability> {0:0%}", reliability));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_RatingIncrease"), string.Format("<sprite name=LaunchReliability> +{0:0%}", ratingIncrease));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost, false, true));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Mass"), data.FormatWeight(vehiclePart.mass));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Destination"), localisation.Localise($"Distance_{vehiclePart.maxDistance}_Long"));
                
                var upgrades = sim.GetAgencyVehicleUpgrades(agency);
                if (upgrades.Any())
                {
                    statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Upgrade_Points"), vehiclePart.upgradePoints.ToString());
                }

                hasContent = true;
            }
        }
        
        /// <summary>
        /// Same rows as the booster setup, plus a destination row from the part's maxDistance; the
        /// part lookup here ignores case.
        /// </summary>
        private void SetupResearchVehicle(Simulation sim, Agency agency, Data.Research research)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            
            var vehiclePart = System.Array.Find(sim.gamedata.vehicleParts, p => string.Equals(p.id, research.id, StringComparison.OrdinalIgnoreCase));
            if (vehiclePart != null)
            {
                var capacity = vehiclePart.capacity;
                var reliability = sim.GetAgencyPartBaseReliability(agency, vehiclePart) / 100f;
                var ratingIncrease = vehiclePart.ratingIncrease / 100f;
                var buildTime = sim.GetAgencyPartBuildTime(agency, vehiclePart, null, vehiclePart.type == Data.VehiclePart.Type.Rocket);
                var buildCost = sim.GetAgencyPartBuildCost(agency, vehiclePart, null, null);
                
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Size"), localisation.Localise($"Module_Size_{vehiclePart.size}"));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(capacity));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Reliability"), string.Format("<sprite name=LaunchReliability> {0:0%}", reliability));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_RatingIncrease"), string.Format("<sprite name=LaunchReliability> +{0:0%}", ratingIncrease));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost, false, true));
                statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Effect_Destination"), localisation.Localise($"Distance_{vehiclePart.maxDistance}_Long"));
                
                var upgrades = sim.GetAgencyVehicleUpgrades(agency);
                if (upgrades.Any())
                {
                    statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_Upgrade_Points"), vehiclePart.upgradePoints.ToString());
                }

                hasContent = true;
            }
        }

        /// <summary>
        /// An era node shows the stats of its completion reward, passing the same research on to
        /// the matching setup method. Reward types with no case here add no rows.
        /// </summary>
        private void SetupResearchEra(EraNodeData node, Simulation sim, Agency agency, Data.Research research)
        {
            switch (node.completionReward.type)
            {
                case EraCompletionReward.EType.Booster:
                    SetupResearchBooster(sim, agency, research);
                    break;
                
                case EraCompletionReward.EType.Building:
                    SetupResearchBuilding(sim, agency, research);
                    break;
                
                case EraCompletionReward.EType.Mechanic:
                    SetupResearchMechanic();
                    break;
                
                case EraCompletionReward.EType.Mission:
                    SetupResearchMission(sim, research);
                    break;
            }
        }

        /// <summary>
        /// Two rows for a part in the vehicle designer. The base reliability from the designer
        /// state is formatted with 0% as returned, while the part's ratingIncrease is divided by
        /// 100 first, so 10 shows as "10%".
        /// </summary>
        private void SetupVehiclePartLevel(VehicleDesignerState state, Data.VehiclePart part)
        {
            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            
            var reliabilityIncrease = part.ratingIncrease / 100f;
            var baseReliability = state.GetPartBaseReliability(part);
            
            var baseReliabilityString = $"<sprite name=\"LaunchReliability\"> {baseReliability:0%}";
            // The sign prefix comes from MathUtility.GetSignString for the constant 1f, so it is
            // the same for every part and does not depend on reliabilityIncrease.
            var ratingIncreaseString = $"{MathUtility.GetSignString(1f, false)} <sprite name=\"LaunchReliability\"> {reliabilityIncrease:0%}";
            
            statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_BaseLaunchReliability"), baseReliabilityString);
            statItemPooler.Reuse().Set(localisation.Localise("Vehicle_Select_Part_RatingIncrease"), ratingIncreaseString);
            
            // Part rows are striped here because the research path's recolouring never runs for
            // part contexts.
            SetBackgroundColors();
            
            hasContent = true;
        }

        /// <summary>
        /// Only stat rows are striped. The counter is raised to 1 before the first row, so rows
        /// alternate colorA, colorB, colorA for counter values 1, 2, 3.
        /// </summary>
        private void SetBackgroundColors()
        {
            var color = 0;
            if (statItemPooler.Count > 0)
            {
                color++;
                statItemPooler.ForEach(item =>
                {
                    item.Background.color = color % 2 == 0 ? colorB : colorA;
                    color++;
                });
            }
        }
        
        /// <summary>
        /// Returns false and leaves simulation null when there is no Controller instance or it has
        /// no simulation.
        /// </summary>
        protected static bool TryGetSimulation(out Simulation simulation)
        {
            simulation = null;
            if (Controller.Instance == null || Controller.Instance.simulation == null)
            {
                return false;
            }
            simulation = Controller.Instance.simulation;
            return true;
        }

        #endregion
    }
}
