/*
 * Builds mission request offers for an agency and adds two small helpers: a pending-notification
 * check and the length of a failure reward. AgencyTryGenerateMissionRequestMessage checks chance,
 * count and cooldown gates, then filters every mission template. For each survivor it picks a
 * request type and context through the two private helpers and adds it to a pool, once per unit of
 * requestWeighting. It draws one entry, may turn it into a joint mission, and rejects it through
 * GetRestrictedPlanets if its planet is over the per-planet limit. Duplicate and limit checks all
 * read the agency's missionRequests and jointMissionRequests, and every roll uses
 * UnityEngine.Random's global state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.Common;
using static Valrovel.Data;
using static Valrovel.View.NetMessages;
using UnityEngine;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Returns true only with a complete request in message. forceGenerate skips the chance,
        /// count, cooldown, per-template duplicate and per-planet checks. requestType fixes the
        /// joint chance, and preferredTemplateIds, when not empty, limits the draw to those
        /// template ids.
        /// </summary>
        public bool AgencyTryGenerateMissionRequestMessage(Agency agency, out MissionRequest message, Agency friendlyAgency = null, bool forceGenerate = false, MissionRequest.EType requestType = MissionRequest.EType.Any, params string[] preferredTemplateIds)
        {
            // The message is filled in step by step, so after a false return its fields may hold a
            // partial request.
            message = new MissionRequest();
            if (!forceGenerate)
            {
                // With the cheat the roll is 1.0, which only fails if requestGenerationChance is 0
                // or less. Otherwise, with a chance of 0.3, any roll up to 0.7 returns false, so
                // about 30% of calls pass.
                if ((agency.HasCheat(Cheat.IncreaseRequestGeneration) ? 1.0f : UnityEngine.Random.Range(0f, 1f)) <= 1.0f - gamedata.rules.requestGenerationChance)
                {
                    return false;
                }
                // The number of open requests allowed depends on the agency's era.
                int maxRequests = gamedata.GetEraRequestLimit(agency.era);
                if (agency.RequestMissionCount >= maxRequests)
                    return false;

                if (agency.turnsUntilNextMissionRequest > 0)
                    return false;
            }

            var generatedTemplates = new List<RequestMissionData>();
            foreach (var missionTemplate in gamedata.missionTemplates)
            {
                var milestoneMission = missionTemplate;

                // A template that already appears twice across normal and joint requests together
                // is not offered again.
                if (!forceGenerate && agency.missionRequests.Count(x => x.templateInstance.template.id == missionTemplate.id) + agency.jointMissionRequests.Count(x => x.templateInstance.template.id == missionTemplate.id) >= 2) continue;

                // The final Mars mission is never offered as a request, and a template is offered
                // only once the agency has completed its primary milestone.
                if (!missionTemplate.IsFinalMarsMission && HasAgencyCompletedMilestone(agency, milestoneMission.primaryMilestone))
                {
                    // An installation mission stays in the pool only if one of the agency's active
                    // installations has the template's installationId.
                    if (missionTemplate.IsInstallationMission)
                    {
                        // check if installation at this planet is already built or not
                        if (GetAgencyActiveInstallations(agency).All(i => i.template.installationId != milestoneMission.installationId))
                        {
                            continue;
                        }
                    }

                    if (milestoneMission.requestWeighting != 0)
                    {
                        Data.MissionTemplate.RequestMissionType requestMissionType;
                        // The first call never ignores duplicates. The second passes forceGenerate
                        // as ignoreDuplicates, so a forced request can fall back to a type that is
                        // already in use. The context call below follows the same pattern.
                        if (AgencyTryGenerateRequestMissionType(agency, milestoneMission, out requestMissionType) || AgencyTryGenerateRequestMissionType(agency, milestoneMission, out requestMissionType, forceGenerate))
                        {
                            Data.MissionTemplate.RequestMissionContext requestMissionContext;
                            if (AgencyTryGenerateRequestMissionContext(agency, milestoneMission, out requestMissionContext) || AgencyTryGenerateRequestMissionContext(agency, milestoneMission, out requestMissionContext, forceGenerate))
                            {
                                // Weighting works by repetition: a template with requestWeighting
                                // 3 adds three identical entries and is three times as likely to
                                // be drawn as one with weighting 1.
                                for (int i = 0; i < milestoneMission.requestWeighting; i++)
                                {
                                    var templateInstance = new MissionTemplateInstance();
                                    templateInstance.template = milestoneMission;
                                    generatedTemplates.Add(new RequestMissionData { templateInstance = templateInstance, requestMissionType = requestMissionType, requestMissionContext = requestMissionContext });
                                }
                            }
                        }
                    }
                }
            }

            if (generatedTemplates.Count == 0)
                return false;

            // An empty preferredTemplateIds keeps the whole pool. If no pooled template matches
            // the given ids, no request is produced.
            var preferredTemplates = generatedTemplates.Where(r => preferredTemplateIds.Length == 0 || preferredTemplateIds.Contains(r.templateInstance.template.id)).ToList();
            if (preferredTemplates.Count == 0)
                return false;
            var randomlySelectedMission = preferredTemplates.RandomElement();
            var selectedMission = randomlySelectedMission.templateInstance.template;
            message.requestMissionContext = randomlySelectedMission.requestMissionContext;
            message.requestMissionType = randomlySelectedMission.requestMissionType;
            // Variation data depends on the agency's era and the chosen request type's enum.
            message.requestVariationData = randomlySelectedMission.templateInstance.template.GenerateVariationData(agency.era, randomlySelectedMission.requestMissionType.type);
            message.isJointMission = false;

            // Joint missions are only considered for non-AI agencies whose selected template
            // allows them.
            if (!agency.isAI)
            {
                if (selectedMission.allowJointMissions)
                {
                    // The helper returns a base chance and may set friendlyAgency through the ref
                    // parameter.
                    float chance = GetAgencyRollJointMission(agency, ref friendlyAgency);
                    // An explicit Request type forces the chance to 0, and Joint forces it to 1.
                    // Only Any uses the rolled chance, the cheat and the traits.
                    if (requestType == MissionRequest.EType.Request)
                    {
                        chance = 0.0f;
                    }
                    else if (requestType == MissionRequest.EType.Joint)
                    {
                        chance = 1.0f;
                    }
                    else
                    {
                        chance = agency.HasCheat(Cheat.IncreaseJointGeneration) ? 1.0f : chance;
                        foreach (var trait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.JointMissionSpawnRate))
                        {
                            // Traits stack by multiplication. For example, a base of 0.2 with two
                            // traits of value 0.5 gives 0.2 × 1.5 × 1.5 = 0.45.
                            chance *= (1.0f + trait.value);
                        }
                    }
                    
                    // Without a partner agency the request stays a normal one, even when Joint was
                    // requested.
                    if (friendlyAgency != null && UnityEngine.Random.Range(0f, 1f) <= chance)
                    {
                        message.isJointMission = true;
                        message.friendlyAgency = friendlyAgency;

                        float fluctuation = gamedata.rules.diplomacyFundingFluctuation;
                        // With a fluctuation of 0.1 and a payment percentage of 0.5, the base
                        // budget falls between 0.45 and 0.55 before the diplomacy term is added.
                        float randomFluctuation = UnityEngine.Random.Range(1.0f - fluctuation, 1.0f + fluctuation);

                        float budget = selectedMission.jointMissionPaymentPercentage * randomFluctuation;
                        var diplomacy = GetDiplomacy(agency, friendlyAgency);
                        // The diplomacy effect is added to the budget, not multiplied into it, and
                        // depends on the current status between the two agencies.
                        budget += GetDiplomacyEffectPercentage(agency, friendlyAgency, diplomacy.status, Data.Rules.DiplomaticEffects.EffectType.JointMissionBudget);
                        message.advancePaymentPercentage = budget;
                    }
                }
            }

            if (!forceGenerate)
            {
                // A joint request is checked against the planets of the agency's normal requests,
                // and a normal request against the planets of its joint requests. The request is
                // dropped if its planet is on the restricted list.
                if (GetRestrictedPlanets(message.isJointMission 
                    ? agency.missionRequests.Select(r => r.templateInstance.template).ToList() 
                    : agency.jointMissionRequests.Select(r => r.templateInstance.template).ToList()).Contains(selectedMission.planetaryBody))
                {
                    return false;
                }
            }

            message.agency = agency;
            message.milestoneMissionID = selectedMission.id;
            message.template = selectedMission;
            // Unity's integer Random.Range excludes its upper bound, so the +1 makes the maximum
            // reachable. For example, min 3 and max 5 give 3, 4 or 5.
            message.turnsUntilNextMissionRequest = UnityEngine.Random.Range(gamedata.rules.turnsUntilNextMissionRequestMin, gamedata.rules.turnsUntilNextMissionRequestMax + 1);

            return true;
        }

        /// <summary>
        /// Picks one context from the template that the agency qualifies for, with equal odds for
        /// each. Returns false if the template has no context list or none qualify.
        /// </summary>
        private bool AgencyTryGenerateRequestMissionContext(Agency agency, Data.MissionTemplate missionTemplate, out Data.MissionTemplate.RequestMissionContext requestMissionContext, bool ignoreDuplicates = false, bool ignoreEra = false)
        {
            if (missionTemplate.requestMissionContexts == null)
            {
                requestMissionContext = null;
                return false;
            }

            var filteredContexts = new List<Data.MissionTemplate.RequestMissionContext>();
            foreach (var context in missionTemplate.requestMissionContexts)
            {
                // A context with era dependencies is kept only if the agency's era is one of them,
                // unless ignoreEra is set. An empty list means any era.
                if (!ignoreEra && context.eraDependencies.Length > 0)
                {
                    if (context.eraDependencies.All(e => e != agency.era))
                    {
                        continue;
                    }
                }

                if (context.researchDependencies.Length > 0)
                {
                    // Every listed research must be completed. ignoreEra and ignoreDuplicates do
                    // not relax this check.
                    if (context.researchDependencies.Any(r => !agency.HasCompletedResearch(r)))
                    {
                        continue;
                    }
                }

                // Contexts are counted as duplicates by localisationReference across all open
                // requests, whatever their template.
                if (!ignoreDuplicates && (agency.missionRequests.Any(x => x.requestMissionContext.localisationReference == context.localisationReference) || agency.jointMissionRequests.Any(x => x.requestMissionContext.localisationReference == context.localisationReference)))
                    continue;

                filteredContexts.Add(context);
            }

            if (filteredContexts.Count > 0)
            {
                // Contexts have no weighting, so each one that passes the filters has the same
                // chance.
                requestMissionContext = filteredContexts[UnityEngine.Random.Range(0, filteredContexts.Count)];
                return true;
            }

            requestMissionContext = null;
            return false;
        }

        /// <summary>
        /// Picks a weighted request type for the template, adjusting its values for reward and
        /// difficulty. Returns false if the template has no type list or no type qualifies.
        /// </summary>
        private bool AgencyTryGenerateRequestMissionType(Agency agency, Data.MissionTemplate missionTemplate, out Data.MissionTemplate.RequestMissionType requestMissionType, bool ignoreDuplicates = false, bool ignoreEra = false)
        {
            if (missionTemplate.requestMissionTypes == null)
            {
                requestMissionType = null;
                return false;
            }

            var filteredTypes = new List<Data.MissionTemplate.RequestMissionType>();
            foreach (var type in missionTemplate.requestMissionTypes)
            {
                // MarsTechTest is offered only after Mars preparation is unlocked and while Mars
                // readiness experience is below 100%.
                if (type.type == Data.MissionTemplate.RequestMissionType.EType.MarsTechTest && (!HasAgencyUnlockedMarsPreparation(agency) || agency.marsReadinessCurrent.experience.GetPercentage() == 100))
                    continue;

                if (!ignoreEra && type.eraDependencies.Length > 0)
                {
                    if (!type.eraDependencies.Any(e => e == agency.era))
                    {
                        continue;
                    }
                }

                if (type.researchDependencies.Length > 0)
                {
                    if (!HasAgencyCompletedResearch(agency, type.researchDependencies))
                    {
                        continue;
                    }
                }

                // Unlike contexts, types count as duplicates only when an open request has both
                // the same template and the same type.
                if (!ignoreDuplicates && (agency.missionRequests.Any(x => x.templateInstance.template.id == missionTemplate.id && x.requestMissionType.type == type.type) || agency.jointMissionRequests.Any(x => x.templateInstance.template.id == missionTemplate.id && x.requestMissionType.type == type.type)))
                    continue;

                // The overrides below are set on the result of Copy(), not on the template's own
                // entry.
                Data.MissionTemplate.RequestMissionType newRequestMissionType = type.Copy();

                if (newRequestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Publicised)
                {
                    var reward = missionTemplate.GetTotalMissionRewards();
                    // A throwaway mission is built so the type's effect on rewards can be
                    // evaluated. The type is dropped if it would give no Support, or no Science in
                    // the experimental branch below.
                    var simMandate = new Mission
                    {
                        agency = agency,
                        templateInstance = new MissionTemplateInstance(missionTemplate),
                        requestMissionType = newRequestMissionType
                    };

                    if (GetModifiedAgencyMissionRewards(agency, simMandate, reward, false).Support <= 0)
                    {
                        continue;
                    }
                }
                else if (newRequestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.ExperimentalPayload || newRequestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.ExperimentalFuel)
                {
                    var reward = missionTemplate.GetTotalMissionRewards();
                    var simMandate = new Mission
                    {
                        agency = agency,
                        templateInstance = new MissionTemplateInstance(missionTemplate),
                        requestMissionType = newRequestMissionType
                    };
				
                    if (GetModifiedAgencyMissionRewards(agency, simMandate, reward, false).Science <= 0)
                    {
                        continue;
                    }
                }
                else if (newRequestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_1)
                {
                    // Reduce this mission if difficulty already supplies it
                    if (universe.scenarioModification.missionDifficulty == Data.EDifficulty.Hard || universe.scenarioModification.missionDifficulty == Data.EDifficulty.VeryHard)
                    {
                        // Hard difficulty already raises the requirement through
                        // taskRequirementMultiplier, so only the remainder is kept. For example, a
                        // value of 0.3 with a multiplier of 1.2 leaves 0.1 as both overrides,
                        // while a multiplier of 1.3 leaves 0 and the type is skipped.
                        float diffRequeirementMulti = newRequestMissionType.GetValue(false) - (agency.taskRequirementMultiplier - 1.0f);
                        if (diffRequeirementMulti <= 0)
                        {
                            continue;
                        }

                        newRequestMissionType.useNegativeValueOverride = true;
                        newRequestMissionType.negativeValueOverride = diffRequeirementMulti;
                        newRequestMissionType.usePositiveValueOverride = true;
                        newRequestMissionType.positiveValueOverride = diffRequeirementMulti;
                    }
                }  
                else if (newRequestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_2 || newRequestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_3)
                {
                    // Reduce this mission if difficulty already supplies it
                    if (universe.scenarioModification.missionDifficulty == Data.EDifficulty.VeryHard)
                    {
                        // On VeryHard, only the positive value is overridden, to 0.1. The negative
                        // value keeps its normal source.
                        newRequestMissionType.usePositiveValueOverride = true;
                        newRequestMissionType.positiveValueOverride = 0.1f;
                    }
                }

                // Each weighted entry is the same copied object, so the later draw picks between
                // types in proportion to their weighting.
                for (int i = 0; i < type.weighting; i++)
                    filteredTypes.Add(newRequestMissionType);
            }

            if (filteredTypes.Count > 0)
            {
                requestMissionType = filteredTypes[UnityEngine.Random.Range(0, filteredTypes.Count)];
                return true;
            }

            requestMissionType = null;
            return false;
        }

        /// <summary>
        /// Counts templates per planetary body and returns each body that reaches
        /// maxRequestMissionsPerPlanet. With a limit of 2, the list Mars, Mars, Moon restricts only
        /// Mars. An empty list restricts nothing.
        /// </summary>
        private List<Data.PlanetaryBody> GetRestrictedPlanets(List<Data.MissionTemplate> list)
        {
            var dictionary = new Dictionary<Data.PlanetaryBody, int>();
            foreach (var mission in list)
            {
                if (dictionary.ContainsKey(mission.planetaryBody))
                {
                    dictionary[mission.planetaryBody] += 1;
                }
                else
                {
                    dictionary.Add(mission.planetaryBody, 1);
                }
            }

            List<Data.PlanetaryBody> restrictedPlanets = new List<Data.PlanetaryBody>();
            foreach (var kvp in dictionary)
            {
                if (kvp.Value >= gamedata.rules.maxRequestMissionsPerPlanet)
                {
                    restrictedPlanets.Add(kvp.Key);
                }
            }
            return restrictedPlanets;
        }

        /// <summary>
        /// Only notifications created on the current turn and still unresolved count. Unresolved
        /// ones from earlier turns do not make this true.
        /// </summary>
        public bool AreNotificationsPending(Agency agency)
        {
            if (agency.notifications.Count > 0)
            {
                foreach (var notification in agency.notifications)
                {
                    if (!notification.resolved && notification.turn == universe.turn)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public int GetMissionFailureRewardDuration(Mission mission, Data.MissionTemplate.MissionReward missionReward)
        {
            // A null mission, a template without phases, or a phase count of 0 all give the
            // minimum duration of 1 turn.
            if (mission?.template.phases == null || mission.template.PhaseCount == 0)
                return 1;

            int totalTasks = mission.currentPhase.tasks.Length;
            // Progress is measured only within the current phase, as the task index over that
            // phase's task count, not across the whole mission.
            float missionCompletedPercentage = mission.currentTaskIndex / (float)totalTasks;
            Data.Rules.MissionGameplayRules missionGameplayRules = gamedata.rules.missionGameplayRules;
            float multiplier = missionCompletedPercentage >= missionGameplayRules.minMaxFailureThreshold ? missionGameplayRules.maxFailureReward : missionGameplayRules.minFailureReward;

            // The result is never below 1. For example, a mission at task 3 of 4 has 0.75
            // progress; with a threshold of 0.5 it uses maxFailureReward, and with a value of 0.5
            // and 6 science turns the result is 3.
            return Mathf.Max(1, MathUtility.RoundToInt(missionReward.scienceTurns * multiplier));
        }
    }
}
