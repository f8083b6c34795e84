/*
 * Fills and fades in the science reward and penalty rows of a mission summary. Prepare hides the
 * panel and sets the science row from the modified phase rewards. It then sets a support penalty
 * and, for joint missions only, a diplomacy penalty from the modified mission penalties. Each row
 * shows only when its value is above zero. The penalty header and divider appear only if some
 * penalty row is shown, and shown penalty rows get alternating background colours.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using Valrovel.Model;

namespace Valrovel.View
{
    public class MissionSummaryMissionPenalties : MonoBehaviour
    {
        /// <summary>
        /// Localisation tag for the science row; Value and Turns are the argument keys passed with
        /// it.
        /// </summary>
        private const string MissionReward_Science = "MissionReward_SciencePerTurn";

        private const string Value = "value";
        private const string Turns = "turns";

        [Header("Main Display")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Color firstColor;
        [SerializeField] private Color secondColor;

        [Header("Rewards")]
        [SerializeField] private GameObject[] scienceRewardObjects;
        [SerializeField] private MissionSummaryRewardItem scienceRewards;

        [Header("Penalties")]
        [SerializeField] private GameObject missionPenaltiesHeader;
        [SerializeField] private GameObject missionPenaltiesDiv;
        [SerializeField] private MissionSummaryRewardItem supportPenalty;
        [SerializeField] private MissionSummaryRewardItem diplomacyPenalty;

        /// <summary>
        /// Penalty rows shown this time, in display order, used for colour striping.
        /// </summary>
        private readonly List<MissionSummaryRewardItem> activePenalties = new List<MissionSummaryRewardItem>();

        public void Prepare(Agency agency, Simulation sim, Mission mission)
        {
            Hide();
            activePenalties.Clear();

            SetScienceRewards(agency, sim, mission);

            Data.MissionTemplate.MissionPenalty missionPenalty = mission.template.missionPenalty;
            Model.Modifiers.ModifiedMissionRewards mmr = sim.GetModifiedAgencyMissionPenalties(agency, mission, missionPenalty);

            bool anyNegativeRewards = false;

            // The |= records whether any penalty row was shown, and every call still runs.
            anyNegativeRewards |= InitialSetRewardItem(supportPenalty, mmr.Support, "-  <sprite name=Support>  {0}");

            if (mission.IsJointMission)
                anyNegativeRewards |= InitialSetRewardItem(diplomacyPenalty, mmr.Diplomacy, string.Format("-  <sprite name=Agency{0}>  {{0}}", mission.templateInstance.jointMission.friendlyAgency.type));
            else
                diplomacyPenalty.gameObject.SetActive(false);

            missionPenaltiesHeader.SetActive(anyNegativeRewards);
            missionPenaltiesDiv.SetActive(anyNegativeRewards);

            SetItemColors();
        }

        private void SetScienceRewards(Agency agency, Simulation sim, Mission mission)
        {
            float multiplier = 1.0f;

            // Without this trait, the science row is hidden when the launch did not succeed or the
            // template has no phases. With the trait, the reward is computed anyway.
            if (!agency.HasTrait(Data.AgencyTrait.EAgencyTrait.FailedLaunchScienceReward))
            {
                if (mission.launchResult.state != Mission.LaunchResult.State.Success || mission.template.PhaseCount == 0)
                {
                    foreach (var gameObject in scienceRewardObjects)
                    {
                        gameObject.SetActive(false);
                    }

                    return;
                }
            }

            Data.MissionTemplate.MissionReward missionReward = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex);

            Model.Modifiers.ModifiedMissionRewards mmr = sim.GetModifiedAgencyMissionRewards(agency, mission, missionReward);

            // The reward is rounded to a whole number; zero or less hides every science object.
            int scienceReward = Mathf.RoundToInt(mmr.Science * multiplier);

            foreach (var gameObject in scienceRewardObjects)
            {
                gameObject.SetActive(scienceReward > 0);
            }

            // Number of turns inserted into the localised text next to the reward.
            int duration = sim.GetMissionFailureRewardDuration(mission, missionReward);

            InitialSetRewardItem(scienceRewards, scienceReward, MissionReward_Science, new Dictionary<string, string> { { Value, scienceReward.ToString() }, { Turns, duration.ToString() } });
        }

        public void Hide()
        {
            canvasGroup.alpha = 0.0f;
        }

        public Tween AnimateIn()
        {
            Sequence combine = DOTween.Sequence();
            combine.Insert(0.0f, canvasGroup.DOFade(1.0f, .5f));

            return combine;
        }

        /// <summary>
        /// Values of zero or below hide the row and return false. A shown row is added to
        /// activePenalties for striping.
        /// </summary>
        private bool InitialSetRewardItem(MissionSummaryRewardItem rewardItem, int value, string format)
        {
            bool show = value > 0;
            if (show)
            {
                rewardItem.SetValue(format, value);
                activePenalties.Add(rewardItem);
            }
            rewardItem.gameObject.SetActive(show);

            return show;
        }

        /// <summary>
        /// Follows the same show rule, but the format comes from localisation with the given
        /// arguments. The item is not added to activePenalties, so it keeps its own background
        /// colour.
        /// </summary>
        private bool InitialSetRewardItem(MissionSummaryRewardItem rewardItem, int value, string tag, Dictionary<string, string> args)
        {
            bool show = value > 0;
            if (show)
            {
                string format = ScriptableObjectSingleton<Localisation>.instance.Localise(tag, args);
                rewardItem.SetValue(format, value);
            }
            rewardItem.gameObject.SetActive(show);

            return show;
        }

        private void SetItemColors()
        {
            for (var i = 0; i < activePenalties.Count; ++i)
            {
                // Even positions take firstColor and odd positions take secondColor, counted over
                // shown penalty rows only.
                activePenalties[i].SetBackgroundColor((i % 2 == 0) ? firstColor : secondColor);
            }
        }
    }
}
