/*
 * Drives a research details panel that slides in and out and fills itself with the description and
 * stat rows of the current research node. The Setup methods read the shared Current, CurrentNode,
 * state and statPooler, so these must be set before any of them runs. SetupEra picks one of them
 * by the era's completion reward type. Each Setup method sets the description key, looks up the
 * matching template in the simulation's game data, and adds one pooled stat row per value.
 * RefreshFilterIcons separately shows which active mission or vehicle-design filters touch the
 * node. Show and Hide share the offset field and a single DOTween sequence, so a new call always
 * replaces the running animation.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using ViewData = Valrovel.ViewData;

namespace Valrovel.View.Research
{
    /// <summary>
    /// Marked obsolete, so the compiler warns at every use of this panel.
    /// </summary>
    [Obsolete]
    public class ResearchDetailsElement : MonoBehaviour
    {
        /// <summary>
        /// True from a Show call until the next Hide; Show and Hide use it to skip calls that would
        /// change nothing.
        /// </summary>
        public bool IsShowing { get; private set; }
        /// <summary>
        /// Cleared to null by Hide.
        /// </summary>
        public Data.Research Current { get; private set; }
        /// <summary>
        /// Read by GetNodePositionOffset, RefreshFilterIcons and every Setup method, so it must be
        /// non-null before any of them runs.
        /// </summary>
        public TechTrees.Runtime.TechNodeData CurrentNode { get; private set; }

        [Header("Details")]
        [SerializeField]
        private AutoLocalise researchName;
        [SerializeField]
        private AutoLocalise researchDesc;
        [SerializeField]
        private AutoVariables researchCost;
        [SerializeField]
        private LocalisationVariables researchEmphasisDesc;
        [SerializeField]
        private Color costDefaultColor;
        [SerializeField]
        private Color costBoostedColor;

        [Header("Stats")]
        [SerializeField]
        private ResearchTreeDetailsStat statTemplate;
        [SerializeField]
        private RectTransform statsParent;
        /// <summary>
        /// colorA and colorB alternate across stat row backgrounds in SetBackgroundColors.
        /// </summary>
        [SerializeField]
        private Color colorA;
        [SerializeField]
        private Color colorB;

        [Header("Filters")]
        [SerializeField]
        private GameObject filterContainer;
        [SerializeField]
        private GameObject vehicleDesignFilter;
        [SerializeField]
        private GameObject missionFilter;
        [SerializeField]
        private AutoLocalise filterMessage;
        [SerializeField]
        private RawImage vehicleImage;
        [SerializeField]
        private Image missionImage;

        [Header("Interaction")]
        [SerializeField]
        private Button confirmButton;
        [SerializeField]
        private AutoLocalise buttonText;

        [Header("Animation")]
        [SerializeField]
        private float showX;
        [SerializeField]
        private float hideX;
        /// <summary>
        /// Duration in seconds of both tweens; Show and Hide use 0 instead when called with
        /// instant.
        /// </summary>
        [SerializeField]
        private float tweenTime = 0.25f;
        [SerializeField]
        private Ease tweenEase = Ease.InOutQuad;
        private RectTransform rt;

        /// <summary>
        /// Inputs to GetNodePositionOffset: nodes at column minColumn or beyond get maxOffset,
        /// earlier columns get minOffset.
        /// </summary>
        [Header("Content Offset")]
        [SerializeField]
        private float minOffset = 264f;
        [SerializeField]
        private int minColumn = 6;
        [SerializeField]
        private float maxOffset = 800f;
        /// <summary>
        /// Last offset passed to Show. Positive infinity means none: the difference from any finite
        /// offset is infinite and never under Mathf.Epsilon, so the next Show is not skipped.
        /// </summary>
        private float offset = float.PositiveInfinity;

        private RectTransform contentRt;

        private ResearchTreeNode node;
        private ResearchTreeState state;

        /// <summary>
        /// Hands out the stat rows that the Setup methods fill; row order on screen follows the
        /// order of Get calls.
        /// </summary>
        private SimplePooler<ResearchTreeDetailsStat> statPooler;

        /// <summary>
        /// Kept so the next Show or Hide can kill it, leaving only one sequence driving the
        /// RectTransforms.
        /// </summary>
        private Tween showHideTween;

        /// <summary>
        /// Returns how far the content is shifted for the current node. For example, with the
        /// defaults a node in column 7 gets 800 and a node in column 3 gets 264.
        /// </summary>
        private float GetNodePositionOffset()
        {
            if (CurrentNode is TechTrees.Runtime.EraNodeData)
            {
                return 0f; // Whole panel should be rendered to the right.
            }
            else
            {
                // The comparison is inclusive, so column 6 already counts as a late column and
                // gets maxOffset.
                return CurrentNode.column >= minColumn ? maxOffset : minOffset;
            }
        }

        /// <summary>
        /// Works out whether any id of the current node appears in the mission set or in the design
        /// set, then shows the matching indicators and message. Matching uses the comparers of the
        /// sets passed in.
        /// </summary>
        public void RefreshFilterIcons(HashSet<string> missionParts, HashSet<string> designParts)
        {
            // Update components.
            bool anyMissionPart = false;
            // Stops at the first id found, so the flag only says whether there was any match at
            // all.
            foreach (string id in CurrentNode.GetIds())
            {
                if (missionParts.Contains(id))
                {
                    anyMissionPart = true;
                    break;
                }
            }
            // Each filter indicator is shown on its own, and the container is shown when either
            // one is.
            missionFilter.SetActive(anyMissionPart);

            bool anyDesignPart = false;
            foreach (string id in CurrentNode.GetIds())
            {
                if (designParts.Contains(id))
                {
                    anyDesignPart = true;
                    break;
                }
            }
            vehicleDesignFilter.SetActive(anyDesignPart);

            // Update container.
            filterContainer.SetActive(anyMissionPart || anyDesignPart);

            // Update indicators.
            missionImage.gameObject.SetActive(false);
            // Both images start hidden; each branch below shows only the ones it can fill.
            vehicleImage.gameObject.SetActive(false);

            // The four branches cover both filters, design only, mission only and neither. Each
            // branch sets its own message key and only the variables that message uses.
            if (anyMissionPart && anyDesignPart)
            {
                // Set message.
                filterMessage.gameObject.SetActive(true);
                // Message key for a node that both filters touch; its variables name the vehicle
                // and the mission.
                filterMessage.tag = "ResearchTree_Details_MissionDesignFilter";

                // Set variables.
                var vehicle = state.Agency.vehicles.FirstOrDefault(v => v.GetParts().Any(p => designParts.Contains(p.id)));
                // The vehicle is the first agency vehicle with any part in the design set. When
                // none is found its name is passed as an empty string and no blueprint is
                // requested, so the vehicle image stays hidden.
                filterMessage.variables.Set("vehicle", vehicle != null ? vehicle.Name : string.Empty, "mission", state.FilteredMission.template.id);

                // Get vehicle blueprint.
                if (vehicle != null) MonoBehaviourSingleton<Bundles>.instance.GetBlueprint(vehicle, tex => { vehicleImage.texture = tex; vehicleImage.gameObject.SetActive(true); });

                // Get mission icon.
                if (state.FilteredMission != null)
                {
                    // The mission icon is looked up from the filtered mission's template id.
                    missionImage.sprite = ViewData.GetMilestoneSprite(state.FilteredMission.template.id);
                    missionImage.gameObject.SetActive(true);
                }
            }
            else if (anyDesignPart)
            {
                // Set message.
                filterMessage.gameObject.SetActive(true);
                // Design-only message; it takes just the vehicle variable, and the vehicle is
                // chosen the same way as above.
                filterMessage.tag = "ResearchTree_Details_DesignFilter";

                // Set variables.
                var vehicle = state.Agency.vehicles.FirstOrDefault(v => v.GetParts().Any(p => designParts.Contains(p.id)));
                // When a vehicle is found, the blueprint callback assigns the texture and shows
                // the image; until it runs the image stays hidden.
                filterMessage.variables.Set("vehicle", vehicle != null ? vehicle.Name : string.Empty);

                // Get vehicle blueprint.
                if (vehicle != null) MonoBehaviourSingleton<Bundles>.instance.GetBlueprint(vehicle, tex => { vehicleImage.texture = tex; vehicleImage.gameObject.SetActive(true); });
            }
            else if (anyMissionPart)
            {
                // Set message.
                filterMessage.gameObject.SetActive(true);
                // Mission-only message; it takes just the mission variable.
                filterMessage.tag = "ResearchTree_Details_MissionFilter";

                // Set variables.
                filterMessage.variables.Set("mission", state.FilteredMission.template.id);

                // Set mission icon.
                if (state.FilteredMission != null)
                {
                    missionImage.sprite = ViewData.GetMilestoneSprite(state.FilteredMission.template.id);
                    missionImage.gameObject.SetActive(true);
                }
            }
            else
            {
                // With no match the message and both images are hidden as well as the container.
                filterMessage.gameObject.SetActive(false);
                missionImage.gameObject.SetActive(false);
                vehicleImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns a set of parts into a set of their ids. A null set gives an empty set with the
        /// default comparer. Otherwise the ids go into a case-insensitive set, so ids that differ
        /// only in case become one entry, and null parts are skipped.
        /// </summary>
        private static HashSet<string> PartsToIds(HashSet<Data.VehiclePart> parts)
        {
            if (parts == null) return new HashSet<string>();
            HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Data.VehiclePart part in parts)
            {
                if (part != null) ids.Add(part.id);
            }
            return ids;
        }

        /// <summary>
        /// Gives the stat rows alternating backgrounds, counting from 1.
        /// </summary>
        private void SetBackgroundColors()
        {
            int i = 0;
            // The counter is incremented before the test, so the first row gets 1 (odd, colorB),
            // the second gets 2 (colorA), and so on.
            if (statPooler.Count > 0) statPooler.ForEach(item => item.Background.color = (++i % 2 == 0 ? colorA : colorB));
        }

        /// <summary>
        /// Fills the description and stats for a booster part. When no vehicle part matches
        /// Current.id, only the description key is set.
        /// </summary>
        private void SetupBooster()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            // The id must match exactly, including case; the part-based Setup methods further down
            // compare with OrdinalIgnoreCase.
            var template = Array.Find(state.Simulation.gamedata.vehicleParts, p => p.id == Current.id);
            if(template != null)
            {
                var size = template.capacity;
                // Reliability values are divided by 100 because the {0:0%} format multiplies by
                // 100 again. For example, 85 becomes 0.85 and shows as "85%".
                float reliability = state.Simulation.GetAgencyPartBaseReliability(state.Agency, template) / 100f;
                float reliabilityIncrease = template.ratingIncrease / 100f;
                // The last argument is true only for rocket-type parts, so build time is computed
                // differently for them.
                int buildTime = state.Simulation.GetAgencyPartBuildTime(state.Agency, template, null, template.type == Data.VehiclePart.Type.Rocket);
                int buildCost = state.Simulation.GetAgencyPartBuildCost(state.Agency, template, null, null);
                // Size and capacity rows come first, then reliability, rating increase, build time
                // and build cost, in that order on screen.
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Size"), loc.Localise("Module_Size_" + template.size));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(size));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Reliability"), string.Format("<sprite name=Reliability> {0:0%}", reliability));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_RatingIncrease"), string.Format("<sprite name=Reliability> +{0:0%}", reliabilityIncrease));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost));

                // The upgrade points row appears only once the agency has completed the
                // "Mechanic_Upgrades" research.
                if (state.Simulation.HasAgencyCompletedResearch(state.Agency, "Mechanic_Upgrades"))
                {
                    int upgradePoints = template.upgradePoints;
                    statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Upgrade_Points"), upgradePoints.ToString());
                }
            }
        }

        /// <summary>
        /// Sets a description that names the building whose limit this research raises.
        /// </summary>
        private void SetupBuildingLimit()
        {
            // Get building id.
            var buildingId = Current.id.Substring(0, Current.id.Length - "_LimitX".Length);
            // The building id is Current.id with its last 7 characters (the length of "_LimitX")
            // removed. For example, "Lab_Limit2" gives "Lab" and the variable becomes "Name_Lab".
            // An id shorter than 7 characters makes Substring throw ArgumentOutOfRangeException.
            var name = "Name_" + buildingId;

            // Set variables.
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            researchDesc.variables.Set("building", name);
        }

        /// <summary>
        /// Fills the description, the cost, upkeep and build time rows, and an emphasised
        /// description for a building blueprint found by exact id.
        /// </summary>
        private void SetupBuilding()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            var template = Array.Find(state.Simulation.gamedata.blueprints, b => b.id == Current.id);
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            // Falls back to 0 when there is no blueprint or it has no effect, so the description
            // variable is always set.
            int buildingEffectStrength = (template != null && template.effect != null) ? template.effect.strength : 0;
            researchDesc.variables.Set("value", buildingEffectStrength);

            // Stats.
            int buildCost = state.Simulation.GetAgencyBuildingCost(state.Agency, template, isRebuild: false);
            int buildUpkeep = state.Simulation.GetAgencyBuildingUpkeepCost(state.Agency, template);
            int buildTime = state.Simulation.GetAgencyBuildingBuildTime(state.Agency, template);

            statPooler.Get().Set(loc.Localise("ResearchTree_Stat_BuildingCost"), data.FormatCost(buildCost));
            statPooler.Get().Set(loc.Localise("ResearchTree_Stat_BuildingUpkeep"), data.FormatCost(buildUpkeep));
            statPooler.Get().Set(loc.Localise("ResearchTree_Stat_BuildingConstruction"), data.FormatTurnDuration(buildTime, useYears: false));

            // Description.
            researchEmphasisDesc.Set("desc", loc.Localise("Description_" + Current.id, new Dictionary<string, string> { { "value", buildingEffectStrength.ToString() } }));
            // The emphasised description uses the "Description_" key for this id, with the same
            // strength in its value placeholder, and is shown only by this Setup method.
            researchEmphasisDesc.gameObject.SetActive(true);
        }

        /// <summary>
        /// Mechanic rewards have no stats, so only the description key is set.
        /// </summary>
        private void SetupMechanic()
        {
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
        }

        /// <summary>
        /// Lists the rewards and destination of a mission template, matched by id ignoring case.
        /// </summary>
        private void SetupMission()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            var template = Array.Find(state.Simulation.gamedata.missionTemplates, m => string.Equals(m.id, Current.id, StringComparison.OrdinalIgnoreCase));
            if (template != null)
            {
                // The total rewards are summed by the template, and the science, support and funds
                // rows each appear only when that total is above zero.
                var reward = template.GetTotalMissionRewards();
                int science = reward.science;
                int support = reward.pr;
                int funds = reward.funds;

                // The science row also shows how many turns the science is paid over, passed to
                // the localiser as the "turns" placeholder.
                if (science > 0) statPooler.Get().Set(loc.Localise("ResearchTree_Stat_MissionReward_Science"), "<sprite name=\"Science\"> " + loc.Localise("MissionReward_TotalScience", new Dictionary<string, string> { { "value", science.ToString() }, { "turns", reward.scienceTurns.ToString() } }));
                if (support > 0) statPooler.Get().Set(loc.Localise("ResearchTree_Stat_MissionReward_Support"), data.FormatSupport(support));
                if (funds > 0) statPooler.Get().Set(loc.Localise("ResearchTree_Stat_MissionReward_Funds"), data.FormatCost(funds));

                // The destination row always appears for a found template; its key is built from
                // the distance, for example a distance value of X gives the key "Distance_X_Long".
                statPooler.Get().Set(loc.Localise("ResearchTree_Stat_MissionDestination"), loc.Localise(string.Format("Distance_{0}_Long", template.distance)));
            }
        }

        /// <summary>
        /// Shows reliability, crew and power capacity, weight, build time and cost for a payload
        /// template, matched by id ignoring case.
        /// </summary>
        private void SetupPayload()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            var template = Array.Find(state.Simulation.gamedata.payloads, p => string.Equals(p.id, Current.id, StringComparison.OrdinalIgnoreCase));
            if(template != null)
            {
                float reliability = state.Simulation.GetAgencyPayloadReliability(state.Agency, template) / 100f;
                // Crew and power capacity both depend on the agency's current Mars readiness, so
                // these rows can change between calls.
                int crewCap = template.GetMaxCrew(state.Agency.marsReadinessCurrent);
                int powerCap = template.GetPowerCapacity(state.Agency.marsReadinessCurrent);
                int buildTime = state.Simulation.GetAgencyPayloadBuildTime(state.Agency, template);
                int buildCost = template.Cost;

                statPooler.Get().Set(loc.Localise("Payload_Reliability_Header"), string.Format("<sprite name=Reliability> {0:0%}", reliability));
                statPooler.Get().Set(loc.Localise("Payload_Stat_Mission_CrewCapacity"), string.Format("<sprite name=Crew> {0}", crewCap));
                statPooler.Get().Set(loc.Localise("Payload_Stat_Mission_Power"), string.Format("<sprite name=Power> {0}", powerCap));
                statPooler.Get().Set(loc.Localise("Payload_Stat_Mission_Weight"), data.FormatWeight(template.weight));
                statPooler.Get().Set(loc.Localise("Payload_Stat_Mission_BuildTime"), Data.instance.FormatTurnDuration(buildTime, useYears: false));
                statPooler.Get().Set(loc.Localise("Payload_Stat_Mission_Cost"), data.FormatCost(buildCost));
            }
        }

        /// <summary>
        /// For supplementary parts, shows the template's own reliability as a bonus with a plus
        /// sign (for example 5 gives "+5%") instead of the agency's base reliability.
        /// </summary>
        private void SetupSupplementary()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            var template = Array.Find(state.Simulation.gamedata.vehicleParts, p => string.Equals(p.id, Current.id, StringComparison.OrdinalIgnoreCase));
            if (template != null)
            {
                var size = template.capacity;
                float reliability = state.Simulation.GetAgencyPartBaseReliability(state.Agency, template) / 100f;
                float reliabilityIncrease = template.ratingIncrease / 100f;
                int buildTime = state.Simulation.GetAgencyPartBuildTime(state.Agency, template, null, template.type == Data.VehiclePart.Type.Rocket);
                int buildCost = state.Simulation.GetAgencyPartBuildCost(state.Agency, template, null, null);
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(size));
                // The template reliability is divided by 100 for the percent format, as for the
                // other reliability rows.
                statPooler.Get().Set(loc.Localise("ResearchTree_Stat_BonusReliability"), string.Format("<sprite name=Reliability> +{0:0%}", template.reliability / 100f));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost));
            }
        }

        /// <summary>
        /// Upper-stage stats: the same rows as a vehicle part minus size, plus a mass row, a
        /// destination row based on maxDistance, and upgrade points when unlocked.
        /// </summary>
        private void SetupUpper()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            var template = Array.Find(state.Simulation.gamedata.vehicleParts, p => string.Equals(p.id, Current.id, StringComparison.OrdinalIgnoreCase));
            if (template != null)
            {
                var size = template.capacity;
                float reliability = state.Simulation.GetAgencyPartBaseReliability(state.Agency, template) / 100f;
                float reliabilityIncrease = template.ratingIncrease / 100f;
                int buildTime = state.Simulation.GetAgencyPartBuildTime(state.Agency, template, null, template.type == Data.VehiclePart.Type.Rocket);
                int buildCost = state.Simulation.GetAgencyPartBuildCost(state.Agency, template, null, null);
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(size));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Reliability"), string.Format("<sprite name=Reliability> {0:0%}", reliability));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_RatingIncrease"), string.Format("<sprite name=Reliability> +{0:0%}", reliabilityIncrease));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost));
                // Mass uses the same weight formatting as capacity.
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Mass"), data.FormatWeight(template.mass));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Destination"), loc.Localise(string.Format("Distance_{0}_Long", template.maxDistance)));

                if (state.Simulation.HasAgencyCompletedResearch(state.Agency, "Mechanic_Upgrades"))
                {
                    int upgradePoints = template.upgradePoints;
                    statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Upgrade_Points"), upgradePoints.ToString());
                }
            }
        }

        /// <summary>
        /// Vehicle-part stats: the same six rows as a booster plus a destination row built from the
        /// part's maxDistance, with upgrade points still last.
        /// </summary>
        private void SetupVehicle()
        {
            var loc = ScriptableObjectSingleton<Localisation>.instance;
            var data = Data.instance;
            researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
            var template = Array.Find(state.Simulation.gamedata.vehicleParts, p => string.Equals(p.id, Current.id, StringComparison.OrdinalIgnoreCase));
            if (template != null)
            {
                var size = template.capacity;
                float reliability = state.Simulation.GetAgencyPartBaseReliability(state.Agency, template) / 100f;
                float reliabilityIncrease = template.ratingIncrease / 100f;
                int buildTime = state.Simulation.GetAgencyPartBuildTime(state.Agency, template, null, template.type == Data.VehiclePart.Type.Rocket);
                int buildCost = state.Simulation.GetAgencyPartBuildCost(state.Agency, template, null, null);
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Size"), loc.Localise("Module_Size_" + template.size));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Capacity"), data.FormatWeight(size));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Reliability"), string.Format("<sprite name=Reliability> {0:0%}", reliability));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_RatingIncrease"), string.Format("<sprite name=Reliability> +{0:0%}", reliabilityIncrease));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Time"), data.FormatTurnDuration(buildTime, true));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Build_Cost"), data.FormatCost(buildCost));
                statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Effect_Destination"), loc.Localise(string.Format("Distance_{0}_Long", template.maxDistance)));

                if (state.Simulation.HasAgencyCompletedResearch(state.Agency, "Mechanic_Upgrades"))
                {
                    int upgradePoints = template.upgradePoints;
                    statPooler.Get().Set(loc.Localise("Vehicle_Select_Part_Upgrade_Points"), upgradePoints.ToString());
                }
            }
        }

        /// <summary>
        /// Chooses the Setup method from the era's completion reward type. Each one reads Current
        /// and CurrentNode, not the node passed in.
        /// </summary>
        private void SetupEra(TechTrees.Runtime.EraNodeData node)
        {
            switch (node.completionReward.type)
            {
                case TechTrees.Runtime.EraCompletionReward.EType.Booster:
                    // Fetch part from simulation.
                    SetupBooster();
                    break;
                case TechTrees.Runtime.EraCompletionReward.EType.Building:
                    SetupBuilding();
                    break;
                case TechTrees.Runtime.EraCompletionReward.EType.Mechanic:
                    SetupMechanic();
                    break;
                case TechTrees.Runtime.EraCompletionReward.EType.Mission:
                    SetupMission();
                    break;  
                // Any other reward type gets only the description key, with Current.value as its
                // "value" variable.
                default:
                    researchDesc.tag = CurrentNode.GetNodeDescLocalisation(state.Agency.type, state.Simulation);
                    researchDesc.variables.Set("value", Current.value);
                    break;
            }
        }

        /// <summary>
        /// Slides the panel to showX and moves the content left by offset while widening it to
        /// offset. For example, offset 264 puts the content at X -264 with width 264. The panel and
        /// the content are each animated only when their RectTransform is set.
        /// </summary>
        public void Show(float offset, bool instant = false, bool force = false)
        {
            // Skips a repeat call while already showing with the same offset, unless force is set;
            // a new offset always re-runs the animation.
            if (IsShowing && !force && Mathf.Abs(this.offset - offset) < Mathf.Epsilon)
            {
                return;
            }

            // Stored before the tween starts so that a repeat call during the animation is already
            // skipped.
            this.offset = offset;

            // Killing the previous sequence stops a running Hide from fighting this one over the
            // same properties.
            showHideTween?.Kill();

            // A duration of 0 still goes through a sequence, so instant and animated calls follow
            // the same path.
            float duration = instant ? 0 : tweenTime;
            // Join runs all the tweens at the same time; the content keeps its current height and
            // only its width changes.
            var seq = DOTween.Sequence();
            if (rt != null)
            {
                seq.Join(rt.DOAnchorPosX(showX, duration).SetEase(tweenEase));
            }
            if (contentRt != null)
            {
                seq.Join(contentRt.DOAnchorPosX(-offset, duration).SetEase(tweenEase));
                seq.Join(contentRt.DOSizeDelta(new Vector2(offset, contentRt.sizeDelta.y), duration).SetEase(tweenEase));
            }
            showHideTween = seq;

            IsShowing = true;
        }

        /// <summary>
        /// Slides the panel to hideX and collapses the content to X 0 and width 0. It returns early
        /// when already hidden, unless force is set.
        /// </summary>
        public void Hide(bool instant = false, bool force = false)
        {
            if (!IsShowing && !force)
            {
                return;
            }

            // Reset so that the next Show is never skipped by the equality check.
            offset = float.PositiveInfinity;

            // Kills any Show still running so its final positions do not override these.
            showHideTween?.Kill();

            float duration = instant ? 0 : tweenTime;
            var seq = DOTween.Sequence();
            if (rt != null)
            {
                seq.Join(rt.DOAnchorPosX(hideX, duration).SetEase(tweenEase));
            }
            if (contentRt != null)
            {
                // X 0 and width 0 undo the shift and widening that Show applied.
                seq.Join(contentRt.DOAnchorPosX(0, duration).SetEase(tweenEase));
                seq.Join(contentRt.DOSizeDelta(new Vector2(0, contentRt.sizeDelta.y), duration).SetEase(tweenEase));
            }
            showHideTween = seq;

            IsShowing = false;

            // Current and the filter container are cleared at once, not when the tween ends.
            Current = null;
            filterContainer.SetActive(false);
        }
    }
}
