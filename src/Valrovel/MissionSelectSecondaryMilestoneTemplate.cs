/*
 * Screen element for a secondary milestone, holding name, points and animator references.
 */
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    public class MissionSelectSecondaryMilestoneTemplate : ScreenElement
    {
        public AutoLocalise milestoneName;
        public TextSetter milestonePoints;
        public Animator animator;
    }
}
