/*
 * Screen element for a primary milestone: name, points and animator, plus an also-achieved header
 * and who achieved it.
 */
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    public class MissionSelectPrimaryMilestoneTemplate : ScreenElement
    {
        public AutoLocalise milestoneName;
        public TextSetter milestonePoints;
        public Animator animator;

        public AutoLocalise alsoAchievedHeader;
        public TextSetter achievedBy;
    }
}
