/*
 * Evaluates milestone challenges, picks agency names and icons based on whether the Soviet Union
 * has fallen by a turn, and rolls each turn's events. RefreshUniverseEvents drives event
 * generation through GenerateEvents, which first snapshots universe-wide lists into
 * templateContext. It then collects always-evaluate background events, rolls one weighted
 * background event, and finds one foreground event. A candidate becomes an occurrence when agency
 * contexts can be built and pass CheckEvent, and one of those contexts is picked at random.
 * Failures collect in failedEvents so that later picks in the same pass skip them. Per-agency and
 * global memory values and switches are also kept here, and global switches can expire on a set
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Random = UnityEngine.Random;

using static Valrovel.Data;

using static Valrovel.View.NetMessages;
using Debug = UnityEngine.Debug;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Returns false when the game data has no milestone challenges; otherwise the challenge
        /// fails only through its type's own check, and types without a case pass.
        /// </summary>
        public bool RevalidateMilestoneChallenge(Agency agency, Model.MilestoneChallenge.MilestoneChallenge milestoneChallenge)
        {
            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0) { return false; }

            // Collects the id of each milestone for which HasAgencyCompletedMilestone returns
            // false; the two counting cases below work over this list.
            List<string> _tempCompleteMilestones = new List<string>();
            _tempCompleteMilestones.Clear();
            foreach(var item in Data.instance.milestones)
            {
                if (!HasAgencyCompletedMilestone(agency, item.id))
                {
                    _tempCompleteMilestones.Add(item.id);
                }
            }
            
            switch (milestoneChallenge.Type)
            {
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestones:
                    // Example: with 5 ids in the list and MilestoneCount 3, the check passes.
                    if (_tempCompleteMilestones.Count < milestoneChallenge.MilestoneCount)
                    {
                       return false;
                    }
                    break;
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestonesAtRank:
                    int cnt = 0;
                    for (int i = 0; i < _tempCompleteMilestones.Count; ++i)
                    {
                        // A milestone counts when its rank value is at most RankToAchieve: with
                        // RankToAchieve 2, ranks 1 and 2 count and 3 does not.
                        if(GetAgencyMilestoneRank(agency, _tempCompleteMilestones[i]) <= milestoneChallenge.RankToAchieve)
                        {
                            ++cnt;
                        }
                    }

                    if (cnt < milestoneChallenge.MilestoneCount)
                    {
                        return false;
                    }
                    break;
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneBeforeAgency:
                    // Without a rival agency there is nothing to compare against, so the challenge
                    // is reported as failed.
                    if (milestoneChallenge.rivalAgency == null)
                    {
                        Debug.LogError("Rival Agency is null when attempting to revalidate milestone challenge");
                        return false;
                    }

                    // The challenge is lost as soon as the rival has completed the named mission.
                    if (HasAgencyCompletedMilestone(milestoneChallenge.rivalAgency, milestoneChallenge.MissionID))
                    {
                        return false;
                    }

                    break;
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneNamedAtRank:
                    // A single named mission must have a rank value no higher than RankToAchieve,
                    // using the same ordering as the counted case.
                    if (GetAgencyMilestoneRank(agency, milestoneChallenge.MissionID) > milestoneChallenge.RankToAchieve)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns the bonus cost multiplier negated, for example 0.2 becomes -0.2, and returns 0
        /// when the agency has no bonus tree type.
        /// </summary>
        public float GetMilestoneChallengeResearchCostModifier(Agency agency)
        {
            if(agency.milestoneChallengeResearchBonus.Type != TechTrees.TechTree.Type.None)
            {
                return agency.milestoneChallengeResearchBonus.costMultiplier * -1;
            }

            return 0f;
        }

        /// <summary>
        /// Checks the current universe turn, and returns false whenever no controller, simulation
        /// or universe is loaded.
        /// </summary>
        public static bool HasSovietUnionFallen()
        {
            return Controller.Instance != null && Controller.Instance.simulation != null && Controller.Instance.simulation.universe != null
                && Controller.Instance.simulation.gamedata.HasSovietUnionFallen(Controller.Instance.simulation.universe.turn);
        }
        /// <summary>
        /// With no live simulation it asks the static Data instance instead, so it can still answer
        /// for a given turn.
        /// </summary>
        public static bool HasSovietUnionFallen(int turn)
        {
            return Controller.Instance != null && Controller.Instance.simulation != null && Controller.Instance.simulation.universe != null
                            ? Controller.Instance.simulation.gamedata.HasSovietUnionFallen(turn)
                            : Data.instance.HasSovietUnionFallen(turn);
        }



        /// <summary>
        /// Russia is named "Soviet_Union" until the fall, and every other type uses its enum name.
        /// The parameterless check returns false without a loaded simulation, so Russia maps to
        /// "Soviet_Union" then.
        /// </summary>
        public static string AgencyTypeToString(Agency.Type type)
        {
            if(type == Agency.Type.Russia && !HasSovietUnionFallen())
            {
                return "Soviet_Union";
            }
            
            return type.ToString();
        }

        public static string AgencyTypeToString(Agency.Type type, int turn)
        {
            if (type == Agency.Type.Russia && !HasSovietUnionFallen(turn))
            {
                return "Soviet_Union";
            }

            return type.ToString();
        }

        /// <summary>
        /// Icon names use the "Agency" prefix plus the enum name, for example "AgencyRussia" after
        /// the fall, and "AgencySovietUnion" before it.
        /// </summary>
        public static string AgencyTypeToIcon(Agency.Type type)
        {
            if (type == Agency.Type.Russia && !HasSovietUnionFallen())
            {
                return "AgencySovietUnion";
            }

            return "Agency" + type.ToString();
        }

        public static string AgencyTypeToIcon(Agency.Type type, int turn)
        {
            if (type == Agency.Type.Russia && !HasSovietUnionFallen(turn))
            {
                return "AgencySovietUnion";
            }

            return "Agency" + type.ToString();
        }

        /// <summary>
        /// Request missions never count. Another mission counts only if it belongs to a non-AI
        /// agency and shares this mission's template id. It must also be incomplete, not a request,
        /// and either waiting or scheduled.
        /// </summary>
        public bool IsMissionRelevantToPlayer(Mission mission)
        {
            if (mission.IsRequestMission) { return false; }

            foreach (Agency agency in universe.agencies)
            {
                if (agency.isAI) { continue; }

                foreach (Mission otherMission in agency.missions)
                {
                    if (otherMission.IsComplete || otherMission.IsRequestMission) { continue; }
                    if (otherMission.missionState != Mission.EState.Waiting && !otherMission.isScheduled) { continue; }
                    if (otherMission.template.id == mission.template.id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// All arrays are flattened across every agency, and agency fields are left null.
        /// CreateContext builds each context's arrays from these with CopyArray, so this must run
        /// before any context is created.
        /// </summary>
        private void EventPreCalculations()
        {
            templateContext = new Data.Event.Context
            {
                agency1 = null,
                agency2 = null,
                buildings = universe.agencies.SelectMany(a => a.buildings).ToArray(),
                vehicles = universe.agencies.SelectMany(a => a.vehicles).ToArray(),
                missionRequests = universe.agencies.SelectMany(a => a.missionRequests).ToArray(),
                crew = GetUniverseCrew().ToArray(),
                scheduledMissions = universe.agencies.SelectMany(a => a.missions).ToArray(),
                scienceIncomes = universe.agencies.SelectMany(a => a.scienceIncomes).ToArray()
            };
        }

        /// <summary>
        /// Returns null when every agency is AI, which includes an empty agency list, because All
        /// is true on an empty sequence. Background occurrences are appended to the caller's list,
        /// and the single foreground occurrence is returned.
        /// </summary>
        private EventOccurance GenerateEvents(List<EventOccurance> backgroundEvents, int maxAttempts = 1000)
        {
            if (universe.agencies.All(x => x.isAI)) { return null; }

            // Failures from an earlier generation are dropped, so those events can be tried again
            // this time.
            failedEvents.Clear();

            EventPreCalculations();

            GetAlwaysEvaluateBackgroundEvents(backgroundEvents);

            // The random background pick joins the background list, and the variable is reset so
            // the foreground search starts empty.
            EventOccurance foregroundEvent = GenerateRandomEvent(universe.backgroundEvents, maxAttempts);
            if (foregroundEvent != null) 
            {
                backgroundEvents.Add(foregroundEvent);
                foregroundEvent = null;
            }

            // The first always-evaluate foreground event that yields an occurrence wins, and the
            // weighted random pick runs only if none does.
            for (int i = 0, n = universe.foregroundEvents.Length; i < n; ++i)
            {
                Data.Event foregroundEventData = universe.foregroundEvents[i];
                if (foregroundEventData == null) { continue; }
                if (!foregroundEventData.alwaysEvaluate) { continue; }
                if (!IsEventValid(foregroundEventData)) { continue; }

                foregroundEvent = GetEventOccurrence(foregroundEventData);
                if (foregroundEvent != null) 
                { 
                    break;
                }
            }

            if (foregroundEvent == null)
            {
                foregroundEvent = GenerateRandomEvent(universe.foregroundEvents, maxAttempts);
            }

            // Recent event tags are cleared only after every candidate in this pass has been
            // evaluated.
            foreach (Agency agency in universe.agencies) { agency.recentEventTags.Clear(); }

            return foregroundEvent;
        }

        /// <summary>
        /// Unlike the foreground pass, every valid always-evaluate background event that yields an
        /// occurrence is added, so one call can add several.
        /// </summary>
        private void GetAlwaysEvaluateBackgroundEvents(List<EventOccurance> backgroundEvents)
        {
            for (int i = 0, n = universe.backgroundEvents.Length; i < n; ++i)
            {
                Data.Event backgroundEventData = universe.backgroundEvents[i];
                if (backgroundEventData == null) { continue; }
                if (!backgroundEventData.alwaysEvaluate) { continue; }
                if (!IsEventValid(backgroundEventData)) { continue; }

                EventOccurance alwaysEvaluateEvent = GetEventOccurrence(backgroundEventData);
                if (alwaysEvaluateEvent != null) 
                { 
                    backgroundEvents.Add(alwaysEvaluateEvent);
                }
            }
        }

        private EventOccurance GenerateRandomEvent(Data.Event[] events, int maxAttempts = 1000)
        {
            // Example: with a probability of 0.3, a roll of 0.5 produces no event at all.
            if (Random.value > gamedata.rules.eventGenerationProbability) { return null; }

            EventOccurance eventSet = null;
            float totalEventWeight = GetTotalEventWeight(events);
            attemptedEvents.Clear();
            int attempts = 0;

            // Every loop pass counts as an attempt, including null picks and repeats. The do-while
            // makes at least one pick even when maxAttempts is 0.
            do
            {
                // failedEvents holds every event that failed since the last GenerateEvents call,
                // across both the background and the foreground passes. Once it holds every
                // entry of this array, no pick can succeed, so the loop stops early.
                if (events.All(e => e == null || failedEvents.Contains(e))) { break; }
                
                attempts += 1;
                // The total weight is computed once before the loop. When events fail during the
                // loop, they drop out of the pick but not out of the total, so a roll can land
                // past the last event and give null, which simply uses up an attempt.
                Data.Event randomEvent = GetRandomEvent(events, totalEventWeight);
                if (randomEvent == null) { continue; }
                if (attemptedEvents.ContainsKey(randomEvent.id)) { continue; }

                eventSet = GetEventOccurrence(randomEvent);
                if (eventSet != null)
                {
                    break;
                }
                attemptedEvents[randomEvent.id] = true;

            } while (attempts < maxAttempts);

            return eventSet;
        }

        /// <summary>
        /// Uses the same filter as GetRandomEvent, so that the roll range matches the weights that
        /// can actually be picked.
        /// </summary>
        private float GetTotalEventWeight(Data.Event[] events)
        {
            float total = 0;
            for (int i = 0, n = events.Length; i < n; ++i)
            {
                Data.Event eventData = events[i];
                if (eventData == null) { continue; }
                if (eventData.alwaysEvaluate) { continue; }
                if (!IsEventValid(eventData)) { continue; }
                
                total += eventData.weight;
            }
            return total;
        }

        private Data.Event GetRandomEvent(Data.Event[] events, float totalEventWeight)
        {
            // The roll is floored at Epsilon so that it is never 0. Example: with weights 2, 3 and
            // 5 the total is 10, and a roll of 0.45 gives 4.5. The running sum 2 is skipped and 5
            // returns the second event. A roll of 1.0 gives 10, the running sum never exceeds it,
            // and null comes back.
            float randomWeight = UnityEngine.Mathf.Max(Random.value, UnityEngine.Mathf.Epsilon) * totalEventWeight;
            float accumulatedWeight = 0;
            for (int i = 0, n = events.Length; i < n; ++i)
            {
                Data.Event eventData = events[i];
                if (eventData == null) { continue; }
                if (eventData.alwaysEvaluate) { continue; }
                if (!IsEventValid(eventData)) { continue; }
                
                accumulatedWeight += eventData.weight;
                // An event is returned only once the running sum strictly exceeds the roll, so
                // zero-weight events are never chosen, and a total of 0 always yields null.
                if (accumulatedWeight <= randomWeight) { continue; }
                return eventData;
            }
            return null;
        }

        /// <summary>
        /// An event is invalid when it is null, has failed during this generation, or is unique and
        /// has already happened in the universe.
        /// </summary>
        private bool IsEventValid(Data.Event @event)
        {
            if (@event == null) { return false; }
            if (failedEvents.Contains(@event)) { return false; }
            bool isUniqueAndRepeating = @event.unique && universe.EventHasHappened(@event);
            return !isUniqueAndRepeating;
        }

        /// <summary>
        /// Returns at once during history replay. Otherwise the foreground occurrence is added
        /// last, the list is recorded as a PopulateUniverseEvents history entry, and it is applied
        /// by stepping history.
        /// </summary>
        private void RefreshUniverseEvents()
        {
            if (Host.isReplayingHistory) { return; }

            eventsList.Clear();

            EventOccurance foregroundEvent = GenerateEvents(eventsList, 1000);
            if (foregroundEvent != null) { eventsList.Add(foregroundEvent); }

            history.Enqueue(new PopulateUniverseEvents { events = eventsList.ToArray() }, true);
            history.Step();
        }

        private EventOccurance GetEventOccurrence(Data.Event @event)
        {
            if (@event == null) { return null; }
            // A foreground event with no options fails, while a background event may have none.
            // Each failure is recorded, so later picks and weight totals skip the event.
            if (!@event.background && @event.options.Count == 0) { FailEvent(@event); return null; }

            if (!FillContexts(@event)) { FailEvent(@event); return null; }
            if (!FilterContexts(@event)) { FailEvent(@event); return null; }

            // FilterContexts has just made sure contexts is non-empty, so the exclusive-upper
            // Range always picks a valid index.
            Data.Event.Context context = contexts[Random.Range(0, contexts.Count)];
            CleanupContext(context);

            EventOccurance eventSet = new EventOccurance
            {
                @event = @event,
                context = context
            };

            return eventSet;
        }

        /// <summary>
        /// Each context is stamped with the current turn and the agency pair, plus arrays built
        /// from the templateContext snapshot.
        /// </summary>
        private Data.Event.Context CreateContext(Agency agency1, Agency agency2)
        {
            return new Data.Event.Context
            {
                turn = universe.turn,
                agency1 = agency1,
                agency2 = agency2,
                buildings = CopyArray(templateContext.buildings),
                vehicles = CopyArray(templateContext.vehicles),
                crew = CopyArray(templateContext.crew),
                missionRequests = CopyArray(templateContext.missionRequests),
                scheduledMissions = CopyArray(templateContext.scheduledMissions),
                scienceIncomes = CopyArray(templateContext.scienceIncomes)
            };
        }

        /// <summary>
        /// Rebuilds the shared contexts list. When both targets are None, no context is possible.
        /// </summary>
        private bool FillContexts(Data.Event @event)
        {
            contexts.Clear();

            if (@event.target1 == Data.Event.Agency.None && @event.target2 == Data.Event.Agency.None) { return false; }

            for (int i1 = 0; i1 < universe.agencies.Count; ++i1)
            {
                Agency agency1 = universe.agencies[i1];

                // With one target set to None, the event concerns a single agency, which fills
                // both slots of the context.
                if (@event.target2 == Data.Event.Agency.None && GetAgencyMatchesSpecifier(agency1, @event.target1)
                    || @event.target1 == Data.Event.Agency.None && GetAgencyMatchesSpecifier(agency1, @event.target2))
                {
                    contexts.Add(CreateContext(agency1, agency1));
                    continue;
                }

                // Otherwise ordered pairs of distinct agencies are built. For example, 3 agencies
                // that match both targets give 3×2 = 6 contexts.
                for (int i2 = 0; i2 < universe.agencies.Count; ++i2)
                {
                    Agency agency2 = universe.agencies[i2];

                    if (i1 == i2) { continue; }
                    if (!GetAgencyMatchesSpecifier(agency1, @event.target1)) { continue; }
                    if (!GetAgencyMatchesSpecifier(agency2, @event.target2)) { continue; }

                    contexts.Add(CreateContext(agency1, agency2));
                }
            }

            return contexts.Count > 0;
        }

        /// <summary>
        /// Keeps only the contexts that CheckEvent accepts, and reports whether any remain.
        /// </summary>
        private bool FilterContexts(Data.Event @event)
        {
            contexts.RemoveAll(pair => !CheckEvent(@event, pair));
            return contexts.Count > 0;
        }

        private void FailEvent(Data.Event @event)
        {
            failedEvents.Add(@event);
        }

        /// <summary>
        /// A null target reads universe memory. A missing name yields 0, the default that
        /// TryGetValue leaves in result.
        /// </summary>
        private float GetValue(Agency target, string name)
        {
            float result;
            (target != null ? target.memoryValues : universe.memoryValues).TryGetValue(name, out result);
            return result;
        }

        /// <summary>
        /// Adds the name or overwrites its value, in agency memory or in universe memory when
        /// target is null.
        /// </summary>
        private void SetValue(Agency target, string name, float value)
        {
            (target != null ? target.memoryValues : universe.memoryValues)[name] = value;
        }

        private bool GetSwitch(Agency target, string name)
        {
            return (target != null ? target.memorySwitches : universe.memorySwitches).Contains(name);
        }

        /// <summary>
        /// Agency switches never expire. Any global set, whether on or off, also drops the switch's
        /// expiry entry.
        /// </summary>
        private void SetSwitch(Agency target, string name, bool value)
        {
            if (target != null)
            {
                target.memorySwitches.SetMembership(name, value);
            }
            else
            {
                universe.memorySwitches.SetMembership(name, value); //turn off temp switch on toggle, delete key, basically turning it into a permanent switch
                if(universe.memoryExpiry.ContainsKey(name)) { universe.memoryExpiry.Remove(name); }
            }
        }

        private void ToggleSwitch(Agency target, string name)
        {
            // A global toggle goes through SetSwitch, so it also makes a temporary switch
            // permanent.
            SetSwitch(target, name, !GetSwitch(target, name));
        }

        /// <summary>
        /// Calling again on a temporary switch moves its expiry to the new turn. Failures are only
        /// logged, never rethrown.
        /// </summary>
        private void SetTemporaryGlobalSwitch(string name, int turn)
        {
            try
            {
                if(universe.memorySwitches.Contains(name)) { 
                    if(!universe.memoryExpiry.ContainsKey(name)) { return; } // exit if permanent
                }

                // The expiry must be written after SetSwitch, because SetSwitch removes any expiry
                // entry for the name.
                SetSwitch(null, name, true);

                if (universe.memoryExpiry.ContainsKey(name))
                {
                    universe.memoryExpiry[name] = turn;
                }
                else
                {
                    universe.memoryExpiry.Add(name, turn);
                }
                Debug.Log("Added '" + name + "' to expire on turn"+turn);
            }
            catch(Exception e)
            {
                Debug.LogError("TemporaryGlobalSwitch Failed: "+ name + " EX: "+ e.Message);
            }
        }

        /// <summary>
        /// Ends global switches whose expiry turn has been reached. For example, a switch set to
        /// expire on turn 12 is removed when the turn reaches 12.
        /// </summary>
        private void TickTemporarySwitches()
        {
            // since can't remove from Dictionary while iterating, first add all expired memoryExpiry keys to this list then iterate
            var _localList = new List<string>();
            foreach(KeyValuePair<string, int> entry in universe.memoryExpiry)
            {
                if (entry.Value <= universe.turn)
                {
                    _localList.Add(entry.Key); 
                }
            }

            // now remove switches and memoryExpiry keys
            foreach(string key in _localList) 
            {

                // Both removals are guarded, so a key missing from either collection is skipped
                // without error.
                if (universe.memorySwitches.Contains(key))
                {
                    universe.memorySwitches.Remove(key);
                }

                if (universe.memoryExpiry.ContainsKey(key))
                {
                    universe.memoryExpiry.Remove(key);
                }

                Debug.Log("Expired memory switch: " + key);
            }
        }

        /// <summary>
        /// Yields each agency's astronauts and then its lost crew, lazily. EventPreCalculations
        /// turns the sequence into an array once per generation.
        /// </summary>
        private IEnumerable<CrewMember> GetUniverseCrew()
        {
            foreach (Agency agency in universe.agencies)
            {
                foreach (CrewMember crew in agency.astronauts) { yield return crew; }
                foreach (CrewMember crew in agency.lostCrew) { yield return crew; }
            }
        }
    }
}
