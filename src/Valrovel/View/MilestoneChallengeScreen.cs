/*
 * On each refresh, runs the base refresh and then rebuilds the milestone challenge panel from the
 * agency the view holds.
 */
using UnityEngine;


namespace Valrovel.View
{

    public class MilestoneChallengeScreen : AstroViewElement
    {
        [SerializeField] MilestoneChallengeElement milestoneChallenge;

        
        protected override void _Refresh()
        {
            base._Refresh();
            milestoneChallenge.Setup(agency, clientViewer);
        }
    }
}
