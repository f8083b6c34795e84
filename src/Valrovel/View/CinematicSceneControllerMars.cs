/*
 * Adds a credits timeline to the base cinematic controller. StartCredits stops and hides the
 * current director, then makes the credits director current and plays it from time 0. It needs a
 * current director, which DisableCreditsTimeline sets to null. ContinueCredits removes the credits
 * timeline and switches to the endgame credits scene, fading it in once the switch completes.
 */
using Valrovel;
using UnityEngine;
using UnityEngine.Playables;

namespace Valrovel.View
{
    public class CinematicSceneControllerMars : CinematicSceneController
    {
        [Header("Non-Mission Cinematics")]
        [SerializeField] PlayableDirector scenePlayable;

        public void StartCredits()
        {
            currentPlayableDirector.Stop();
            currentPlayableDirector.gameObject.SetActive(false);
            currentPlayableDirector = scenePlayable;
            currentPlayableDirector.gameObject.SetActive(true);
            currentPlayableDirector.time = 0;
            // Evaluating at time 0 before Play shows the timeline's first frame straight away.
            currentPlayableDirector.DeferredEvaluate();
            currentPlayableDirector.Play();
        }

        public void ContinueCredits()
        {
            DisableCreditsTimeline();
            // The fade is passed as a callback, so it runs on the scene the switch provides.
            astroController.scenes.Switch<EndgameCreditsScene>((scene) => { scene.FadeIn(); });
        }

        /// <summary>
        /// Only acts while the credits timeline is current. Its object is hidden and the
        /// director reference is cleared.
        /// </summary>
        public void DisableCreditsTimeline()
        {
            if (currentPlayableDirector == scenePlayable)
            {
                currentPlayableDirector.Stop();
                currentPlayableDirector.gameObject.SetActive(false);
                currentPlayableDirector = null;
            }
        }
    }
}
