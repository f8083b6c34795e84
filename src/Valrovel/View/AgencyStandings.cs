/*
 * Lists each agency's progress on a mission as pooled AgencyStandingsEntry rows and makes the rows
 * of active agencies pulse together. Initialise must run first because it builds the pool.
 * RefreshMission then hides the panel for a null or request mission. Otherwise it frees every row,
 * fills one row per AgencyProgress and hands the rows in a launched or single-phase scheduled
 * state to a shared TweenSynchroniser.
 */
using Valrovel.View.Elements.MissionGameplay;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class AgencyStandings : MonoBehaviour
    {
        public AgencyStandingsEntry agencyStandingsEntryTemplate;

        /// <summary>
        /// Null until Initialise runs, so RefreshMission before that throws when it reaches the
        /// pool.
        /// </summary>
        private SimplePooler<AgencyStandingsEntry> agencyStandingsPooler;

        private readonly TweenSynchroniser<AgencyStandingsEntry> tweenSynchroniser = new TweenSynchroniser<AgencyStandingsEntry>();

        public void Initialise()
        {
            this.agencyStandingsPooler = new SimplePooler<AgencyStandingsEntry>(
                this.agencyStandingsEntryTemplate,
                this.agencyStandingsEntryTemplate.transform.parent
            );
            this.agencyStandingsEntryTemplate.gameObject.SetActive(false);
        }

        public void RefreshMission(Mission mission)
        { 
            if (mission == null || mission.IsRequestMission)
            {
                this.gameObject.SetActive(false);
                return;
            }

            this.gameObject.SetActive(true);

            // Copied to an array before any rows are reused.
            AgencyProgress[] agencyProgress = MissionProgress.GetMissionProgress(mission).ToArray();

            List<AgencyStandingsEntry> entriesToAnimate = new List<AgencyStandingsEntry>();

            // The old tweens are cleared before the pool is freed, so rows going back to the pool
            // are no longer animated.
            this.tweenSynchroniser.Reset();
            this.agencyStandingsPooler.FreeAll();

            foreach (AgencyProgress agencyProgressEntry in agencyProgress)
            {
                AgencyStandingsEntry entry = this.agencyStandingsPooler.Get();
                entry.SetAgencyProgress(agencyProgressEntry);

                // Only these two states pulse. All other rows keep the colours that
                // SetAgencyProgress gave them.
                if (agencyProgressEntry.state == EAgencyProgress.LaunchedInProgress || agencyProgressEntry.state == EAgencyProgress.ScheduledSinglePhase)
                {
                    entriesToAnimate.Add(entry);
                }
            }

            this.tweenSynchroniser.AddTweens(entriesToAnimate.ToArray());
        }
    }
}
