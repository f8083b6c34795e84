/*
 * Fills a confirmation popup for abandoning a mission or decommissioning a running installation,
 * and passes the player's answer back through callbacks from the caller. AstroInitialise wires the
 * two buttons and their input shortcuts once. Setup stores the callbacks, sorts the mission into a
 * state with GetState, and picks the title and body localisation tags from that state. It then
 * fills the text variables with the refund figures from the simulation and refreshes the input
 * glyphs. Setup can be called again for another mission, because the button handlers read the
 * callback fields only when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class AbortPopupElement : AstroPopupElement
    {
        /// <summary>
        /// Coarse abort situation that GetState derives from the mission; GetMissionAbortPromptTag
        /// maps it to a prompt tag. None yields an empty prompt tag.
        /// </summary>
        private enum EState
        {
            None,
            NotLaunched,
            NotLaunchedPayload,
            NotLaunchedVehicle,
            NotLaunchedShuttle,
            LaunchedUncrewed,
            LaunchedCrewed,
            LaunchedCrewedShuttle,
            Installation,
        }

        [Header("Title")]
        [SerializeField]
        private Image flag;
        [SerializeField]
        private AutoLocalise popupTitle;

        [Header("Body")]
        [SerializeField]
        private AutoLocalise popupDesc;

        [Header("Details")]
        [SerializeField]
        private GameObject refundObject;
        [SerializeField]
        private TextSetter refundText;
        [SerializeField]
        private GameObject penaltiesObject;
        [SerializeField]
        private Image smallFlag;
        [SerializeField]
        private TextSetter diplomacyPenalty;

        [Header("Buttons")]
        [SerializeField]
        private Button dismissButton;
        [SerializeField]
        private Button continueButton;
        [SerializeField]
        private AstroActionGlyph[] glyphs;

        /// <summary>
        /// Set by each Setup call, possibly to null; the button lambdas read these fields when
        /// clicked, so the most recent Setup decides what runs after the popup closes.
        /// </summary>
        private Action onCancel;
        private Action onConfirm;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            // Both buttons close the popup through the same call and differ only in which stored
            // callback is passed to Close.
            dismissButton.onClick.AddListener(() => Close(false, onCancel));
            continueButton.onClick.AddListener(() => Close(false, onConfirm));

            // The cancel and additional-action inputs are routed through the buttons themselves,
            // so keyboard or controller input shares the click handlers above.
            SetAction(UIAction.Navigate_Cancel, () =>
            {
                InvokeIfEnabled(dismissButton);
            });

            SetAction(UIAction.Navigate_Additional_Action_1, () =>
            {
                InvokeIfEnabled(continueButton);
            });
        }

        public void Setup(Mission mission, Action onCancel = null, Action onConfirm = null)
        {
            Simulation simulation = astroController.simulation;

            this.onCancel = onCancel;
            this.onConfirm = onConfirm;

            // The state decides the title: only a running installation gets the decommission
            // title, and every other state uses the abort header.
            EState state = GetState(mission);
            popupTitle.tag = state == EState.Installation ? "title_installation_decommission" : "mission_abort_header";
            popupDesc.tag = GetMissionAbortPromptTag(mission, state);
            // The refund and the two percentages come from the simulation for this agency and
            // mission; a payloadPercentage of 50 is shown as "50%".
            int refund = simulation.GetAgencyMissionAbortRefund(agency, mission, out int payloadPercentage, out int vehiclePercentage);
            // For a joint mission the agency variable names the friendly partner agency's type
            // instead of this popup's own agency.
            variables.Set("missionName", mission.LocalisationTag(),
                          "refund", Data.instance.FormatCost(refund),
                          "agency", mission.IsJointMission ? mission.templateInstance.jointMission.friendlyAgency.type : agency.type,
                          "payloadPercentage", string.Format("{0}%", payloadPercentage),
                          "vehiclePercentage", string.Format("{0}%", vehiclePercentage));
            // Each glyph is bound to the popup's UI state controller and redrawn, so the button
            // prompts match the current input set-up.
            int gCount = glyphs.Length;
            for (int i = 0; i < gCount; ++i)
            {
                AstroActionGlyph glyph = glyphs[i];
                glyph.SetUIStateController(controller);
                glyph.Refresh();
            }
        }

        /// <summary>
        /// A running installation is checked first; the other checks go from least to most
        /// progressed, and the order matters because later checks assume earlier ones failed.
        /// </summary>
        private EState GetState(Mission mission)
        {
            if (mission == null)
            {
                return EState.None;
            }

            // Read once so the installation check does not depend on the payload and vehicle
            // checks that follow.
            Mission.EState missionState = mission.missionState;

            // Is this a running installation to decommission?
            if (missionState == Mission.EState.InstallationActive)
            {
                return EState.Installation;
            }

            // Is there no payload yet?
            if (mission.Payload == null)
            {
                return EState.NotLaunched;
            }

            // Is this a Payload ONLY abort?
            if (mission.Payload != null && mission.vehicle == null)
            {
                return EState.NotLaunchedPayload;
            }

            // Is this a Vehicle ONLY abort
            if (!mission.hasBegun && mission.Payload != null && mission.vehicle != null)
            {
                // Before launch, a shuttle vehicle gets its own state so the prompt can mention
                // shuttle recovery.
                if (!mission.vehicle.isShuttle)
                {
                    return EState.NotLaunchedVehicle;
                }

                return EState.NotLaunchedShuttle;
            }

            // Launch and Vehicle Recovery aborts
            if (mission.hasBegun && mission.Payload != null && mission.vehicle != null)
            {
                // After launch, crewed missions split on shuttle use; an uncrewed mission lands in
                // LaunchedUncrewed whatever its vehicle.
                if (mission.AstronautCount > 0)
                {
                    if (!mission.vehicle.isShuttle)
                    {
                        return EState.LaunchedCrewed;
                    }

                    return EState.LaunchedCrewedShuttle;
                }
                else
                {
                    return EState.LaunchedUncrewed;
                }
            }

            // Installations were caught before the payload checks, so they never reach here.
            return EState.None;
        }

        private string GetMissionAbortPromptTag(Mission mission, EState state)
        {
            // Stays empty for EState.None, since no case below handles it.
            string promptTag = string.Empty;
            switch (state)
            {
                case EState.NotLaunched:
                    if (mission.IsRequestMission)
                    {
                        // Request missions pick their prompt by whether the request has lapsed:
                        // with turnAdded 10 and lifespan 5, turns up to 15 count as time remaining
                        // and turn 16 counts as expired.
                        bool isTimeRemaining = mission.templateInstance.turnAdded + mission.templateInstance.lifespan >= Controller.Instance.simulation.universe.turn;
                        promptTag = isTimeRemaining ?
                            "Prompt_Mission_Abort_NoRefund_Request_TimeRemaining" :
                            "Prompt_Mission_Abort_NoRefund_Request_Expired";
                    }
                    else
                    {
                        promptTag = "Prompt_Mission_Abort_NoRefund_Milestone";
                    }
                    break;
                case EState.NotLaunchedPayload:
                case EState.NotLaunchedVehicle:
                case EState.NotLaunchedShuttle:
                    if (mission.IsRequestMission)
                    {
                        bool isTimeRemaining = mission.templateInstance.turnAdded + mission.templateInstance.lifespan >= Controller.Instance.simulation.universe.turn;
                        promptTag = isTimeRemaining ?
                            "Prompt_Mission_Abort_Request_TimeRemaining" :
                            "Prompt_Mission_Abort_Request_Expired";
                    }
                    else
                    {
                        promptTag = "Prompt_Mission_Abort_Milestone";
                    }

                    // A reusable vehicle extends the base tag, for example
                    // "Prompt_Mission_Abort_Milestone" becomes
                    // "Prompt_Mission_Abort_Milestone_Shuttle".
                    if (Controller.Instance.simulation.IsAgencyVehicleReuseable(agency, mission, mission.vehicle))
                    {
                        promptTag += "_Shuttle";
                    }
                    break;
                case EState.LaunchedCrewed:
                case EState.LaunchedUncrewed:
                    // Joint missions are checked before request missions, so a mission that is
                    // both gets the joint prompt.
                    if (mission.IsJointMission)
                    {
                        promptTag = "Prompt_MissionStarted_Abort_Joint";
                    }
                    else if (mission.IsRequestMission)
                    {
                        promptTag = "Prompt_MissionStarted_Abort_Request";
                    }
                    else
                    {
                        promptTag = "Prompt_MissionStarted_Abort_Milestone";
                    }

                    // GetState only yields LaunchedCrewed when AstronautCount is above zero, so
                    // only that state gains the "_Crew" suffix here.
                    if (mission.AstronautCount > 0)
                    {
                        promptTag += "_Crew";
                    }
                    break;
                // Uses a single fixed tag with no joint, request or crew variants.
                case EState.LaunchedCrewedShuttle: // Special case, currently the only time you'd have a shuttle launch and need to recover it is for a KHLV/Shuttle mission
                    promptTag = "Prompt_MissionStarted_Abort_Shuttle";
                    break;
                case EState.Installation:
                    promptTag = $"Prompt_Installation_Decommission";
                    break;
            }

            return promptTag;
        }

        protected override void OnFocused()
        {
            base.OnFocused();
            // Plays the open sound after the base focus handling.
            AudioManager.Instance.Play(AudioClipId.SFX_EventOpen);
        }

        protected override void PlayClose()
        {
            base.PlayClose();
            // Plays the close sound after the base close handling.
            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
        }
    }
}
