/*
 * Routes the interface into the mission control screens through one lazily created instance that
 * keeps the current mission, screen state, mission plan step and back action. Most Open overloads
 * pick, build or request a Mission and then pass it to the overload taking a state, mission and
 * plan step. That overload rebuilds the mission from the agency's entry, pushes it into the
 * matching screen through SetMission, and switches the scene and view state. Screen components are
 * fetched from the ClientViewer on first use and cached in static fields. Further static helpers
 * check for a matching incomplete mission, derive a plan step from a mission's progress, and warn
 * about unfinished missions before a turn advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionControl
    {
        public enum EState
        {
            MissionSelect,
            PlannedMissions
        }

        private static MissionControl m_instance;
        /// <summary>
        /// Created on first access and never replaced afterwards, so every static member reads and
        /// writes state on this single object.
        /// </summary>
        private static MissionControl Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new MissionControl();

                return m_instance;
            }
        }

        /// <summary>
        /// Each of these reads through Controller.Instance on every access. They therefore follow
        /// whichever client is active when they are called, not the one active when this object was
        /// created.
        /// </summary>
        private Controller controller { get { return Controller.Instance; } }
        private Agency agency { get { return this.controller.activeClient.agency; } }
        private Client client { get { return this.controller.activeClient; } }
        private ClientViewer clientViewer { get { return this.controller.clientViewer; } }

        /// <summary>
        /// Set only by SetMission. It is built with new Mission(...) from the agency's entry with
        /// the same guid, or from the mission passed in when the list has no such entry.
        /// </summary>
        private Mission mission;
        private EState state;
        private MissionPlanScreen.EState missionPlanState;
        /// <summary>
        /// Overwritten only when an Open call passes a non-null callback, so opening again without
        /// one keeps the previous back action.
        /// </summary>
        private System.Action onBack;
        /// <summary>
        /// Screen caches filled by the matching static properties below. Because they are static,
        /// one lookup serves every call for as long as the field does not compare equal to null.
        /// </summary>
        private static MissionPlanScreen missionPlan;
        private static MissionSidebarScreen missionSidebar;
        private static MissionSelectSidebarScreen missionSelect;
        private static PlannedMissionsScreen plannedMissions;
        private static MilestoneChallengeScreen milestoneChallenge;

        public static EState State { get { return Instance.state; } }
        public static System.Action BackAction { get { return Instance.onBack; } }
        /// <summary>
        /// Body filter used when picking or creating a mission; None matches any body. The Open
        /// overloads set it, and SetMission overwrites it with the chosen mission's body, so later
        /// calls made without a body keep that filter.
        /// </summary>
        public static Data.PlanetaryBody PlanetaryBody { get; private set; }

        public static MissionPlanScreen MissionPlan
        {
            get
            {
                // The lookup through ClientViewer.GetViewElement runs only while the cached field
                // is null. The four properties below follow the same pattern.
                if (MissionControl.missionPlan == null)
                    MissionControl.missionPlan = ClientViewer.GetViewElement<MissionPlanScreen>();
                return MissionControl.missionPlan;
            }
        }
        public static MissionSidebarScreen MissionSidebar
        {
            get
            {
                if (MissionControl.missionSidebar == null)
                    MissionControl.missionSidebar = ClientViewer.GetViewElement<MissionSidebarScreen>();
                return MissionControl.missionSidebar;
            }
        }
        public static MissionSelectSidebarScreen MissionSelect
        {
            get
            {
                if (MissionControl.missionSelect == null)
                    MissionControl.missionSelect = ClientViewer.GetViewElement<MissionSelectSidebarScreen>();
                return MissionControl.missionSelect;
            }
        }
        public static PlannedMissionsScreen PlannedMissions
        {
            get
            {
                if (MissionControl.plannedMissions == null)
                    MissionControl.plannedMissions = ClientViewer.GetViewElement<PlannedMissionsScreen>();
                return MissionControl.plannedMissions;
            }
        }
        public static MilestoneChallengeScreen MilestoneChallenge
        {
            get
            {
                if (MissionControl.milestoneChallenge == null)
                    MissionControl.milestoneChallenge = ClientViewer.GetViewElement<MilestoneChallengeScreen>();
                return MissionControl.milestoneChallenge;
            }
        }

        public static void Open(Data.PlanetaryBody planetaryBody, System.Action onBack = null)
        {
            // The filter is stored first so the state-based overload limits both its search and
            // its fallback template to this body.
            PlanetaryBody = planetaryBody;
            Open(EState.MissionSelect, onBack);
        }

        public static void Open(MissionControl.EState state, System.Action onBack = null)
        {
            // Planned missions ignore the body filter, so it is cleared here and the search below
            // covers every body.
            if (state == EState.PlannedMissions)
                PlanetaryBody = Data.PlanetaryBody.None;

            // OrderBy on a bool puts false before true and keeps list order within each group.
            // LastOrDefault then takes the last incomplete match, which prefers missions that
            // require action. Example: with the list [A needs action on Moon, B no action on Moon,
            // C needs action on Mars] and filter Moon, the order is B, A, C; C fails the filter,
            // so A is chosen.
            Mission mission = (Instance.agency.missions).OrderBy(x => x.RequiresAction()).LastOrDefault(x => (PlanetaryBody == Data.PlanetaryBody.None || x.template.planetaryBody == PlanetaryBody) && !x.IsComplete);
            // Only mission select gets a placeholder when nothing matches. It has a fresh guid and
            // the first template for the body filter, and it is not sent or added to the agency's
            // list. For planned missions a null mission is passed on, which yields the Hidden plan
            // step.
            if (state == EState.MissionSelect && mission == null)
            {
                mission = new Mission()
                {
                    agency = Instance.agency,
                    guid = Guid.NewGuid().ToString(),
                    templateInstance = new Data.MissionTemplateInstance(Instance.client.simulation.gamedata.missionTemplates.FirstOrDefault(x => PlanetaryBody == Data.PlanetaryBody.None || x.planetaryBody == PlanetaryBody))
                };
            }

            Open(state, mission, onBack);
        }

        public static void Open(EState state, Data.PlanetaryBody planetaryBody, string id = null, System.Action onBack = null)
        {
            // Planned missions always clear the body filter. Mission select takes the given body,
            // which may itself be None.
            PlanetaryBody = state == EState.PlannedMissions ? Data.PlanetaryBody.None : planetaryBody;
            Mission mission = null;

            switch (state)
            {
                case EState.PlannedMissions:
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        mission = (Instance.agency.missions).OrderBy(x => x.RequiresAction()).LastOrDefault(x => (PlanetaryBody == Data.PlanetaryBody.None || x.template.planetaryBody == PlanetaryBody) && !x.IsComplete);
                    }
                    else
                    {
                        // With an id, the last incomplete mission whose template id matches is
                        // taken, without the action ordering. The body filter is already None in
                        // this branch.
                        mission = (Instance.agency.missions).LastOrDefault(x => x.template.id == id && !x.IsComplete);
                    }
                    break;
                case EState.MissionSelect:
                    // Mission select always builds a new unsent placeholder here and never reuses
                    // an agency mission. The id, when given, narrows the template search together
                    // with the body filter.
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        mission = new Mission()
                        {
                            agency = Instance.agency,
                            guid = Guid.NewGuid().ToString(),
                            templateInstance = new Data.MissionTemplateInstance(Instance.client.simulation.gamedata.missionTemplates.FirstOrDefault(x => PlanetaryBody == Data.PlanetaryBody.None || x.planetaryBody == PlanetaryBody))
                        };
                    }
                    else
                    {
                        mission = new Mission()
                        {
                            agency = Instance.agency,
                            guid = Guid.NewGuid().ToString(),
                            templateInstance = new Data.MissionTemplateInstance(Instance.client.simulation.gamedata.missionTemplates.FirstOrDefault(x => (PlanetaryBody == Data.PlanetaryBody.None || x.planetaryBody == PlanetaryBody) && x.id == id))
                        };
                    }
                    break;
            }

            Open(state, mission, onBack);
        }

        /// <summary>
        /// Same selection as the two-argument state overload, but the caller fixes the plan step
        /// instead of having it derived from the mission.
        /// </summary>
        public static void Open(MissionControl.EState state, MissionPlanScreen.EState missionPlanState, System.Action onBack = null)
        {
            if (state == EState.PlannedMissions)
                PlanetaryBody = Data.PlanetaryBody.None;

            Mission mission = (Instance.agency.missions).OrderBy(x => x.RequiresAction()).LastOrDefault(x => (PlanetaryBody == Data.PlanetaryBody.None || x.template.planetaryBody == PlanetaryBody) && !x.IsComplete);
            if (state == EState.MissionSelect && mission == null)
            {
                mission = new Mission()
                {
                    agency = Instance.agency,
                    guid = Guid.NewGuid().ToString(),
                    templateInstance = new Data.MissionTemplateInstance(Instance.client.simulation.gamedata.missionTemplates.FirstOrDefault(x => PlanetaryBody == Data.PlanetaryBody.None || x.planetaryBody == PlanetaryBody))
                };
            }

            Open(state, mission, missionPlanState, onBack);
        }

        public static void Open(EState state, Data.MissionTemplateInstance missionTemplate, Data.MissionTemplate.RequestMissionContext requestMissionContext = null, Data.MissionTemplate.RequestMissionType requestMissionType = null, System.Action onBack = null)
        {
            // FindOrCreateMission may send a create message. If creation fails it returns null,
            // and the screen opens with no mission and the Hidden plan step.
            Mission mission = Instance.FindOrCreateMission(missionTemplate, requestMissionContext, requestMissionType);
            Open(state, mission, onBack);
        }

        public static void Open(EState state, Data.MissionTemplateInstance missionTemplate, Data.MissionTemplate.RequestMissionContext requestMissionContext, Data.MissionTemplate.RequestMissionType requestMissionType, MissionPlanScreen.EState missionPlanState, System.Action onBack = null)
        {
            Mission mission = Instance.FindOrCreateMission(missionTemplate, requestMissionContext, requestMissionType);
            Open(state, mission, missionPlanState, onBack);
        }

        public static void Open(EState state, Mission mission, System.Action onBack = null)
        {
            // The plan step is derived from the mission's progress by GetMissionPlanState, so a
            // null mission gives Hidden.
            Open(state, mission, Instance.GetMissionPlanState(mission), onBack);
        }

        public static void Open(EState state, Mission mission, MissionPlanScreen.EState missionPlanState, System.Action onBack = null)
        {
            if (onBack != null)
                Instance.onBack = onBack;

            // When the agency's list holds an entry with the same guid, that entry is the source
            // of the new Mission instead of the caller's object. A placeholder that is absent from
            // the list is used as passed.
            if (mission != null)
            {
                Mission agencyMission = Instance.agency.missions.Find(match: x => x.guid == mission.guid);
                mission = new Mission(agencyMission ?? mission);
            }

            // Tutorial popup refreshes are blocked while SetMission sets up the screens.
            // OpenInternal lifts the block before switching the view state and then refreshes each
            // element's popups itself, so this order must be kept.
            AstroViewElement.BlockTutorialPopupRefreshes = true;
            Instance.SetMission(state, mission, missionPlanState);
            Instance.OpenInternal(state);
        }

        private void OpenInternal(EState state)
        {
            AstroViewElement.BlockTutorialPopupRefreshes = false;
            // The scene switches before the view state for the chosen screen is applied.
            this.controller.scenes.Switch<SolarSystemScene>();

            switch (state)
            {
                case EState.MissionSelect:
                    this.controller.gameUI.SetViewState(Instance.clientViewer.stateMissionControlMissionSelect);
                    this.RefreshTutorialPopups(Instance.clientViewer.stateMissionControlMissionSelect);
                    break;
                case EState.PlannedMissions:
                    this.controller.gameUI.SetViewState(Instance.clientViewer.stateMissionControlPlannedMissions);
                    this.RefreshTutorialPopups(Instance.clientViewer.stateMissionControlPlannedMissions);
                    break;
            }
        }

        /// <summary>
        /// Looks up the instantiated prefab for each entry in the game UI and refreshes its
        /// tutorial popups. Null entries and instances that are not AstroViewElement are skipped.
        /// </summary>
        private void RefreshTutorialPopups(UIViewState viewState)
        {
            if (viewState == null)
                return;

            foreach (var viewElementEntry in viewState.entries)
            {
                if (viewElementEntry == null)
                    continue;
                AstroViewElement newViewElement = controller.gameUI.ElementPrefabInstances[viewElementEntry.element] as AstroViewElement;
                if (newViewElement == null)
                    continue;
                newViewElement.RefreshTutorialPopups();
            }
        }

        private void SetMission(EState state, Mission mission, MissionPlanScreen.EState missionPlanState)
        {
            this.mission = mission;
            if (mission != null)
            {
                // A null mission leaves the previous body filter in place.
                PlanetaryBody = mission.template.planetaryBody;
            }
            this.state = state;
            this.missionPlanState = missionPlanState;

            // Only the screen for the new state is set up. Mission select receives the template
            // and request data, which may all be null, and planned missions receive the mission
            // and plan step.
            switch (state)
            {
                case EState.MissionSelect:
                    MissionControl.MissionSelect.Setup(mission?.template, mission?.requestMissionContext, mission?.requestMissionType);
                    break;
                case EState.PlannedMissions:
                    MissionControl.PlannedMissions.Setup(mission, missionPlanState);
                    break;
            }
        }

        private Mission FindOrCreateMission(Data.MissionTemplateInstance missionTemplateInstance, Data.MissionTemplate.RequestMissionContext requestMissionContext = null, Data.MissionTemplate.RequestMissionType requestMissionType = null)
        {
            // A match needs the same agency, the same template id, matching request type and
            // context, and the same joint flag. For joint missions the friendly agency must also
            // match, and the mission must be incomplete. Example: a joint mission with another
            // friendly agency does not match, so a new one is requested.
            Mission mission = agency.missions.Find(x => x.agency == this.agency && 
                x.template.id == missionTemplateInstance.template.id && 
                Data.MissionTemplate.RequestMissionType.Match(x.requestMissionType, requestMissionType) && 
                Data.MissionTemplate.RequestMissionContext.Match(x.requestMissionContext, requestMissionContext) && 
                x.templateInstance.isJointMission == missionTemplateInstance.isJointMission &&
                (!x.templateInstance.isJointMission || x.templateInstance.jointMission.friendlyAgency == missionTemplateInstance.jointMission.friendlyAgency) &&
                !x.IsComplete);

            if (mission == null)
            {
                // The create message gets a fresh guid. When the send returns true, the last entry
                // in the agency's list is taken as the new mission.
                if (Instance.client.Send(new NetMessages.MissionCreate()
                {
                    agency = agency,
                    missionGuid = Guid.NewGuid().ToString(),
                    templateInstance = missionTemplateInstance,
                    requestMissionContext = requestMissionContext,
                    requestMissionType = requestMissionType
                }, true))
                {
                    mission = agency.missions.Last();
                }
            }

            // Returns a copy; if creation failed, returns null.
            return mission == null ? null : new Mission(mission);
        }

        /// <summary>
        /// True when the agency has an incomplete mission matching the template id and request
        /// data. With ignoreJointMissionMatch set, the joint flag and friendly agency are not
        /// compared.
        /// </summary>
        public static bool IsMissionScheduled(Data.MissionTemplateInstance missionTemplateInstance, Data.MissionTemplate.RequestMissionContext requestMissionContext = null, Data.MissionTemplate.RequestMissionType requestMissionType = null, bool ignoreJointMissionMatch = false)
        {
            return Instance.GetIsMissionScheduled(missionTemplateInstance, requestMissionContext, requestMissionType, out Mission _, ignoreJointMissionMatch);
        }

        public static bool IsMissionScheduled(Data.MissionTemplateInstance missionTemplateInstance, Data.MissionTemplate.RequestMissionContext requestMissionContext, Data.MissionTemplate.RequestMissionType requestMissionType, out Mission mission, bool ignoreJointMissionMatch = false)
        {
            return Instance.GetIsMissionScheduled(missionTemplateInstance, requestMissionContext, requestMissionType, out mission, ignoreJointMissionMatch);
        }

        private bool GetIsMissionScheduled(Data.MissionTemplateInstance missionTemplateInstance, Data.MissionTemplate.RequestMissionContext requestMissionContext, Data.MissionTemplate.RequestMissionType requestMissionType, out Mission mission, bool ignoreJointMissionMatch = false)
        {
            mission = agency.missions.Find(x => x.agency == this.agency && 
                x.template.id == missionTemplateInstance.template.id && 
                Data.MissionTemplate.RequestMissionType.Match(x.requestMissionType, requestMissionType) && 
                Data.MissionTemplate.RequestMissionContext.Match(x.requestMissionContext, requestMissionContext) && 
                (ignoreJointMissionMatch || x.templateInstance.isJointMission == missionTemplateInstance.isJointMission &&
                    (!x.templateInstance.isJointMission || x.templateInstance.jointMission.friendlyAgency == missionTemplateInstance.jointMission.friendlyAgency)) &&
                !x.IsComplete);
            return mission != null;
        }

        public static MissionPlanScreen.EState S_GetMissionPlanState(Mission mission)
        {
            return Instance.GetMissionPlanState(mission);
        }

        private MissionPlanScreen.EState GetMissionPlanState(Mission mission)
        {
            // Checks run from the furthest step back to the earliest. A scheduled mission gives
            // Overview, and a ready vehicle gives Training. Any vehicle, a sounding rocket
            // template, or a payload whose guid the agency lists as ready gives Vehicle; anything
            // else gives Payload. Example: an unscheduled mission with an unready vehicle gives
            // Vehicle.
            if (mission != null)
            {
                if (mission.isScheduled)
                {
                    return MissionPlanScreen.EState.Overview;
                }
                else if (mission.vehicle != null && mission.vehicle.isReady)
                {
                    return MissionPlanScreen.EState.Training;
                }
                else if (mission.vehicle != null
                    || mission.template.IsSoundingRocking
                    || (mission.Payload != null && agency.payloads.Any(x => x.guid == mission.Payload.guid && x.IsReady)))
                {
                    return MissionPlanScreen.EState.Vehicle;
                }
                else
                {
                    return MissionPlanScreen.EState.Payload;
                }
            }

            return MissionPlanScreen.EState.Hidden;
        }

        /// <summary>
        /// Per-mission warning data: the plan step to reopen and the localisation tags for the
        /// popup title and description.
        /// </summary>
        private struct MissionTurnInfo
        {
            public MissionPlanScreen.EState missionPlanState;
            public string titleTag;
            public string descriptionTag;
        }

        public static void EvaluateTurn(Action onContinue)
        {
            Dictionary<Mission, MissionTurnInfo> missionLookup = new Dictionary<Mission, MissionTurnInfo>();

            // Confirmed missions are skipped. Of the rest, those with a set launch turn, a
            // temporary vehicle ready to build, or a temporary payload ready to build with no
            // vehicle are collected. The branches are exclusive, so each mission is added at most
            // once, under the first case it meets.
            foreach (Mission mission in Instance.agency.missions)
            {
                if (mission.planState == Mission.EPlanState.Confirmed)
                    continue;
                else if (mission.launchTurn > -1)
                {
                    missionLookup.Add(mission, new MissionTurnInfo()
                    {
                        missionPlanState = MissionPlanScreen.EState.Training,
                        titleTag = "MissionControl_AdvanceTurn_LaunchDate_Warning_Title",
                        descriptionTag = "MissionControl_AdvanceTurn_Warning_LaunchDate_Description"
                    });
                }
                else if (mission.vehicle != null && mission.vehicle.isTemp && mission.vehicle.IsReadyToBuild(Instance.controller.simulation, mission))
                {
                    missionLookup.Add(mission, new MissionTurnInfo()
                    {
                        missionPlanState = MissionPlanScreen.EState.Vehicle,
                        titleTag = "MissionControl_AdvanceTurn_Vehicle_Warning_Title",
                        descriptionTag = "MissionControl_AdvanceTurn_Warning_Vehicle_Description"
                    });
                }
                else if (mission.Payload != null && mission.Payload.IsTemp && mission.Payload.IsReadyToBuild(Instance.controller.simulation, mission) && mission.vehicle == null)
                {
                    missionLookup.Add(mission, new MissionTurnInfo()
                    {
                        missionPlanState = MissionPlanScreen.EState.Payload,
                        titleTag = "MissionControl_AdvanceTurn_Payload_Warning_Title",
                        descriptionTag = "MissionControl_AdvanceTurn_Warning_Payload_Description"
                    });
                }
            }

            if (missionLookup.Count > 0)
            {
                // Sorting descending on a bool puts Training entries first, and Last then takes
                // the final entry in dictionary enumeration order. A Training entry is therefore
                // selected only when every entry is Training. Example: with X Training and Y
                // Vehicle, the order is X, Y and Y is selected.
                var missionEntry = missionLookup.OrderByDescending(x => x.Value.missionPlanState == MissionPlanScreen.EState.Training).Last();
                Mission selectedMission = missionEntry.Key;
                MissionTurnInfo selectedInfo = missionEntry.Value;

                // Cancelling opens planned missions on the selected mission at the step that needs
                // attention, and onContinue is not called.
                Action onCancel = () =>
                {
                    Open(EState.PlannedMissions, selectedMission, selectedInfo.missionPlanState);
                };

                // Each Training entry gets a reschedule message that resets the launch turn to -1
                // and returns the plan to Editing while keeping its astronauts, training and
                // recommendation. Vehicle and Payload entries are left unchanged. onContinue runs
                // after the loop.
                Action onConfirm = () =>
                {
                    foreach (var missionEntryInternal in missionLookup)
                    {
                        var missionInternal = missionEntryInternal.Key;
                        var missionPlanState = missionEntryInternal.Value.missionPlanState;
                        switch (missionPlanState)
                        {
                            case MissionPlanScreen.EState.Training:
                                Instance.client.Send(new NetMessages.MissionScheduleOrReschedule()
                                {
                                    agency = Instance.agency,
                                    missionGuid = missionInternal.guid,
                                    astronauts = missionInternal.astronauts.Select(a => a.guid).ToArray(),
                                    missionTraining = missionInternal.missionTraining,
                                    launchTurn = -1,
                                    launchRecommendation = missionInternal.launchRecommendation,
                                    planState = Mission.EPlanState.Editing
                                }, false);
                                break;
                        }
                    }

                    onContinue();
                };

                // && binds tighter than ||. The popup shows when the selected entry is Payload or
                // Vehicle and construction warnings are enabled, or when it is Training and launch
                // date warnings are enabled. Otherwise onConfirm runs at once without asking.
                if ((selectedInfo.missionPlanState == MissionPlanScreen.EState.Payload || selectedInfo.missionPlanState == MissionPlanScreen.EState.Vehicle) && Controller.Instance.settings.general.advanceTurnConstructionWarning
                    || selectedInfo.missionPlanState == MissionPlanScreen.EState.Training && Controller.Instance.settings.general.advanceTurnLaunchDateWarning)
                {
                    var localisationTitle = selectedInfo.titleTag;
                    var localisationDescription = selectedInfo.descriptionTag;

                    var popup = Instance.clientViewer.GetPopup<GenericPopupElement>(Instance.clientViewer.genericPopupPrefab);
                    // The toggle passes !isOn, so switching it on disables the warning category of
                    // the selected entry for later turns.
                    popup.Setup(
                    localisationTitle, localisationDescription, false,
                    new GenericPopupElement.PopupToggleField("MissionControl_AdvanceTurn_Warning_Toggle", UIAction.Navigate_Additional_Action_2, isOn => SetAdvanceTurnActiveWarning(selectedInfo.missionPlanState, !isOn)),
                    new GenericPopupElement.Option("MissionControl_AdvanceTurn_Warning_Cancel", UIAction.Navigate_Cancel, onCancel),
                    new GenericPopupElement.Option("MissionControl_AdvanceTurn_Warning_Confirm", UIAction.Navigate_Additional_Action_1, onConfirm)
                    );
                    popup.variables.Set("mission", ScriptableObjectSingleton<Localisation>.instance.Localise(selectedMission.LocalisationTag()));
                }
                else
                {
                    onConfirm();
                }
            }
            else
            {
                // With no mission to warn about, the turn continues immediately.
                onContinue();
            }
        }

        private static void SetAdvanceTurnActiveWarning(MissionPlanScreen.EState missionPlanState, bool isEnabled)
        {
            // Payload and Vehicle share one construction warning setting, Training has its own,
            // and any other state changes nothing.
            switch (missionPlanState)
            {
                case MissionPlanScreen.EState.Payload:
                case MissionPlanScreen.EState.Vehicle:
                    Instance.controller.settings.SetAdvanceTurnConstructionActiveWarning(isEnabled);
                    break;
                case MissionPlanScreen.EState.Training:
                    Instance.controller.settings.SetAdvanceTurnLaunchDateActiveWarning(isEnabled);
                    break;
            }
        }
    }
}
