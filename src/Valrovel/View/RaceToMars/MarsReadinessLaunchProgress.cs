/*
 * Drives the launch stage of the active Mars mission panel. Set picks one of four layouts from the
 * state's launch progress, and each layout sets the icon and toggles the lock, pulse, slider,
 * countdown and experience item. The completion animation is gated by a GameStats entry. The
 * locked, available and in-progress layouts remove that entry, and the completed layout plays the
 * tween only when the entry is absent and then records it. So the animation plays once per
 * completion, and again if the stage drops back and completes later.
 */
using Coffee.UIExtensions;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;
using DG.Tweening;
using Valrovel;
using static Valrovel.View.RaceToMars.MarsReadinessState;

namespace Valrovel.View.RaceToMars
{
    public class MarsReadinessLaunchProgress : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// The payload panel uses the same context with a different id, so each stage keeps its own
        /// completion flag.
        /// </summary>
        private const string GameStats_Context = "MarsReadinessProgress";
        private const string GameStats_Id = "MissionLaunch";

        [SerializeField]
        private Image checkmarkBackground = null;

        [SerializeField]
        private Image locked = null;

        [SerializeField]
        private Image icon = null;

        [SerializeField]
        private Image pulse = null;

        [SerializeField]
        private AutoLocalise launchDate = null;

        [SerializeField]
        private UISlider slider = null;

        [SerializeField]
        private TextSetter remainingMonths = null;

        [SerializeField]
        private MarsReadinessCategoryItem experience = null;

        [SerializeField]
        private ObjectiveTweener objectiveTweener = null;

        [Space, SerializeField]
        private Sprite placeholderIcon = null;

        #endregion

        #region Methods

        public void Set(MarsReadinessState state)
        {
            // A value outside these four cases leaves the view as it was.
            switch (state.LaunchMissionProgress)
            {
                case EMissionProgress.Locked:
                    SetLocked(state);
                    break;
                case EMissionProgress.Available:
                    SetAvailable(state);
                    break;
                case EMissionProgress.InProgress:
                    SetInProgress(state);
                    break;
                case EMissionProgress.Completed:
                    SetCompleted(state);
                    break;
            }
        }

        /// <summary>
        /// None gets the placeholder sprite at low alpha, and the six listed training types get
        /// their own sprite at full colour. Any other value changes neither the sprite nor the
        /// colour.
        /// </summary>
        private void SetIcon(MissionTraining.EType type)
        {
            switch (type)
            {
                case MissionTraining.EType.None:
                    SetIconColour(true);
                    icon.sprite = placeholderIcon;
                    break;
                case MissionTraining.EType.Science:
                case MissionTraining.EType.Support:
                case MissionTraining.EType.Funds:
                case MissionTraining.EType.Diplomacy:
                case MissionTraining.EType.PayloadReliability:
                case MissionTraining.EType.LaunchReliability:
                    SetIconColour(false);
                    icon.sprite = ViewData.GetMissionTrainingSprite(type);
                    break;
            }
        }

        private void SetLocked(MarsReadinessState state)
        {
            launchDate.ignoreLocalisation = false;
            launchDate.tag = "RaceToMars_MissionTraining_Set";
            // With no active mission, the null-conditional falls back to None, which gives the
            // placeholder icon.
            SetIcon(state.ActiveMission?.missionTraining.type ?? MissionTraining.EType.None);
            locked.gameObject.SetActive(true);
            checkmarkBackground.enabled = false;
            pulse.gameObject.SetActive(false);
            slider.gameObject.SetActive(false);
            remainingMonths.gameObject.SetActive(false);
            // Before launch, experience shows the state's GetPercentage figure. The in-progress
            // and completed layouts switch to GetMissionPercentage.
            experience.Set(false, state.GetPercentage<Data.MarsReadiness.Experience>());
            // Clearing the entry here means a later completion animates again.
            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetAvailable(MarsReadinessState state)
        {
            launchDate.ignoreLocalisation = false;
            launchDate.tag = "RaceToMars_MissionTraining_Set";
            SetIcon(state.ActiveMission?.missionTraining.type ?? MissionTraining.EType.None);
            locked.gameObject.SetActive(false);
            checkmarkBackground.enabled = true;
            pulse.gameObject.SetActive(true);
            slider.gameObject.SetActive(false);
            remainingMonths.gameObject.SetActive(false);
            experience.Set(false, state.GetPercentage<Data.MarsReadiness.Experience>());
            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetInProgress(MarsReadinessState state)
        {
            // The date is assigned as ready-formatted text, so localisation is turned off first.
            // The locked and available layouts turn it back on and set a tag instead.
            launchDate.ignoreLocalisation = true;
            // This layout dereferences ActiveMission directly, so it needs an active mission.
            launchDate.text = Data.instance.FormatDate(state.ActiveMission.launchTurn);
            SetIcon(state.ActiveMission?.missionTraining.type ?? MissionTraining.EType.None);
            locked.gameObject.SetActive(false);
            checkmarkBackground.enabled = true;
            pulse.gameObject.SetActive(false);

            // start is the scheduled wait in turns and remaining is the turns left. For example,
            // launch turn 20, scheduled at turn 8, and current turn 15 give start 12 and remaining
            // 5, so the slider shows 7 of 12.
            int start = state.ActiveMission.launchTurn - state.ActiveMission.initialScheduleTurn;
            int remaining = state.ActiveMission.launchTurn - state.Simulation.universe.turn;
            slider.gameObject.SetActive(true);
            slider.CurrentValue = start - remaining;
            slider.TotalValue = start;
            remainingMonths.text = Data.instance.FormatTurnDuration(remaining, false);
            remainingMonths.gameObject.SetActive(true);
   
            experience.Set(false, state.GetMissionPercentage<Data.MarsReadiness.Experience>());
            GameStats.RemoveEntry(GameStats_Context, GameStats_Id);
            objectiveTweener.ShowAsComplete = false;
        }

        private void SetCompleted(MarsReadinessState state)
        {
            launchDate.ignoreLocalisation = true;
            launchDate.text = Data.instance.FormatDate(state.ActiveMission.launchTurn);
            SetIcon(state.ActiveMission?.missionTraining.type ?? MissionTraining.EType.None);
            locked.gameObject.SetActive(false);
            checkmarkBackground.enabled = true;
            pulse.gameObject.SetActive(false);
            slider.gameObject.SetActive(false);
            remainingMonths.gameObject.SetActive(false);
            // Passing true turns on the experience item's lock icon once the stage is complete.
            experience.Set(true, state.GetMissionPercentage<Data.MarsReadiness.Experience>());

            // An existing entry means this completion was already animated, so the tweener only
            // shows the finished look.
            if (GameStats.HasEntry(GameStats_Context, GameStats_Id))
            {
                objectiveTweener.ShowAsComplete = true;
            }
            else
            {
                // The tween runs after a delay through the shared coroutine singleton, but the
                // entry is written at once. A repeat Set before the delay ends therefore does not
                // queue a second tween.
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, () => objectiveTweener.TweenCompleteObjective());
                GameStats.Set(GameStats_Context, GameStats_Id);
            }
        }

        /// <summary>
        /// Tinted means white at a quarter alpha, which is used for the placeholder icon.
        /// </summary>
        private void SetIconColour(bool tinted)
        {
            if (tinted)
            {
                Color color = Color.white;
                color.a = 0.25f;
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
