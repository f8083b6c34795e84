/*
 * Fills the player's standings row from an AgencyProgress: the rank award sprite, months
 * remaining, and, when the progress carries a mission, its duration and the month and year it
 * would finish.
 */
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Elements.MissionGameplay;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CalendarStandingsPlayerRowElement : MonoBehaviour
    {
        [SerializeField] private Image rankIcon;
        [SerializeField] private TextSetter completionDateText;
        [SerializeField] private TextSetter monthsRemainingText;
        [SerializeField] private TextSetter durationText;

        public void SetAgencyProgress( AgencyProgress agencyProgress )
        {
            this.rankIcon.sprite   = ViewData.GetMilestoneAwardSprite( agencyProgress.rank );

            this.monthsRemainingText.text = $"<sprite name=\"Months\"> {agencyProgress.monthsRemaining}";

            var localisation = ScriptableObjectSingleton<Localisation>.instance;
            if ( agencyProgress.mission != null )
            {
                int duration = agencyProgress.mission.Duration;
                // Only durations above one use the plural key: 3 gives the plural, 1 and 0 the
                // singular.
                durationText.text = $"{duration} {localisation.Localise( duration > 1 ? "Month_Plural" : "Month_Singular")}";
                // Completion is the launch turn plus duration converted to a date; launch turn 10
                // with duration 3 uses the date of turn 13.
                var targetDate = Data.instance.GetDate( agencyProgress.mission.launchTurn + duration );
                completionDateText.text = localisation.Localise( $"Month_Year_{targetDate.month}", "year", targetDate.year );
            }
            else
            {
                this.durationText.text       = string.Empty;
                this.completionDateText.text = string.Empty;
            }
        }
    }
}
