/*
 * Forwards a signal to continue the end credits to the Mars cinematic scene controller assigned in
 * the inspector.
 */
using Valrovel.View;
using UnityEngine;

namespace Valrovel
{
    public class MarsEndgameCreditsSignalManager : MonoBehaviour
    {
        [SerializeField] private CinematicSceneControllerMars cinematicController;
        public void ContinueEndgameCredits()
        {
            cinematicController.ContinueCredits();
        }
    }
}
