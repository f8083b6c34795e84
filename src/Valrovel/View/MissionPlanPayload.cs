/*
 * Builds the payload stage of the mission plan and handles its buttons. SetMission chooses between
 * a build prompt and an info panel with preview, reliability, construction trait and one of three
 * construction states, using the mission, agency and simulation shared with the base class. OnEdit
 * opens the payload selector, while OnBuild and OnScrap send network messages through the client
 * and then reopen MissionControl on the same planned mission. The reliability modifiers gathered
 * in SetMission are kept in a field and handed to tooltips through the data bindings, together
 * with the agency, payload and mission.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Model;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;

namespace Valrovel.View
{
    public class MissionPlanPayload : MissionPlanConstruction,
        Tutorial.Tooltips.IDataBinding<Agency>,
        Tutorial.Tooltips.IDataBinding<Data.Payload>,
        Tutorial.Tooltips.IDataBinding<Mission>,
        Tutorial.Tooltips.IDataBinding<List<ValueModifier>>
    {
        [SerializeField] private AutoLocalise payloadVariantText = default;
        [SerializeField] private AutoLocalise minCrewText = default;

        [Header("Warning")]
        [SerializeField] private RectTransform astronautWarningObject;
        [SerializeField] private WarningIcon astronautWarningIcon;
        [SerializeField] private AutoLocalise astronautWarningMessage;

        /// <summary>
        /// This list is filled by the reliability query in SetMission and read by the tooltip
        /// binding. It stays null when the mission has no payload.
        /// </summary>
        List<ValueModifier> modifiers;

        public override void SetMission(Mission mission)
        {
            if (mission == null)
            {
                SetActive(false);
                return;
            }

            // general
            this.mission = mission;
            // Cleared first so that a mission without a payload does not keep the previous
            // mission's modifiers, because the early return below skips the reliability query.
            modifiers = null;

            // With no payload only the build prompt is shown. The rest of the method, including
            // the warning, variant text and scrap lock, is skipped.
            if (mission.Payload == null)
            {
                // build no payload
                buildObject.SetActive(true);
                infoObject.SetActive(false);
                return;
            }

            // build/preview payload selected
            buildObject.SetActive(false);
            infoObject.SetActive(true);

            // -- vehicle preview --
            infoPreview.enabled = false;
            // The preview stays disabled here until the blueprint lookup hands a texture to
            // SetPreviewTexture.
            MonoBehaviourSingleton<Bundles>.instance.GetBlueprint(mission.Payload, true, SetPreviewTexture);
            SetPreviewName(ScriptableObjectSingleton<Localisation>.instance.Localise(mission.PayloadLocalisationNameTag(mission.Payload)));

            // -- state --
            SetReliabilityTag(mission.Payload.IsReady ? "MissionControl_ConstructionReport_PayloadReliability_Title" : "MissionControl_ConstructionReport_ExpectedReliability_Title_Payload");
            // The out parameter refills modifiers for the tooltip binding.
            SetReliability(simulation.GetAgencyPayloadReliability(agency, mission, out modifiers));
            SetContructionTrait(
                mission.Payload.ConstructionTrait,
                ScriptableObjectSingleton<Localisation>.instance.Localise("name_" + mission.Payload.id));

            // find payload in agency
            Data.Payload payload = agency.payloads.FirstOrDefault(x => x.guid == mission.Payload.guid);

            // The state is read from the agency's own payload record, matched by guid, not from
            // the mission's copy. An absent or temporary record means the payload is not yet
            // ordered, a record that is not ready means it is being built, and any other record
            // means it is ready.
            if (payload == null || payload.IsTemp)
            {
                // -- confirm construction --
                int cost = simulation.GetMissionPayloadCost(agency, mission.Payload, mission);
                SetConstuctionState(EConstructionState.Confirm);
                // Example: a cost of 120 against 100 funds leaves the confirm button disabled,
                // while funds equal to the cost are enough.
                confirmConstructionButton.interactable = cost <= agency.funds;
                SetCost(cost);
            }
            else if (!payload.IsReady)
            {
                // -- constructing --
                SetConstuctionState(EConstructionState.Constructing);
                confirmConstructionButton.interactable = true;
                SetConstructionTimeRemaining(payload.RemainingConstructionTime);

                // progress amount
                int constructionTimeNeeded = mission.payloadBuildTimeAtConstruction;
                // Both operands are cast to float so the ratio is not cut to zero by integer
                // division. Example: 10 needed with 4 remaining gives (10 - 4) / 10 = 0.6.
                float progress = (float)(constructionTimeNeeded - payload.RemainingConstructionTime) / (float)constructionTimeNeeded;
                SetConstructionProgress(progress);
            }
            else
            {
                // -- ready --
                SetConstuctionState(EConstructionState.Ready);
                SetScrapTag("MissionControl_Payload_Scrap");
                confirmConstructionButton.interactable = true;
            }

            // warning
            SetAstronautWarning(mission);

            // variant
            payloadVariantText.tag = mission.Payload.SelectedVaration.LocalisationTag();
            payloadVariantText.gameObject.SetActive(true);
            // The minimum-crew line is shown only when the template asks for at least one crew
            // member, but its value variable is set either way.
            minCrewText.gameObject.SetActive(mission.template.minCrew > 0);
            minCrewText.variables.Set("value", mission.template.minCrew);

            // lockout scrap if on another mission
            scrapButton.interactable = mission.vehicle == null || (!mission.vehicle.isUnderConstruction && !mission.vehicle.isUnderRefit && !mission.vehicle.isReady);
        }

        /// <summary>
        /// Sounding rocket templates count as complete without a payload. Otherwise the agency must
        /// hold a ready payload whose guid matches the mission's payload.
        /// </summary>
        public override bool IsStageComplete(Mission mission)
        {
            if (mission == null) return false;

            // sounding rockets don't need a payload
            if (mission.template.IsSoundingRocking) return true;

            return mission.Payload != null && agency.payloads.Any(x => x.guid == mission.Payload.guid && x.IsReady);
        }

        public override void OnEdit()
        {
            PayloadSelectScreen payloadSelectScreen = ClientViewer.GetViewElement<PayloadSelectScreen>();
            if (payloadSelectScreen == null)
            {
                Debug.LogError("[Mission Setup] Payload Select Screen not found!");
                return;
            }

            // retrieve current payload as default
            PayloadSelectScreen.Mode mode = mission.Payload != null && (mission.Payload.IsUnderConstruction || mission.Payload.IsReady)
                ? PayloadSelectScreen.Mode.Preview
                : PayloadSelectScreen.Mode.MissionFlow;
            // Preview mode is used once the payload is under construction or ready, so it is
            // viewed rather than chosen again; otherwise the selector runs in MissionFlow mode.
            // The view state is switched before the selector is set up.
            astroController.gameUI.SetViewState(viewState);
            // On continue, the selection is confirmed through OnPayloadSelected with the mission
            // captured here.
            payloadSelectScreen.Setup(mode, mission, onContinue: () => OnPayloadSelected(mission));
        }

        /// <summary>
        /// Confirms the chosen payload with the plan state set to Editing, then reopens planned
        /// missions on the payload tab. The mission is looked up again by guid in agency.missions,
        /// so the reopened screen gets the entry that list now holds.
        /// </summary>
        private void OnPayloadSelected(Mission mission)
        {
            // set mission plan editing state and confirm payload selection
            client.Send(new NetMessages.MissionPayloadBuildOrModify {agency = agency, missionGuid = mission.guid, payload = mission.Payload, planState = Mission.EPlanState.Editing});

            // return to plan screen
            Mission newMission = agency.missions.Find(x => x.guid == mission.guid);
            MissionControl.Open(MissionControl.EState.PlannedMissions, newMission, MissionPlanScreen.EState.Payload);
        }

        /// <summary>
        /// The approval popup appears only when client.Send returns true. Name, current turn and
        /// build time are read at once, before the blueprint texture arrives. Of the popup's two
        /// callbacks, the first reopens planned missions on this mission and the second enters the
        /// default context.
        /// </summary>
        public override void OnBuild()
        {
            // return to mission planning screen
            if (client.Send(new NetMessages.MissionPayloadBuildOrModify {agency = agency, missionGuid = mission.guid, payload = mission.Payload}))
            {
                string name = ScriptableObjectSingleton<Localisation>.instance.Localise(mission.PayloadLocalisationNameTag());
                int currentTurn = simulation.universe.turn;
                int turnsToComplete = simulation.GetAgencyPayloadBuildTime(mission.agency, mission.payload);

                MonoBehaviourSingleton<Bundles>.instance.GetBlueprint(mission.Payload, true, tex =>
                {
                    astroController.clientViewer.ShowApprovalPopupPayload(name, tex, currentTurn, turnsToComplete,
                    () =>
                    {
                        // return to mission planning screen
                        Mission newMission = agency.missions.Find(x => x.guid == mission.guid);
                        MissionControl.Open(MissionControl.EState.PlannedMissions, newMission);
                    },
                    astroController.clientViewer.EnterDefaultContext);
                });
            }
        }

        public override void OnScrap()
        {
            // Runs only when the confirm option is picked. It scraps the payload and the vehicle,
            // then resets the schedule with no astronauts, empty training, launch turn -1, no
            // recommendation and the Editing plan state, before reopening the mission.
            System.Action onAlertConfirm = () =>
            {
                // clean up payload/mission
                client.Send(new NetMessages.MissionPayloadScrap { agency = agency, missionGuid = mission.guid });
                client.Send(new NetMessages.MissionVehicleScrap { agency = agency, missionGuid = mission.guid }, false);

                client.Send(new NetMessages.MissionScheduleOrReschedule
                {
                    agency = agency,
                    missionGuid = mission.guid,
                    astronauts = new string[] { },
                    missionTraining = new Data.MissionTraining() { },
                    launchTurn = -1,
                    launchRecommendation = Data.LaunchRecommendation.None,
                    planState = Mission.EPlanState.Editing,
                }, false);

                // return to select mission
                Mission newMission = agency.missions.Find(x => x.guid == mission.guid);
                MissionControl.Open(MissionControl.EState.PlannedMissions, newMission);
            };

            // get refund
            GenericPopupElement popup = astroController.clientViewer.GetPopup<GenericPopupElement>(
                astroController.clientViewer.genericPopupPrefab, true, true);
            // The cancel option carries no action, so only the confirm option runs onAlertConfirm.
            popup.Setup(
                "MissionControl_Payload_Scrap_Message_Title",
                "MissionControl_Payload_Scrap_Message_Description",
                false,
                new GenericPopupElement.Option("MissionControl_Payload_Scrap_Message_Cancel", UIAction.Navigate_Cancel),
                new GenericPopupElement.Option("MissionControl_Payload_Scrap_Message_Confirm", UIAction.Navigate_Additional_Action_1, onAlertConfirm));

            int scrapPercent;
            // The refund and its percentage are computed when the popup opens and are filled in as
            // popup variables after Setup.
            int refund = simulation.GetAgencyPayloadRefund(agency, mission, out scrapPercent);
            popup.variables.Set(
                "name", ScriptableObjectSingleton<Localisation>.instance.Localise(mission.PayloadLocalisationNameTag()),
                "refund", Data.instance.FormatCost(refund, false, false),
                "percentage", scrapPercent
            );
        }

        /// <summary>
        /// Any agency building with that blueprint id hides the warning whatever the crew size.
        /// Without one, the warning shows only when the template needs crew. Example: minCrew 2
        /// with no such building shows it, and minCrew 0 hides it.
        /// </summary>
        public void SetAstronautWarning(Mission mission)
        {
            foreach (Data.Building building in agency.buildings)
            {
                if (building.blueprintId == "Building_AstronautTraining")
                {
                    astronautWarningObject.gameObject.SetActive(false);
                    return;
                }
            }
            if (mission.template.minCrew > 0)
            {
                astronautWarningObject.gameObject.SetActive(true);
                return;
            }
            astronautWarningObject.gameObject.SetActive(false);
        }

        #region IDataBinding
        /// <summary>
        /// Tooltips read these values. The modifier list is null until a payload's reliability has
        /// been queried.
        /// </summary>
        Agency Tutorial.Tooltips.IDataBinding<Agency>.GetBinding() { return agency; }
        Data.Payload Tutorial.Tooltips.IDataBinding<Data.Payload>.GetBinding() { return mission.payload; }
        Mission Tutorial.Tooltips.IDataBinding<Mission>.GetBinding() { return mission; }
        List<ValueModifier> Tutorial.Tooltips.IDataBinding<List<ValueModifier>>.GetBinding() { return modifiers; }
        #endregion //IDataBinding
    }
}
