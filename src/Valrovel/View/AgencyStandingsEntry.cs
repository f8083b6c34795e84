/*
 * One agency's row in the mission standings: an icon, a launch icon, a progress bar and a
 * months-remaining count. SetAgencyProgress picks the icon sprite and shows or hides parts by the
 * progress state. Through ITweenSync it gives a looping colour pulse for both icons and a way back
 * to the default colour, and through IDataBinding it returns the AgencyProgress it was last given.
 * AgencyStandings reuses rows from a pool, so each call sets every part again instead of relying
 * on fresh defaults.
 */
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Elements.MissionGameplay;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class AgencyStandingsEntry : MonoBehaviour, ITweenSync, IDataBinding<AgencyProgress>
    {
        public HorizontalLayoutGroup iconLayoutGroup;

        [Header("Icons")]
        public Image icon;
        public Image launchIcon;
        public Sprite iconNotResearched;
        public Sprite iconResearched;
        public Sprite iconPlanning;
        public Sprite iconLaunching;

        [Header("Progress")]
        public TextSetter months;
        public AgencyStandingsProgressBar progressBar;


        [Header("Icon Animation")]
        public Color defaultColor;
        public Color highlightColorFrom;
        public Color highlightColorTo;
        /// <summary>
        /// Length in seconds of one From→To→From pass of the pulse. Each half takes highlightTime /
        /// 2.
        /// </summary>
        public float highlightTime;

        /// <summary>
        /// Declared but not assigned in the code shown.
        /// </summary>
        private Tween activeTween;
        private AgencyProgress agencyProgress;

        public void SetAgencyProgress(AgencyProgress agencyProgress)
        {
            this.agencyProgress = agencyProgress;
            this.progressBar.SetAgency(agencyProgress.agency);

            // Colours are reset to white on each bind so a pooled row does not keep a pulse colour
            // from its last use.
            this.icon.color = Color.white;
            this.launchIcon.color = Color.white;

            // Each case sets the launch icon and the months text visibility, since a pooled row
            // may carry either from its previous state. A state with no case here keeps the row's
            // previous sprite and visibility.
            switch (agencyProgress.state)
            {
                case EAgencyProgress.NotResearched:
                    this.icon.sprite = this.iconNotResearched;
                    this.launchIcon.gameObject.SetActive(false);
                    // The three states before scheduling show an empty bar and no month count.
                    this.progressBar.SetProgress(0f, 0f);
                    this.months.gameObject.SetActive(false);
                    break;
                case EAgencyProgress.ResearchedButNotPlanning:
                    this.icon.sprite = this.iconResearched;
                    this.launchIcon.gameObject.SetActive(false);
                    this.progressBar.SetProgress(0f, 0f);
                    this.months.gameObject.SetActive(false);
                    break;
                case EAgencyProgress.PlanningNotScheduled:
                    this.icon.sprite = this.iconPlanning;
                    this.launchIcon.gameObject.SetActive(false);
                    this.progressBar.SetProgress(0f, 0f);
                    this.months.gameObject.SetActive(false);
                    break;
                case EAgencyProgress.Scheduled:
                    this.icon.sprite = this.iconLaunching;
                    this.launchIcon.gameObject.SetActive(false);
                    this.progressBar.SetProgress(agencyProgress.start, agencyProgress.progress);
                    this.months.text = agencyProgress.monthsRemaining.ToString();
                    this.months.gameObject.SetActive(true);

                    break;
                case EAgencyProgress.ScheduledSinglePhase:
                    // Once scheduled as a single phase, launched or complete, the icon becomes the
                    // milestone award sprite for the agency's rank. Only this state also shows the
                    // launch icon.
                    this.icon.sprite = ViewData.GetMilestoneAwardSprite(agencyProgress.rank);
                    this.launchIcon.gameObject.SetActive(true);
                    this.progressBar.SetProgress(agencyProgress.start, agencyProgress.progress);
                    this.months.text = agencyProgress.monthsRemaining.ToString();
                    this.months.gameObject.SetActive(true);
                    break;
                case EAgencyProgress.LaunchedInProgress:
                    this.icon.sprite = ViewData.GetMilestoneAwardSprite(agencyProgress.rank);
                    this.launchIcon.gameObject.SetActive(false);
                    this.progressBar.SetProgress(agencyProgress.start, agencyProgress.progress);
                    this.months.text = agencyProgress.monthsRemaining.ToString();
                    this.months.gameObject.SetActive(true);
                    break;
                case EAgencyProgress.Complete:
                    this.icon.sprite = ViewData.GetMilestoneAwardSprite(agencyProgress.rank);
                    this.launchIcon.gameObject.SetActive(false);
                    this.progressBar.SetProgress(agencyProgress.start, agencyProgress.progress);
                    // Complete keeps the bar filled from start and progress but hides the month
                    // count.
                    this.months.gameObject.SetActive(false);
                    break;
            }
        }

        public Tween GetTween()
        {
            // Builds the pulse used by the tween synchroniser. The two icons change colour in
            // step, joined segment by segment.
            Sequence sequence = DOTween.Sequence();

            // Sets the start colour at once so the first frame does not show white before the
            // sequence plays.
            this.icon.color = this.highlightColorFrom;
            this.launchIcon.color = this.highlightColorFrom;
            float segmentTime = this.highlightTime / 2f;

            // Infinite Yoyo loops. With highlightTime 2, each segment lasts 1 s, one pass lasts 2
            // s, and every other loop plays the pass in reverse.
            sequence.SetLoops(-1, LoopType.Yoyo);
            // Zero-length tweens at time 0 put both icons back to From at the start of every loop.
            sequence.Insert(0f, this.icon.DOColor(this.highlightColorFrom, 0f));
            sequence.Insert(0f, this.launchIcon.DOColor(this.highlightColorFrom, 0f));
            sequence.Append(this.icon.DOColor(this.highlightColorTo, segmentTime));
            sequence.Join(this.launchIcon.DOColor(this.highlightColorTo, segmentTime));
            sequence.Append(this.icon.DOColor(this.highlightColorFrom, segmentTime));
            sequence.Join(this.launchIcon.DOColor(this.highlightColorFrom, segmentTime));

            return sequence;
        }

        public void ResetTween()
        {
            // Restores defaultColor, not the white that SetAgencyProgress sets.
            this.icon.color = this.defaultColor;
            this.launchIcon.color = this.defaultColor;
        }

        /// <summary>
        /// Implemented explicitly, so it is reached only through the IDataBinding interface.
        /// </summary>
        AgencyProgress IDataBinding<AgencyProgress>.GetBinding()
        {
            return this.agencyProgress;
        }
    }
}
