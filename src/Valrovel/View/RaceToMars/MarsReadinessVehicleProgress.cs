/*
 * Drives the vehicle step of the final Mars mission checklist from the state's
 * VehicleMissionProgress. Locked and Available show a tinted placeholder vehicle with a build
 * label. InProgress shows the real vehicle's name, blueprint icon and build progress, and
 * Completed shows the vehicle with the objective marked done. Every state except Completed removes
 * the GameStats flag, so if the vehicle falls back to an earlier stage, the completion animation
 * plays again the next time it completes.
 */
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;

namespace Valrovel.View.RaceToMars
{
	public class MarsReadinessVehicleProgress : MonoBehaviour
    {
		/// <summary>
		/// The same context as the breakdown objectives, with its own id.
		/// </summary>
		private const string GameStats_Context = "MarsReadinessProgress";
		private const string GameStats_Id      = "MissionVehicle";

		// References
		[SerializeField] private Image            checkmarkBackground = default;
		[SerializeField] private Image            locked              = default;
		[SerializeField] private Image            icon                = default;
		[SerializeField] private Image            pulse               = default;
		[SerializeField] private AutoLocalise     vehicleName         = default;
		[SerializeField] private UISlider         slider              = default;
		[SerializeField] private TextSetter       remainingMonths     = default;
		[SerializeField] private ObjectiveTweener objectiveTweener    = default;
		[Space]
        [SerializeField] private Sprite           placeholderVehicle  = default;

        public void Set(MarsReadinessState state)
        {
            // Animate progress bars if it is configured
            switch (state.VehicleMissionProgress)
            {
            case MarsReadinessState.EMissionProgress.Locked:     SetLocked    (     ); break;
            case MarsReadinessState.EMissionProgress.Available:  SetAvailable (     ); break;
            case MarsReadinessState.EMissionProgress.InProgress: SetInProgress(state); break;
            case MarsReadinessState.EMissionProgress.Completed:  SetCompleted (state); break;
            }
        }

        /// <summary>
        /// The icon is hidden until the blueprint sprite arrives, and stays hidden if none is
        /// returned.
        /// </summary>
        private void AsyncSetIcon(Valrovel.Vehicle vehicle)
        {
            icon.enabled = false;

            MonoBehaviourSingleton<Bundles>.instance.GetBlueprintSprite(vehicle, spr =>
            {
                icon.sprite  = spr;
                icon.enabled = spr != null;
            });
        }

        /// <summary>
        /// Locked differs from Available only in showing the lock instead of the checkmark
        /// background and pulse.
        /// </summary>
        private void SetLocked()
        {
            vehicleName.ignoreLocalisation = false;
            vehicleName.tag                = "RaceToMars_MissionVehicle_Build";

            icon.sprite = placeholderVehicle;
            SetIconColour(tinted: true);

            locked             .gameObject.SetActive(true);
            checkmarkBackground            .enabled = false;
            pulse              .gameObject.SetActive(false);
            slider             .gameObject.SetActive(false);
            remainingMonths    .gameObject.SetActive(false);

			GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
			objectiveTweener.ShowAsComplete = false;
		}

        private void SetAvailable()
        {
            vehicleName.ignoreLocalisation = false;
            vehicleName.tag                = "RaceToMars_MissionVehicle_Build";

            icon.sprite = placeholderVehicle;
            SetIconColour(tinted: true);

            locked             .gameObject.SetActive(false);
            checkmarkBackground            .enabled = true;
            pulse              .gameObject.SetActive(true);
            slider             .gameObject.SetActive(false);
            remainingMonths    .gameObject.SetActive(false);

            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetInProgress(MarsReadinessState state)
        {
            vehicleName.ignoreLocalisation = true;
            // With localisation off, the label shows the vehicle name as given; the Locked and
            // Available states turn localisation back on and use the build tag.
            vehicleName.text               = state.ActiveMission.vehicle.Name;
            AsyncSetIcon(state.ActiveMission.vehicle);
            SetIconColour(tinted: false);

            locked             .gameObject.SetActive(false);
            checkmarkBackground            .enabled = true;
            pulse              .gameObject.SetActive(false);

            // The slider shows elapsed build time: a build time of 12 with 5 remaining reads 7 of
            // 12, while the label formats the 5 remaining.
            int total     = state.ActiveMission.vehicle.buildTime;
            int remaining = state.ActiveMission.vehicle.remainingConstructionTime;
            slider         .gameObject.SetActive(true);
            slider.CurrentValue         = total - remaining;
            slider.TotalValue           = total;

            remainingMonths.text = Data.instance.FormatTurnDuration(remaining, false);
            remainingMonths  .gameObject.SetActive(true);

            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetCompleted(MarsReadinessState state)
        {
            vehicleName.ignoreLocalisation = true;
            vehicleName.text               = state.ActiveMission.vehicle.Name;
            AsyncSetIcon(state.ActiveMission.vehicle);
            SetIconColour(tinted: false);

            locked             .gameObject.SetActive(false);
            checkmarkBackground            .enabled = true;
            pulse              .gameObject.SetActive(false);
            slider             .gameObject.SetActive(false);
            remainingMonths    .gameObject.SetActive(false);

            // If the flag is present, the completion was already animated on an earlier call, so
            // it is shown as complete straight away.
            if (GameStats.HasEntry(GameStats_Context, GameStats_Id))
            {
                objectiveTweener.ShowAsComplete = true;
                return;
            }

            const float delayAfterRequirementComplete = 1;
            MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(delayAfterRequirementComplete, () =>
            {
                objectiveTweener.TweenCompleteObjective();
            });
            // Written immediately while the tween waits, so the next Set call takes the branch
            // above.
            GameStats.Set(GameStats_Context, GameStats_Id);
        }

        private void SetIconColour(bool tinted)
        {
            if (tinted)
            {
                // Half-transparent black darkens the placeholder; the white used otherwise leaves
                // the sprite's own colours.
                Color tintedColour = Color.black;
                tintedColour.a = 0.5f;

                icon.color = tintedColour;
            }
            else
            {
                icon.color = Color.white;
            }
        }
    }

}
