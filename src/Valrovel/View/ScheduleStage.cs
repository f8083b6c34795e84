/*
 * Fills one row of a mission schedule: the stage icon and number, the phase name, and either a
 * "completed" mark or the planned launch month and year.
 */
using Valrovel.View.Elements.MissionGameplay;
using DG.Tweening;
using UnityEngine;

namespace Valrovel.View
{
    public class ScheduleStage : MonoBehaviour
    {
        /// <summary>
        /// Prefix for the launch-date localisation tag; the date's month is appended to it.
        /// </summary>
        private const string LaunchDatePrefixTag = "month_year_";

        [Header("Icon")]
        [SerializeField] private UnityEngine.UI.Image stageIcon;
        [SerializeField] private Sprite incompleteSprite;
        [SerializeField] private Sprite completeSprite;
        [SerializeField] private TextSetter iconText;

        [Header("Stage Info")]
        [SerializeField] private LocalisationVariables localisationVariables;
        [SerializeField] private AutoLocalise phaseName;
        [SerializeField] private AutoLocalise launchDate;
        [SerializeField] private AutoLocalise completed;

        public void Populate(Data.MissionTemplate.Phase stage, bool isComplete, int index, int launchTurn = -1)
        {
            stageIcon.sprite = isComplete ? completeSprite : incompleteSprite;
            // Shown 1-based, so index 0 reads "1".
            iconText.text = (index + 1).ToString();

            // Completed stages set phaseName and then return early. This branch
            // also uses launchDate without the null check used below.
            if (isComplete)
            {
                if (phaseName != null)
                {
                    phaseName.tag = stage.name;
                }
                launchDate.gameObject.SetActive(false);
                completed.gameObject.SetActive(true);
                return;
            }
            
            if (launchDate != null)
            {
                // launchTurn defaults to -1, meaning no planned launch, and the date is hidden.
                // Any turn of 0 or more is turned into a date.
                if (launchTurn > -1)
                {
                    Data.Date date = Data.instance.GetDate(launchTurn);
                    // The month picks the localisation tag, and the year is given as the "year"
                    // variable that the localised text fills in.
                    launchDate.tag = $"{LaunchDatePrefixTag}{date.month}";
                    this.localisationVariables.Set("year", date.year);
                    launchDate.gameObject.SetActive(true);
                }
                else
                {
                    launchDate.gameObject.SetActive(false);
                }
            }

            if (phaseName != null)
            {
                phaseName.tag = stage.name;
            }

            // Incomplete stages always hide the completed mark, so a reused row does not keep it.
            completed.gameObject.SetActive(false);
        }
    }
}
