/*
 * Drives the payload stage of the active Mars mission panel, with expertise and preparation items
 * and a blueprint icon. Set first asks the mission template for the default payload for this
 * agency and readiness and starts an asynchronous icon load. It then picks one of four layouts
 * from the payload progress. Completion is animated once, by checking and writing a GameStats
 * entry under this panel's own id. The locked, available and in-progress layouts remove that
 * entry.
 */
using Coffee.UIExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using Valrovel;

namespace Valrovel.View.RaceToMars
{
    public class MarsReadinessPayloadProgress : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Shares its context with the launch panel, and the id keeps the two completion flags
        /// apart.
        /// </summary>
        private const string GameStats_Context = "MarsReadinessProgress";
        private const string GameStats_Id = "MissionPayload";

        [SerializeField]
        private Image checkmarkBackground = null;

        [SerializeField]
        private Image locked = null;

        [SerializeField]
        private Image icon = null;

        [SerializeField]
        private Image pulse = null;

        [SerializeField]
        private AutoLocalise payloadName = null;

        [SerializeField]
        private UISlider slider = null;

        [SerializeField]
        private TextSetter remainingMonths = null;

        [SerializeField]
        private MarsReadinessCategoryItem expertise = null;

        [SerializeField]
        private MarsReadinessCategoryItem preparation = null;

        [SerializeField]
        private ObjectiveTweener objectiveTweener = null;

        #endregion

        #region Methods

        public void Set(MarsReadinessState state)
        {
            // The icon comes from the template's default payload, while the in-progress layout
            // reads the mission's own Payload.
            Data.Payload payload = state.ActiveMission.template.GetDefaultPayload(state.Agency, state.AgencyReadiness);
            AsyncSetIcon(payload);

            switch (state.PayloadMissionProgress)
            {
                case MarsReadinessState.EMissionProgress.Locked:
                    SetLocked(state);
                    break;
                case MarsReadinessState.EMissionProgress.Available:
                    SetAvailable(state);
                    break;
                case MarsReadinessState.EMissionProgress.InProgress:
                    SetInProgress(state);
                    break;
                case MarsReadinessState.EMissionProgress.Completed:
                    SetCompleted(state);
                    break;
            }
        }

        private void AsyncSetIcon(Data.Payload payload)
        {
            // The icon stays hidden until the callback runs, and stays hidden if the sprite is
            // null. If Set runs again before an earlier load returns, the last callback to run
            // sets the sprite.
            icon.enabled = false;
            MonoBehaviourSingleton<Bundles>.instance.GetBlueprintSprite(payload, false, spr =>
            {
                icon.sprite = spr;
                icon.enabled = spr != null;
            });
        }

        private void SetLocked(MarsReadinessState state)
        {
            payloadName.tag = "RaceToMars_MissionPayload_Build";
            // Tinted here means half-alpha black, unlike the launch panel's faded white.
            SetIconColour(true);
            locked.gameObject.SetActive(true);
            checkmarkBackground.enabled = false;
            pulse.gameObject.SetActive(false);
            slider.gameObject.SetActive(false);
            remainingMonths.gameObject.SetActive(false);
            // Before construction, both items show GetPercentage figures with no lock icon. Once
            // building starts, they switch to GetMissionPercentage with the lock icon on.
            expertise.Set(false, state.GetPercentage<Data.MarsReadiness.Expertise>());
            preparation.Set(false, state.GetPercentage<Data.MarsReadiness.Preparation>());
            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetAvailable(MarsReadinessState state)
        {
            payloadName.tag = "RaceToMars_MissionPayload_Build";
            SetIconColour(true);
            locked.gameObject.SetActive(false);
            checkmarkBackground.enabled = true;
            pulse.gameObject.SetActive(true);
            slider.gameObject.SetActive(false);
            remainingMonths.gameObject.SetActive(false);
            expertise.Set(false, state.GetPercentage<Data.MarsReadiness.Expertise>());
            preparation.Set(false, state.GetPercentage<Data.MarsReadiness.Preparation>());
            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetInProgress(MarsReadinessState state)
        {
            // Once building has begun, the label uses the mission's payload name tag instead of
            // the fixed tag used in the earlier layouts.
            payloadName.tag = state.ActiveMission.PayloadLocalisationNameTag();
            SetIconColour(false);
            locked.gameObject.SetActive(false);
            checkmarkBackground.enabled = true;
            pulse.gameObject.SetActive(false);

            // start is the build time recorded at construction, and remaining is the payload's
            // remaining construction time. For example, 10 and 4 put the slider at 6 of 10 and
            // format 4 as the countdown.
            int start = state.ActiveMission.payloadBuildTimeAtConstruction;
            int remaining = state.ActiveMission.Payload.RemainingConstructionTime;

            slider.gameObject.SetActive(true);
            slider.CurrentValue = start - remaining;
            slider.TotalValue = start;
            remainingMonths.text = Data.instance.FormatTurnDuration(remaining, false);
            remainingMonths.gameObject.SetActive(true);
            expertise.Set(true, state.GetMissionPercentage<Data.MarsReadiness.Expertise>());
            preparation.Set(true, state.GetMissionPercentage<Data.MarsReadiness.Preparation>());

            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetCompleted(MarsReadinessState state)
        {
            payloadName.tag = state.ActiveMission.PayloadLocalisationNameTag();
            SetIconColour(false);
            locked.gameObject.SetActive(false);
            checkmarkBackground.enabled = true;
            pulse.gameObject.SetActive(false);
            slider.gameObject.SetActive(false);
            remainingMonths.gameObject.SetActive(false);
            expertise.Set(true, state.GetMissionPercentage<Data.MarsReadiness.Expertise>());
            preparation.Set(true, state.GetMissionPercentage<Data.MarsReadiness.Preparation>());

            // An existing entry means this completion was already animated, so only the finished
            // state is shown.
            if (GameStats.HasEntry(GameStats_Context, GameStats_Id))
            {
                objectiveTweener.ShowAsComplete = true;
            }
            else
            {
                // The flag is set immediately while the tween waits for the delay, so refreshes in
                // between do not start it again.
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, () => objectiveTweener.TweenCompleteObjective());
                GameStats.Set(GameStats_Context, GameStats_Id);
            }
        }

        private void SetIconColour(bool tinted)
        {
            if (tinted)
            {
                Color color = Color.black;
                color.a = 0.5f;
                icon.color = color;
            }
            else
            {
                icon.color = Color.white;
            }
        }

        #endregion
    }
}
