/*
 * Runs one mission task as turn-based play. Resource amounts are seeded from the task, payload,
 * crew and earlier rewards. The player queues actions that spend and produce resources, and the
 * queue is then resolved action by action with random positive or negative events and per-turn
 * resource rules. Play continues until success, a critical threshold, running out of turns or an
 * abort ends the task. All mutable state lives in Mission.gameplayData, so a new instance built
 * over a Mission that still holds it resumes play, while task completion discards it. Outcomes
 * leave through the delegate fields and, outside play-test mode, through a finish message.
 */
using Valrovel.Common.Utilities;
using Valrovel.Model.AstronautTraits;
using static Valrovel.Data;
using static Valrovel.Data.Payload;
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace Valrovel.View
{
    /// <summary>
    /// Call order within a turn: TryQueueAction and TryDequeueAction while planning, then EndTurn
    /// to build Mission.gameplayData.actionsList. For each head action, one of
    /// CompleteUnmodifiedAction, ExecuteEvent or ResistEvent is called, followed by
    /// TryResolveNextAction, until NextAction finds the list empty and ticks the turn.
    /// </summary>
    public class MissionGameplaySimulation
    {
        /// <summary>
        /// Null means no network client. In that case GetPayloadReliability computes reliability
        /// locally and GenerateEvents passes a null agency. Outside play-test mode, CompleteTask
        /// dereferences Client when it builds finish messages.
        /// </summary>
        public Client Client { get; private set; } = null;
        public Mission Mission { get; private set; }
        public MissionTemplate MissionTemplate { get; private set; }
        /// <summary>
        /// Supplies the game data for custom resources and the difficulty-scaled roll bonuses used
        /// in GenerateEvents.
        /// </summary>
        public Simulation Simulation { get; private set; }

        #region Resources Constants
        /// <summary>
        /// Resource names compared against MissionResource names. Crew and Power are indexed
        /// directly in RefreshResources, so those keys must exist after seeding. Drift is exempt
        /// from the zero floor almost everywhere, and Drift, Heat and Thrust are all skipped by
        /// AreResourcesValid.
        /// </summary>
        private const string Crew = "Crew";
        private const string Power = "Power";
        private const string Thrust = "Thrust";
        private const string Drift = "Drift";
        private const string Heat = "Heat";
        #endregion

        #region Indexes
        /// <summary>
        /// Both index setters write into Mission.gameplayData and mirror the value onto Mission, so
        /// the index survives when IncrementTask discards gameplayData. Reading any of these index
        /// properties throws once gameplayData has been set to null.
        /// </summary>
        public int CurrentPhaseIndex { get => Mission.gameplayData.currentPhaseIndex; private set { Mission.gameplayData.currentPhaseIndex = value; if (Mission != null) Mission.currentPhaseIndex = Mission.gameplayData.currentPhaseIndex; } }
        public int CurrentTaskIndex { get => Mission.gameplayData.currentTaskIndex; private set { Mission.gameplayData.currentTaskIndex = value; if (Mission != null) Mission.currentTaskIndex = Mission.gameplayData.currentTaskIndex; } }
        /// <summary>
        /// PhaseCount and TaskCount are captured once in PopulateGameplayData and are not refreshed
        /// afterwards.
        /// </summary>
        public int PhaseCount { get; private set; }
        public int TaskCount { get; private set; }
        public int TurnRemaining => Mission.gameplayData.turnRemaining;
        public int MaxTurnCount => Mission.gameplayData.maxTurnCount;
        public int CurrentActionCount => Mission.gameplayData.currentActionCount;
        public int CurrentUnusedActions { get => Mission.gameplayData.currentUnusedActions; set => Mission.gameplayData.currentUnusedActions = value; }
        public int ActionListCount => Mission.gameplayData.actionsList.Count;
        /// <summary>
        /// The sum of the base and temporary action counts, floored at 1. For example, base 3 with
        /// a temporary count of -4 from a launch event still yields 1.
        /// </summary>
        public int MaxActionCount => UnityEngine.Mathf.Max(Mission.gameplayData.baseActionCount + Mission.gameplayData.tempActionCount, 1);
        /// <summary>
        /// Minimum amounts per resource for the basic and the bonus objective, read from the task
        /// in PopulateGameplayData. EvaluateResource and EvaluateBonusResource compare against
        /// them.
        /// </summary>
        public MissionResource[] TaskRequirements { get; private set; }
        public MissionResource[] BonusRequirements { get; private set; }
        /// <summary>
        /// Flags maintained by EvaluateTask. CompleteTask reads them to count missed bonuses and to
        /// report results, and GenerateEvents reads basicObjectiveMet for the final-turn roll
        /// bonus.
        /// </summary>
        public bool basicObjectiveMet = false, bonusObjectiveMet = false;
        #endregion

        #region Events

        /// <summary>
        /// Static, so task endings from every instance reach the same subscribers. Like the
        /// instance delegates below, it starts as an empty lambda, so it can be invoked with no
        /// subscriber attached.
        /// </summary>
        public static event OnTaskEnded onTaskEnded = (a, b, c, d, e, f, g, h, i, k) => { };
        /// <summary>
        /// These are public delegate fields, not events, so a subscriber can combine with += or
        /// overwrite every previous handler with =.
        /// </summary>
        public OnActionQueueChange onActionQueueChange = (a) => { };
        public OnMissionActionEvent onMissionActionEvent = (a, b) => { };
        public OnMissionActionAuto onMissionActionAuto = (a, b, c) => { };
        public OnMissionUnusedAction onMissionUnusedAction = () => { };
        public OnMissionActionsResolved onMissionActionsResolved = (a) => { };
        public OnActionsListUpdate onActionsListUpdate = (a) => { };
        public OnResourcesChanged onResourcesChanged = () => { };
        public OnResourceModifierApplied onResourceModifierApplied = (a, b, c) => { };
        public delegate void OnActionQueueChange(Stack<MissionAction> actionsHistory);
        public delegate void OnMissionActionEvent(MissionAction action, MissionEvent @event);
        public delegate void OnMissionActionAuto(MissionAction action, MissionEvent @event, bool success);
        public delegate void OnMissionUnusedAction();
        public delegate void OnMissionActionsResolved(MissionTemplate.Phase.Task.TurnBonus[] bonuses);
        public delegate void OnActionsListUpdate(List<MissionAction> actionsList);
        public delegate void OnResourcesChanged();
        public delegate void OnResourceModifierApplied(MissionResourceModifier.Modifier.EType resourceModifierType, string resourceName, int resourceChange);
        public delegate void OnTaskEnded(Mission mission, MissionTemplate.Phase.Task task, MissionTemplate.Phase.Task.TaskReward[] rewards, bool success, bool isLastTask, bool isLastPhase, int taskIndex, int phaseIndex, int turnsRemaining, bool bonusObjectiveMet);

        #endregion

        #region Constructor and Initialization

        /// <summary>
        /// Built by CompleteTask when the mission or a phase ends outside play-test mode, then sent
        /// later by SendMissionFinishMessage. It stays null otherwise.
        /// </summary>
        private NetMessages.Message missionFinishMessage;
        /// <summary>
        /// In play-test mode CompleteTask never builds finish messages and always advances the
        /// task.
        /// </summary>
        private bool playTestMode;
        /// <summary>
        /// Set by CompleteTask and cleared at turn end in NextAction. This lets a task that a
        /// per-turn modifier has just ended suppress onMissionActionsResolved.
        /// </summary>
        private bool taskComplete = false;

        public enum EActionOutcome
        {
            Success,
            Partial,
            Fail
        }

        /// <summary>
        /// Construction immediately populates or resumes Mission.gameplayData, so the Mission must
        /// already carry its template, payload, crew and indices.
        /// </summary>
        public MissionGameplaySimulation(Simulation sim, Mission mission, Client client, bool playTestMode = false)
        {
            Client = client;
            Mission = mission;
            MissionTemplate = mission.template;
            Simulation = sim;
            this.playTestMode = playTestMode;

            PopulateGameplayData();
        }

        /// <summary>
        /// Setup has two parts. The indexes, requirements and objective flags are refreshed on
        /// every construction. Turn counts, resources, modifiers and launch effects are computed
        /// only when gameplayData was missing, so a resumed task keeps its saved state.
        /// </summary>
        private void PopulateGameplayData()
        {
            bool shouldPopulateLookups = false;
            if (Mission.gameplayData == null)
            {
                Mission.gameplayData = new GameplayData();
                shouldPopulateLookups = true;
            }

            // CurrentPhaseIndex must be set before TaskCount because GetPhase reads it. Both
            // setters write into the gameplayData guaranteed above.
            CurrentPhaseIndex = Mission.currentPhaseIndex;
            PhaseCount = MissionTemplate.phases.Length;
            CurrentTaskIndex = Mission.currentTaskIndex;
            TaskCount = GetPhase().tasks.Length;

            // Starting the first task of a phase resets the mission's bonus tracking, which
            // CompleteTask later increments through missedBonuses.
            if (CurrentTaskIndex == 0)
            {
                Mission.bonusObjectiveMet = false;
                Mission.missedBonuses = 0;
            }

            // Requirements must be read before RefreshResources, which adds TaskRequirements into
            // the target lookup.
            TaskRequirements = GetTask().GetRequirements(Mission, true);
            BonusRequirements = GetTask().GetRequirements(Mission, false);

            basicObjectiveMet = false;
            bonusObjectiveMet = false;
            // On freshly created data the resource lookup is still empty here, so this evaluation
            // reports the basic objective as unmet. On resumed data it reflects the saved amounts.
            EvaluateTask();

            if (!shouldPopulateLookups)
                return;

            // Turn and action counts start from the task template. A request mission modifier and,
            // later, ApplyLaunchEvent may overwrite them.
            Mission.gameplayData.turnRemaining = Mission.gameplayData.maxTurnCount = GetTask().turnCount;
            Mission.gameplayData.baseActionCount = GetTask().actionCount;

            // GetValidResourceNames goes through GetActivePayloadModules, which also builds and
            // caches the active modules with crew and mission-rule modifications. This line
            // therefore fixes, for the whole task, which resource names events may touch.
            Mission.gameplayData.validResources = GetValidResourceNames().ToHashSet();
            RefreshResources(Simulation);

            // Challenging_2 request missions change the turn count and Challenging_3 ones the
            // action count. The base action count must be set first, because the action modifier
            // starts from MaxActionCount.
            if (TryApplyRequestMissionTurnModifier(out int maxModifiedTurns))
            {
                Mission.gameplayData.turnRemaining = Mission.gameplayData.maxTurnCount = maxModifiedTurns;
            }
            if (TryApplyRequestMissionActionModifier(out int maxModifiedActions))
            {
                Mission.gameplayData.baseActionCount = maxModifiedActions;
            }

            // Fills the first turn's action budget. The temporary count is still zero, so this
            // equals the base count floored at 1 until a launch event or crew trait changes it in
            // the calls below.
            Mission.gameplayData.currentActionCount = MaxActionCount;
            // The order matters. The launch event and crew modifications see turnRemaining equal
            // to maxTurnCount, so their first-turn effects apply. Rule modifiers then run with
            // isInitialTurn, which skips Volatile, Critical and Replenish effects.
            ApplyLaunchEvent();
            ApplyCrewTaskModifications();
            ApplyResourceModifiers(Mission.gameplayData.currentResourcesLookup.Values, GetTaskResourceModifiers(GetTask()), ref Mission.gameplayData.reliabiltyModifier, isInitialTurn: true);
            ApplyCustomResourceModifiers(Mission.gameplayData.currentResourcesLookup.Values, ref Mission.gameplayData.reliabiltyModifier, isInitialTurn: true);
        }

        /// <summary>
        /// Indexes into the template arrays without bounds checks, so an out-of-range saved index
        /// throws.
        /// </summary>
        public MissionTemplate.Phase GetPhase() => MissionTemplate.phases[CurrentPhaseIndex];
        public MissionTemplate.Phase.Task GetTask() => GetPhase().tasks[CurrentTaskIndex];

        #endregion

        /// <summary>
        /// The return value differs by mission. When the template IsFinalMarsMission, the result is
        /// true once the basic objective holds and no bonus check runs. Otherwise it is true only
        /// when the bonus objective also holds. Every resource, including empty ones, must pass the
        /// basic check before the bonus check starts.
        /// </summary>
        public bool EvaluateTask()
        {
            foreach (MissionResource resource in GetCurrentResources(true))
            {
                if (!EvaluateResource(resource))
                {
                    basicObjectiveMet = false;
                    return false;
                }
            }

            // Edge case to prevent tasks from being being completed successfully when no resources are in the lookup
            if (Mission.gameplayData.currentResourcesLookup.Count == 0)
            {
                basicObjectiveMet = false;
                return false;
            }

            basicObjectiveMet = true;

            // Mission.bonusObjectiveMet is only ever set to true here; PopulateGameplayData resets
            // it at the first task of a phase.
            if (!Mission.template.IsFinalMarsMission)
            {
                // For example, a bonus requirement of Thrust 8 against a current Thrust of 6 fails
                // here. That leaves basicObjectiveMet true and bonusObjectiveMet false, which
                // CompleteTask then counts as a missed bonus.
                foreach (MissionResource resource in GetCurrentResources(true))
                {
                    if (!EvaluateBonusResource(resource))
                    {
                        bonusObjectiveMet = false;
                        return false;
                    }
                }

                bonusObjectiveMet = true;
                Mission.bonusObjectiveMet = true;
            }

            return true;
        }

        /// <summary>
        /// Checks a template resource as if it held the current live amount, using 0 when the
        /// lookup lacks that name. The amount is written onto the result of resource.Copy(), not
        /// onto the argument. bonus selects the bonus requirements instead of the task ones.
        /// </summary>
        public bool EvaluateCurrentResource(MissionResource resource, bool bonus)
        {
            MissionResource resourceCopy = resource.Copy();
            MissionResource currentResource = GetCurrentResources().FirstOrDefault(r => r.Name == resource.Name);

            if (currentResource != null)
            {
                resourceCopy.amount = currentResource.amount;
            }
            else
            {
                resourceCopy.amount = 0;
            }

            if (!bonus)
            {
                return EvaluateResource(resourceCopy);
            }

            return EvaluateBonusResource(resourceCopy);
        }
        /// <summary>
        /// Evaluates the result of resource.Copy(), carrying the given amount, against the basic
        /// objective.
        /// </summary>
        public bool EvaluateResource(MissionResource resource, int amount)
        {
            MissionResource copy = resource.Copy();

            if (copy != null)
            {
                copy.amount = amount;
            }
            else
            {
                copy.amount = 0;
            }

            return EvaluateResource(copy);
        }
        /// <summary>
        /// Fails when the amount is below any task requirement of the same name. It also fails when
        /// a Precision rule demands an exact amount, or a PrecisionRange rule an inclusive min..max
        /// range, that the amount misses. For example, PrecisionRange 2..4 accepts 2, 3 and 4 but
        /// rejects 5. Precision failures raise onResourceModifierApplied with a change of 0. A name
        /// with no requirement and no rule passes.
        /// </summary>
        private bool EvaluateResource(MissionResource resource)
        {
            foreach (MissionResource requirement in TaskRequirements)
            {
                if (resource.Name == requirement.Name && resource.amount < requirement.amount)
                {
                    return false;
                }
            }

            var resourceModifiers = GetResourceModifiers(resource.name);
            foreach (var modifier in resourceModifiers)
            {
                switch (modifier.type)
                {
                    case MissionResourceModifier.Modifier.EType.Precision:
                        if (resource.amount != modifier.amount)
                        {
                            onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Precision, resource.name, 0);
                            return false;
                        }
                        break;
                    case MissionResourceModifier.Modifier.EType.PrecisionRange:
                        if (resource.amount < modifier.min || resource.amount > modifier.max)
                        {
                            onResourceModifierApplied(MissionResourceModifier.Modifier.EType.PrecisionRange, resource.name, 0);
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        public bool EvaluateBonusResource(MissionResource resource, int amount)
        {
            MissionResource copy = resource.Copy();

            if (copy != null)
            {
                copy.amount = amount;
            }
            else
            {
                copy.amount = 0;
            }

            return EvaluateBonusResource(copy);
        }
        /// <summary>
        /// Same checks as EvaluateResource but against BonusRequirements. The precision rules come
        /// from the same task rules, so a resource that fails precision fails both objectives.
        /// </summary>
        public bool EvaluateBonusResource(MissionResource resource)
        {
            foreach (MissionResource requirement in BonusRequirements)
            {
                if (resource.Name == requirement.Name && resource.amount < requirement.amount)
                {
                    return false;
                }
            }

            var resourceModifiers = GetResourceModifiers(resource.name);
            foreach (var modifier in resourceModifiers)
            {
                switch (modifier.type)
                {
                    case MissionResourceModifier.Modifier.EType.Precision:
                        if (resource.amount != modifier.amount)
                        {
                            onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Precision, resource.name, 0);
                            return false;
                        }
                        break;
                    case MissionResourceModifier.Modifier.EType.PrecisionRange:
                        if (resource.amount < modifier.min || resource.amount > modifier.max)
                        {
                            onResourceModifierApplied(MissionResourceModifier.Modifier.EType.PrecisionRange, resource.name, 0);
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the pending message only when CompleteTask built one and the mission has a
        /// payload. It then discards gameplayData in every case, so the next construction starts
        /// the task state afresh.
        /// </summary>
        public void SendMissionFinishMessage()
        {
            if (missionFinishMessage != null && Mission.Payload != null)
            {
                Client.Send(missionFinishMessage);
            }

            Mission.gameplayData = null;
        }

        /// <summary>
        /// Ends the task now. It counts as successful only if the basic objective currently holds,
        /// although the end reason is always Success.
        /// </summary>
        public void EarlyCompleteTask()
        {
            var modifiedTaskRewards = GetModifiedTaskRewards(GetTask().taskRewards);
            CompleteTask(GetTask(), modifiedTaskRewards, basicObjectiveMet, new Mission.EndReason(Mission.EndReason.Type.Success));
        }

        /// <summary>
        /// The exit point for every way a task ends. It records rewards on the Mission for the next
        /// task to pick up, notifies subscribers, then either prepares a finish message or advances
        /// the task. The last-task and last-phase flags are computed before IncrementTask can move
        /// the index.
        /// </summary>
        private void CompleteTask(MissionTemplate.Phase.Task task, MissionTemplate.Phase.Task.TaskReward[] rewards, bool success, Mission.EndReason endReason)
        {
            // NextAction checks this flag after the per-turn modifiers, so a task ended there does
            // not also raise onMissionActionsResolved.
            taskComplete = true;

            // Clearing the cache forces GetActivePayloadModules to rebuild for the next task, with
            // fresh random rule assignments.
            Mission.gameplayData.activeModules.Clear();
            AudioManager.Instance.Stop(AudioClipId.Ambience_MissionTension);

            bool lastPhase = CurrentPhaseIndex == PhaseCount - 1;
            bool lastTask = CurrentTaskIndex == TaskCount - 1;
            int turnsRemaining = Mission.gameplayData.turnRemaining;

            #region Resource reward setup
            Mission.ResourceModifier[] resourceModifiers = null;
            // Rewards become Mission.resourceModifiers, which RefreshResources adds to the next
            // task's starting amounts. A null rewards array clears any earlier carry-over.
            if (rewards != null)
            {
                resourceModifiers = new Mission.ResourceModifier[rewards.Length];
                for (int i = 0; i < resourceModifiers.Length; i++)
                {
                    resourceModifiers[i] = new Mission.ResourceModifier { resourceName = rewards[i].resourceName, amount = rewards[i].amount };
                }
            }
            Mission.resourceModifiers = resourceModifiers;

            Mission.endReason = endReason;
            #endregion

            // Subscribers still see the task's indexes and TurnRemaining, because gameplayData has
            // not yet been discarded.
            onTaskEnded(Mission, task, rewards, success, lastTask, lastPhase, Mission.currentTaskIndex, Mission.currentPhaseIndex, TurnRemaining, bonusObjectiveMet);

            Mission.gameplayData.reliabiltyModifier = 0.0f;

            // A met basic objective without the bonus counts as one missed bonus, except when the
            // template IsFinalMarsMission, where no bonus is evaluated.
            if (basicObjectiveMet && !bonusObjectiveMet && !Mission.template.IsFinalMarsMission)
            {
                Mission.missedBonuses += 1;
            }

            if (!playTestMode)
            {
                // Failure or the last task of a phase stops local progress and queues a message.
                // Failure or the last phase ends the whole mission. For example, success on task 2
                // of 3 only increments the task, success on the last task of phase 1 of 2 sends a
                // phase finish, and any failure sends a mission finish.
                if (lastTask || !success)
                {
                    if (lastPhase || !success)
                    {
                        MissionTemplate.MissionReward missionReward = Mission.template.GetPhaseMissionRewards(Mission.currentPhaseIndex);
                        // A non-empty penalty override on the task replaces the template's mission
                        // penalty.
                        MissionTemplate.MissionPenalty missionPenalty = MissionTemplate.MissionPenalty.IsEmpty(task.missionPenaltyOverride) ? Mission.template.missionPenalty : task.missionPenaltyOverride;

                        // isFatal can only be true for a failed task that is also marked fatal.
                        missionFinishMessage = new NetMessages.MissionFinish
                        {
                            agency = Client.agency,
                            missionGuid = Mission.guid,
                            isFatal = !success ? task.isFatal : false,
                            turnsRemaining = turnsRemaining,
                            missionReward = missionReward,
                            missionPenalty = missionPenalty,
                            bonusObjectiveMet = bonusObjectiveMet,
                            marsReadinessExperience = Mission.template.marsReadinessExperience,
                            isMarsPreparationMission = Client.simulation.HasAgencyUnlockedMarsPreparation(Client.agency) && Mission.template.isMarsPreparationMission,
                            success = success
                        };
                    }
                    else
                    {
                        // Carries resourceModifiers so the next phase can start with this task's
                        // rewards.
                        missionFinishMessage = new NetMessages.MissionPhaseFinish
                        {
                            agency = Client.agency,
                            missionGuid = Mission.guid,
                            missionTemplateID = Mission.template.id,
                            phaseIndex = CurrentPhaseIndex,
                            totalPhases = MissionTemplate.phases.Length,
                            resourceModifiers = resourceModifiers,
                            missionMarsReadiness = Mission.marsReadiness,
                            turnsRemaining = turnsRemaining,
                            bonusObjectiveMet = bonusObjectiveMet
                        };
                    }
                }
                else
                {
                    // A successful task that is not the last of its phase moves straight to the
                    // next task without any message.
                    IncrementTask();
                }
            }
            else
            {
                // Play-test mode never ends the mission. On the last task the index stays put, so
                // the same task is played again.
                IncrementTask();
            }
        }


        /// <summary>
        /// Advances the stored task index, capped at the last task, then drops gameplayData. The
        /// setter mirrors the index onto Mission first, which is why the increment must come before
        /// the reset.
        /// </summary>
        private void IncrementTask()
        {
            if (CurrentTaskIndex != TaskCount - 1)
            {
                CurrentTaskIndex++;
            }

            Mission.gameplayData = null;
        }

        /// <summary>
        /// Starts from the template turn count. For Challenging_2 request missions only, it adds
        /// GetValue(isPositive: false) and rounds; for example, 5 turns with a value of -1.4 gives
        /// 3.6, which rounds to 4.
        /// </summary>
        private bool TryApplyRequestMissionTurnModifier(out int maxTurnCount)
        {
            maxTurnCount = Mission.gameplayData.maxTurnCount;

            if (Mission.requestMissionType is not null)
            {
                if (Mission.requestMissionType.type == MissionTemplate.RequestMissionType.EType.Challenging_2)
                {
                    float increaseCount = Mission.requestMissionType.GetValue(isPositive: false);
                    maxTurnCount = MathUtility.RoundToInt(maxTurnCount + increaseCount);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The same pattern for Challenging_3 request missions, applied to MaxActionCount. For
        /// example, 3 actions with a value of 0.6 gives 3.6, which rounds to 4.
        /// </summary>
        private bool TryApplyRequestMissionActionModifier(out int maxActionCount)
        {
            maxActionCount = MaxActionCount;

            if (Mission.requestMissionType is not null)
            {
                if (Mission.requestMissionType.type == MissionTemplate.RequestMissionType.EType.Challenging_3)
                {
                    float increaseCount = Mission.requestMissionType.GetValue(isPositive: false);
                    maxActionCount = MathUtility.RoundToInt(maxActionCount + increaseCount);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the starting and target amounts. Every built-in resource type and every custom
        /// resource first gets a zero entry. Task initial resources, task requirements, crew,
        /// payload power, crew traits and carried-over rewards are then added, and current amounts
        /// become Copy results of the initial ones.
        /// </summary>
        private void RefreshResources(Simulation sim)
        {
            Mission.gameplayData.currentResourcesLookup.Clear();

            // Add template resources
            foreach (string resourceName in Enum.GetNames(typeof(MissionResource.EType)))
            {
                Mission.gameplayData.initialResourcesLookup[resourceName] = new MissionResource(resourceName, 0);
                Mission.gameplayData.targetResourcesLookup[resourceName] = new MissionResource(resourceName, 0);
            }

            // Add custom resources
            foreach (CustomMissionResource resource in sim.gamedata.customResources)
            {
                Mission.gameplayData.initialResourcesLookup[resource.name] = new CustomMissionResource(resource.name, 0, resource.modifiers);
                Mission.gameplayData.targetResourcesLookup[resource.name] = new CustomMissionResource(resource.name, 0, resource.modifiers);
            }

            // Indexing by name throws KeyNotFoundException for a name not seeded above, so task
            // resources must name a built-in or custom resource.
            foreach (MissionResource resource in GetTask().initialResources)
            {
                Mission.gameplayData.initialResourcesLookup[resource.Name].amount += resource.amount;
            }

            foreach (MissionResource resource in TaskRequirements)
            {
                Mission.gameplayData.targetResourcesLookup[resource.Name].amount += resource.amount;
            }

            // Crew starts from the assigned astronaut count, or from the template's minimum crew
            // when none are assigned. For example, two astronauts, one with a CrewModification
            // trait of 1, give Crew 3.
            Mission.gameplayData.initialResourcesLookup[Crew].amount += Mission.astronauts.Count > 0 ? Mission.astronauts.Count :
                 Mission.template.minCrew;
            // Mission.launchResult is dereferenced here, so it must be set before a fresh setup.
            Mission.gameplayData.initialResourcesLookup[Power].amount += Mission.Payload.GetPowerCapacity(Mission.marsReadiness, Mission.launchResult.launchEvent);

            foreach (CrewMember member in Mission.astronauts)
            {
                if (member.Trait.Type == AstronautTrait.EffectType.CrewModification)
                {
                    Mission.gameplayData.initialResourcesLookup[Crew].amount += member.Trait.Value;
                }
            }
            
            // Rewards stored by the previous task's CompleteTask raise this task's starting
            // amounts.
            if (Mission.resourceModifiers != null)
            {
                foreach (var rewardModifier in Mission.resourceModifiers)
                {
                    Mission.gameplayData.initialResourcesLookup[rewardModifier.resourceName].amount += rewardModifier.amount;
                }
            }

            // Current amounts are separate Copy results, so spending during play leaves the
            // initial amounts in place for Replenish effects.
            Mission.gameplayData.currentResourcesLookup = CopyResourcesLookup(Mission.gameplayData.initialResourcesLookup);
        }

        /// <summary>
        /// Lazily yields every input and output resource name of the active modules' actions, with
        /// repeats; the caller turns the result into a set. Enumerating it builds the active module
        /// cache as a side effect.
        /// </summary>
        public IEnumerable<string> GetValidResourceNames()
        {
            // Find all the resources used in the current payload.
            foreach (Module module in GetActivePayloadModules())
            {
                foreach (MissionAction action in module.actions)
                {
                    foreach (MissionResource res in action.resourcesFrom)
                    {
                        yield return res.Name;
                    }
                    foreach (MissionResource res in action.resourcesTo)
                    {
                        yield return res.Name;
                    }
                }
            }
        }

        public IEnumerable<MissionResource> GetInitialResources()
        {
            foreach (MissionResource resource in Mission.gameplayData.initialResourcesLookup.Values)
                yield return resource;
        }
        public IEnumerable<MissionResource> GetTargetResources()
        {
            foreach (MissionResource resource in Mission.gameplayData.targetResourcesLookup.Values)
                yield return resource;
        }
        /// <summary>
        /// Returns the target resources worth showing: entries with a positive amount, plus any
        /// entry that a task rule governs with Precision or PrecisionRange, which is kept even at
        /// zero or below.
        /// </summary>
        public List<MissionResource> GetActiveTargetResources()
        {
            List<MissionResource> targetResources = GetTargetResources().ToList();
            for (int i = 0; i < targetResources.Count; i++)
            {
                if (UsedInMissionRule(targetResources[i], out MissionResourceModifier modifier))
                {
                    if (modifier.modifiers.Any(m => m.type == MissionResourceModifier.Modifier.EType.Precision || m.type == MissionResourceModifier.Modifier.EType.PrecisionRange))
                    {
                        continue;
                    }
                }
                // The index steps back after a removal so the element shifted into this slot is
                // not skipped.
                if (targetResources[i].amount <= 0)
                {
                    targetResources.RemoveAt(i);
                    i--;
                }
            }

            return targetResources;
        }

        /// <summary>
        /// Returns the first resource modifier in Mission.currentTask's rules that names this
        /// resource. Later rules for the same name are not considered.
        /// </summary>
        private bool UsedInMissionRule(MissionResource resource, out MissionResourceModifier modifier)
        {
            modifier = null;
            foreach (MissionRule rule in Mission.currentTask.GetMissionRules(Mission))
            {
                foreach (MissionResourceModifier resMod in rule.resourceModifiers)
                {
                    if (resMod.resourceName == resource.Name)
                    {
                        modifier = resMod;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// By default hides zero and negative amounts but always keeps Drift, which may go below
        /// zero. EvaluateTask passes includeEmpty so empty resources are still checked against
        /// requirements.
        /// </summary>
        public IEnumerable<MissionResource> GetCurrentResources(bool includeEmpty = false)
        {
            foreach (MissionResource resource in Mission.gameplayData.currentResourcesLookup.Values)
            {
                if (includeEmpty || resource.amount > 0 || resource.name == Drift)
                {
                    yield return resource;
                }
            }
        }

        /// <summary>
        /// Flattens the modifier entries of every rule resource modifier naming this resource,
        /// across all of the current task's rules.
        /// </summary>
        public IEnumerable<MissionResourceModifier.Modifier> GetResourceModifiers(string resourceName)
        {
            foreach (MissionResourceModifier missionResourceModifier in GetTaskResourceModifiers(GetTask()))
            {
                if (missionResourceModifier.resourceName == resourceName)
                {
                    foreach (var modifier in missionResourceModifier.modifiers)
                    {
                        yield return modifier;
                    }
                }
            }
        }

        public IEnumerable<MissionResourceModifier> GetTaskResourceModifiers(MissionTemplate.Phase.Task task)
        {
            return GetTaskResourceModifiers(task, out _, out _, out _);
        }

        /// <summary>
        /// Collects every rule's resource modifiers in rule order. It also reports the smallest
        /// enabled power-action cap of each kind, or int.MaxValue when no rule enables one; for
        /// example, rules capping the total at 3 and at 1 give 1.
        /// </summary>
        private IEnumerable<MissionResourceModifier> GetTaskResourceModifiers(MissionTemplate.Phase.Task task, out int maxPowerActionsInput, out int maxPowerActionsOutput, out int maxPowerActionsTotal)
        {
            var missionRules = task.GetMissionRules(Mission).ToArray();
            List<MissionResourceModifier> resourceModifiers = new List<MissionResourceModifier>();

            maxPowerActionsInput = maxPowerActionsOutput = maxPowerActionsTotal = int.MaxValue;

            foreach (var missionRule in missionRules)
            {
                if (missionRule.useMaxPowerActionsInput && missionRule.maxPowerActionsInput < maxPowerActionsInput)
                    maxPowerActionsInput = missionRule.maxPowerActionsInput;
                if (missionRule.useMaxPowerActionsOutput && missionRule.maxPowerActionsOutput < maxPowerActionsOutput)
                    maxPowerActionsOutput = missionRule.maxPowerActionsOutput;
                if (missionRule.useMaxPowerActionsTotal && missionRule.maxPowerActionsTotal < maxPowerActionsTotal)
                    maxPowerActionsTotal = missionRule.maxPowerActionsTotal;

                foreach (var resourceMod in missionRule.resourceModifiers)
                    resourceModifiers.Add(resourceMod);
            }

            return resourceModifiers;
        }

        /// <summary>
        /// An empty validModuleTypes array admits every payload module.
        /// </summary>
        public IEnumerable<Module> GetTaskModules()
        {
            foreach (Module module in Mission.Payload.Modules)
            {
                Module.EType[] validModuleTypes = GetTask().validModuleTypes;
                if (validModuleTypes.Length == 0 || validModuleTypes.Contains(module.type))
                {
                    yield return module;
                }
            }
        }

        /// <summary>
        /// With a client, the simulation supplies the agency's reliability. Without one, it is the
        /// payload's own reliability plus the Volatile modifier, floored at Mathf.Epsilon so it
        /// never reaches zero or below. GetPayloadActionChances treats the result as a percentage.
        /// </summary>
        public float GetPayloadReliability()
        {
            if (Client != null)
            {
                return Client.simulation.GetAgencyPayloadReliability(Client.agency, Mission, Mission.vehicle);
            }
            else
            {
                return UnityEngine.Mathf.Max(Mission.Payload.GetReliability(Mission.marsReadiness) + Mission.gameplayData.reliabiltyModifier, UnityEngine.Mathf.Epsilon);
            }
        }

        /// <summary>
        /// An action can be queued while actions remain this turn, if it is not disabled by name
        /// and no input would take a non-Drift resource below zero. Drift is compared ignoring case
        /// here. Inputs are added, so costs are negative amounts: Power 2 with an input of Power -3
        /// gives -1 and is refused.
        /// </summary>
        public bool CanQueueAction(MissionAction action)
        {
            if (Mission.gameplayData.currentActionCount == 0)
            {
                return false;
            }

            if (Mission.gameplayData.disabledActions.Any(x => x.name == action.name))
            {
                return false;
            }

            foreach (MissionResource resource in action.resourcesFrom)
            {
                // Drift may reach negative, we should make an exception here.
                if (!string.Equals(resource.Name, Drift, StringComparison.OrdinalIgnoreCase))
                {
                    // This check is done to prevent being able to go below 0 (climbing into positive)
                    if (Mission.gameplayData.currentResourcesLookup[resource.Name].amount + resource.amount < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the same input test against a predicted snapshot, such as one from
        /// TryGetPredictedResources. It ignores the action budget and disabled actions, and names
        /// absent from the snapshot pass.
        /// </summary>
        public bool CanQueueActionPredicted(MissionAction action, MissionResource[] predictedResources)
        {
            foreach (MissionResource resource in action.resourcesFrom)
            {
                foreach (MissionResource predicted in predictedResources)
                {
                    // Drift may reach negative, we should make an exception here.
                    if (predicted.Name == Drift)
                    {
                        continue;
                    }

                    if (predicted.Name == resource.Name && predicted.amount + resource.amount < 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Spends one action and applies both inputs and outputs to current amounts at once,
        /// without the zero floor that ApplyResources uses, so the planning view shows the turn's
        /// result. The action is pushed so TryDequeueAction can undo actions in reverse order.
        /// </summary>
        public bool TryQueueAction(MissionAction action)
        {
            if (CanQueueAction(action))
            {
                if (Mission.gameplayData.currentActionCount > 0)
                {
                    Mission.gameplayData.currentActionCount--;
                }

                foreach (MissionResource resource in action.resourcesFrom)
                {
                    Mission.gameplayData.currentResourcesLookup[resource.Name].amount += resource.amount;
                }

                foreach (MissionResource resource in action.resourcesTo)
                {
                    Mission.gameplayData.currentResourcesLookup[resource.Name].amount += resource.amount;
                }

                Mission.gameplayData.actionsHistory.Push(action);

                onActionQueueChange(Mission.gameplayData.actionsHistory);

                return true;
            }

            return false;
        }

        public bool CanDequeueAction()
        {
            return Mission.gameplayData.actionsHistory.Count > 0;
        }

        public bool TryDequeueAction()
        {
            return TryDequeueAction(out _);
        }

        /// <summary>
        /// Undoes the most recently queued action by subtracting its inputs and outputs and
        /// refunding one action, capped at MaxActionCount. GenerateActionsList calls this with
        /// fireEvent false to drain the whole history silently.
        /// </summary>
        private bool TryDequeueAction(out MissionAction action, bool fireEvent = true)
        {
            if (Mission.gameplayData.actionsHistory.Count == 0)
            {
                action = null;
                return false;
            }

            if (Mission.gameplayData.currentActionCount < MaxActionCount)
            {
                Mission.gameplayData.currentActionCount++;
            }

            action = Mission.gameplayData.actionsHistory.Pop();

            foreach (MissionResource resource in action.resourcesFrom)
            {
                Mission.gameplayData.currentResourcesLookup[resource.Name].amount -= resource.amount;
            }

            foreach (MissionResource resource in action.resourcesTo)
            {
                Mission.gameplayData.currentResourcesLookup[resource.Name].amount -= resource.amount;
            }

            if (fireEvent)
            {
                onActionQueueChange(Mission.gameplayData.actionsHistory);
            }

            return true;
        }

        /// <summary>
        /// Returns MissionAction.Copy of the action, with its input and output arrays replaced by
        /// ModifyActionResources results that include the event's changes.
        /// </summary>
        public MissionAction GetModifiedAction(MissionAction action, MissionEvent @event)
        {
            MissionAction modifiedAction = MissionAction.Copy(action);
            modifiedAction.resourcesFrom = ModifyActionResources(action.resourcesFrom, @event.inputChanges);
            modifiedAction.resourcesTo = ModifyActionResources(action.resourcesTo, @event.outputChanges);
            return modifiedAction;
        }

        /// <summary>
        /// Turns the planning stack into the resolution list. Draining the stack subtracts every
        /// queued effect again and refunds the budget, so current amounts return to their
        /// start-of-turn values and each action is reapplied only as it resolves. All
        /// Power_Generation actions merge into one action at the front. Other actions keep queue
        /// order, because each popped action is inserted at the front. For example, queued A, Power
        /// 3, B, Power 2 pop as Power 2, B, Power 3, A and end as [Power 5, A, B].
        /// </summary>
        private void GenerateActionsList(ref List<MissionAction> actions)
        {
            actions.Clear();

            MissionAction powerAction = null;
            while (TryDequeueAction(out MissionAction action, false))
            {
                action = MissionAction.Copy(action);
                if (action.name == "Power_Generation")
                {
                    if (powerAction == null)
                    {
                        // Only the first output amount of each Power_Generation action is summed;
                        // their inputs and custom events are not carried over.
                        powerAction = new MissionAction
                        {
                            name = "Power_Generation",
                            resourcesFrom = new MissionResource[0],
                            resourcesTo = new MissionResource[] { new MissionResource(Power, action.resourcesTo[0].amount) },
                            customEvents = new MissionEvent[0]
                        };
                    }
                    else
                    {
                        powerAction.resourcesTo[0].amount += action.resourcesTo[0].amount;
                    }
                }
                else
                {
                    int lastPowerActionIndex = actions.FindLastIndex(a => a.name == "Power_Generation");
                    actions.Insert(lastPowerActionIndex + 1, action);
                }
            }

            if (powerAction != null)
            {
                actions.Insert(0, powerAction);
            }
        }

        /// <summary>
        /// Simulates the resolution list on copies of current amounts, from the head up to and
        /// including the given action, and returns the resulting amounts. It returns false when the
        /// action is not in the list. Only the head action's already rolled event is taken into
        /// account, resisted first when resistInitialEvent is set and the cost is affordable; later
        /// actions are applied without events.
        /// </summary>
        public bool TryGetPredictedResources(MissionAction action, out MissionResource[] predictedResources, bool resistInitialEvent = false)
        {
            Dictionary<string, MissionResource> resourcesLookup = CopyResourcesLookup(Mission.gameplayData.currentResourcesLookup);

            // The entries are copies made by GenerateActionsList, so the argument must be an entry
            // of actionsList, not a module's action.
            if (!Mission.gameplayData.actionsList.Contains(action))
            {
                predictedResources = null;
                return false;
            }

            for (int i = 0; i < Mission.gameplayData.actionsList.Count; i++)
            {
                MissionEvent currentEvent = null;
                if (i == 0)
                {
                    // If there is already an event on the current action, then use those changes.
                    Mission.gameplayData.actionEventLookup.TryGetValue(Mission.gameplayData.actionsList[i], out currentEvent);
                }
                if (currentEvent != null)
                {
                    EvaluateAction(ref resourcesLookup, Mission.gameplayData.actionsList[i], new EventContext { @event = currentEvent, resistEvent = resistInitialEvent });
                }
                else
                {
                    EvaluateAction(ref resourcesLookup, Mission.gameplayData.actionsList[i]);
                }

                // Stops after applying the given action, so its own effect is included in the
                // result.
                if (action == Mission.gameplayData.actionsList[i])
                {
                    break;
                }
            }

            predictedResources = resourcesLookup.Select(pair => pair.Value).ToArray();
            return true;
        }

        /// <summary>
        /// Applies one action to a lookup. With no event it applies the action plainly. When
        /// resisting was requested and is affordable, it applies the resist cost and then the plain
        /// action. When the event does not allow action failure, it applies the event's changes. In
        /// the remaining case, nothing is applied.
        /// </summary>
        private void EvaluateAction(ref Dictionary<string, MissionResource> resourcesLookup, MissionAction action, EventContext eventContext = null)
        {
            if (eventContext == null)
            {
                ApplyResources(ref resourcesLookup, action.resourcesFrom);
                ApplyResources(ref resourcesLookup, action.resourcesTo);
            }
            else if (eventContext.resistEvent && CanResistEvent(eventContext.@event, resourcesLookup))
            {
                ApplyResources(ref resourcesLookup, eventContext.@event.resistCost);
                ApplyResources(ref resourcesLookup, action.resourcesFrom);
                ApplyResources(ref resourcesLookup, action.resourcesTo);
            }
            else if (!eventContext.@event.allowActionFailure)
            {
                MissionResource[] modifiedInput = ModifyActionResources(action.resourcesFrom, eventContext.@event.inputChanges);
                MissionResource[] modifiedOutput = ModifyActionResources(action.resourcesTo, eventContext.@event.outputChanges);

                ApplyResources(ref resourcesLookup, modifiedInput);
                ApplyResources(ref resourcesLookup, modifiedOutput);
            }
        }

        /// <summary>
        /// Called after the head action has been applied. If the objective is already reached, the
        /// task ends as a success, using up the current turn, and false is returned. Otherwise the
        /// applied head action is removed and NextAction presents the next one.
        /// </summary>
        public bool TryResolveNextAction()
        {
            EvaluateTask();
            if (bonusObjectiveMet || (Mission.template.IsFinalMarsMission && basicObjectiveMet))
            {
                Mission.gameplayData.turnRemaining--;
                var modifiedTaskRewards = GetModifiedTaskRewards(GetTask().taskRewards);
                // The decrement happens before CompleteTask, so the TurnRemaining reported to
                // onTaskEnded already reflects the turn used.
                CompleteTask(GetTask(), modifiedTaskRewards, true, new Mission.EndReason(Mission.EndReason.Type.Success));
                return false;
            }

            ClearAction();
            return NextAction();
        }

        /// <summary>
        /// Returns true while an action is waiting for the player. Events are rolled afresh for
        /// every remaining action on each step, but only the head action's event is used. An
        /// unaffordable event outcome or an unaffordable plain action goes to onMissionActionAuto
        /// with success false instead of being offered as a choice.
        /// </summary>
        private bool NextAction()
        {
            if (Mission.gameplayData.actionsList.Count > 0)
            {
                GenerateEvents();
                MissionAction nextAction = Mission.gameplayData.actionsList[0];
                Mission.gameplayData.actionEventLookup.TryGetValue(nextAction, out MissionEvent nextEvent);

                if (nextEvent != null)
                {
                    // Each negative event raises currentTurnErrorCount, which lifts the floor of
                    // later rolls this turn in GenerateEvents.
                    if (nextEvent.eventAttribute == MissionEvent.EAttribute.Negative)
                    {
                        Mission.gameplayData.currentTurnErrorCount++;
                    }

                    // Only the event-modified inputs are checked against current amounts here;
                    // outputs are not checked.
                    if (AreResourcesValid(ModifyActionResources(nextAction.resourcesFrom, nextEvent.inputChanges)))
                    {
                        onMissionActionEvent(nextAction, nextEvent);
                    }
                    else
                    {
                        onMissionActionAuto(nextAction, nextEvent, false);
                    }
                }
                else
                {
                    onMissionActionAuto(nextAction, null, AreResourcesValid(nextAction.resourcesFrom));
                }

                return true;
            }

            // An empty list ends the turn: one turn is used and the error count resets.
            Mission.gameplayData.turnRemaining--;
            Mission.gameplayData.currentTurnErrorCount = 0;
            Debug.Log($"Turn tick: current errors cleared!");

            // Running out of turns ends the task, which counts as successful only if the basic
            // objective holds.
            if (Mission.gameplayData.turnRemaining == 0)
            {
                CompleteTask(GetTask(), null, basicObjectiveMet, new Mission.EndReason(Mission.EndReason.Type.OutOfTurns));
            }
            else
            {
                // Remove all temporary ation count.
                Mission.gameplayData.tempActionCount = 0;
                // The next turn starts with temporary actions cleared and the budget refilled.
                // ApplyLaunchEvent and crew traits may add temporary actions again below.
                Mission.gameplayData.currentActionCount = MaxActionCount;

                taskComplete = false;
                // A Critical modifier can end the task here. If that led to IncrementTask,
                // gameplayData is now null and the turn stops. If the ended task built a finish
                // message instead, gameplayData remains and taskComplete suppresses the resolved
                // event.
                ApplyResourceModifiers(Mission.gameplayData.currentResourcesLookup.Values, GetTaskResourceModifiers(GetTask()), ref Mission.gameplayData.reliabiltyModifier);
                if (Mission.gameplayData == null)
                    return false;
                ApplyCustomResourceModifiers(Mission.gameplayData.currentResourcesLookup.Values, ref Mission.gameplayData.reliabiltyModifier);
                if (Mission.gameplayData == null)
                    return false;
                MissionTemplate.Phase.Task.TurnBonus[] modifiedBonuses;
                // Legacy turn bonuses are applied after the modifiers, and their reported amounts
                // go to onMissionActionsResolved.
                ApplyBonuses(GetTask().turnBonusesLegacy, out modifiedBonuses);
                ApplyLaunchEvent();
                ApplyCrewTaskModifications();

                if (!taskComplete)
                    onMissionActionsResolved(modifiedBonuses);
            }

            return false;
        }

        /// <summary>
        /// Removes the head action and its event pair from both lookups, then notifies the view. It
        /// does nothing on an empty list.
        /// </summary>
        public void ClearAction()
        {
            if (Mission.gameplayData.actionsList.Count == 0)
                return;

            MissionAction prevAction = Mission.gameplayData.actionsList[0];

            if (Mission.gameplayData.actionEventLookup.TryGetValue(prevAction, out MissionEvent prevEvent))
            {
                Mission.gameplayData.actionEventLookup.Remove(prevAction);
                Mission.gameplayData.eventActionLookup.Remove(prevEvent);
            }

            Mission.gameplayData.actionsList.RemoveAt(0);

            onActionsListUpdate(Mission.gameplayData.actionsList);
        }

        /// <summary>
        /// Rolls an outcome for each listed action, between a floor and 1. A roll at or below the
        /// negative chance picks a negative event, a roll at or above the positive threshold picks
        /// a positive one, and anything between gives none. For example, reliability 90 gives a
        /// negative chance of 0.1, and a positive event chance of 0.2 gives a threshold of 0.8;
        /// rolls of 0.05, 0.5 and 0.85 then give negative, none and positive. The floor rises on
        /// the final turn while the objective is unmet and with each error, which cuts negative
        /// outcomes first.
        /// </summary>
        private void GenerateEvents()
        {
            Mission.gameplayData.actionEventLookup.Clear();
            Mission.gameplayData.eventActionLookup.Clear();

            foreach (MissionAction action in Mission.gameplayData.actionsList)
            {
                Module module = Mission.GetModuleFromAction(action);
                float playerEventChanceMod = 0;

                if (TurnRemaining == 1 && !basicObjectiveMet)
                {
                    playerEventChanceMod = Simulation.gamedata.rules.playerFinalTurnRollBonus.Get(Simulation.universe.scenarioModification.missionDifficulty);
                    // For non-request missions with this template id, the final-turn floor is set
                    // to 0.5 regardless of difficulty.
                    if (!Mission.IsRequestMission && Mission.template.id == "milestone_artificial_satellite") playerEventChanceMod = 0.5f;
                }
                if (Mission.gameplayData.currentTurnErrorCount > 0)
                {
                    // Increase outcome chances on current turn for EVERY error and...
                    var mod = Simulation.gamedata.rules.playerPreviousErrorRollBonus.Get(Simulation.universe.scenarioModification.missionDifficulty);
                    // The floor is capped at 0.5. For example, two errors with a per-error bonus
                    // of 0.1 and no final-turn bonus give a floor of 0.2, so a negative chance of
                    // 0.1 can no longer be rolled.
                    playerEventChanceMod = UnityEngine.Mathf.Min((Mission.gameplayData.currentTurnErrorCount * mod) + playerEventChanceMod, 0.5f);
                }
                float playerRoll = UnityEngine.Random.Range(playerEventChanceMod, 1f);

                var (positiveEventChance, negativeEventChance) = GetPayloadActionChances(Client?.agency, Mission, GetPayloadReliability());

                float payloadRoll = positiveEventChance;
                MissionEvent.EAttribute attribute;
                // Negative is tested first, so when the negative chance reaches past the positive
                // threshold, a roll in the overlap counts as negative.
                if (negativeEventChance >= playerRoll)
                {
                    attribute = MissionEvent.EAttribute.Negative;
                }
                else if (payloadRoll <= playerRoll)
                {
                    attribute = MissionEvent.EAttribute.Positive;
                }
                else
                {
                    continue;
                }


                // When no eligible event of the chosen attribute exists, the action simply gets no
                // event.
                MissionEvent chosenEvent = GetEvent(action, attribute);

                if (chosenEvent != null)
                {
                    Mission.gameplayData.actionEventLookup.Add(action, chosenEvent);
                    Mission.gameplayData.eventActionLookup.Add(chosenEvent, action);
                }
            }
        }

        /// <summary>
        /// Returns the positive threshold and the negative chance used by GenerateEvents. The
        /// positive event chance starts from the rules and adds agency trait values, plus crew
        /// PositiveEvents trait values divided by 100; the threshold is 1 minus that total. The
        /// negative chance is 1 minus reliability read as a percentage, so reliability 75 gives
        /// 0.25. A null agency or mission skips its part.
        /// </summary>
        public static Tuple<float, float> GetPayloadActionChances(Agency agency, Mission mission, float payloadReliability)
        {
            float positiveEventChance = Data.instance.rules.missionGameplayRules.positiveEventOccurrence;
            if (agency != null)
            foreach (AgencyTrait agencyTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.PositiveMissionEventChance))
            {
                positiveEventChance += agencyTrait.value;
            }
            if (mission != null)
            {
                // Crew modifier
                foreach (CrewMember astronaut in mission.astronauts)
                {
                    if (astronaut.Trait.Type == AstronautTrait.EffectType.PositiveEvents)
                        positiveEventChance += astronaut.Trait.Value / 100f;
                }
            }
            float actionPositiveChance = 1 - positiveEventChance;

            // Payload
            float actionNegativeChance = 1 - (payloadReliability / 100f);

            return new Tuple<float, float>(actionPositiveChance, actionNegativeChance);
        }

        /// <summary>
        /// Rebuilds the candidate lists for one action. Eligible events are those not already used
        /// as unique, changing only names in validResources, with affordable modified inputs and
        /// non-negative modified outputs, and passing the Drift, Heat and Thrust rules.
        /// Affordability uses current amounts, not what earlier actions in the list will leave.
        /// Events are split by attribute with their total weights; other attributes are ignored.
        /// </summary>
        private void RefreshEvents(MissionAction action)
        {
            Mission.gameplayData.positiveEvents.Clear();
            Mission.gameplayData.negativeEvents.Clear();
            Mission.gameplayData.positiveEventsTotalWeight = 0;
            Mission.gameplayData.negativeEventsTotalWeight = 0;

            MissionEvent[] missionEvents = Mission.GetActionEvents(action).ToArray();

            foreach (MissionEvent missionEvent in missionEvents)
            {
                if (!Mission.gameplayData.uniqueEventsUsed.Contains(missionEvent))
                {
                    if (!missionEvent.inputChanges.Any(r => !Mission.gameplayData.validResources.Contains(r.name))
                    && !missionEvent.outputChanges.Any(r => !Mission.gameplayData.validResources.Contains(r.name))
                    && AreResourcesValid(ModifyActionResources(action.resourcesFrom, missionEvent.inputChanges))
                    && AreResourcesValid(ModifyActionResources(action.resourcesTo, missionEvent.outputChanges), true)
                    && DriftEventValidation(action, missionEvent)
                    && HeatEventValidation(action, missionEvent)
                    && ThrustEventValidation(action, missionEvent))
                    {

                        switch (missionEvent.eventAttribute)
                        {
                            case MissionEvent.EAttribute.Positive:
                                Mission.gameplayData.positiveEvents.Add(missionEvent);
                                Mission.gameplayData.positiveEventsTotalWeight += missionEvent.weight;
                                break;
                            case MissionEvent.EAttribute.Negative:
                                Mission.gameplayData.negativeEvents.Add(missionEvent);
                                Mission.gameplayData.negativeEventsTotalWeight += missionEvent.weight;
                                break;
                        }
                    }
                }
            }
        }

        private MissionEvent GetEvent(MissionAction action, MissionEvent.EAttribute eventType)
        {
            RefreshEvents(action);

            switch (eventType)
            {
                case MissionEvent.EAttribute.Positive:
                    return GetEvent(Mission.gameplayData.positiveEvents, ref Mission.gameplayData.positiveEventsTotalWeight);
                case MissionEvent.EAttribute.Negative:
                    return GetEvent(Mission.gameplayData.negativeEvents, ref Mission.gameplayData.negativeEventsTotalWeight);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Makes a weighted draw over the candidates. A unique event is recorded so RefreshEvents
        /// excludes it from later draws, and the caller receives MissionEvent.Copy of it. A null
        /// draw means no event.
        /// </summary>
        private MissionEvent GetEvent(List<MissionEvent> events, ref float eventsTotalWeight)
        {
            WeightedRandom<MissionEvent> wRandom = new WeightedRandom<MissionEvent>();

            foreach (MissionEvent @event in events)
                wRandom.Add(@event, @event.weight);

            var random = wRandom.GetRandom();

            if (random != null)
            {
                if (random.unique)
                {
                    Mission.gameplayData.uniqueEventsUsed.Add(random);
                }

                return MissionEvent.Copy(random);
            }
            else
            {
                return null;
            }
        }

        public bool CanResistEvent(MissionEvent @event)
        {
            return CanResistEvent(@event, Mission.gameplayData.currentResourcesLookup);
        }

        /// <summary>
        /// Checks an explicit action against current amounts. The resist cost is merged into the
        /// action's inputs, keeping new names even at zero, and the result must not take any
        /// resource other than Drift, Heat or Thrust below zero. An event with no resist cost can
        /// never be resisted.
        /// </summary>
        public bool CanResistEvent(MissionAction action, MissionEvent @event)
        {
            if (@event.resistCost.Length == 0)
            {
                return false;
            }

            var resources = ModifyActionResources(action.resourcesFrom, @event.resistCost, true);

            return AreResourcesValid(resources, Mission.gameplayData.currentResourcesLookup, false);
        }

        /// <summary>
        /// Finds the action through eventActionLookup, so this only works for events paired by
        /// GenerateEvents. The lookup argument lets predictions test against a snapshot.
        /// </summary>
        private bool CanResistEvent(MissionEvent @event, Dictionary<string, MissionResource> resourcesLookup)
        {
            if (@event.resistCost.Length == 0 || !Mission.gameplayData.eventActionLookup.TryGetValue(@event, out MissionAction action))
            {
                return false;
            }

            var resources = ModifyActionResources(action.resourcesFrom, @event.resistCost, true);

            return AreResourcesValid(resources, resourcesLookup, false);
        }

        /// <summary>
        /// This method and the next two apply the head action's outcome to current amounts through
        /// ApplyResources, which floors non-Drift resources at zero. The outcome is applied
        /// plainly, resisted (cost first, then the plain effect) or with the event's changes. One
        /// of them runs before TryResolveNextAction clears the head action.
        /// </summary>
        public void CompleteUnmodifiedAction(MissionAction action)
        {
            ApplyResources(action.resourcesFrom);
            ApplyResources(action.resourcesTo);
        }

        public void ResistEvent(MissionEvent @event)
        {
            ApplyResources(@event.resistCost);

            // The event must be a key in eventActionLookup, such as the one passed to
            // onMissionActionEvent. Otherwise only the resist cost is paid and an error is logged.
            if (Mission.gameplayData.eventActionLookup.TryGetValue(@event, out MissionAction action))
            {
                ApplyResources(action.resourcesFrom);
                ApplyResources(action.resourcesTo);
            }
            else
            {
                Debug.LogErrorFormat("Couldn't find matching action for '{0}'", @event.name);
            }
        }

        public void ExecuteEvent(MissionEvent @event)
        {
            // An event that is not in the lookup changes nothing and only logs an error.
            if (Mission.gameplayData.eventActionLookup.TryGetValue(@event, out MissionAction action))
            {
                ApplyResources(ModifyActionResources(action.resourcesFrom, @event.inputChanges));
                ApplyResources(ModifyActionResources(action.resourcesTo, @event.outputChanges));
            }
            else
            {
                Debug.LogErrorFormat("Couldn't find matching action for '{0}'", @event.name);
            }
        }

        /// <summary>
        /// For actions that consume Crew, with the name compared ignoring case, each astronaut with
        /// an ActionModification resource trait adds its target and value to the action's outputs.
        /// Outputs that already name the target are increased. The action is changed in place;
        /// GetActivePayloadModules does this on the modules returned by Copy().
        /// </summary>
        private void ApplyCrewActionModification(MissionAction action)
        {
            if (action == null || action.resourcesFrom.Length == 0)
                return;

            bool affectsCrew = false;
            foreach (var resource in action.resourcesFrom)
            {
                if (string.Equals(resource.name, "crew", StringComparison.OrdinalIgnoreCase))
                {
                    affectsCrew = true;
                    break;
                }
            }

            if (!affectsCrew)
                return;

            List<MissionResource> resources = new List<MissionResource>();

            foreach (CrewMember member in Mission.astronauts)
            {
                if (member.Trait.Type == AstronautTrait.EffectType.ActionModification &&
                    member.Trait is ResourceModifierTrait resourceTrait && resourceTrait.Target != ResourceModifierTrait.TargetType.None)
                {
                    resources.Add(new MissionResource(resourceTrait.Target.ToString(), resourceTrait.Value));
                }

            }

            // With ignoreMin false, a new output name whose trait value is 0 is dropped.
            action.resourcesTo = ModifyActionResources(action.resourcesTo, resources.ToArray(), false);
        }

        /// <summary>
        /// Distributes rule modifiers over the task's actions, skipping those flagged
        /// excludeFromCustomResources. For each Input or Output entry, one random unhandled action
        /// receives the amount, and no action is modified twice across all rules. Actions touching
        /// Power count against the rule's input, output and total power caps, which are counted per
        /// resource modifier; non-power actions are always eligible. For example, with a total cap
        /// of 1 and two Input entries, if the first picks a power action, the second can only land
        /// on a non-power action.
        /// </summary>
        private void ApplyMissionRules(IEnumerable<MissionAction> actions, IEnumerable<MissionRule> missionRules)
        {
            actions = actions.Where(x => !x.excludeFromCustomResources);

            HashSet<MissionAction> handledMissionActions = new HashSet<MissionAction>();
            foreach (MissionRule missionRule in missionRules)
            {
                int maxPowerActionsInput = missionRule.useMaxPowerActionsInput ? missionRule.maxPowerActionsInput : int.MaxValue;
                int maxPowerActionsOutput = missionRule.useMaxPowerActionsOutput ? missionRule.maxPowerActionsOutput : int.MaxValue;
                int maxPowerActionsTotal = missionRule.useMaxPowerActionsTotal ? missionRule.maxPowerActionsTotal : int.MaxValue;

                foreach (MissionResourceModifier resourceMod in missionRule.resourceModifiers)
                {
                    int handledInputActions = 0;
                    int handledOutputActions = 0;

                    foreach (MissionResourceModifier.Modifier resModifier in resourceMod.modifiers)
                    {
                        if (resModifier.type == MissionResourceModifier.Modifier.EType.Input)
                        {
                            // Ordering by a fresh random value per element shuffles the actions,
                            // so the chosen action differs between rebuilds of the module cache.
                            foreach (MissionAction tmpAction in actions.OrderBy(x => UnityEngine.Random.value))
                            {
                                if (!handledMissionActions.Contains(tmpAction))
                                {
                                    // if this action is a power action
                                    if (tmpAction.resourcesFrom.Any(r => r.Name == Power) || tmpAction.resourcesTo.Any(r => r.Name == Power))
                                    {
                                        // If our power action count is less than the max power action count, we're good to go
                                        if (handledInputActions < maxPowerActionsInput && ((handledInputActions + handledOutputActions) < maxPowerActionsTotal))
                                        {
                                            // Only power actions increment the counters, so
                                            // non-power actions never use up the caps.
                                            handledInputActions++;
                                            ApplyActionModifier(ref tmpAction.resourcesFrom, resourceMod.resourceName, resModifier.amount);
                                            handledMissionActions.Add(tmpAction);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        ApplyActionModifier(ref tmpAction.resourcesFrom, resourceMod.resourceName, resModifier.amount);
                                        handledMissionActions.Add(tmpAction);
                                        break;
                                    }
                                }
                            }
                        }

                        if (resModifier.type == MissionResourceModifier.Modifier.EType.Output)
                        {
                            foreach (MissionAction tmpAction in actions.OrderBy(x => UnityEngine.Random.value))
                            {
                                if (!handledMissionActions.Contains(tmpAction))
                                {
                                    // if this action is a power action
                                    if (tmpAction.resourcesFrom.Any(r => r.Name == Power) || tmpAction.resourcesTo.Any(r => r.Name == Power))
                                    {
                                        // If our power action count is less than the max power action count, we're good to go
                                        if (handledOutputActions < maxPowerActionsOutput && ((handledInputActions + handledOutputActions) < maxPowerActionsTotal))
                                        {
                                            handledOutputActions++;
                                            ApplyActionModifier(ref tmpAction.resourcesTo, resourceMod.resourceName, resModifier.amount);
                                            handledMissionActions.Add(tmpAction);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        ApplyActionModifier(ref tmpAction.resourcesTo, resourceMod.resourceName, resModifier.amount);
                                        handledMissionActions.Add(tmpAction);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the first entry with this name, or appends a new entry. The array is resized
        /// through ref, so the action's field ends up holding the new array.
        /// </summary>
        private void ApplyActionModifier(ref MissionResource[] resources, string resourceName, int amount)
        {
            int idx = Array.FindIndex(resources, r => r.Name == resourceName);
            if (idx >= 0)
            {
                resources[idx].amount += amount;
            }
            else
            {
                Array.Resize(ref resources, resources.Length + 1);
                resources[resources.Length - 1] = new MissionResource(resourceName, amount);
            }
        }

        /// <summary>
        /// Custom resources carry their own modifiers, which are applied to the live objects in
        /// current amounts.
        /// </summary>
        private void ApplyCustomResourceModifiers(IEnumerable<MissionResource> resources, ref float reliabiltyModifier, bool isInitialTurn = false)
        {
            if (resources == null)
                return;

            IEnumerable<CustomMissionResource> customResources = resources.Where(x => x is CustomMissionResource).Select(x => x as CustomMissionResource);
            foreach (CustomMissionResource resource in customResources)
            {
                ApplyResourceModifier(resource, resource.modifiers, ref reliabiltyModifier, isInitialTurn);
            }
        }

        /// <summary>
        /// Each task rule modifier goes to the first resource with that name; names absent from the
        /// collection are skipped.
        /// </summary>
        private void ApplyResourceModifiers(IEnumerable<MissionResource> resources, IEnumerable<MissionResourceModifier> resourceModifiers, ref float reliabiltyModifier, bool isInitialTurn = false)
        {
            if (resources == null || resourceModifiers == null)
                return;

            foreach (MissionResourceModifier resourceModifier in resourceModifiers)
            {
                ApplyResourceModifier(resources.FirstOrDefault(x => x.Name == resourceModifier.resourceName), resourceModifier.modifiers, ref reliabiltyModifier, isInitialTurn);
            }
        }

        /// <summary>
        /// Applies modifier entries in order, directly to the resource object, which is the live
        /// entry in current amounts. On the initial turn, Volatile, Critical and Replenish entries
        /// do nothing, while Generating, Decaying, Ephemeral and Fluctuating still apply. A
        /// Critical entry can end the task through CompleteTask, which may null gameplayData, and
        /// the loop then stops at the next entry.
        /// </summary>
        private void ApplyResourceModifier(MissionResource resource, IEnumerable<MissionResourceModifier.Modifier> modifiers, ref float reliabiltyModifier, bool isInitialTurn = false)
        {
            if (resource == null || modifiers == null)
                return;

            foreach (var resourceModifier in modifiers)
            {
                if (Mission.gameplayData == null)
                    return;
                switch (resourceModifier.type)
                {
                    case MissionResourceModifier.Modifier.EType.Generating:
                        resource.amount += resourceModifier.amount;
                        onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Generating, resource.name, resourceModifier.amount);
                        break;
                    // Decaying reports the real change after the zero floor. For example, 2 with a
                    // decay of -5 becomes 0 and reports -2, while Drift is not floored and would
                    // report -5.
                    case MissionResourceModifier.Modifier.EType.Decaying:
                        int startingAmount = resource.amount;
                        resource.amount += resourceModifier.amount;
                        // Drift may reach negative, we should make an exception here.
                        if (resource.name != Drift)
                        {
                            resource.amount = UnityEngine.Mathf.Max(resource.amount, 0);
                        }
                        onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Decaying, resource.name, resource.amount - startingAmount);
                        break;
                    case MissionResourceModifier.Modifier.EType.Ephemeral:
                        int ephemeralStartingAmount = resource.amount;
                        resource.amount = 0;
                        onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Ephemeral, resource.name, -ephemeralStartingAmount);
                        break;
                    // Volatile changes the reliability modifier by the amount times the modifier
                    // value, so 3 units at -2 give -6. GetPayloadReliability adds this modifier
                    // only when there is no client. Zero or negative amounts count only for Drift.
                    case MissionResourceModifier.Modifier.EType.Volatile:
                        if (!isInitialTurn)
                        {
                            if (resource.amount > 0 || resource.name == Drift)
                            {
                                // Drift may reach negative, we should make an exception here.
                                reliabiltyModifier += resource.amount * resourceModifier.amount;
                                onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Volatile, resource.name, resource.amount);
                            }
                        }
                        break;
                    // Critical thresholds end the task at once. Rewards are passed only when the
                    // basic objective holds, and the end reason carries the threshold values.
                    case MissionResourceModifier.Modifier.EType.Critical_GreaterThanOrEqualTo:
                        if (!isInitialTurn)
                        {
                            if (resource.amount >= resourceModifier.amount)
                            {
                                MissionTemplate.Phase.Task.TaskReward[] modifiedRewards = null;

                                if (basicObjectiveMet)
                                {
                                    modifiedRewards = GetModifiedTaskRewards(GetTask().taskRewards);
                                }
                                CompleteTask(GetTask(), modifiedRewards, basicObjectiveMet, new Mission.EndReason(Mission.EndReason.Type.Critical_GTE, resource.Name, resourceModifier.amount, resourceModifier.min, resourceModifier.max));
                                onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Critical_GreaterThanOrEqualTo, resource.name, 0);
                            }
                        }
                        break;
                    case MissionResourceModifier.Modifier.EType.Critical_LessThanOrEqualTo:
                        if (!isInitialTurn)
                        {
                            if (resource.amount <= resourceModifier.amount)
                            {
                                MissionTemplate.Phase.Task.TaskReward[] modifiedRewards = null;

                                if (basicObjectiveMet)
                                {
                                    modifiedRewards = GetModifiedTaskRewards(GetTask().taskRewards);
                                }
                                CompleteTask(GetTask(), modifiedRewards, basicObjectiveMet, new Mission.EndReason(Mission.EndReason.Type.Critical_LTE, resource.Name, resourceModifier.amount, resourceModifier.min, resourceModifier.max));
                                onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Critical_LessThanOrEqualTo, resource.name, 0);
                            }
                        }
                        break;
                    // Replenish restores the starting amount from the initial lookup and reports
                    // the difference.
                    case MissionResourceModifier.Modifier.EType.Replenish:
                        if (!isInitialTurn)
                        {
                            if (Mission.gameplayData.initialResourcesLookup.TryGetValue(resource.name, out MissionResource targetResource))
                            {
                                int amount = resource.amount;
                                resource.amount = Mission.gameplayData.initialResourcesLookup[resource.name].amount;
                                onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Replenish, resource.name, resource.amount - amount);
                            }
                        }
                        break;
                    // Unity's integer Range excludes the upper bound, hence max + 1. For example,
                    // min -1 and max 1 add -1, 0 or 1, with no zero floor.
                    case MissionResourceModifier.Modifier.EType.Fluctuating:
                        int prevAmount = resource.amount;
                        resource.amount += UnityEngine.Random.Range(resourceModifier.min, resourceModifier.max + 1);
                        onResourceModifierApplied(MissionResourceModifier.Modifier.EType.Fluctuating, resource.name, resource.amount - prevAmount);
                        break;
                }
            }

        }

        /// <summary>
        /// Applies legacy per-turn bonuses to current amounts and reports what each one gave. Add
        /// reports its own amount. Replenish replaces the current entry with a Copy of the initial
        /// one and reports the initial amount. Other bonus types leave their slot in
        /// modifiedBonuses null.
        /// </summary>
        private void ApplyBonuses(MissionTemplate.Phase.Task.TurnBonus[] bonuses, out MissionTemplate.Phase.Task.TurnBonus[] modifiedBonuses)
        {
            modifiedBonuses = new MissionTemplate.Phase.Task.TurnBonus[bonuses.Length];

            for (int i = 0; i < bonuses.Length; i++)
            {
                MissionTemplate.Phase.Task.TurnBonus bonus = bonuses[i];

                switch (bonus.bonusType)
                {
                    case MissionTemplate.Phase.Task.TurnBonus.EType.Add:
                        Mission.gameplayData.currentResourcesLookup[bonus.resourceName].amount += bonus.amount;
                        modifiedBonuses[i] = new MissionTemplate.Phase.Task.TurnBonus { bonusType = bonus.bonusType, resourceName = bonus.resourceName, amount = bonus.amount };
                        break;
                    case MissionTemplate.Phase.Task.TurnBonus.EType.Replenish:
                        if (Mission.gameplayData.initialResourcesLookup.TryGetValue(bonus.resourceName, out MissionResource targetResource))
                        {
                            Mission.gameplayData.currentResourcesLookup[bonus.resourceName] = targetResource.Copy();
                        }
                        modifiedBonuses[i] = new MissionTemplate.Phase.Task.TurnBonus { bonusType = bonus.bonusType, resourceName = bonus.resourceName, amount = targetResource.amount };
                        break;

                }
            }
        }

        private MissionTemplate.Phase.Task.TaskReward[] GetModifiedTaskRewards(MissionTemplate.Phase.Task.TaskReward[] rewards)
        {
            return new MissionTemplate.Phase.Task.TaskReward[0];
        }

        /// <summary>
        /// A shortcut that applies resources to current amounts; params allows passing a single
        /// resource.
        /// </summary>
        private void ApplyResources(params MissionResource[] resources)
        {
            ApplyResources(ref Mission.gameplayData.currentResourcesLookup, resources);
        }

        /// <summary>
        /// Adds each amount to the matching entry, floors every non-Drift result at zero, and
        /// raises onResourcesChanged once per call, even for an empty input. For example, current
        /// Power 1 with -3 becomes 0. A name missing from the lookup is logged and inserted as a
        /// Copy with its own amount, floored the same way.
        /// </summary>
        private void ApplyResources(ref Dictionary<string, MissionResource> resourcesLookup, IEnumerable<MissionResource> resources)
        {
            foreach (MissionResource resource in resources)
            {
                {
                    if (!resourcesLookup.TryGetValue(resource.Name, out MissionResource cachedResource))
                    {
                        Debug.LogError("Cannot find the resource: " + resource.Name);
                        cachedResource = resource.Copy();
                    }
                    else
                    {
                        cachedResource.amount += resource.amount;
                    }

                    // Drift may reach negative, we should make an exception here.
                    if (cachedResource.Name != Drift)
                    {
                        cachedResource.amount = UnityEngine.Mathf.Max(cachedResource.amount, 0);
                    }
                    resourcesLookup[resource.Name] = cachedResource;
                }
            }

            onResourcesChanged();
        }

        /// <summary>
        /// Ends planning. GenerateActionsList reverts and regroups the queued actions, and the view
        /// gets a separate copy of the list. NextAction then presents the first action or, with
        /// nothing queued, ends the turn right away.
        /// </summary>
        public void EndTurn()
        {
            GenerateActionsList(ref Mission.gameplayData.actionsList);
            List<MissionAction> actionsList = new List<MissionAction>(Mission.gameplayData.actionsList);
            onActionsListUpdate(actionsList);
            NextAction();
        }

        /// <summary>
        /// Resolves every remaining action plainly, without events, and stops with success as soon
        /// as EvaluateTask returns true. It then ends the turn in the same order as NextAction,
        /// except that running out of turns here ends the task unsuccessfully regardless of the
        /// basic objective.
        /// </summary>
        private void EndTurnQuickly()
        {
            MissionAction nextAction;

            while (Mission.gameplayData.actionsList.Count > 0)
            {
                nextAction = Mission.gameplayData.actionsList[0];
                CompleteUnmodifiedAction(nextAction);
                ClearAction();
                // EvaluateTask's return value decides success here, which for templates that are
                // not IsFinalMarsMission means the bonus objective as well.
                if (EvaluateTask())
                {
                    Mission.gameplayData.turnRemaining--;
                    var modifiedTaskRewards = GetModifiedTaskRewards(GetTask().taskRewards);
                    CompleteTask(GetTask(), modifiedTaskRewards, true, new Mission.EndReason(Mission.EndReason.Type.Success));
                    return;
                }
            }

            Mission.gameplayData.turnRemaining--;

            if (Mission.gameplayData.turnRemaining == 0)
            {
                CompleteTask(GetTask(), null, false, new Mission.EndReason(Mission.EndReason.Type.OutOfTurns));
            }
            else
            {
                // Remove all temporary ation count.
                Mission.gameplayData.tempActionCount = 0;
                Mission.gameplayData.currentActionCount = MaxActionCount;

                ApplyResourceModifiers(Mission.gameplayData.currentResourcesLookup.Values, GetTaskResourceModifiers(GetTask()), ref Mission.gameplayData.reliabiltyModifier);
                ApplyCustomResourceModifiers(Mission.gameplayData.currentResourcesLookup.Values, ref Mission.gameplayData.reliabiltyModifier);
                MissionTemplate.Phase.Task.TurnBonus[] modifiedBonuses;
                ApplyBonuses(GetTask().turnBonusesLegacy, out modifiedBonuses);
                ApplyLaunchEvent();
                ApplyCrewTaskModifications();
                onMissionActionsResolved(modifiedBonuses);
            }
        }

        /// <summary>
        /// Ends the task as failed with reason Aborted. Outside play-test mode this builds a
        /// mission finish message.
        /// </summary>
        public void AbortMission()
        {
            CompleteTask(GetTask(), null, false, new Mission.EndReason(Mission.EndReason.Type.Aborted));
        }

        /// <summary>
        /// Collects the resources for unused actions: the rules' base list plus each crew member's
        /// UnusedActions resource trait as a target and value.
        /// </summary>
        public IEnumerable<MissionResource> GetRechargeActionAmount()
        {
            List<MissionResource> resourceList = new List<MissionResource>();
            resourceList.AddRange(Data.instance.rules.unusedActionBonus);
            foreach (CrewMember member in Mission.astronauts)
            {
                if (member.Trait.Type == AstronautTrait.EffectType.UnusedActions)
                {
                    if (member.Trait is ResourceModifierTrait modifierTrait)
                        resourceList.Add(new MissionResource(modifierTrait.Target.ToString(), modifierTrait.Value));
                }

            }

            return resourceList;
        }

        /// <summary>
        /// Builds a new dictionary of Copy results, so predictions can change amounts without
        /// touching the live lookup.
        /// </summary>
        private Dictionary<string, MissionResource> CopyResourcesLookup(
            Dictionary<string, MissionResource> otherResourcesLookup)
        {
            Dictionary<string, MissionResource> copy = new Dictionary<string, MissionResource>();
            foreach (var pair in otherResourcesLookup)
            {
                copy.Add(pair.Key, pair.Value.Copy());
            }

            return copy;
        }
        /// <summary>
        /// Merges event changes into action resources by name. Matching names are summed, and new
        /// names are added only when nonzero unless ignoreMin is set. For example, inputs of Power
        /// -2 with changes of Power -1 and Crew 0 give Power -3, and with ignoreMin Crew 0 is kept
        /// too. Entries are Copy results, so the source arrays are not written to.
        /// </summary>
        public MissionResource[] ModifyActionResources(MissionResource[] actionResources, MissionResource[] eventResources, bool ignoreMin = false)
        {
            Dictionary<string, MissionResource> resourcesLookup = new Dictionary<string, MissionResource>();
            foreach (MissionResource resource in actionResources)
            {
                resourcesLookup[resource.Name] = resource.Copy();
            }

            foreach (MissionResource resource in eventResources)
            {
                if (resourcesLookup.ContainsKey(resource.Name))
                {
                    resourcesLookup[resource.Name].amount += resource.amount;
                }
                else if (ignoreMin || resource.amount != 0)
                {
                    resourcesLookup[resource.Name] = resource.Copy();
                }
            }

            return resourcesLookup.Select(p => p.Value).ToArray();
        }

        private bool AreResourcesValid(MissionResource[] resources, bool ignoreLookup)
        {
            return AreResourcesValid(resources, null, ignoreLookup);
        }
        
        /// <summary>
        /// True when no checked resource would end below zero; Drift, Heat and Thrust are never
        /// checked. With ignoreLookup, as used for event outputs, the amounts themselves must be
        /// non-negative. Otherwise the lookup amount plus the change must stay at or above zero, so
        /// Power 2 with -2 passes and with -3 fails. A name missing from the lookup is logged and
        /// does not fail the check. A null lookup means current amounts.
        /// </summary>
        private bool AreResourcesValid(MissionResource[] resources, Dictionary<string, MissionResource> resourcesLookup = null, bool ignoreLookup = false)
        {
            resourcesLookup = resourcesLookup ?? Mission.gameplayData.currentResourcesLookup;

            foreach (MissionResource resource in resources)
            {
                // Drift may reach negative, we should make an exception here.
                bool isDrift = resource.name == Drift;
                bool isHeat = resource.name == Heat;
                bool isThrust = resource.name == Thrust;
                if (!(isDrift || isHeat || isThrust))
                {
                    if (ignoreLookup)
                    {
                        if (resource.amount < 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!resourcesLookup.ContainsKey(resource.name))
                        {
                            Debug.LogError("We are missing the resource in the lookup! " + resource.name);
                        }
                        else if (resourcesLookup[resource.Name].amount + resource.amount < 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// An event touching Drift is allowed only when the action and the event both produce Drift
        /// or both consume it, and the event is resistible from current amounts. Events that leave
        /// Drift alone always pass.
        /// </summary>
        private bool DriftEventValidation(MissionAction action, MissionEvent @event)
        {
            bool actionHasDrift = action.resourcesFrom.Any(x => x.Name == Drift);
            bool actionProducesDrift = action.resourcesTo.Any(x => x.Name == Drift);
            bool eventHasDrift = @event.inputChanges.Any(x => x.Name == Drift);
            bool eventProducesDrift = @event.outputChanges.Any(x => x.Name == Drift);

            // First case: Neither the event nor the action involve drift.
            if (!(eventHasDrift) && !eventProducesDrift)
                return true;

            // Second Case: The action can't avert the drift mishap.
            if (!((actionProducesDrift && eventProducesDrift) || (actionHasDrift && eventHasDrift)))
                return false;

            return CanResistEvent(action, @event);
        }

        /// <summary>
        /// A Heat event needs an action that outputs Heat, an event that outputs Heat and an
        /// affordable resist. An event that only changes Heat inputs is therefore rejected.
        /// </summary>
        private bool HeatEventValidation(MissionAction action, MissionEvent @event)
        {
            bool actionProducesHeat = action.resourcesTo.Any(x => x.Name == Heat);
            bool eventHasHeat = @event.inputChanges.Any(x => x.Name == Heat);
            bool eventProducesHeat = @event.outputChanges.Any(x => x.Name == Heat);

            // First case: Neither the event nor the action involve heat.
            if (!(eventHasHeat) && !eventProducesHeat)
                return true;

            // Second Case: The action can't avert the heat mishap.
            if (!actionProducesHeat || !eventProducesHeat)
                return false;

            return CanResistEvent(action, @event);
        }

        /// <summary>
        /// A Thrust event needs both the action and the event to output Thrust; no resist check is
        /// made.
        /// </summary>
        private bool ThrustEventValidation(MissionAction action, MissionEvent @event)
        {
            bool actionProducesThrust = action.resourcesTo.Any(x => x.Name == Thrust);
            bool eventHasThrust = @event.inputChanges.Any(x => x.Name == Thrust);
            bool eventProducesThrust = @event.outputChanges.Any(x => x.Name == Thrust);

            // First case: Neither the event nor the action involve thrust.
            if (!(eventHasThrust) && !eventProducesThrust)
                return true;

            // Second Case: The action can't avert the thrust mishap.
            if (!eventProducesThrust || !actionProducesThrust)
                return false;

            return true;
        }

        /* Actions that are supposed to only take effect on the first turn do not use the mission rule, instead they are
         * applied as mission resource modifiers. This way, we can control the values of resources that have a negative base value. */
        private void ApplyCrewTaskModifications()
        {
            // Runs at setup and after every turn end. ResourceModification traits apply only while
            // no turn has been used, and ResourcePerTurn traits apply on every call. When one turn
            // remains, Trait_EarlyStarter adds its value as temporary actions and refills the
            // budget; for example, value 1 on a base of 2 gives 3 actions on the last turn.
            if (Mission.astronauts.Count == 0)
            {
                return;
            }

            foreach (CrewMember member in Mission.astronauts)
            {
                if (member.Trait.Type == AstronautTrait.EffectType.ResourceModification)
                {
                    // Should only take effect on the first turn
                    if (member.Trait is ResourceModifierTrait modifierTrait && Mission.gameplayData.turnRemaining == Mission.gameplayData.maxTurnCount)
                        ApplyResources(new MissionResource(modifierTrait.Target.ToString(), modifierTrait.Value));
                }
                else if (member.Trait.Type == AstronautTrait.EffectType.ResourcePerTurn)
                {
                    if (member.Trait is ResourceModifierTrait modifierTrait)
                        ApplyResources(new MissionResource(modifierTrait.Target.ToString(), modifierTrait.Value));
                }
                else if (member.Trait.Id == AstronautTrait.TraitId.Trait_EarlyStarter)
                {
                    if (Mission.gameplayData.turnRemaining == 1)
                    {
                        Mission.gameplayData.tempActionCount += member.Trait.Value;
                        Mission.gameplayData.currentActionCount = MaxActionCount;
                    }
                }
            }
        }

        /* Some launch events operate on modules and resources that are limited to the first turn.
         * This function checks for consistency. */
        private void ApplyLaunchEvent()
        {
            // Only the first task of the first phase is affected; later tasks clear disabled
            // actions and return. The disabled list is also cleared on every call except on the
            // first turn of a LoseRandomAction event that is not limited to the first turn.
            // Effects then depend on type: ResourceModification and TurnModification act only on
            // the first turn, and ActionModification adds temporary actions on the first turn, or
            // on every turn when it is not first-turn-only.
            if (Mission.launchResult == null || Mission.launchResult.launchEvent == null)
                return;

            Mission.LaunchResult.LaunchEvent currentEvent = Mission.launchResult.launchEvent;

            // Check - only apply to the first phase of the first task.
            if (Mission.gameplayData.currentPhaseIndex > 0 || CurrentTaskIndex > 0)
            {
                Mission.gameplayData.disabledActions.Clear();
                return;
            }

            // Check - make sure the launch event is still intact at the first turn.
            if (Mission.gameplayData.turnRemaining != Mission.gameplayData.maxTurnCount ||
                currentEvent.type != Mission.LaunchResult.LaunchEvent.Type.LoseRandomAction ||
                currentEvent.isFirstTurnOnly)
            {
                Mission.gameplayData.disabledActions.Clear();
            }

            // Apply check
            switch (currentEvent.type)
            {
                case Mission.LaunchResult.LaunchEvent.Type.ResourceModification:
                {
                    if (Mission.gameplayData.turnRemaining != Mission.gameplayData.maxTurnCount)
                        return;

                    List<MissionResource> resources = new List<MissionResource>();
                    foreach (var evtResources in currentEvent.eventDatas)
                    {
                        resources.Add(new MissionResource(evtResources.target, evtResources.value));
                    }

                    ApplyResources(resources.ToArray());
                    break;
                }

                case Mission.LaunchResult.LaunchEvent.Type.TurnModification:
                {
                    if (currentEvent.eventDatas.Count <= 0)
                        return;

                    if (Mission.gameplayData.turnRemaining != Mission.gameplayData.maxTurnCount)
                        return;

                    // Both counts become the task's turnCount plus the event value, at least 1;
                    // for example, 4 turns with -5 give 1.
                    Mission.gameplayData.turnRemaining = Mission.gameplayData.maxTurnCount = UnityEngine.Mathf.Max(GetTask().turnCount + currentEvent.eventDatas[0].value, 1);
                    break;
                }

                case Mission.LaunchResult.LaunchEvent.Type.ActionModification:
                {
                    if (currentEvent.eventDatas.Count <= 0)
                        return;

                    if (Mission.gameplayData.turnRemaining == Mission.gameplayData.maxTurnCount || !currentEvent.isFirstTurnOnly)
                    {
                        // tempActionCount was reset to 0 at turn end, so a persistent event adds
                        // its value afresh each turn instead of accumulating.
                        Mission.gameplayData.tempActionCount += currentEvent.eventDatas[0].value;
                    }
                    Mission.gameplayData.currentActionCount = MaxActionCount;
                    break;
                }
                case Mission.LaunchResult.LaunchEvent.Type.ModuleInvalid:
                {
                    // ModuleInvalid disables module actions on every call, except past the first
                    // turn for a first-turn-only event.
                    if (Mission.gameplayData.turnRemaining != Mission.gameplayData.maxTurnCount && currentEvent.isFirstTurnOnly)
                        return;

                    // Find the module with the disabled type.
                    List<Module> disabledModules = new List<Module>();
                    List<Module> modules = GetActivePayloadModules();
                    foreach (var moduleType in currentEvent.eventDatas)
                    {
                        // Module types are matched by their enum name against the event's target
                        // strings.
                        disabledModules.AddRange(modules.Where(x => x.type.ToString() == moduleType.target));
                    }

                    // Check the actions of that module type, and add them to a disabled actions check.
                    foreach (var module in disabledModules)
                    {
                        Mission.gameplayData.disabledActions.AddRange(module.actions);
                    }

                    break;
                }

                case Mission.LaunchResult.LaunchEvent.Type.LoseRandomAction:
                {
                    if (currentEvent.eventDatas.Count <= 0)
                        return;

                    if (Mission.gameplayData.turnRemaining != Mission.gameplayData.maxTurnCount)
                        return;

                    // Get random action from current payload.
                    List<Module> modules = GetActivePayloadModules();
                    List<MissionAction> actions = new List<MissionAction>();
                    foreach (var module in modules)
                        actions.AddRange(module.actions);

                    // Disables a number of random actions equal to the absolute event value, with
                    // repeats allowed. Unity's integer Range excludes actions.Count.
                    int count = UnityEngine.Mathf.Abs(currentEvent.eventDatas[0].value);
                    for (int i = 0; i < count; i++)
                    {
                        int idx = UnityEngine.Random.Range(0, actions.Count);

                        Mission.gameplayData.disabledActions.Add(actions[idx]);
                        Debug.LogFormat("[Mission Gameplay] LoseRandomAction Launch Event has disabled action: {0}", actions[idx].name);
                    }

                    break;
                }

                case Mission.LaunchResult.LaunchEvent.Type.ResourceInvalid:
                case Mission.LaunchResult.LaunchEvent.Type.ModuleReliabilityModification:
                default:
                    return;
            }

            return;
        }

        /// <summary>
        /// Matches by name, so a disabled action also blocks any other action with the same name.
        /// </summary>
        public bool IsActionDisabledDueToLaunchEvent(MissionAction action)
        {
            return Mission.gameplayData.disabledActions.Any(x => x.name == action.name);
        }

        public bool TryGetActiveLaunchEvent(out Mission.LaunchResult.LaunchEvent @event)
        {
            // Without a launch event, the out value is a new empty LaunchEvent rather than null.
            @event = new Mission.LaunchResult.LaunchEvent();
            if (Mission.launchResult == null || Mission.launchResult.launchEvent == null)
                return false;
            @event = Mission.launchResult.launchEvent;
            return true;
        }

        /// <summary>
        /// Returns the cached modules or builds them once per task. Required types come from
        /// Mission.currentTask.validModuleTypes, or from every payload module when that array is
        /// empty. For each type, the first payload module of that type is copied and its
        /// crew-consuming actions get crew trait outputs. Mission rules are then spread randomly
        /// over all their actions. Caching keeps those random assignments stable until CompleteTask
        /// clears the cache. Missing types are logged and skipped.
        /// </summary>
        public List<Module> GetActivePayloadModules()
        {
            if (Mission.gameplayData.activeModules != null && Mission.gameplayData.activeModules.Count > 0)
            {
                return Mission.gameplayData.activeModules;
            }

            List<Module> payloadModules = new List<Module>();
            Mission.gameplayData.activeModules = new List<Module>();
            Data.Payload payload = Mission.Payload;
            payloadModules.AddRange(payload.Modules);

            // Get all the module types involved in this phase task.
            List<string> phaseModules = new List<string>();
            // An empty list of valid module types means every payload module type is used.
            foreach (Module.EType moduleType in Mission.currentTask.validModuleTypes.Length == 0 ? payloadModules.Select(m => m.type) : Mission.currentTask.validModuleTypes)
            {
                // Types are deduplicated by name, so a payload with two modules of one type still
                // yields one active module.
                if (!phaseModules.Contains(moduleType.ToString()))
                {
                    phaseModules.Add(moduleType.ToString());
                }
            }

            foreach (string phaseModuleType in phaseModules)
            {
                if (payloadModules.All(m => m.type.ToString() != phaseModuleType))
                {
                    Debug.LogErrorFormat("[Payload Select] Error: Payload {0} has no module of type {1} required by mission {2}", payload.id,
                        phaseModuleType, Mission.template.id);
                    continue;
                }

                // The modifications below are made on the result of Copy(), not on the payload's
                // module object.
                Module requiredModule = payloadModules.Find(m => m.type.ToString() == phaseModuleType).Copy();

                foreach (MissionAction action in requiredModule.actions)
                {
                    ApplyCrewActionModification(action);
                }

                Mission.gameplayData.activeModules.Add(requiredModule);
            }

            ApplyMissionRules(Mission.gameplayData.activeModules.SelectMany(m => m.actions),
                GetTask().GetMissionRules(Mission));

            return Mission.gameplayData.activeModules;

        }
        /// <summary>
        /// Per-task state stored on the Mission and marked for Newtonsoft.Json serialization, which
        /// lets a later instance resume. It is discarded when a task advances or the finish message
        /// is sent.
        /// </summary>
        [Newtonsoft.Json.JsonObject]
        public class GameplayData
        {
            /// <summary>
            /// Actions queued this turn while planning, most recent on top, so TryDequeueAction
            /// undoes them in reverse order.
            /// </summary>
            public Stack<MissionAction> actionsHistory = new Stack<MissionAction>();
            /// <summary>
            /// The resolution order built by GenerateActionsList; the head is the action awaiting
            /// its outcome.
            /// </summary>
            public List<MissionAction> actionsList = new List<MissionAction>();

            public Dictionary<string, int> taskRewardsLookup = new Dictionary<string, int>();
            /// <summary>
            /// Pairs each rolled event with its action in both directions. GenerateEvents rebuilds
            /// both lookups, and ClearAction removes the head's pair.
            /// </summary>
            public Dictionary<MissionAction, MissionEvent> actionEventLookup = new Dictionary<MissionAction, MissionEvent>();
            public Dictionary<MissionEvent, MissionAction> eventActionLookup = new Dictionary<MissionEvent, MissionAction>();
            /// <summary>
            /// Unique events already drawn in this task; RefreshEvents excludes them from later
            /// draws.
            /// </summary>
            public HashSet<MissionEvent> uniqueEventsUsed = new HashSet<MissionEvent>();
            /// <summary>
            /// initialResourcesLookup holds the starting amounts used by Replenish,
            /// currentResourcesLookup the live amounts, and targetResourcesLookup the requirement
            /// totals.
            /// </summary>
            public Dictionary<string, MissionResource> initialResourcesLookup = new Dictionary<string, MissionResource>();
            public Dictionary<string, MissionResource> currentResourcesLookup = new Dictionary<string, MissionResource>();

            public Dictionary<string, MissionResource> targetResourcesLookup = new Dictionary<string, MissionResource>();

            /// <summary>
            /// A cache filled by GetActivePayloadModules and cleared by CompleteTask.
            /// </summary>
            public List<Module> activeModules = new List<Module>();
            /// <summary>
            /// Actions blocked by launch events, matched by name.
            /// </summary>
            public List<MissionAction> disabledActions = new List<MissionAction>();
            /// <summary>
            /// Scratch candidate lists and weight totals, rebuilt by RefreshEvents for each draw.
            /// </summary>
            public List<MissionEvent> positiveEvents = new List<MissionEvent>();
            public List<MissionEvent> negativeEvents = new List<MissionEvent>();

            public float positiveEventsTotalWeight = 0;
            public float negativeEventsTotalWeight = 0;
            /// <summary>
            /// Added to local payload reliability. Volatile modifiers raise or lower it, and
            /// CompleteTask resets it to 0.
            /// </summary>
            public float reliabiltyModifier = 0;

            public int baseActionCount = 0;
            /// <summary>
            /// Extra actions for the current turn only. It is reset to 0 at each turn end, before
            /// launch events and traits add to it again.
            /// </summary>
            public int tempActionCount = 0;
            /// <summary>
            /// Index copies that the property setters mirror onto the Mission.
            /// </summary>
            public int currentTaskIndex = 0;
            public int currentPhaseIndex = 0;
            public int turnRemaining = 0;
            public int maxTurnCount = 0;
            /// <summary>
            /// Actions still available this turn; queueing spends one and undoing refunds one.
            /// </summary>
            public int currentActionCount = 0;
            public int currentUnusedActions = 0;
            /// <summary>
            /// Negative events rolled this turn. Each one raises the roll floor in GenerateEvents,
            /// and the count resets to 0 when the turn ends.
            /// </summary>
            public int currentTurnErrorCount = 0;

            /// <summary>
            /// Resource names used by the active module actions; events that change any other name
            /// are never offered.
            /// </summary>
            public HashSet<string> validResources = new HashSet<string>();
        }

        /// <summary>
        /// Passes an already rolled event into EvaluateAction, along with whether its resist cost
        /// should be tried first.
        /// </summary>
        private class EventContext
        {
            public MissionEvent @event;
            public bool resistEvent;
        }
    }
}
