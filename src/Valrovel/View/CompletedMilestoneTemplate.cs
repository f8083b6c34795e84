/*
 * Fills one row of a completed-milestone list with an award sprite picked by rank, the agency's
 * localised name and a date formatted from the turn number, then shows the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CompletedMilestoneTemplate : MonoBehaviour
    {
        [SerializeField] Image milestoneSprite;

        [SerializeField] TextSetter agencyName;
        [SerializeField] TextSetter date;

        /// <summary>
        /// Setup reads rank, agency and turn; isAI is not read here.
        /// </summary>
        public struct Data 
        {
            public Agency agency;
            public int turn;
            public int rank;
            public bool isAI;
        }

        public void Setup(Data data)
        {
            milestoneSprite.sprite = ViewData.GetMilestoneAwardSprite(data.rank);
            agencyName.text = data.agency.NameLocalised;
            date.text = Valrovel.Data.instance.FormatDate(data.turn);
            gameObject.SetActive(true);
        }
    }
}
