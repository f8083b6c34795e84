/*
 * Covers scenario setup, tech-tree and mission lookups, vehicle design search, diplomacy scaling
 * and joint-mission request generation for the simulation. Scenario setup is split into three
 * private steps. UniverseApplyScenario sets the turn and shuffles events,
 * UniverseApplyScenarioModification widens each agency setup's completedResearch, and
 * UniverseApplyScenarioLate reads that same array to replay research. The modification step must
 * therefore run before the late step for its added research to take effect. Lookups by id go
 * through gamedata caches or walk gamedata.techTrees in order. Joint-mission helpers build
 * per-agency MissionTemplateInstance objects with a 0.5 contribution, check prerequisites, and
 * push request messages through history.Enqueue followed by history.Step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using static Valrovel.Data.Rules.DiplomaticEffects;
using UnityEngine;
using static Valrovel.Data;
using Valrovel.Control;
using XNode;
using DG.Tweening;
using Valrovel.Common;
using Valrovel.Common.Utilities;
using System.Text.RegularExpressions;

using Random = UnityEngine.Random;

namespace Valrovel.View
{
    public partial class Simulation
    {
        
        /// <summary>
        /// Sums appliedPercentage per effect type and returns at most one entry each, in the order
        /// IncreasedFunding, JointMissionBudget, Research; any other effect type is ignored.
        /// IncreasedFundingRoadToMars adds to the IncreasedFunding total only when
        /// IsAgencyAheadInMarsReadiness(other, agency) holds. Example: Research 5 and Research 5
        /// plus IncreasedFunding 10 give [IncreasedFunding 10, Research 10].
        /// </summary>
        public List<AppliedEffect> StackDiplomacyEffects(Agency agency, Agency other, AppliedEffect[] effects)
        {
            var results = new List<AppliedEffect>();
            
            var increasedFunding = 0f;
            var research = 0f;
            var independentMissions = 0f;

            foreach (var e in effects)
            {
                switch (e.effect)
                {
                    // JointMissionBudget totals are gathered in independentMissions and re-emitted
                    // under JointMissionBudget below.
                    case EffectType.JointMissionBudget:
                        independentMissions += e.appliedPercentage;
                        break;
                    case EffectType.Research:
                        research += e.appliedPercentage;
                        break;
                    case EffectType.IncreasedFundingRoadToMars:
                        if(IsAgencyAheadInMarsReadiness(other, agency))
                            increasedFunding += e.appliedPercentage;
                        break;
                    case EffectType.IncreasedFunding:
                        increasedFunding += e.appliedPercentage;
                        break;
                }
            }

            // Totals that cancel, such as +10 and -10, produce no entry at all rather than a
            // zero-valued effect.
            if (Math.Abs(increasedFunding) > Mathf.Epsilon)
            {
                results.Add(new AppliedEffect { effect = EffectType.IncreasedFunding , appliedPercentage = increasedFunding});
            }
            
            if (Math.Abs(independentMissions) > Mathf.Epsilon)
            {
                results.Add(new AppliedEffect { effect = EffectType.JointMissionBudget, appliedPercentage = independentMissions});
            }
            
            if (Math.Abs(research) > Mathf.Epsilon)
            {
                results.Add(new AppliedEffect { effect = EffectType.Research, appliedPercentage = research});
            }

            return results;
        }
        
        /// <summary>
        /// Returns null for an unknown id and logs an error unless silent is set. Callers such as
        /// UniverseApplyScenarioLate pass the result on without a null check.
        /// </summary>
        public Data.Research GetResearch(string id, bool silent = false)
        {
            if (!gamedata.researchCache.ContainsKey(id))
            {
                if(!silent)
                    Debug.LogError("Couldn't find research with id: '"+id+"'");
                return null;
            }

            return gamedata.researchCache[id];
        }

        /// <summary>
        /// Same lookup pattern as GetResearch, over the mission template cache.
        /// </summary>
        public MissionTemplate GetMissionTemplate(string id, bool silent = false)
        {
            if (!gamedata.missionTemplateCache.ContainsKey(id))
            {
                if(!silent)
                    Debug.LogError("Couldn't find mission with id: '"+id+"'");
                return null;
            }

            return gamedata.missionTemplateCache[id];
        }

        /// <summary>
        /// Enumerates candidate designs in three shapes: a lone rocket, a booster with an upper,
        /// and a booster with an upper and each supplementary. Example: 2 boosters, 3 uppers and 2
        /// supplementaries give 2×3×(1+2)=18 suitability checks plus one per rocket. Returns true
        /// when at least one design passed; the list is always non-null.
        /// </summary>
        public bool TryGetSuitableVehicleDesignsForMission(Agency agency, Mission mission, out List<Vehicle> validVehicleDesigns, bool considerLaunchpad = false, bool considerResearch = false, bool ignoreShuttle = false) 
        {
            validVehicleDesigns = new List<Vehicle>();
            // Part suggestions already receive considerResearch; the per-part
            // HasAgencyResearchedPart checks below filter again when it is set.
            var availableParts = GetSuggestedVehicleParts(agency, mission.template, mission.Payload, considerResearch, true).ToList();
            var researchedAgencyParts = GetAgencyResearchedParts(agency).ToHashSet();
            // A single scratch vehicle is reassigned throughout; accepted designs are stored as
            // new Vehicle(vehicle) rather than as this instance.
            var vehicle = new Vehicle();
            
            // Runs before any upper or supplementary is assigned to the scratch vehicle, so
            // rockets are tested in the booster slot alone.
            foreach (var rocket in availableParts.Where(x => x.type == VehiclePart.Type.Rocket))
            {
                vehicle.booster = rocket;
                if(considerResearch && !HasAgencyResearchedPart(agency, rocket))
                    continue;
                
                if (IsAgencyVehicleDesignSuitableForMission(agency, mission.template, mission.Payload, vehicle, considerLaunchpad))
                {
                    validVehicleDesigns.Add(new Vehicle(vehicle));
                }
            }
            
            foreach (var booster in availableParts.Where(x => x.type == VehiclePart.Type.Booster))
            {
                vehicle.booster = booster;
                if(considerResearch && !HasAgencyResearchedPart(agency, booster))
                    continue;
                
                foreach (var upper in availableParts.Where(x => x.type == VehiclePart.Type.Upper))
                {
                    vehicle.upper = upper;
                    // Without this reset the last supplementary from the previous upper would
                    // still be on the scratch vehicle during the pair check.
                    vehicle.supplementary = null;
                    if(considerResearch && !HasAgencyResearchedPart(agency, upper))
                        continue;

                    // The pair is checked on its own, with no supplementary on the scratch vehicle.
                    if (IsAgencyVehicleDesignSuitableForMission(agency, mission.template, mission.Payload, vehicle, considerLaunchpad))
                    {
                        validVehicleDesigns.Add(new Vehicle(vehicle));
                    }

                    foreach (var supplementary in availableParts.Where(x =>
                                 x.type == VehiclePart.Type.Supplementary))
                    {
                        vehicle.supplementary = supplementary;
                        // The count comes from the supplementary part itself, not from the
                        // mission.
                        vehicle.supplementaryCount = supplementary.supplementaryCount;
                        
                        if(considerResearch && !HasAgencyResearchedPart(agency, supplementary))
                            continue;
                        
                        if (IsAgencyVehicleDesignSuitableForMission(agency, mission.template, mission.Payload, vehicle,
                                considerLaunchpad))
                        {
                            validVehicleDesigns.Add(new Vehicle(vehicle));
                        }
                    }
                }
            }

            return validVehicleDesigns.Count > 0;
        }

        /// <summary>
        /// Scales the change by the two agencies' combined Diplomacy_RelationshipBonus strengths:
        /// gains are multiplied by 1+mod/100 and losses by 1-mod/100, so the bonus both boosts
        /// gains and softens losses. Example: modA 10 and modB 5 give mod 15; +20 becomes 23 and
        /// -20 becomes -17.
        /// </summary>
        public void ModifyDiplomacyStatusPoints(Data.Diplomacy diplomacy, int diplomacyChange)
        {
            var oldStatus = diplomacy.status;
            
            var modA = GetAgencyBuildingEffectStrength(diplomacy.agencyA, Effect.Type.Diplomacy_RelationshipBonus, false);
            var modB = GetAgencyBuildingEffectStrength(diplomacy.agencyB, Effect.Type.Diplomacy_RelationshipBonus, false);
            var mod = (modA + modB);

            var p = 1f + mod / 100f;
            var n = 1f - mod / 100f;
            
            // A change of zero takes the gain branch and still adds 0.
            diplomacy.statusPoints += MathUtility.RoundToInt(diplomacyChange * (diplomacyChange < 0 ? n : p));
            
            // Status is read again after the points change. An event is logged only from a human
            // agency's viewpoint, naming the other side. If agencyA is human, agencyB is named; if
            // only agencyB is human, agencyA is named; if both are AI, nothing is logged.
            if (diplomacy.status != oldStatus)
            {
                var statusLabel = ScriptableObjectSingleton<Localisation>.instance.Localise(string.Format("Diplomacy_Agency_Status_{0}", diplomacy.status));
                
                if(!diplomacy.agencyA.isAI)
                    EventLog.AddOccurred(new GameEventLog.GameEvent(diplomacy.agencyB, GameEventLog.GameEvent.EType.Diplomatic_Status,
                        "Diplomatic_Status_Changed", universe.turn, "EventLog_Diplomacy", false, false, new string[] { "agency", diplomacy.agencyB.NameLocalised, "diplomatic_state", statusLabel }));
                else if (!diplomacy.agencyB.isAI)
                    EventLog.AddOccurred(new GameEventLog.GameEvent(diplomacy.agencyA, GameEventLog.GameEvent.EType.Diplomatic_Status,
                        "Diplomatic_Status_Changed", universe.turn, "EventLog_Diplomacy", false, false, new string[] { "agency", diplomacy.agencyA.NameLocalised, "diplomatic_state", statusLabel }));
            }
        }

        /// <summary>
        /// A null research gives null instead of throwing.
        /// </summary>
        public TechNodeData GetNodeFromResearch(Data.Research research, bool includeEraRewards = false)
        {
            return research == null ? null : GetNodeFromResearch(research.id, includeEraRewards);
        }

        /// <summary>
        /// Walks the tech trees in order; within one tree a regular node wins over an era reward,
        /// but an earlier tree's era reward is returned before a later tree's regular node. Era
        /// rewards are wrapped in fresh node objects on each call. When nothing matches, the result
        /// is null.
        /// </summary>
        public TechNodeData GetNodeFromResearch(string research, bool includeEraRewards = false)
        {
            TechNodeData node = null;
            
            foreach (var tech in gamedata.techTrees)
            {
                node = tech.FindNode<TechNodeData>(research);
                if (node != null)
                    return node;

                if (includeEraRewards)
                {
                    var rewardNode = tech.FindEraReward(research);

                    if (rewardNode != null)
                    {
                        switch (rewardNode.type)
                        {
                            case EraCompletionReward.EType.Booster:
                                node = new BoosterTechNodeData { ids = new[] { rewardNode.id }, era = rewardNode.era };
                                break;
                            case EraCompletionReward.EType.Building:
                                node = new BuildingTechNodeData { id = rewardNode.id, era = rewardNode.era };
                                break;
                            case EraCompletionReward.EType.Mechanic:
                                node = new MechanicTechNodeData { id = rewardNode.id, era = rewardNode.era };
                                break;
                            case EraCompletionReward.EType.Mission:
                                node = new MissionTechNodeData { id = rewardNode.id, era = rewardNode.era };
                                break;
                            case EraCompletionReward.EType.Boost:
                                // Boost rewards also resolve the research by id; a missing id logs
                                // an error and yields a null research inside the node.
                                var eraResearch = GetResearch(research);
                                node = new EraNodeData(rewardNode, eraResearch);
                                break;
                        }
                        
                        // An unrecognised reward type leaves node null, so the search moves on to
                        // the next tree.
                        if (node != null)
                            return node;
                    }
                }
            }

            return node;
        }

        public EraCompletionReward GetEraCompletionRewardFromResearch(Data.Research research)
        {
            return GetEraCompletionRewardFromResearch(research.id);
        }

        /// <summary>
        /// Returns the first tree's matching reward, or null when no tree has one.
        /// </summary>
        public EraCompletionReward GetEraCompletionRewardFromResearch(string research)
        {
            EraCompletionReward eraReward = null;
            
            foreach (var tech in gamedata.techTrees)
            {
                eraReward = tech.FindEraReward(research);
                if (eraReward != null)
                    break;
            }

            return eraReward;
        }

        /// <summary>
        /// A null node or a node without a tree type maps to TechTree.Type.None.
        /// </summary>
        public TechTree.Type GetTechTreeType(TechNodeData node)
        {
            return node?.techTree ?? TechTree.Type.None;
        }
        
        /// <summary>
        /// Collects all events from the packs the scenario lists and shuffles them. LINQ evaluates
        /// each random key once per element. The alwaysEvaluate ordering only applies among events
        /// that drew the same key.
        /// </summary>
        private void UniverseApplyScenario()
        {
            universe.turn = universe.scenario.startTurn;
            
            var eventPacks = gamedata.eventPacks
                .Where(p => universe.scenario.eventPacks.Contains(p.id))
                .SelectMany(e => e.events)
                .OrderBy(x => Random.Range(0, int.MaxValue))
                .ThenByDescending(e => e.alwaysEvaluate)
                .ToArray();

            // Both splits keep the shuffled order.
            universe.backgroundEvents = eventPacks.Where(e => e.background).ToArray();
            universe.foregroundEvents = eventPacks.Where(e => !e.background).ToArray();
            
            ParseInitialMemory(universe.memoryValues, universe.scenario.initialEventMemory);
        }

        /// <summary>
        /// For every scenario agency slot, active or not, adds the research of each tech node below
        /// the modification's startingEra that is valid for that agency. Slot index a maps to
        /// (Agency.Type)(a + 1). Does nothing when there is no modification.
        /// </summary>
        private void UniverseApplyScenarioModification()
        {
            if (universe.scenarioModification == null) 
                return;
            
            for (var a = 0; a < universe.scenario.agencies.Length; a++)
            {
                var setup = universe.scenario.agencies[a];
                var type = (Agency.Type)(a + 1);

                var completedResearch = new List<string>();
                    
                foreach (var tech in gamedata.techTrees)
                {
                    foreach (var node in tech.GetTechNodes())
                    {
                        // The out research is only read when ValidForAgency returned true.
                        if (node.era >= universe.scenarioModification.startingEra ||
                            !node.ValidForAgency(type, this, out var research))
                            continue;
                        
                            
                        completedResearch.Add(research.id);
                    }
                }

                // Union keeps ids the scenario already listed and drops duplicates.
                setup.completedResearch = setup.completedResearch.Union(completedResearch).ToArray();
            }
        }
        
        /// <summary>
        /// Applies the scenario-wide diplomacy first, so an agency's customDiplomacySetups can
        /// override it afterwards; inactive slots are skipped entirely.
        /// </summary>
        private void UniverseApplyScenarioLate()
        {
            SetDiplomacies(universe.scenario.diplomacy);   

            for (var a = 0; a < universe.scenario.agencies.Length; a++)
            {
                if (!universe.scenario.agencies[a].isActive) 
                    continue;
                
                var setup = universe.scenario.agencies[a];
                var type = (Agency.Type)(a + 1);
                var agency = GetAgency(type);
                
                //AI and player agencies can have different diplomacy due to difficulty settings
                if(agency.customDiplomacySetups != null)
                    SetDiplomacies(agency.customDiplomacySetups, agency);
                
                //update their starting allowance based on setup
                agency.funds = setup.funds;
                
                // Each StartingFunds trait overwrites funds, so with several traits the last one
                // wins and setup.funds survives only when there are none.
                var startingFundsTraits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.StartingFunds);

                foreach (var trait in startingFundsTraits)
                {
                    agency.funds = MathUtility.RoundToInt(trait.value);
                }
                
                agency.support = setup.support;
                
                // These are only set when a scenario modification exists, as in
                // UniverseApplyScenarioModification; otherwise the agency's values stay.
                if (universe.scenarioModification != null)
                {
                    // AI agencies scale with aiDifficulty, players with resourceDifficulty; only
                    // players get a task requirement multiplier.
                    agency.researchCostMultiplier = agency.isAI ? gamedata.rules.aiResearchCostMultiplier.Get(universe.scenarioModification.aiDifficulty) : 
                        gamedata.rules.playerResearchCostMultiplier.Get(universe.scenarioModification.resourceDifficulty);
                    
                    agency.monthlyIncomeMultiplier = agency.isAI ? gamedata.rules.aiFundingTierIncomeMultiplier.Get(universe.scenarioModification.aiDifficulty) : 
                        gamedata.rules.playerFundingTierIncomeMultiplier.Get(universe.scenarioModification.resourceDifficulty);

                    if (!agency.isAI)
                    {
                        agency.taskRequirementMultiplier =
                            gamedata.rules.playerTaskRequirementsMultiplier.Get(universe.scenarioModification.missionDifficulty);
                    }
                }

                // The tier is computed after support is set, and seeds slot 0 of supportHistory,
                // which must already exist.
                var t = GetAgencyFundingTier(agency).tier;
                agency.supportHistory[0] = new Agency.SupportHistory(agency.support, t);
                
                ParseInitialMemory(agency.memoryValues, setup.initialEventMemory);

                // Replays each completed research, including ids added by
                // UniverseApplyScenarioModification, then lets the agency try to advance its era
                // from that research's node.
                foreach (var id in setup.completedResearch)
                {
                    var research = GetResearch(id);
                    AgencyCompleteResearch(agency, research, true, true);
                    
                    var node = GetNodeFromResearch(research); 
                    AgencyTryProgressEra(agency, node, false);
                }
            }
        }

        /// <summary>
        /// Each entry is matched against memoryPattern; group 1 becomes the key and group 2 is
        /// parsed as an invariant-culture float. A later entry with the same key overwrites an
        /// earlier one. A non-matching or unparsable entry is logged and skipped without stopping
        /// the loop.
        /// </summary>
        private void ParseInitialMemory(Dictionary<string, float> memory, string[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                var result = memoryPattern.Match(data[i]);
                
                if(result.Success)
                {
                    try
                    {
                        var key = result.Groups[1].Value;
                        var value = float.Parse(result.Groups[2].Value, System.Globalization.NumberFormatInfo.InvariantInfo);
                        
                        memory[key] = value;
                    }
                    catch (Exception)
                    {
                        Debug.LogErrorFormat("Couldn't parse initial memory '{0}'", data[i]);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("Couldn't parse initial memory '{0}'", data[i]);
                }
            }
        }

        /// <summary>
        /// Builds one request instance per agency other than the given one, each offering half the
        /// contribution. Lifespan is drawn with Random.Range between the rules' minimum and maximum
        /// expiry turns. The template's era is taken from its tech node, defaulting to 0 when there
        /// is none.
        /// </summary>
        public Data.MissionTemplateInstance[] GetJointMissionsFromTemplate(Agency agency, MissionTemplate template)
        {
            var npcMissionRequests = new List<MissionTemplateInstance>();
            
            foreach (var a in universe.agencies)
            {
                if (a == agency)
                    continue;

                var newMissionRequest = new MissionTemplateInstance();
                newMissionRequest.template = template;
                newMissionRequest.turnAdded = universe.turn;
                newMissionRequest.isRequestMission = true;
                newMissionRequest.lifespan = Random.Range(gamedata.rules.requestMinExpiryTurns,
                    gamedata.rules.requestMaxExpiryTurns);

                var templateEra = 0;
                var templateNode = GetNodeFromResearch(newMissionRequest.template.id);
                
                if (templateNode != null)
                    templateEra = templateNode.era;
                    
                // The returned bool is ignored; only the out reward id written into the instance
                // is used.
                TryGetVehicleUpgradeReward(agency, a, templateEra, out newMissionRequest.vehicleUpgradeRewardId);

                newMissionRequest.jointMission = new MissionTemplate.JointMission()
                {
                    otherAgencyContribution = 0.5f,
                    friendlyAgency = a
                };
                
                npcMissionRequests.Add(newMissionRequest);
            }

            return npcMissionRequests.ToArray();
        }
        
        /// <summary>
        /// Being an iterator, its checks run only when enumeration starts. It yields nothing when
        /// there is no final Mars template or the agency has not unlocked Mars preparation.
        /// Otherwise it yields one half-contribution instance per other agency.
        /// </summary>
        public IEnumerable<MissionTemplateInstance> GetAgencyFinalJointMissionTemplates(Agency agency)
        {
            var finalMarsMissionTemplate = gamedata.missionTemplates.FirstOrDefault(m => m.IsFinalMarsMission);

            if (finalMarsMissionTemplate != null)
            {
                if (!HasAgencyUnlockedMarsPreparation(agency))
                    yield break;

                foreach (var a in universe.agencies)
                {
                    if (a == agency)
                        continue;

                    var missionInstance = new MissionTemplateInstance();
                    missionInstance.template = finalMarsMissionTemplate;
                    missionInstance.jointMission = new MissionTemplate.JointMission()
                    {
                        otherAgencyContribution = 0.5f,
                        friendlyAgency = a
                    };

                    yield return missionInstance;
                }
            }
        }
        
        public bool CanAgencyAttemptJointFinalMarsMission(Agency agency, Agency other)
        {
            return CanAgencyAttemptJointFinalMarsMission(agency, other, out _);
        }

        /// <summary>
        /// Requires three things: the agency has unlocked the final Mars mission, the diplomacy
        /// points sit exactly at MaxPoints, and the other agency has no incomplete final Mars
        /// mission. otherHasOngoing is set whatever the outcome.
        /// </summary>
        public bool CanAgencyAttemptJointFinalMarsMission(Agency agency, Agency other, out bool otherHasOngoing)
        {
            var otherMission = other.missions.Find(x => x.template.IsFinalMarsMission && !x.IsComplete);
            otherHasOngoing = otherMission != null;
            return HasAgencyUnlockedFinalMarsMission(agency) && GetDiplomacy(agency, other).statusPoints == Data.Diplomacy.MaxPoints &&
                   !otherHasOngoing;
        }

        /// <summary>
        /// Gathers partners from every diplomacy involving the agency and returns 0 when there are
        /// none, leaving selectedAgency untouched. Otherwise it returns the base chance, plus the
        /// diplomacy office bonus when a completed building's id matches case-insensitively. It
        /// picks a random partner only if the caller passed null. It returns a chance, not a roll
        /// result.
        /// </summary>
        public float GetAgencyRollJointMission(Agency agency, ref Agency selectedAgency)
        {
            var friendlyAgencies = new List<Agency>();
            foreach (var d in universe.diplomacies)
            {
                if (d.agencyA.type == agency.type)
                    friendlyAgencies.Add(d.agencyB);
                else if (d.agencyB.type == agency.type)
                    friendlyAgencies.Add(d.agencyA);
            }

            if (friendlyAgencies.Count == 0)
                return 0f;
            
            var baseChance = gamedata.rules.jointMissionChance;
            var hasDiplomacyOffice = agency.buildings.Any(b => b.IsComplete && string.Equals(b.Blueprint.id, "Building_DiplomacyOffice", StringComparison.OrdinalIgnoreCase));
            
            if (hasDiplomacyOffice)
                baseChance += gamedata.rules.diplomacyOfficeIncrease;
                                
            if (selectedAgency == null)
            {
                selectedAgency = friendlyAgencies.RandomElement();
            }

            return baseChance;
        }
        
        public bool CanAgencyGenerateJointMissionRequest(Agency agency)
        {
            return CanAgencyGenerateJointMissionRequest(agency, out _);
        }
        
        /// <summary>
        /// Checks run in order and the first failure sets failureType. First, the unlock building
        /// must be complete. Next, at least one successful mission must have a joint-capable
        /// template with a request context and a request type valid for the current era, where
        /// empty eraDependencies means any era. Last, the turn cooldown must have passed.
        /// </summary>
        public bool CanAgencyGenerateJointMissionRequest(Agency agency, out EJointPromptFailureType failureType)
        {
            if (!agency.buildings.Any(b => b.Blueprint.id == gamedata.rules.jointMissionPromptUnlockBuildingId && b.IsComplete))
            {
                failureType = EJointPromptFailureType.Locked;
                return false;
            }

            if (!agency.missions.Any(x =>
            {
                if (x.template.allowJointMissions)
                {
                    if (x.template.requestMissionContexts.Any(c =>
                            c.eraDependencies.Length == 0 || c.eraDependencies.Any(e => e == agency.era)))
                    {
                        if (x.template.requestMissionTypes.Any(t =>
                                t.eraDependencies.Length == 0 || t.eraDependencies.Any(e => e == agency.era)))
                        {
                            return x.IsSuccess;
                        }
                    }
                }
                return false;
            }))
            {
                failureType = EJointPromptFailureType.NoValidMilestones;
                return false;
            }
                
            // Example: blocked turns 5 with the last prompt on turn 10 blocks turns up to 14; turn
            // 15 passes.
            if (gamedata.rules.jointMissionPromptTurnsBlocked + agency.previousJointPromptTurn > universe.turn)
            {
                failureType = EJointPromptFailureType.TurnTimer;
                return false;
            }
            
            failureType = EJointPromptFailureType.None;
            return true;
        }
        
        /// <summary>
        /// Re-checks eligibility, offers every joint-capable template, and marks the message as a
        /// joint prompt before it is enqueued. After history.Step, the newest entry in
        /// agency.jointMissionRequests is returned as the request data.
        /// </summary>
        public bool AgencyTryGenerateJointMissionRequest(Agency agency, Agency friendlyAgency, out RequestMissionData requestMissionData)
        {
            requestMissionData = default;
            
            if (!CanAgencyGenerateJointMissionRequest(agency))
                return false;

            var templateIds = gamedata.missionTemplates.Where(x => x.allowJointMissions)
                .Select(x => x.id).ToArray();
            
            if (AgencyTryGenerateMissionRequestMessage(agency, out var message, friendlyAgency, true, NetMessages.MissionRequest.EType.Joint, templateIds))
            {
                message.isJointPrompt = true;
                history.Enqueue(message);
                history.Step();

                requestMissionData = agency.jointMissionRequests.Last();
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same request path with no friendly agency and type Any; preferredTemplateIds is passed
        /// through as the candidate template list.
        /// </summary>
        public bool AgencyTryGenerateAnyMissionRequest(Agency agency, params string[] preferredTemplateIds)
        {
            if (AgencyTryGenerateMissionRequestMessage(agency, out var message, null, true, NetMessages.MissionRequest.EType.Any, preferredTemplateIds))
            {
                history.Enqueue(message);
                history.Step();
                return true;
            }

            return false;
        }
    }
}
