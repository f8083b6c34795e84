/*
 * Decides whether a game event may fire for a given context by evaluating its conditions and then
 * vetting its effects. CheckEvent runs each condition of the event through CheckCondition in data
 * order, then each relevant effect through CheckEffect, and stops at the first failure or
 * exception. The Context object is shared across those calls and is changed in place. Filter
 * conditions narrow its arrays of buildings, crew, vehicles, missions, requests and science
 * incomes, and copy conditions refill them or replace agency2, so each condition sees what earlier
 * ones left behind. The order of conditions in an event's data can therefore change the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

using Valrovel;
using static Valrovel.Data;
using static Valrovel.Data.Event;
using Valrovel.Model.AstronautTraits;
using Valrovel.Missions;
using Valrovel.Model;
using Effect = Valrovel.Data.Event.Effect;

namespace Valrovel.View
{
    public partial class Simulation
    {
        //Following conditions are checked every time an event occurs
        private bool CheckCondition(Condition condition, Context context)
        {
            // Resolves which of the context's two agencies the condition is about. Any other
            // target value leaves this null, so the condition fails below. Even conditions that
            // never read the target, such as turn, diplomacy or global memory checks, still need
            // it to resolve to a non-null agency.
            var target = default(Agency);
            switch (condition.target)
            {
                case Target.Target1:
                    target = context.agency1;
                    break;
                case Target.Target2:
                    target = context.agency2;
                    break;
            }

            //Safety check, do not continue if we dont have a target for this condition.
            if (target == null)
            {
                return false;
            }

            // Each case returns its verdict directly. Filter and PickXRandom cases pass a context
            // array by ref, which lets Filter or PickRandom replace it, and their return value
            // becomes the verdict. The narrowed array stays in the context for later conditions of
            // the same event.
            switch (condition.type)
            {
                #region Agency Attributes

                case Condition.Type.CurrentEra_Is:
                    {
                        // Era cases use the first integer argument. Is is an exact match, while
                        // After and Before are strict, so with era 2 an argument of 2 passes only
                        // Is.
                        return target.era == condition.intArguments[0];
                    }

                case Condition.Type.CurrentEra_After:
                    {
                        return target.era > condition.intArguments[0];
                    }

                case Condition.Type.CurrentEra_Before:
                    {
                        return target.era < condition.intArguments[0];
                    }

                case Condition.Type.Research_Active:
                    {
                        // Requires an active research entry, so with nothing selected the
                        // condition is false whatever the argument. Ids are compared
                        // case-insensitively under the current culture.
                        return
                            target.activeResearch != null &&
                            String.Equals(target.activeResearch.id, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase);
                    }

                case Condition.Type.Research_Complete:
                    {
                        return target.researchCompleted.Any(arg => String.Equals(arg, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase));
                    }

                case Condition.Type.Research_Incomplete:
                    {
                        // Negation of Research_Complete. It is true when no completed entry
                        // matches, including when nothing has been researched yet, because All
                        // over an empty sequence is true.
                        return target.researchCompleted.All(arg => !String.Equals(arg, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase));
                    }

                case Condition.Type.Milestone_Active:
                    {
                        // A milestone counts as active when the agency holds a non-request mission
                        // with that template id. Request missions built on the same template are
                        // ignored.
                        return target.missions.Any(arg => arg != null && !arg.IsRequestMission && string.Equals(arg.template.id, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase));
                    }

                case Condition.Type.Milestone_Complete:
                    {
                        // Completion is read from the keys of milestoneTurnCompletion, so any
                        // recorded milestone counts regardless of the turn stored against it.
                        return
                            target.milestoneTurnCompletion.Keys.Any(arg => String.Equals(arg, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase));
                    }

                case Condition.Type.Milestone_Incomplete:
                    {
                        return
                            target.milestoneTurnCompletion.Keys.All(arg => !String.Equals(arg, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase));
                    }

                case Condition.Type.Milestone_Rank:
                    {
                        // Compares the rank returned for the named milestone exactly with the
                        // first integer argument.
                        return GetAgencyMilestoneRank(target, condition.strArguments[0]) == condition.intArguments[0];
                    }

                case Condition.Type.AI_Milestone_Complete:
                {
                    // True only when every AI agency has the milestone among its completion keys.
                    // With no AI agencies at all, All yields true.
                    return universe.agencies.
                        Where(agency => agency.isAI).
                        Select(agency => agency.milestoneTurnCompletion).
                            All(milestoneList =>
                                milestoneList.Keys.Any(id => string.Equals(id, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase)));
                }

                case Condition.Type.AI_Milestone_Incomplete:
                {
                    // Negates the check above. It is true as soon as any single AI agency lacks
                    // the milestone, and false when there are no AI agencies.
                    return !universe.agencies.
                        Where(agency => agency.isAI).
                        Select(agency => agency.milestoneTurnCompletion).
                            All(milestoneList =>
                                milestoneList.Keys.Any(id => string.Equals(id, condition.strArguments[0], StringComparison.CurrentCultureIgnoreCase)));
                }

                case Condition.Type.Funds_Above:
                    {
                        // Funds and support comparisons are strict: funds of 100 against an
                        // argument of 100 pass neither Above nor Below.
                        return target.funds > condition.intArguments[0];
                    }

                case Condition.Type.Funds_Below:
                    {
                        return target.funds < condition.intArguments[0];
                    }

                case Condition.Type.FundsIncome_Above:
                    {
                        // Income is computed through GetAgencyIncomeFunds rather than read from a
                        // field, then compared strictly.
                        return GetAgencyIncomeFunds(target) > condition.intArguments[0];
                    }

                case Condition.Type.FundsIncome_Below:
                    {
                        return GetAgencyIncomeFunds(target) < condition.intArguments[0];
                    }

                case Condition.Type.Support_Above:
                    {
                        return target.support > condition.intArguments[0];
                    }

                case Condition.Type.Support_Below:
                    {
                        return target.support < condition.intArguments[0];
                    }

                case Condition.Type.ScienceIncome_Above:
                    {
                        // Uses the same strict comparison as the funds income cases, but with the
                        // agency's computed science income.
                        return GetAgencyIncomeScience(target) > condition.intArguments[0];
                    }

                case Condition.Type.ScienceIncome_Below:
                    {
                        return GetAgencyIncomeScience(target) < condition.intArguments[0];
                    }

                #endregion

                #region Filtering

                case Condition.Type.Filter_Buildings_Owner:
                    {
                        // Keeps the buildings the target owns.
                        return Filter(ref context.buildings, building => building != null && target.buildings.Contains(building));
                    }

                case Condition.Type.Filter_Buildings_Unlocked:
                    {
                        // Keeps buildings whose blueprint the target has unlocked, regardless of
                        // which agency owns the building.
                        return Filter(ref context.buildings, building => building != null && GetAgencyIsBlueprintUnlocked(target, building.Blueprint));
                    }

                case Condition.Type.Filter_Buildings_ID:
                    {
                        // Both the argument and the blueprint id are lowercased with the invariant
                        // culture, unlike the current-culture comparisons used for research and
                        // missions. Buildings with no blueprint are dropped.
                        var id = condition.strArguments[0].ToLowerInvariant();
                        return Filter(ref context.buildings, building => building != null && building.Blueprint != null && building.Blueprint.id.ToLowerInvariant() == id); 
                    }

                case Condition.Type.Filter_Buildings_Constructing:
                    {
                        // Constructing and Completed split on IsComplete, so between them they
                        // cover every non-null building exactly once.
                        return Filter(ref context.buildings, building => building != null && !building.IsComplete);
                    }

                case Condition.Type.Filter_Buildings_Completed:
                    {
                        return Filter(ref context.buildings, building => building != null && building.IsComplete);
                    }

                case Condition.Type.TargetAgency_Building_NotCompleted:
                {
                    var id = condition.strArguments[0].ToLowerInvariant();

                    // Not a filter. It is true when the target owns no completed building of that
                    // blueprint id. Incomplete buildings and null entries never make it false, and
                    // an agency with no buildings passes.
                    return target.buildings.All(building => 
                        building == null ||
                        !building.IsComplete ||
                        building.Blueprint.id.ToLowerInvariant() != id);
                }

                case Condition.Type.Filter_Buildings_PickXRandom:
                {
                    // Narrows the buildings to the count given by the first integer argument, with
                    // PickRandom making the choice.
                    return PickRandom(ref context.buildings, condition.intArguments[0]);
                }

                case Condition.Type.Filter_Crew_Owner:
                    {
                        // Compares agency references, so a crew member counts as owned only when
                        // it points at this very agency object.
                        return Filter(ref context.crew, crew => crew != null && crew.agency != null && target == crew.agency);
                    }

                case Condition.Type.Filter_Crew_State:
                    {
                        // The integer argument is cast straight to the crew state enum, so the
                        // data must store the enum's numeric value.
                        var state = (CrewMember.State)condition.intArguments[0];
                        return Filter(ref context.crew, crew => crew != null && crew.state == state);
                    }

                case Condition.Type.Filter_Crew_IsNotState:
                    {
                        var state = (CrewMember.State)condition.intArguments[0];
                        return Filter(ref context.crew, crew => crew != null && crew.state != state);
                    }

                case Condition.Type.Filter_Crew_Trait:
                    {
                        var trait = (AstronautTrait.TraitId)condition.intArguments[0];
                        // Keeps crew whose traitId equals the argument cast to the trait enum.
                        return Filter(ref context.crew, crew => crew != null && crew.traitId == trait);
                    }

                case Condition.Type.Filter_Crew_Employed:
                {
                    // Employed means the crew member holds at least one mission reference.
                    return Filter(ref context.crew, crew => crew != null && crew.missions != null && crew.missions.Count > 0);
                }

                case Condition.Type.Filter_Crew_EmploymentLength:
                {
                    // Keeps a crew member only if every one of their missions is a scheduled
                    // request mission of the target, and its age since first scheduling lies in
                    // the inclusive range min to max. A single mission that fails any test drops
                    // the crew member.
                    var min = condition.intArguments[0];
                    var max = condition.intArguments[1];

                    return Filter(ref context.crew, crew =>
                    {
                        if (crew == null ||
                            crew.missions == null ||
                            crew.missions.Count == 0)
                        {
                            return false;
                        }

                        for (int j = 0; j < crew.missions.Count; j++)
                        {
                            // Finds the crew member's mission among the target's own missions by
                            // reference, so a mission held by another agency counts as missing.
                            var mission = target.missions.Find(m => m == crew.missions[j]);
                            if (mission == null ||
                                !mission.IsRequestMission ||
                                !mission.isScheduled)
                            {
                                return false;
                            }

                            // Example: at turn 20 with initialScheduleTurn 14 the age is 6. With
                            // min 3 and max 6 the mission passes; with max 5 it fails.
                            if (universe.turn - mission.initialScheduleTurn < min ||
                                universe.turn - mission.initialScheduleTurn > max)
                            {
                                return false;
                            }
                        }

                        return true;
                    });
                }

                case Condition.Type.Filter_Crew_PostEmploymentLength:
                {
                    // Same shape as the employment length filter, but it measures turns since
                    // completionTurn instead of since first scheduling.
                    var min = condition.intArguments[0];
                    var max = condition.intArguments[1];

                    return Filter(ref context.crew, crew =>
                    {
                        if (crew == null ||
                            crew.missions == null ||
                            crew.missions.Count == 0)
                        {
                            return false;
                        }

                        for (int j = 0; j < crew.missions.Count; j++)
                        {
                            var mission = target.missions.Find(m => m == crew.missions[j]);
                            if (mission == null ||
                                !mission.IsRequestMission ||
                                !mission.isScheduled)
                            {
                                return false;
                            }

                            // Example: at turn 40 with completionTurn 37 the age is 3, so min 0
                            // and max 2 drops the crew member.
                            if (universe.turn - mission.completionTurn < min ||
                                universe.turn - mission.completionTurn > max)
                            {
                                return false;
                            }
                        }

                        return true;
                    });
                }

                case Condition.Type.Filter_Crew_PickXRandom:
                {
                    return PickRandom(ref context.crew, condition.intArguments[0]);
                }

                case Condition.Type.Mission_MultiTurnMissionActive:
                    {
                        // True if the target has any non-request mission that is not yet complete.
                        return target.missions.Any(mission => mission != null && !mission.IsRequestMission && !mission.IsComplete);
                    }
                    
                case Condition.Type.Legacy_RecentlyFailedLaunch:
                    {
                        // Looks for the condition type itself among the agency's recent event
                        // tags, so the tag must be recorded under this same enum value.
                        return target.recentEventTags.Contains(condition.type);
                    }
#region Vehicles
                case Condition.Type.Filter_Vehicles_PickXRandom:
                {
                    return PickRandom(ref context.vehicles, condition.intArguments[0]);
                }

                case Condition.Type.Filter_Vehicles_Owner:
                    {
                        // A vehicle counts as owned only when the target's vehicle list contains
                        // it.
                        return Filter(ref context.vehicles, vehicle => vehicle != null && target.vehicles.Contains(vehicle));
                    }

                case Condition.Type.Filter_Vehicles_DesignAvailable:
                    {
                        // Keeps vehicles whose parts the target has all researched. A vehicle that
                        // reports no parts passes, because All over nothing is true.
                        return Filter(ref context.vehicles, vehicle => vehicle != null &&
                            vehicle.GetParts().All(part => HasAgencyResearchedPart(target, part)));
                    }
                
                case Condition.Type.Legacy_Filter_Vehicles_State_Is:
                    {
                        // These legacy vehicle state cases always fail, so an event that uses them
                        // can never fire.
                        return false;
                    }

                case Condition.Type.Legacy_Filter_Vehicles_State_Isnt:
                    {
                        return false;
                    }
#endregion
                case Condition.Type.Legacy_Filter_Mission_RequestMissionAvailable:
                    {
                        // Keeps request entries that report IsValid.
                        return Filter(ref context.missionRequests, request => request.IsValid);
                    }
                #endregion

                #region Diplomatic Relations

                case Condition.Type.DiplomaticRating_Is:
                    {
                        // Diplomacy is looked up from the whole context, not from the resolved
                        // target, so Target1 and Target2 give the same result here. The target
                        // only has to be non-null.
                        return GetDiplomacy(context).statusPoints == condition.intArguments[0];
                    }

                case Condition.Type.DiplomaticRating_Better:
                    {
                        // Better and Worse compare statusPoints strictly against the argument.
                        return GetDiplomacy(context).statusPoints > condition.intArguments[0];
                    }

                case Condition.Type.DiplomaticRating_Worse:
                    {
                        return GetDiplomacy(context).statusPoints < condition.intArguments[0];
                    }

                case Condition.Type.DiplomaticStatus_Is:
                    {
                        // The argument is cast to the diplomacy status enum and compared with the
                        // current status.
                        var state = (Data.Diplomacy.Status)condition.intArguments[0];

                        return GetDiplomacy(context).status == state;
                    }

                case Condition.Type.DiplomaticStatus_IsNot:
                    {
                        var state = (Data.Diplomacy.Status)condition.intArguments[0];

                        return GetDiplomacy(context).status != state;
                    }

                #endregion

                #region Global

                case Condition.Type.Turn_After:
                    {
                        // Turn_After and Turn_Before are strict, whereas Turn_Between below is
                        // inclusive at both ends.
                        return universe.turn > condition.intArguments[0];
                    }

                case Condition.Type.Turn_Before:
                    {
                        return universe.turn < condition.intArguments[0];
                    }

                case Condition.Type.Turn_Between:
                    {
                        // Example: arguments 10 and 15 accept turns 10 through 15, and turn 16
                        // fails.
                        return universe.turn >= condition.intArguments[0] && universe.turn <= condition.intArguments[1];
                    }

                #endregion

                #region Agency Checks

                case Condition.Type.TargetAgency_IsUSA:
                    {
                        // Each fixed-agency case compares the target's type with one enum member.
                        // TargetAgency_TypeIs below does the same with the member taken from the
                        // argument.
                        return target.type == Agency.Type.USA;
                    }

                case Condition.Type.TargetAgency_IsRussia:
                    {
                        return target.type == Agency.Type.Russia;
                    }

                case Condition.Type.TargetAgency_IsEurope:
                    {
                        return target.type == Agency.Type.Europe;
                    }

                case Condition.Type.TargetAgency_IsChina:
                    {
                        return target.type == Agency.Type.China;
                    }

                case Condition.Type.TargetAgency_IsJapan:
                    {
                        return target.type == Agency.Type.Japan;
                    }

                case Condition.Type.TargetAgency_HasOriginalName:
                    {
                        // An agency keeps its original name while customAgencyName is null or
                        // empty. The Custom cases are the exact negations of the Original ones.
                        return string.IsNullOrEmpty(target.customAgencyName);
                    }

                case Condition.Type.TargetAgency_HasOriginalFlag:
                    {
                        return string.IsNullOrEmpty(target.customSpriteName);
                    }

                case Condition.Type.TargetAgency_HasCustomName:
                    {
                        return !string.IsNullOrEmpty(target.customAgencyName);
                    }

                case Condition.Type.TargetAgency_HasCustomFlag:
                    {
                        return !string.IsNullOrEmpty(target.customSpriteName);
                    }

                case Condition.Type.Turn_AfterFallOfSovietUnion:
                    {
                        // Delegates to HasSovietUnionFallen, which takes no agency, so the only
                        // link to the context is the non-null target requirement.
                        return HasSovietUnionFallen();
                    }

                case Condition.Type.TargetAgency_TypeIs:
                    {
                        Agency.Type type = (Agency.Type)condition.intArguments[0];
                        return target.type == type;
                    }

                case Condition.Type.TargetAgency_TypeIsNot:
                    {
                        Agency.Type type = (Agency.Type)condition.intArguments[0];
                        return target.type != type;
                    }

                case Condition.Type.TargetAgency_UnlockedRaceToMars:
                    {
                        // Delegates to HasAgencyUnlockedMarsPreparation for the resolved target.
                        return HasAgencyUnlockedMarsPreparation(target);
                    }
                #endregion

                #region Memory
                //remembered switches globally
                case Condition.Type.MemorySwitch_Global_IsOff:
                    {
                        // Global memory is read by passing null as the agency to GetSwitch and
                        // GetValue. The agency cases further down pass the resolved target
                        // instead.
                        return !GetSwitch(null, condition.strArguments[0]);
                    }

                case Condition.Type.MemorySwitch_Global_IsOn:
                    {
                        return GetSwitch(null, condition.strArguments[0]);
                    }

                //remembered values globally
                case Condition.Type.MemoryValue_Global_Equal:
                    {
                        // Equality means an absolute difference below Mathf.Epsilon rather than
                        // ==. For example, a stored 3 against an argument of 3 gives 0 and passes,
                        // while a stored 4 gives 1 and fails.
                        return Mathf.Abs(GetValue(null, condition.strArguments[0]) - condition.intArguments[0]) < Mathf.Epsilon;
                    }
                case Condition.Type.MemoryValue_Global_Above:
                    {
                        // Above and Below compare the stored value strictly with the integer
                        // argument.
                        return GetValue(null, condition.strArguments[0]) > condition.intArguments[0];
                    }

                case Condition.Type.MemoryValue_Global_Below:
                    {
                        return GetValue(null, condition.strArguments[0]) < condition.intArguments[0];
                    }

                //remembered switches for agency's in the event
                case Condition.Type.MemorySwitch_Agency_IsOff:
                    {
                        // Same as the global switch cases, but scoped to the resolved target
                        // agency.
                        return !GetSwitch(target, condition.strArguments[0]);
                    }

                case Condition.Type.MemorySwitch_Agency_IsOn:
                    {
                        return GetSwitch(target, condition.strArguments[0]);
                    }

                //remembered values for agency's in the event
                case Condition.Type.MemoryValue_Agency_Equal:
                    {

                        return Mathf.Abs(GetValue(target, condition.strArguments[0]) - condition.intArguments[0]) < Mathf.Epsilon;
                    }
                case Condition.Type.MemoryValue_Agency_Above:
                    {
                        return GetValue(target, condition.strArguments[0]) > condition.intArguments[0];
                    }

                case Condition.Type.MemoryValue_Agency_Below:
                    {
                        return GetValue(target, condition.strArguments[0]) < condition.intArguments[0];
                    }

                #endregion
                #region Mission stuff

                case Condition.Type.Filter_Mission_Owner:
                {
                    // Keeps scheduled missions whose agency is this exact target object.
                    return Filter(ref context.scheduledMissions, (mission => mission != null && mission.agency == target));
                }
                case Condition.Type.Filter_Mission_Id:
                {
                    var id = condition.strArguments[0];

                    // Id keeps missions whose template id matches the argument case-insensitively,
                    // and IdIsNot keeps the rest. Both drop nulls.
                    return Filter(ref context.scheduledMissions, (mission => mission != null &&
                                                              string.Equals(mission.template.id, id, StringComparison.CurrentCultureIgnoreCase)));
                }
                case Condition.Type.Filter_Mission_IdIsNot:
                {
                    var id = condition.strArguments[0];

                    return Filter(ref context.scheduledMissions, (mission => mission != null &&
                                                              !string.Equals(mission.template.id, id, StringComparison.CurrentCultureIgnoreCase)));
                }

                case Condition.Type.Legacy_Filter_Mission_Scheduled:
                {
                    // Legacy cases fixed to the Waiting and Active mission states.
                    // Filter_Mission_State does the same with the state taken from the argument.
                    return Filter(ref context.scheduledMissions, mission => mission != null &&
                        mission.missionState == Mission.EState.Waiting);
                }
                case Condition.Type.Legacy_Filter_Mission_InProgress:
                {
                    return Filter(ref context.scheduledMissions, mission => mission != null &&
                        mission.missionState == Mission.EState.Active);
                }
                case Condition.Type.Filter_Mission_State:
                {
                    var state = (Mission.EState)condition.intArguments[0];
                    return Filter(ref context.scheduledMissions, (mission => mission != null && mission.missionState == state));
                }
                case Condition.Type.Filter_Mission_StateOrState:
                {
                    var stateA = (Mission.EState)condition.intArguments[0];
                    var stateB = (Mission.EState)condition.intArguments[1];

                    // Keeps missions in either of the two states given by the first and second
                    // integer arguments.
                    return Filter(ref context.scheduledMissions, (mission => mission != null && (mission.missionState == stateA || mission.missionState == stateB)));
                }

                case Condition.Type.Filter_Mission_RequestContext:
                {
                    // Keeps missions whose request data is valid and matches at least one entry of
                    // context.missionRequests. If missionRequests is null, every mission is
                    // dropped. GetMissionRequestData builds fresh data for each comparison.
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null &&
                                    GetMissionRequestData(mission).IsValid && context.missionRequests != null &&
                                    context.missionRequests.Any(request => request.Matches(GetMissionRequestData(mission)))));
                }

                case Condition.Type.Filter_Mission_CompletedWithinXTurns:
                {
                    // Uses the absolute distance between the current turn and completionTurn.
                    // Example: at turn 20 with argument 3, completionTurn 17 gives 3 and passes,
                    // while completionTurn 16 fails.
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.IsComplete &&
                                    Mathf.Abs(universe.turn - mission.completionTurn) <= condition.intArguments[0]));
                }

                case Condition.Type.Filter_Mission_CompletedWithinRange:
                {
                    // An inclusive band on the same distance. Arguments 2 and 5 keep missions
                    // completed two to five turns ago.
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.IsComplete &&
                                    Mathf.Abs(universe.turn - mission.completionTurn) >= condition.intArguments[0] &&
                                    Mathf.Abs(universe.turn - mission.completionTurn) <= condition.intArguments[1]));
                }

                case Condition.Type.Filter_Mission_LaunchResultState:
                {
                    // Casts the argument to the launch result state and compares it with the
                    // mission's launchResult.
                    var state = (Mission.LaunchResult.State) condition.intArguments[0];
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.launchResult.state == state));
                }

                case Condition.Type.Filter_Mission_IsCrewed:
                {
                    // Reads IsCrewed from the mission template, not from the crew actually
                    // assigned.
                    return Filter(ref context.scheduledMissions, (mission => mission != null && mission.template.IsCrewed));
                }
                case Condition.Type.Filter_Mission_PickXRandom:
                {
                    return PickRandom(ref context.scheduledMissions, condition.intArguments[0]);
                }
                case Condition.Type.Filter_Mission_IsMilestone:
                {
                    // Here a milestone mission is one that is not a request mission.
                    // IsNotMilestone keeps only the request missions.
                    return Filter(ref context.scheduledMissions, (mission => mission != null && !mission.IsRequestMission));
                }
                case Condition.Type.Filter_Mission_IsNotMilestone:
                {
                    return Filter(ref context.scheduledMissions, (mission => mission != null && mission.IsRequestMission));
                }

                case Condition.Type.Filter_Mission_HasFilteredScienceIncome:
                {
                    // Keeps missions linked by guid to at least one income still in
                    // context.scienceIncomes. Science income filters placed earlier in the event
                    // therefore decide which missions survive.
                    return Filter(ref context.scheduledMissions, mission => mission != null && context.scienceIncomes.Any(income => income.missionGuid == mission.guid));
                }

                case Condition.Type.Filter_Mission_Payload_IsConstructed:
                {
                    // Payload and vehicle filters drop missions without a payload or vehicle. The
                    // ConstructingOrConstructed variants accept either of the two states.
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.payload != null &&
                                    mission.payload.IsReady));
                }
                case Condition.Type.Filter_Mission_Payload_IsConstructing:
                {
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.payload != null &&
                                    mission.payload.IsUnderConstruction));
                }
                case Condition.Type.Filter_Mission_Payload_IsConstructingOrConstructed:
                {
                    return
                        Filter(ref context.scheduledMissions,
                            (mission =>
                                mission != null && mission.payload != null &&
                                (mission.payload.IsUnderConstruction ||
                                 mission.payload.IsReady)));
                }

                case Condition.Type.Filter_Mission_Vehicle_IsConstructed:
                {
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.vehicle != null &&
                                    mission.vehicle.isReady));
                }
                case Condition.Type.Filter_Mission_Vehicle_IsConstructing:
                {
                    return Filter(ref context.scheduledMissions,
                        (mission => mission != null && mission.vehicle != null &&
                                    mission.vehicle.isUnderConstruction));
                }
                case Condition.Type.Filter_Mission_Vehicle_IsConstructingOrConstructed:
                {
                    return
                        Filter(ref context.scheduledMissions,
                            (mission =>
                                mission != null && mission.vehicle != null &&
                                (mission.vehicle.isUnderConstruction ||
                                 mission.vehicle.isReady)));
                }
                case Condition.Type.Filter_Mission_MilestoneRank:
                {
                    // Keeps milestone missions whose current rank for the target, looked up by
                    // template id, equals the argument.
                    return Filter(ref context.scheduledMissions,
                        mission => mission != null && !mission.IsRequestMission && GetAgencyMilestoneRank(target, mission.template.id) == condition.intArguments[0]);
                }
                case Condition.Type.Request_Context_Success:
                {
                    // Not a filter. It is true if any mission of the target matches a request in
                    // the context, using the same test as Filter_Mission_RequestContext.
                    return target.missions.Any(mission => mission != null &&
                                    GetMissionRequestData(mission).IsValid && context.missionRequests != null &&
                                    context.missionRequests.Any(request => request.Matches(GetMissionRequestData(mission))));
                }

                case Condition.Type.Copy_MissionAstronautsToContext:
                {
                    // The crew array is reset before copying, so any crew that earlier conditions
                    // left behind is discarded.
                    context.crew = new CrewMember[0];

                    var crewMembers = new List<CrewMember>();

                    // Gathers participating astronauts from every non-null mission still in the
                    // context. An astronaut on two missions is added twice.
                    foreach (var mission in context.scheduledMissions)
                    {
                        if (mission != null)
                        {
                            crewMembers.AddRange(mission.ParticipatingAstronauts);
                        }
                    }

                    var source = crewMembers.ToArray();

                    CopyContexts(ref source, ref context.crew);
                    // Swaps each copied entry for the matching instance held by agency1, so later
                    // conditions and effects act on those objects.
                    EnsureCrewIsActuallyCorrect(context);

                    // Succeeds only if at least one crew member ends up in the context.
                    return context.crew.Length > 0;
                }

                case Condition.Type.Copy_EventContextToContext:
                {
                    var id = condition.strArguments[0];

                    // Takes the last recorded occurrence of the event with that id, in
                    // eventsHappened order. Ids are compared exactly here, not case-insensitively.
                    var latest = universe.eventsHappened.LastOrDefault(arg => arg.@event.id == id);

                    if (latest == null)
                    {
                        return false;
                    }

                    var source = latest.context;
                    // All six context collections are copied from that occurrence, replacing what
                    // this context held. Crew entries are then realigned to agency1.
                    CopyContexts(ref source.buildings, ref context.buildings);
                    CopyContexts(ref source.vehicles, ref context.vehicles);
                    CopyContexts(ref source.crew, ref context.crew);
                    CopyContexts(ref source.missionRequests, ref context.missionRequests);
                    CopyContexts(ref source.scheduledMissions, ref context.scheduledMissions);
                    CopyContexts(ref source.scienceIncomes, ref context.scienceIncomes);
                    EnsureCrewIsActuallyCorrect(context);

                    return true;
                }
                case Condition.Type.Copy_EventTargetAgency2:
                {
                    var id = condition.strArguments[0];

                    var latest = universe.eventsHappened.LastOrDefault(arg => arg.@event.id == id);

                    if (latest == null)
                    {
                        return false;
                    }

                    // Only agency2 is taken over. Later conditions with Target2 resolve to this
                    // agency, though this condition's own target was resolved earlier.
                    context.agency2 = latest.context.agency2;

                    return true;
                }
                case Condition.Type.Event_OccurredWithinRange:
                {
                    var id = condition.strArguments[0];
                    var startTurn = condition.intArguments[0];
                    var endTurn = condition.intArguments[1];

                    foreach (var eventOccurance in universe.eventsHappened)
                    {
                        // Counts only non-AI occurrences with the same agency pair and a turn not
                        // in the future. Example: at turn 30, an occurrence at turn 25 with
                        // startTurn 2 and endTurn 6 has an age of 5, which matches.
                        if (eventOccurance?.@event != null && eventOccurance.context != null && !eventOccurance.@event.isAI && eventOccurance.@event.id == id &&
                            eventOccurance.context.turn <= universe.turn &&
                            (universe.turn - eventOccurance.context.turn) >= startTurn &&
                            (universe.turn - eventOccurance.context.turn) <= endTurn &&
                            eventOccurance.context.agency1 == context.agency1 &&
                            eventOccurance.context.agency2 == context.agency2)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                #endregion
                
                #region Agency income filtering
                //Remember, using several of these straight after eachother will narrow down the context for the next condition.
                
                //will attempt to keep the income entries with a matching source agency
                case Condition.Type.Filter_ScienceIncomes_Owner:
                {
                    return Filter(ref context.scienceIncomes, income => income != null && income.agency == target);
                }

                //will attempt to keep income entries which match the event tags
                case Condition.Type.Filter_ScienceIncomes_Context:
                {
                    var strContext = condition.strArguments[0];
                    var phase = condition.intArguments[0];

                    // The expected income context is built by Mission.AddRewardScienceSuffix from
                    // the string argument and the phase, and must equal the income's context
                    // exactly.
                    return Filter(ref context.scienceIncomes, income => income != null && income.context == Mission.AddRewardScienceSuffix(strContext, phase));
                }

                //will attempt to keep the entries that have more than N turns remaining
                case Condition.Type.Filter_ScienceIncomes_TurnsRemainingGreaterThan:
                {
                    var turns = condition.intArguments[0];
                    // Turns remaining is endTurn minus the current turn. Example: endTurn 12 at
                    // turn 10 gives 2, which is kept for an argument of 1 but not for 2.
                    return Filter(ref context.scienceIncomes, income => income != null && (income.endTurn - universe.turn) > turns);
                }

                //will attempt to keep the entries that have less than N turns remaining
                case Condition.Type.Filter_ScienceIncomes_TurnsRemainingLessThan:
                {
                    var turns = condition.intArguments[0];
                    return Filter(ref context.scienceIncomes, income => income != null && (income.endTurn - universe.turn) < turns);
                }

                case Condition.Type.Filter_ScienceIncomes_ValueGreaterThan:
                {
                    var value = condition.intArguments[0];
                    // Value filters are strict, so an income of 50 is dropped by both GreaterThan
                    // 50 and LessThan 50.
                    return Filter(ref context.scienceIncomes, income => income != null && income.value > value);
                }

                case Condition.Type.Filter_ScienceIncomes_ValueLessThan:
                {
                    var value = condition.intArguments[0];
                    return Filter(ref context.scienceIncomes, income => income != null && income.value < value);
                }

                case Condition.Type.Filter_ScienceIncomes_PickXRandom:
                {
                    var count = condition.intArguments[0];
                    return PickRandom(ref context.scienceIncomes, count);
                }
                #endregion

                default:
                    // Condition types without a case impose no restriction and pass.
                    return true;
            }
        }

        /// <summary>
        /// Replaces each crew entry with the object in agency1 that has the same guid. It checks
        /// astronauts first, then lostCrew, so an entry found in lostCrew ends as that instance.
        /// Entries found in neither list stay as they were. Both agency1 and every crew entry are
        /// dereferenced, so callers need them non-null.
        /// </summary>
        private static void EnsureCrewIsActuallyCorrect(Data.Event.Context context)
        {
            for (int i = 0; i < context.crew.Length; i++)
            {
                var crew = context.agency1.astronauts.Find(c => c.guid == context.crew[i].guid);

                if (crew != null)
                {
                    context.crew[i] = crew;
                }

                var lostCrew = context.agency1.lostCrew.Find(c => c.guid == context.crew[i].guid);

                if (lostCrew != null)
                {
                    context.crew[i] = lostCrew;
                }
            }
        }

        private static RequestMissionData GetMissionRequestData(Mission mission)
        {
            // Packs the mission's template instance, request context and request type into a new
            // RequestMissionData, the value that request entries test through Matches.
            return new RequestMissionData { templateInstance = mission.templateInstance, requestMissionContext = mission.requestMissionContext, requestMissionType = mission.requestMissionType };
        }

        /// <summary>
        /// Vets an effect before the event fires; false means applying it would cross a limit. Only
        /// funds changes and the two reliability mutators are checked, and every other effect type
        /// passes once the target resolves.
        /// </summary>
        private bool CheckEffect(Effect effect, Context context)
        {
            Agency target = null;
            switch (effect.target)
            {
                case Target.Target1:
                    target = context.agency1;
                    break;
                case Target.Target2:
                    target = context.agency2;
                    break;
            }

            //Safety check
            if (target == null)
            {
                return false;
            }

            switch (effect.type)
            {
                case Effect.Type.Add_Funds:
                case Effect.Type.Add_FundsIncome_ForXTurns:
                case Effect.Type.Add_FundsIncome_UntilTurnX:
                    {
                        // Rejects the effect when the era-specific first argument would take
                        // current funds below zero. The income variants are checked the same way,
                        // against a single turn's amount. Example: funds 50 with an argument of
                        // -80 gives -30, so the effect is refused.
                        if (target.funds + effect.GetIntArgument(target.era, 0) < 0)
                        {
                            return false;
                        }
                    }
                    break;

                case Effect.Type.Filtered_Missions_AddPayloadReliabilityMutator:
                    {
                        // Every non-null mission left in the context is tested, and one mission
                        // that would exceed the limit refuses the whole effect.
                        for (int i = 0, count = context.scheduledMissions.Length; i < count; i++)
                        {
                            var mission = context.scheduledMissions[i];

                            if (mission == null)
                            {
                                continue;
                            }

                            int payloadReliability = GetAgencyPayloadReliability(target, mission, null);
                            int mod = effect.GetIntArgument(target.era, 0);

                            // Reliability is capped at 99: 95 plus a modifier of 5 gives 100 and
                            // fails, while 94 plus 5 passes.
                            if (payloadReliability + mod > 99)
                            {
                                return false;
                            }
                        }
                    }
                    break;

                case Effect.Type.Filtered_Missions_AddVehicleReliabilityMutator:
                    {
                        for (int i = 0, count = context.scheduledMissions.Length; i < count; i++)
                        {
                            var mission = context.scheduledMissions[i];

                            if (mission == null)
                            {
                                continue;
                            }

                            float vehicleReliability = GetAgencyVehicleReliability(target, mission);
                            int mod = effect.GetIntArgument(target.era, 0);

                            if (vehicleReliability + mod > 99)
                            {
                                return false;
                            }

                            // A shuttle vehicle refuses this mutator whatever its reliability.
                            if (mission.vehicle != null && mission.vehicle.isShuttle)
                            {
                                return false;
                            }
                        }
                    }
                    break;
            }

            return true;
        }

        private bool CheckEvent(Data.Event @event, Context context)
        {
            // A missing event never fires.
            if (@event == null)
            {
                return false;
            }

            // Conditions run in data order against the shared context, so filters narrow what
            // later conditions see, and the first false stops evaluation.
            foreach (var condition in @event.conditions)
            {
                try {
                    if (!CheckCondition(condition, context))
                    {
                        return false;
                    }
                } catch (Exception e) {
                    // An exception in a condition is logged with its type and the event id and
                    // counts as a failure, so one bad data entry stops only this event.
                    Debug.LogErrorFormat("Error {0} in {1}", condition.type, @event.id);
                    Debug.LogException(e);
                    return false;
                }
            }            
            
            // Background events vet their backgroundEffects. Otherwise the effects of every option
            // are flattened together, so one option with an effect that cannot apply blocks the
            // whole event.
            var effects = @event.background ? @event.backgroundEffects : @event.options.SelectMany(x => x.effects);

            foreach (var effect in effects)
            {
                try {
                    if (!CheckEffect(effect, context))
                    {
                        return false;
                    }
                } catch (Exception e) {
                    Debug.LogErrorFormat("Error {0} in {1}", effect.type, @event.id);
                    Debug.LogException(e);
                    return false;
                }
            }

            // Reached only when every condition held and every vetted effect could apply.
            return true;
        }
    }
}
