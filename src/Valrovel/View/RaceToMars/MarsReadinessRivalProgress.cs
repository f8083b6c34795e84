/*
 * Fills one rival's row on the Mars readiness screen with that agency's icon and one of four
 * layouts: a shared-mission notice, a lock, a countdown to the rival's final mission, or a
 * readiness bar. Set first resets the row to the progress layout, with the bar filled from the
 * rival's readiness percentage. It then applies the checks below in priority order, and the first
 * match changes the layout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.RaceToMars
{
	public class MarsReadinessRivalProgress : MonoBehaviour
	{
		// References
		[Header("Neutral")]
		[SerializeField] private Image                rivalIcon           = default;
		[SerializeField] private LocalisationVariables variables          = default;
		[Header("Locked State")]
		[SerializeField] private GameObject           lockIcon            = default;
		[Header("Unlocked State")]
		[SerializeField] private GameObject           progressText        = default;
		[SerializeField] private Slider               progressSlider      = default;
		[SerializeField] private Image                sliderFill          = default;
		[Header("Mission Started State")]
		[SerializeField] private GameObject           progressObject      = default;
		[SerializeField] private GameObject           missionObject       = default;
		[SerializeField] private GameObject           diplomaticMissionObject = default;


		// API
		public void Set(MarsReadinessState state, Agency rival)
		{
			SetAgencySprite(rival);

			// Hide the final mission slot
			missionObject.SetActive(false);
			diplomaticMissionObject.SetActive(false);

			// Set to the regular layout
			progressObject.SetActive(true);

			// Set up progress bar
			int percentage = rival.marsReadinessCurrent.GetPercentage();
			// The percentage is divided by 100 for the slider (72 becomes 0.72), and the same
			// percentage picks the fill colour.
			progressSlider.value = percentage / 100f;
			sliderFill.color     = ViewData.GetRatingThresholdColour(percentage);

			// Check if rival has started their mission
			Mission mission;
			// If the current faction is a rival in the mission then we want to show the 'shared with other faction' screen
			if (state.Simulation.GetAgencyFinalMarsMissionInProgress(state.Agency, out mission) &&
				mission != null &&
				mission.templateInstance.isJointMission &&
				mission.templateInstance.jointMission.friendlyAgency == rival)
            {
				string factionName = rival.NameLocalised;
				variables.Set("factionName", factionName);

				progressObject.SetActive(false);
				missionObject.SetActive(false);
				diplomaticMissionObject.SetActive(true);

				return;
            }

			if (!state.Simulation.HasAgencyUnlockedMarsPreparation(rival))
			{
				progressText.SetActive(false);
				lockIcon    .SetActive(true);
			}
			else
			if (state.Simulation.GetAgencyFinalMarsMissionInProgress(rival, out mission))
			{
				if(mission != null)
                {
					int duration = state.Simulation.GetMissionDuration(mission);
					// Remaining months are launch turn plus duration minus the current turn: a
					// mission launched on turn 10 with duration 8 gives 4 on turn 14. A null
					// mission skips the text update but still shows the mission object.
					int months   = (mission.launchTurn + duration) - state.Simulation.universe.turn;
					variables.Set("months", state.Simulation.gamedata.FormatTurnDuration(months, true));
                }

				diplomaticMissionObject.SetActive(false);
				progressObject.SetActive(false);
				missionObject.SetActive(true);
			}
			else // Show progress bar, based on agency's score
			{
				progressText.SetActive(true);
				lockIcon    .SetActive(false);

				// Only this branch turns the percentage label on; the locked branch hides it
				// behind the lock icon.
				variables.Set("value", percentage);
			}
		}

		private void SetAgencySprite(Agency rival)
        {
			if (rival.TryGetSprite(out var sprite, getFlag: false, small: true))
            {
				rivalIcon.sprite  = sprite;
				rivalIcon.enabled = true;
            }
			else rivalIcon.enabled = false;
		}
	}
}
