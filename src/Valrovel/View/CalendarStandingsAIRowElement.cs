/*
 * Shows one rival agency's row in the standings list: its emblem, a state icon showing how far the
 * agency has got with the mission, an optional launch icon and months-remaining count, and an
 * alternating background shade. CalendarStandingsElement fills it through SetAgencyProgress and
 * passes rows in the launching states to a tween synchroniser, which uses GetTween and ResetTween
 * to pulse their icons. The stored progress is exposed through the data-binding interface.
 */
using System.Linq;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Elements.MissionGameplay;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CalendarStandingsAIRowElement : MonoBehaviour, ITweenSync, IDataBinding<AgencyProgress>
    {
        /// <summary>
        /// Rows alternate A and B to pick backgroundAlphaA or backgroundAlphaB.
        /// </summary>
        public enum EBackgroundType
        {
            A,
            B
        }

        [Header("Icons")]
        [SerializeField] private Image agencyIcon;
        [SerializeField] private Image icon;
        [SerializeField] private Image launchIcon;
        [SerializeField] private Sprite iconNotResearched;
        [SerializeField] private Sprite iconResearched;
        [SerializeField] private Sprite iconPlanning;
        [SerializeField] private Sprite iconLaunching;
        
        [Header("Text")]
        [SerializeField] private TextSetter months;
        
        [Header("Icon Animation")]
        public Color defaultColor;
        public Color highlightColorFrom;
        public Color highlightColorTo;
        public float highlightTime;

        [Header("Background")]
        [SerializeField] private Image background;
        [SerializeField] private float backgroundAlphaA;
        [SerializeField] private float backgroundAlphaB;

        private AgencyProgress agencyProgress;
        
        /// <summary>
        /// Fills the row for one agency's progress; backgroundType only sets the background's
        /// alpha.
        /// </summary>
        public void SetAgencyProgress( AgencyProgress agencyProgress, EBackgroundType backgroundType )
        {
            // The emblem is replaced only when TryGetSprite succeeds; otherwise the image keeps
            // whatever sprite it already had.
            if ( agencyProgress.agency.TryGetSprite( out var sprite, true ) )
            {
                agencyIcon.sprite = sprite;
            }
            
            this.agencyProgress = agencyProgress;
            // Tints are set to white on every fill, because GetTween writes highlight colours onto
            // the same images directly.
            icon.color = Color.white;    
            launchIcon.color = Color.white;
            // Months remaining are shown for Scheduled, ScheduledSinglePhase and
            // LaunchedInProgress; only ScheduledSinglePhase shows the launch icon;
            // ScheduledSinglePhase, LaunchedInProgress and Complete use the rank award sprite
            // instead of a fixed icon.
            switch ( agencyProgress.state )
            {
                case EAgencyProgress.NotResearched:
                    icon.sprite = iconNotResearched;
                    launchIcon.gameObject.SetActive( false );
                    months.gameObject.SetActive( false );
                    break;
                case EAgencyProgress.ResearchedButNotPlanning:
                    icon.sprite = iconResearched;
                    launchIcon.gameObject.SetActive( false );
                    months.gameObject.SetActive( false );
                    break;
                case EAgencyProgress.PlanningNotScheduled:
                    icon.sprite = iconPlanning;
                    launchIcon.gameObject.SetActive( false );
                    months.gameObject.SetActive( false );
                    break;
                case EAgencyProgress.Scheduled:
                    icon.sprite = iconLaunching;
                    launchIcon.gameObject.SetActive( false );
                    months.text = agencyProgress.monthsRemaining.ToString();
                    months.gameObject.SetActive( true );
                    break;
                case EAgencyProgress.ScheduledSinglePhase:
                    icon.sprite = ViewData.GetMilestoneAwardSprite( agencyProgress.rank );
                    launchIcon.gameObject.SetActive( true );
                    months.text = agencyProgress.monthsRemaining.ToString();
                    months.gameObject.SetActive( true );
                    break;
                case EAgencyProgress.LaunchedInProgress:
                    icon.sprite = ViewData.GetMilestoneAwardSprite( agencyProgress.rank );
                    launchIcon.gameObject.SetActive( false );
                    months.text = agencyProgress.monthsRemaining.ToString();
                    months.gameObject.SetActive( true );
                    break;
                case EAgencyProgress.Complete:
                    icon.sprite = ViewData.GetMilestoneAwardSprite( agencyProgress.rank );
                    launchIcon.gameObject.SetActive( false );
                    months.gameObject.SetActive( false );
                    break;
            }

            // Only the alpha changes; the background keeps its colour channels.
            var col = background.color;
            col.a = backgroundType == EBackgroundType.A ? backgroundAlphaA : backgroundAlphaB;
            background.color = col;
        }
        
        /// <summary>
        /// Builds an endless yoyo sequence that snaps both icons to the start colour, blends them
        /// to the end colour and back. Example: highlightTime 2 gives a one-second leg each way.
        /// </summary>
        public Tween GetTween()
        {
            var seq = DOTween.Sequence();
            icon    .color = highlightColorFrom;
            launchIcon.color = highlightColorFrom;

            var speed = highlightTime / 2;
            seq.SetLoops( -1, LoopType.Yoyo )
               .Insert( 0, icon      .DOColor( highlightColorFrom, 0 ) )
               .Insert( 0, launchIcon.DOColor( highlightColorFrom, 0 ) )
               .Append( icon      .DOColor( highlightColorTo  , speed ) )
               .Join  ( launchIcon.DOColor( highlightColorTo  , speed ) )
               .Append( icon      .DOColor( highlightColorFrom, speed ) )
               .Join  ( launchIcon.DOColor( highlightColorFrom, speed ) );
            return seq;           
        }

        /// <summary>
        /// Used when the pulse is dropped, leaving both icons in defaultColor rather than
        /// mid-blend.
        /// </summary>
        public void ResetTween()
        {
            icon     .color = defaultColor;
            launchIcon.color = defaultColor;
        }

        AgencyProgress IDataBinding<AgencyProgress>.GetBinding()
        {
            return agencyProgress;
        }
    }
}
