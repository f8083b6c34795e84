/*
 * Milestone row whose write-only setters push values into its labels: victory points go in as an
 * AutoLocalise variable and rank as localised text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    public class MissionSelectMilestoneInfo : MonoBehaviour
    {
        [SerializeField]
        private Image m_iconLocked;

        [SerializeField]
        private Image m_icon;

        [SerializeField]
        private Image m_iconRank;

        [SerializeField]
        private TextSetter m_milestoneName;

        [SerializeField]
        private AutoLocalise m_victoryPoints;

        [SerializeField]
        private TextSetter m_rank;

        [SerializeField]
        private Animator m_milestoneAnimator;

        /// <summary>
        /// Replaces the Image reference, not its sprite.
        /// </summary>
        public Image Icon
        {
            set { m_icon = value; }
        }

        public int VictoryPoints
        {
            // The number is passed as the variable named value rather than written as text.
            set { m_victoryPoints.variables.Set("value", value); }
        }

        public int Rank
        {
            // A rank of 2 looks up the key Mission_Select_Position_2 in the Localisation
            // singleton.
            set { m_rank.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Mission_Select_Position_" + value); }
        }

        public TextSetter MilestoneName
        {
            get { return m_milestoneName; }
            set { m_milestoneName = value; }
        }

        public Animator MilestoneAnimator
        {
            get { return m_milestoneAnimator; }
            set { m_milestoneAnimator = value; }
        }
    }
}
