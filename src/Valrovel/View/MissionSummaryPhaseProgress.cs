/*
 * Draws the mission's phase track: a launch stage followed by one stage per phase, with a shuttle
 * and a fill bar placed along it. Initialise must run before Prepare so that each stage receives
 * the summary. Prepare rebuilds the stages from the shared pool and builds a
 * MissionSummaryProgressTrack from them for positions and fill amounts. It then snaps the shuttle
 * to where the mission stands. After a success, Animate moves the shuttle on to the next stage.
 */
using System.Collections.Generic;
using Valrovel.Model;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionSummaryPhaseProgress : MonoBehaviour
    {
        [SerializeField, Header("Phase Stages")]
        private RectTransform phaseStageParent = default;
        [SerializeField]
        private MissionSummaryPhaseStage stageTemplate = default;
        [SerializeField]
        private HorizontalLayoutGroup container = default;

        /// <summary>
        /// Stage size that the track uses, together with the layout spacing, to compute positions.
        /// </summary>
        [SerializeField]
        private float baseSize = 64;
        
        [SerializeField, Header("Track Shuttle")]
        private Image trackFillImage = default;
        [SerializeField]
        private RectTransform shuttleTrackTransform = default;
        [SerializeField]
        private RectTransform shuttleTransform = default;

        /// <summary>
        /// Number of seconds the shuttle and fill take to move; Animate also adds this value to the
        /// progress duration.
        /// </summary>
        [SerializeField]
        private float shuttleMoveSpeed = 1;
        [SerializeField]
        private Ease shuttleMoveEase = Ease.InQuad;
        
        [SerializeField, Header("Milestone")]
        private Image milestoneImage = default;
        
        private readonly List<MissionSummaryPhaseStage> stages = new List<MissionSummaryPhaseStage>();
        
        private MissionSummary summary;

        private MissionSummaryProgressTrack track;
        /// <summary>
        /// Index into stages of the stage reached by finishing the current phase. Stage 0 is
        /// launch, so phase index n ends at stage n+1.
        /// </summary>
        private int targetPhase;
        
        public void Initialise(MissionSummary summary)
        {
            this.summary = summary;
            // The template only serves as the pool's prefab and is kept hidden.
            stageTemplate.gameObject.SetActive(false);
        }

        public void Prepare(Agency agency, Simulation sim, Mission mission, bool success)
        {
            int phaseCount = mission.template.PhaseCount;
            int currentPhase = mission.currentPhaseIndex;
            
            CreatePhaseInstances(phaseCount);
            
            track = new MissionSummaryProgressTrack(stages, container.spacing, baseSize);
            targetPhase = currentPhase + 1;
            
            if (success)
            {
                // On success the shuttle starts at the current phase, so Animate can move it one
                // stage on.
                shuttleTransform.DOAnchorPosX(track.GetPosition(currentPhase), 0);
                trackFillImage.DOFillAmount(track.GetNormalisedValue(currentPhase), 0);

                // Milestones
                int rank = sim.GetAgencyMilestoneRank(agency, mission.template.primaryMilestone);
                milestoneImage.sprite = ViewData.GetMilestoneAwardSprite(rank);
                // The milestone award shows only after a successful last phase of a non-request
                // mission.
                milestoneImage.gameObject.SetActive(!mission.IsRequestMission && mission.IsLastPhase);
            }
            else
            {
                // On failure the shuttle stops part of the way to the next stage, by task
                // progress. For example, 1 of 4 tasks done places it a quarter of the way. With no
                // phases the task count is 0.
                int taskCount = phaseCount > 0 ? mission.currentPhase.tasks.Length : 0;
                int currentTask = mission.currentTaskIndex;
                float progress = Mathf.InverseLerp(0, taskCount, currentTask);
                
                float target = Mathf.Lerp(track.GetPosition(currentPhase), track.GetPosition(targetPhase), progress);
                float targetFill = Mathf.Lerp(track.GetNormalisedValue(currentPhase), track.GetNormalisedValue(targetPhase), progress);

                shuttleTransform.DOAnchorPosX(target, 0);
                trackFillImage.DOFillAmount(targetFill, 0);

                milestoneImage.gameObject.SetActive(false);
            }
        }
        
        private void CreatePhaseInstances(int phaseCount)
        {
            ClearPooler();
            
            MissionSummaryPhaseStage launch = Get(MissionSummaryPhaseStage.Type.Launch, 0);
            
            for (int i = 0; i < phaseCount; i++)
            {
                Get(MissionSummaryPhaseStage.Type.Standard, i + 1);
            }
            
            // When there are no phases only the launch stage exists, so the track is hidden and
            // launch gets SetSize(false).
            if (stages.Count == 1)
            {
                shuttleTrackTransform.gameObject.SetActive(false);
                launch.SetSize(false);
            }
            else
            {
                shuttleTrackTransform.gameObject.SetActive(true);
                // Moving the track to the end of the hierarchy draws it over the stages.
                shuttleTrackTransform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Moves the shuttle and the fill together to the target stage, animates that stage at 75%
        /// of the move, and adds the move time to progressDuration. Nothing happens on failure or
        /// when only the launch stage exists.
        /// </summary>
        public Tween Animate(bool success, ref float progressDuration)
        {
            Sequence sequence = DOTween.Sequence();
            
            if (success && stages.Count > 1)
            {
                sequence.Insert(0, shuttleTransform.DOAnchorPosX(track.GetPosition(targetPhase), shuttleMoveSpeed).SetEase(shuttleMoveEase));
                sequence.Insert(0, trackFillImage.DOFillAmount(track.GetNormalisedValue(targetPhase), shuttleMoveSpeed).SetEase(shuttleMoveEase));
                sequence.Insert(shuttleMoveSpeed * 0.75f, stages[targetPhase].AnimateToPositive());
                
                progressDuration += shuttleMoveSpeed;
            }

            return sequence;
        }

        /// <summary>
        /// Returns the previous mission's stages to the pool before the track is rebuilt.
        /// </summary>
        private void ClearPooler()
        {
            foreach (MissionSummaryPhaseStage stage in stages)
            {
                Singleton<Pooler>.instance.Free(stage);
            }

            stages.Clear();
        }
        
        private MissionSummaryPhaseStage Get(MissionSummaryPhaseStage.Type type, int phase)
        {
            MissionSummaryPhaseStage instance = Singleton<Pooler>.instance.Get(stageTemplate, phaseStageParent);
            instance.Prepare(summary, type, phase);
            
            stages.Add(instance);
            return instance;
        }
    }
}
