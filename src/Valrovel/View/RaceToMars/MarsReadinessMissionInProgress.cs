/*
 * Shows the active Mars mission card: the overall progress text, the chance of success, the
 * payload, vehicle and launch stage panels, the joint-mission flags and a button into the active
 * missions screen. Set hides the whole card when there is no active mission. Otherwise it fills
 * every part from the same state and then shows the card. Initialise wires the button to the
 * screen, and each call adds another listener.
 */
using UnityEngine;
using UnityEngine.UI;
using Valrovel;

namespace Valrovel.View.RaceToMars
{
    public class MarsReadinessMissionInProgress : MonoBehaviour
    {
        #region Fields

        [Header("Mission Progress"), SerializeField]
        private AutoLocalise missionProgressText = null;

        [SerializeField]
        private MarsReadinessPayloadProgress payloadProgress = null;

        [SerializeField]
        private MarsReadinessVehicleProgress vehicleProgress = null;

        [SerializeField]
        private MarsReadinessLaunchProgress launchProgress = null;

        [Header("Active Mission"), SerializeField]
        private GameObject jointMissionObject = null;

        [SerializeField]
        private Image playerFlag = null;

        [SerializeField]
        private Image otherFlag = null;

        [SerializeField]
        private AutoLocalise chanceOfSuccess = null;

        [SerializeField]
        private Button activeMissionButton = null;

        [Header("Colours"), SerializeField]
        private Color completeColour;

        [SerializeField]
        private Color inProgressColour;

        [SerializeField]
        private Color defaultColour;
        #endregion

        #region Methods

        public void Initialise(MarsReadinessScreen screen)
        {
            // Calling this twice would invoke EnterActiveMissions twice per click.
            activeMissionButton.onClick.AddListener(() => screen.EnterActiveMissions(null));
        }

        public void Set(MarsReadinessState state)
        {
            // Because of this early return, the stage panels below are only ever given a state
            // with an active mission.
            if (state.ActiveMission == null)
            {
                gameObject.SetActive(false);
                return;
            }

            SetMissionProgressText(state);

            SetChanceText(state);

            payloadProgress.Set(state);
            vehicleProgress.Set(state);
            launchProgress.Set(state);

            SetJointMission(state);

            // A completed mission leaves the button visible but not clickable.
            activeMissionButton.interactable = !state.ActiveMission.IsComplete;

            gameObject.SetActive(true);
        }

        private void SetJointMission(MarsReadinessState state)
        {
            // A solo mission, or no mission at all, hides the flag pair.
            if (state?.ActiveMission == null || !state.ActiveMission.IsJointMission)
            {
                jointMissionObject.SetActive(false);
                return;
            }
            // The same fallen flag is passed to both sprite lookups, so both flags use the same
            // variant.
            bool sovietUnionFallen = Simulation.HasSovietUnionFallen();

            Agency.Type playerAgencyType = state.Agency.type;
            Agency.Type otherAgencyType = state.ActiveMission.templateInstance.jointMission.friendlyAgency.type;

            bool validPlayerFlag = ViewData.TryGetAgencyTypeSprite(playerAgencyType, sovietUnionFallen,
                out Sprite playerFlagSprite);

            bool validOtherFlag = ViewData.TryGetAgencyTypeSprite(otherAgencyType, sovietUnionFallen,
                out Sprite otherAgencyFlagSprite);

            // A failed lookup still assigns the out sprite but disables the image, so no earlier
            // flag stays visible.
            playerFlag.sprite = playerFlagSprite;
            playerFlag.enabled = validPlayerFlag;

            otherFlag.sprite = otherAgencyFlagSprite;
            otherFlag.enabled = validOtherFlag;

            jointMissionObject.SetActive(true);
        }

        private void SetMissionProgressText(MarsReadinessState state)
        {
            // The tag is built from the enum name; for example, InProgress gives
            // RaceToMars_Mission_InProgress. Renaming an enum member therefore changes the key
            // that is looked up.
            missionProgressText.tag = $"RaceToMars_Mission_{state.OverallMissionProgress}";

            switch (state.OverallMissionProgress)
            {
                // Locked and Available share the default colour. Between the cases, only the
                // colour differs, since the tag was set above.
                case MarsReadinessState.EMissionProgress.Locked:
                case MarsReadinessState.EMissionProgress.Available:
                    missionProgressText.color = defaultColour;
                    break;
                case MarsReadinessState.EMissionProgress.InProgress:
                    missionProgressText.color = inProgressColour;
                    break;
                case MarsReadinessState.EMissionProgress.Completed:
                    missionProgressText.color = completeColour;
                    break;
            }
        }

        private void SetChanceText(MarsReadinessState state)
        {
            // The colour follows the agency readiness percentage, while the wording follows
            // PlayerChanceOfSuccess, so the two come from separate values.
            chanceOfSuccess.color = ViewData.GetRatingThresholdColour(state.AgencyReadiness.GetPercentage());

            switch (state.PlayerChanceOfSuccess)
            {
                case MarsReadinessState.EChanceOfSuccess.Poor:
                    chanceOfSuccess.tag = "RaceToMars_SuccessChance_Poor";
                    break;
                case MarsReadinessState.EChanceOfSuccess.Low:
                    chanceOfSuccess.tag = "RaceToMars_SuccessChance_Low";
                    break;
                case MarsReadinessState.EChanceOfSuccess.Medium:
                    chanceOfSuccess.tag = "RaceToMars_SuccessChance_Medium";
                    break;
                case MarsReadinessState.EChanceOfSuccess.High:
                    chanceOfSuccess.tag = "RaceToMars_SuccessChance_High";
                    break;
            }
        }

        #endregion
    }
}
