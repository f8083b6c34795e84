/*
 * Turns a vehicle's reliability into four percentage chances of a launch outcome and draws one
 * random launch event per outcome, and works out where a launch turn falls in a repeating launch
 * window. GenerateLaunchEvents gets the chances from GetLaunchChances. For each rating with a
 * positive chance it then picks an event from gamedata through TryGetRandomLaunchEventOfRating,
 * which filters candidates by rating, by the events already picked and by GetValidLaunchEvents.
 * GetAgencyLaunchWindow finds the window set up for a planetary body.
 * GetAgencyLaunchRecommendation grades a turn inside that window as optimal, suboptimal or
 * invalid, and construction traits, a vehicle upgrade or an agency trait can shift that grade.
 */
using System;
using System.Linq;
using Valrovel.Common.Utilities;
using UnityEngine;
using Valrovel.Model.LaunchConditions;
using System.Collections.Generic;
using Valrovel.Model.ConstructionTraits;

namespace Valrovel.View
{
    public partial class Simulation
    {
        public Mission.LaunchResult.LaunchEvent[] GetAllLaunchEvents() => gamedata.launchEvents;
        /// <summary>
        /// Returns null when no configured event has the id.
        /// </summary>
        public Mission.LaunchResult.LaunchEvent GetLaunchEvent(string id) => gamedata.launchEvents.FirstOrDefault(x => x.id == id);

        /// <summary>
        /// Returns at most one event per rating, drawn in critical, negative, neutral, positive
        /// order. Ratings whose chance is zero are skipped, and each later draw excludes, by id,
        /// the events already in the list. vehicleRating is the reliability before launch
        /// conditions and clamping are applied.
        /// </summary>
        public List<Mission.LaunchResult.LaunchEvent> GenerateLaunchEvents(Agency agency, Mission mission, LaunchConditions conditions, out float vehicleRating)
        {
            // The tuple slots in order are critical, negative, neutral and positive.
            var (criticalChance, negativeChance, neutralChance, positiveChance) = GetLaunchChances(agency, mission, conditions, out vehicleRating);
            var launchEvents = new List<Mission.LaunchResult.LaunchEvent>();
            TryAddLaunchEventToList(mission, launchEvents, Mission.LaunchResult.LaunchEvent.Rating.Critical, criticalChance);
            TryAddLaunchEventToList(mission, launchEvents, Mission.LaunchResult.LaunchEvent.Rating.Negative, negativeChance);
            TryAddLaunchEventToList(mission, launchEvents, Mission.LaunchResult.LaunchEvent.Rating.Neutral, neutralChance);
            TryAddLaunchEventToList(mission, launchEvents, Mission.LaunchResult.LaunchEvent.Rating.Positive, positiveChance);
            return launchEvents;
        }

        /// <summary>
        /// Splits 100 percent among critical, negative, neutral and positive outcomes. Reliability
        /// is clamped to 1..99 after the launch conditions modifier is added. Positive gets a
        /// quarter of it, critical a quarter of the shortfall (at least 1), negative the rest of
        /// the shortfall, and neutral whatever remains. Example with reliability 60 and no upgrade:
        /// positive 15, critical 10, negative 100-(60+10)=30, neutral 100-55=45. agency must not be
        /// null.
        /// </summary>
        public Tuple<int, int, int, int> GetLaunchChances(Agency agency, Mission mission, Vehicle vehicle, LaunchConditions conditions, out float vehicleRating)
        {
            // vehicleRating is reported before the conditions modifier and the clamp below.
            // mission may be null here, in which case every mission-derived argument falls back to
            // null, None or the default training.
            float vehicleReliability = vehicleRating = GetAgencyVehicleReliability(agency, vehicle, mission?.launchRecommendation ?? Data.LaunchRecommendation.None, vehicle?.contractor, mission?.requestMissionType, mission?.astronauts.ToArray(), mission?.mutatorEffects, mission?.Payload, mission?.ModifiedMissionTraining ?? default);
            if (conditions != null)
                vehicleReliability += conditions.Modifier;

            // The clamp keeps the shortfall (100 - reliability) between 1 and 99, so none of the
            // shares below start from a negative shortfall.
            vehicleReliability = Mathf.Clamp(vehicleReliability, 1, 99);

            // These multipliers scale the critical and negative shares. An upgrade value of 0.5 on
            // CriticalEventChance gives 1.5, and NoNegativeEvents zeroes the negative share.
            // PositiveEventChance is handled once positiveChance exists.
            float criticalMultiplier = 1, negativeMultiplier = 1;
            Data.VehicleUpgrade.Effect vUpgradeEffect = vehicle?.vehicleUpgrade?.effect;
            if (vUpgradeEffect != null)
            {
                switch (vUpgradeEffect.type)
                {
                    case Data.VehicleUpgrade.Effect.EType.PositiveEventChance:
                        break;
                    case Data.VehicleUpgrade.Effect.EType.CriticalEventChance:
                        criticalMultiplier = 1 + vUpgradeEffect.value;
                        break;
                    case Data.VehicleUpgrade.Effect.EType.NegativeEventChance:
                        negativeMultiplier = 1 + vUpgradeEffect.value;
                        break;
                    case Data.VehicleUpgrade.Effect.EType.NoNegativeEvents:
                        negativeMultiplier = 0;
                        break;
                }
            }

            int positiveChance = MathUtility.RoundToInt(vehicleReliability / 4);
            if (vUpgradeEffect != null && vUpgradeEffect.type == Data.VehicleUpgrade.Effect.EType.PositiveEventChance)
            {
                // The upgrade value is multiplied by 100, so 0.1 adds 10 points; the total is then
                // capped at 100.
                positiveChance += MathUtility.RoundToInt(vUpgradeEffect.value * 100);
                positiveChance = positiveChance > 100 ? 100 : positiveChance;
            }

            // The negative share below subtracts baseCriticalChance, not the multiplied value, so
            // a critical multiplier changes only the critical slot.
            int baseCriticalChance = MathUtility.RoundToInt(Mathf.Max(1f, (100 - vehicleReliability) / 4f));
            int criticalChance = MathUtility.RoundToInt(baseCriticalChance * criticalMultiplier);

            // If positive and critical together exceed 100, critical gives way so positive keeps
            // its full share.
            if (positiveChance + criticalChance > 100)
                criticalChance = 100 - positiveChance;

            // Negative takes the shortfall left after reliability and the base critical share,
            // scaled by negativeMultiplier; with reliability 80 that is 100-(80+5)=15.
            int negativeChance = MathUtility.RoundToInt(Mathf.Max(0f, (100 - (vehicleReliability + baseCriticalChance)) * negativeMultiplier));

            // Capping negative here keeps the first three shares within 100; critical and positive
            // are not reduced by this step.
            if (negativeChance + positiveChance + criticalChance > 100)
                negativeChance = 100 - positiveChance - criticalChance;

            int neutralChance = MathUtility.RoundToInt(Mathf.Max(0, 100 - (positiveChance + negativeChance + criticalChance)));

            // NeutralToPositiveEvent moves the whole neutral share into positive, leaving the
            // total unchanged.
            if (vUpgradeEffect != null && vUpgradeEffect.type == Data.VehicleUpgrade.Effect.EType.NeutralToPositiveEvent)
            {
                positiveChance += neutralChance;
                neutralChance = 0;
            }

            // Cheats override the computed split entirely, and the always-succeed cheat is checked
            // first when both are set.
            if (agency.HasCheat(Cheat.AlwaysSucceedLaunches))
                return new Tuple<int, int, int, int>(0, 0, 0, 100);
            if (agency.HasCheat(Cheat.AlwaysFailLaunches))
                return new Tuple<int, int, int, int>(100, 0, 0, 0);

            return new Tuple<int, int, int, int>(criticalChance, negativeChance, neutralChance, positiveChance);
        }
        /// <summary>
        /// Uses the mission's own vehicle, so mission must not be null on this path.
        /// </summary>
        public Tuple<int, int, int, int> GetLaunchChances(Agency agency, Mission mission, LaunchConditions conditions, out float vehicleRating)
            => GetLaunchChances(agency, mission, mission.vehicle, conditions, out vehicleRating);

        /// <summary>
        /// A zero or negative chance adds nothing, and a rating with no valid candidate is skipped
        /// without notice. The chosen event gets the chance written onto it before it is added.
        /// </summary>
        void TryAddLaunchEventToList(Mission mission, List<Mission.LaunchResult.LaunchEvent> events, Mission.LaunchResult.LaunchEvent.Rating rating, int chance)
        {
            if (chance <= 0)
                return;
            if (TryGetRandomLaunchEventOfRating(mission, rating, out var eventItem, events))
            {
                eventItem.launchChance = chance;
                events.Add(eventItem);
            }
        }

        public bool TryGetRandomLaunchEventOfRating(Mission mission, Mission.LaunchResult.LaunchEvent.Rating rating, out Mission.LaunchResult.LaunchEvent selectedEvent, List<Mission.LaunchResult.LaunchEvent> excludeEvents = null)
        {
            // An event already stored on the mission's launch result is returned for any rating,
            // bypassing the rating filter, the exclusions and validation.
            if (mission.launchResult != null && mission.launchResult.launchEvent != null)
            {
                selectedEvent = mission.launchResult.launchEvent;
                return true;
            }
            var events = gamedata.launchEvents.Where(x => x.rating == rating).ToList();
            // On failure the out value is a fresh empty event rather than null.
            selectedEvent = new Mission.LaunchResult.LaunchEvent();
            for (int i = 0; i < events.Count; i++)
            {
                // Excluded events are matched by id. Stepping i back after RemoveAt keeps the loop
                // from skipping the element that slides into slot i.
                if (excludeEvents?.Any(x => x.id == events[i].id) == true)
                {
                    events.RemoveAt(i);
                    i--;
                }
            }
            events = GetValidLaunchEvents(mission, events);
            if (events.Count == 0)
                return false;
            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Count-1 can be chosen.
            selectedEvent = events[UnityEngine.Random.Range(0, events.Count)];
            return true;
        }

        /// <summary>
        /// Keeps the events whose requirement suits the mission's crew or payload and whose type
        /// suits the mission template. An event passes unless one of the checks below clears valid.
        /// </summary>
        List<Mission.LaunchResult.LaunchEvent> GetValidLaunchEvents(Mission mission, List<Mission.LaunchResult.LaunchEvent> events)
        {
            var validEvents = new List<Mission.LaunchResult.LaunchEvent>();
            Data.VehicleUpgrade.Effect vehicleUpgradeEffect = mission.vehicle?.vehicleUpgrade?.effect;
            foreach (var e in events)
            {
                bool valid = true;
                switch (e.requirement)
                {
                    case Mission.LaunchResult.LaunchEvent.Requirement.Crew:
                        // Crew events need a payload that can carry at least one crew member.
                        // Among them, losing only the rocket is allowed only when a crew-survive
                        // upgrade is fitted, and losing rocket and crew only when none is, so just
                        // one of the two can apply to a crewed mission.
                        valid &= mission.Payload != null && mission.Payload.GetMaxCrew(mission.marsReadiness) > 0;
                        switch (e.type)
                        {
                            case Mission.LaunchResult.LaunchEvent.Type.LoseRocket:
                                valid &= vehicleUpgradeEffect != null && (
                                    vehicleUpgradeEffect.type == Data.VehicleUpgrade.Effect.EType.CrewSurviveLaunch
                                    || vehicleUpgradeEffect.type == Data.VehicleUpgrade.Effect.EType.CrewSurviveMission
                                );
                                break;
                            case Mission.LaunchResult.LaunchEvent.Type.LoseRocketAndCrew:
                                valid &= vehicleUpgradeEffect == null || (
                                    vehicleUpgradeEffect.type != Data.VehicleUpgrade.Effect.EType.CrewSurviveLaunch
                                    && vehicleUpgradeEffect.type != Data.VehicleUpgrade.Effect.EType.CrewSurviveMission
                                );
                                break;
                        }
                        break;
                    case Mission.LaunchResult.LaunchEvent.Requirement.NoCrew:
                        // NoCrew events fit missions with no payload or with a crew capacity of
                        // zero.
                        valid &= mission.Payload == null || mission.Payload.GetMaxCrew(mission.marsReadiness) == 0;
                        break;
                    case Mission.LaunchResult.LaunchEvent.Requirement.Resource:
                        valid &= PayloadHasResource(mission.Payload, e.eventDatas);
                        break;
                }

                // On sounding rocket templates, negative and positive events must be
                // RewardModification, while critical and neutral events are left alone. On every
                // other template, RewardModification events are dropped.
                if (mission.template.IsSoundingRocking)
                {
                    if (e.rating == Mission.LaunchResult.LaunchEvent.Rating.Negative || e.rating == Mission.LaunchResult.LaunchEvent.Rating.Positive)
                    {
                        valid &= e.type == Mission.LaunchResult.LaunchEvent.Type.RewardModification;
                    }
                }
                else
                    valid &= e.type != Mission.LaunchResult.LaunchEvent.Type.RewardModification;

                if (valid)
                    validEvents.Add(e);
            }
            return validEvents;
        }

        /// <summary>
        /// True only when every eventData target names a resource listed in resourcesFrom for some
        /// action of some payload module. The outer loop stops at the first target not found. With
        /// no eventDatas, has stays false, so an empty list fails.
        /// </summary>
        bool PayloadHasResource(Data.Payload payload, List<Mission.LaunchResult.LaunchEvent.EventData> eventDatas)
        {
            if (payload == null)
                return false;

            bool has = false;

            foreach (var resource in eventDatas)
            {
                has = false;
                foreach (var module in payload.Modules)
                {
                    foreach (var action in module.actions)
                    {
                        has = action.resourcesFrom.Any(x => x.name == resource.target);
                        if (has)
                            break;
                    }
                    if (has)
                        break;
                }
                if (!has)
                    break;
            }
            return has;
        }

        /// <summary>
        /// Linear search of the rules' primary body windows by body: the first match wins, and a
        /// body with no entry logs an error and gets the default window.
        /// </summary>
        public Data.MissionTemplate.LaunchWindow GetAgencyLaunchWindow(Agency agency, Data.PlanetaryBody body)
        {
            for (int i = 0; i < gamedata.rules.primaryBodyLaunchWindows.Length; ++i)
            {
                if (gamedata.rules.primaryBodyLaunchWindows[i].body == body)
                    return gamedata.rules.primaryBodyLaunchWindows[i].window;
            }
            Debug.LogErrorFormat("Launch Window for '{0}' not found (Requires set up in ViewData). Using default launchWindow instead.", body);
            return gamedata.rules.defaultLaunchWindow.window;
        }

        /// <summary>
        /// Same grading, without reporting where the current band starts or how long it lasts.
        /// </summary>
        public Data.LaunchRecommendation GetAgencyLaunchRecommendation(Agency agency, Data.MissionTemplate.LaunchWindow launchWindow, int launchTurn, Data.VehicleUpgrade vehicleUpgrade = null, params ConstructionTrait[] cTraits)
            => GetAgencyLaunchRecommendation(agency, launchWindow, launchTurn, out var _, out var _, vehicleUpgrade, cTraits);

        /// <summary>
        /// Each cycle of repeatPeriod turns, counted from the window's start, splits into a leading
        /// suboptimal edge, an optimal middle, a trailing suboptimal edge and the invalid rest of
        /// the period. windowStartTurn and windowLength describe the band that launchTurn falls in.
        /// Example with start turn 10, turnSpan 6, suboptimalEdge 1 and repeatPeriod 24: turn 37 is
        /// offset 3 (optimal, band 35 for 4 turns), turn 39 is offset 5 (suboptimal, band 39 for 1
        /// turn), and turn 45 is offset 11 (outside, band 40 for 18 turns).
        /// </summary>
        public Data.LaunchRecommendation GetAgencyLaunchRecommendation(Agency agency, Data.MissionTemplate.LaunchWindow launchWindow, int launchTurn, out int windowStartTurn, out int windowLength, Data.VehicleUpgrade vehicleUpgrade = null, params ConstructionTrait[] cTraits)
        {
            int windowTurn = Data.instance.GetTurn(launchWindow.startYear, launchWindow.startMonth);
            var launchWindowTurn = launchTurn - windowTurn;
            // A repeatPeriod of zero or less makes the window occur only once, because the modulo
            // by int.MaxValue leaves the offset unchanged.
            var window = launchWindow.repeatPeriod <= 0 ? int.MaxValue : launchWindow.repeatPeriod;

            // Turns before the window's first start have no band, so both out values are reported
            // as -1.
            if (launchWindowTurn < 0)
            {
                windowStartTurn = windowLength = -1;
                return Data.LaunchRecommendation.Invalid;
            }

            int currentTurnWindowed = launchWindowTurn % window;
            windowStartTurn = launchTurn - currentTurnWindowed;
            if (currentTurnWindowed >= launchWindow.suboptimalEdge && currentTurnWindowed < launchWindow.turnSpan - launchWindow.suboptimalEdge)
            {
                windowStartTurn += launchWindow.suboptimalEdge;
                windowLength = launchWindow.turnSpan - (launchWindow.suboptimalEdge * 2);
                if (cTraits != null && cTraits.Length > 0)
                {
                    // OptimalToSubOptimal or ReverseWindows takes priority over
                    // SubOptimalFrequency, which downgrades odd launch turns only.
                    if (cTraits.Any(t => t != null && (t.HasEffect(ConstructionTraitEffect.EType.OptimalToSubOptimal) || t.HasEffect(ConstructionTraitEffect.EType.ReverseWindows))))
                        return Data.LaunchRecommendation.SubOptimal;
                    if (cTraits.Any(t => t != null && t.HasEffect(ConstructionTraitEffect.EType.SubOptimalFrequency)))
                    {
                        if (launchTurn % 2 != 0)
                            return Data.LaunchRecommendation.SubOptimal;
                        else
                            return Data.LaunchRecommendation.Optimal;
                    }
                }
                return Data.LaunchRecommendation.Optimal;
            }
            else if (currentTurnWindowed < launchWindow.turnSpan)
            {
                // A larger offset means the trailing edge, whose band starts turnSpan -
                // suboptimalEdge turns into the cycle; the leading edge keeps the cycle start.
                if (currentTurnWindowed > launchWindow.suboptimalEdge)
                {
                    windowStartTurn += (launchWindow.turnSpan - launchWindow.suboptimalEdge);
                }
                windowLength = launchWindow.suboptimalEdge;
                // A construction trait or a SuboptimalToOptimal vehicle upgrade lifts an edge turn
                // to optimal.
                if (cTraits != null && cTraits.Length > 0)
                {
                    if (cTraits.Any(t => t != null && (t.HasEffect(ConstructionTraitEffect.EType.SubOptimalToOptimal) || t.HasEffect(ConstructionTraitEffect.EType.ReverseWindows))))
                        return Data.LaunchRecommendation.Optimal;
                }

                if (vehicleUpgrade != null && vehicleUpgrade.effect.type == Data.VehicleUpgrade.Effect.EType.SuboptimalToOptimal)
                    return Data.LaunchRecommendation.Optimal;

                return Data.LaunchRecommendation.SubOptimal;
            }
            else
            {
                windowStartTurn += launchWindow.turnSpan;
                // The invalid band runs from the end of turnSpan to the next cycle; for a window
                // that never repeats, its length is int.MaxValue - turnSpan.
                windowLength = window - launchWindow.turnSpan;
                // Only the LaunchInvalidToSubOptimal agency trait makes an outside turn
                // launchable. The same trait and upgrade checks as in the edge band can then lift
                // it to optimal.
                if (agency.HasTrait(Data.AgencyTrait.EAgencyTrait.LaunchInvalidToSubOptimal))
                {
                    if (cTraits != null && cTraits.Length > 0)
                    {
                        if (cTraits.Any(t => t != null && (t.HasEffect(ConstructionTraitEffect.EType.SubOptimalToOptimal) || t.HasEffect(ConstructionTraitEffect.EType.ReverseWindows))))
                            return Data.LaunchRecommendation.Optimal;
                    }

                    if (vehicleUpgrade != null && vehicleUpgrade.effect.type == Data.VehicleUpgrade.Effect.EType.SuboptimalToOptimal)
                        return Data.LaunchRecommendation.Optimal;

                    return Data.LaunchRecommendation.SubOptimal;
                }
                return Data.LaunchRecommendation.Invalid;
            }
        }
    }
}
