/*
 * Drives the launch-day screen for one mission. AstroInitialise wires the continue button and
 * input actions, Setup fills the mission details and button label, and Animate runs a coroutine
 * that plays a scene playable and then this screen's UI playable before the footer changes from a
 * skip prompt to a dismiss prompt. Input then goes to one of three routes: skip the animation,
 * exit to notifications or the default context, or fade into the launch context. Continue and Exit
 * use scenePlayable, which only Animate assigns, so Animate must run before they can be used.
 */
using UnityEngine;
using UnityEngine.Playables;
using Valrovel.Tutorial.Tooltips;
using System.Collections;

namespace Valrovel.View
{
    public class LaunchDayScreen : AstroViewElement, IDataBinding<Mission>
    {
        [Header("Details")]
        [SerializeField] MissionSidebarLaunchInfo launchInfo;
        [SerializeField] MissionDifficultyRatingElement difficultyRating;

        [Header("Animation")]
        [SerializeField] PlayableDirector playable;
        [Tooltip("The amount of time before the UI playable starts playing")]
        [SerializeField] float playableWaitTime = 3f;

        [Header("Continue Button")]
        [SerializeField] UnityEngine.UI.Button continueButton;
        [SerializeField] AutoLocalise continueText;

        [Header("Footer")]
        [SerializeField] AutoLocalise footerMessage;


        PlayableDirector scenePlayable;
        Coroutine routine;

        Mission mission;
        bool exiting;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // The Skip action goes to DismissOrSkip. Additional action 1 presses the continue
            // button only when it is enabled.
            continueButton.onClick.AddListener(Continue);
            SetAction(UIAction.Skip, DismissOrSkip);
            SetAction(UIAction.Navigate_Additional_Action_1, () => { InvokeIfEnabled(continueButton); });

            launchInfo.AstroInitialise(astroController);
        }
        public void Animate(float startTime, PlayableDirector scenePlayable)
        {
            this.scenePlayable = scenePlayable;

            // The footer's localisation key shows the skip prompt while the animation runs.
            // RunAnimation or a skip later swaps it for the dismiss prompt.
            footerMessage.tag = "MissionReady_PressToSkip";

            routine = StartCoroutine(RunAnimation(startTime, scenePlayable));
        }
        /// <summary>
        /// The sequence is: wait startTime, start the scene, wait playableWaitTime, start the UI,
        /// then wait the UI's duration. With startTime 1, the default wait of 3 and a 2-second UI
        /// clip, the UI starts about 4s in and the footer changes about 6s in.
        /// </summary>
        IEnumerator RunAnimation(float startTime, PlayableDirector scenePlayable)
        {
            scenePlayable.gameObject.SetActive(true);
            // One frame passes after activation before the playables are rewound.
            yield return null;

            if (scenePlayable != null)
            {
                scenePlayable.time = 0;
                // Both playables are rewound to their first frame before playing, so nothing shows
                // a stale frame during the initial wait.
                scenePlayable.DeferredEvaluate();
            }
            if (playable != null)
            {
                playable.time = 0;
                playable.DeferredEvaluate();
            }

            yield return Wait(startTime);

            //play scene playable
            if (scenePlayable != null)
            {
                scenePlayable.Play();
            }

            yield return Wait(playableWaitTime);

            //play UI playable after a set time
            if (playable != null)
            {
                playable.Play();
            }

            yield return Wait((float)playable.duration);

            footerMessage.tag = "MissionReady_PressToDismiss";

            // A null routine tells DismissOrSkip that the animation has finished, so the next Skip
            // exits instead of skipping.
            routine = null;
        }
        static IEnumerator Wait(float time)
        {
            // Time advances by scaled Time.deltaTime once per frame. A time of zero or less yields
            // no frames.
            for (float timer = 0f; timer < time; timer += Time.deltaTime)
                yield return null;        
        }
        public void Setup(Mission mission)
        {
            this.mission = mission;

            launchInfo.SetMission(mission);

            // The flag is cleared so a screen reused for another mission accepts input again.
            exiting = false;


            // Missions with no phases have no difficulty rating to show, so the rating is hidden.
            if (mission.template.PhaseCount == 0)
            {
                difficultyRating.gameObject.SetActive(false);
            }
            else
            {
                difficultyRating.SetDifficultyRating(astroController.simulation.GetMissionDifficulty(mission));
                difficultyRating.gameObject.SetActive(true);
            }

            // This label matches Continue's branch. With pending notifications the button moves on
            // to them, and otherwise it launches.
            continueText.tag = astroController.clientViewer.HasMissionNotifications() ? "ConstructionComplete_NextNotification": "MissionReady_Button_Launch";
        }
        void Continue()
        {
            if (exiting)
                return;

            if (astroController.clientViewer.HasMissionNotifications())
            {
                Exit();
                return;
            }

            // The flag is set before the fade starts, so further presses are ignored while it
            // runs.
            exiting = true;

            //fade and transition to the launch screen, which needs to be set up
            Blackout.instance.FadeInOut(() => 
            {
                scenePlayable.gameObject.SetActive(false);
                astroController.clientViewer.EnterLaunchContext(mission);
            });
        }
        void DismissOrSkip()
        {
            // Once a transition has started, a skip's fade would kill it.
            if (exiting)
                return;

            //while the animation runs, skip both playables to their end behind a short fade
            if (routine != null)
            {
                // Stopping the coroutine keeps its pending waits from later replaying the
                // playables or changing the footer.
                StopCoroutine(routine);

                Blackout.instance.FadeInOut(0.15f, () => 
                {
                    // Each playable is jumped to its duration and evaluated, so it shows its final
                    // frame.
                    scenePlayable.time = scenePlayable.duration;
                    scenePlayable.DeferredEvaluate();

                    playable.time = playable.duration;
                    playable.DeferredEvaluate();

                    footerMessage.tag = "MissionReady_PressToDismiss";

                    routine = null;
                });
                return;
            } 
            
            // While the pointer is over a UI object, Skip does nothing and the click is left to
            // that object.
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                return;

            Exit();
        }
        void Exit()
        {
            // Continue calls Exit directly, so Exit repeats the guard.
            if (exiting)
                return;

            exiting = true;
            
            Blackout.instance.FadeInOut(() =>
            {
                scenePlayable.gameObject.SetActive(false);

                // If showing the pending mission notifications returns false, the view falls back
                // to the default context.
                if (!astroController.clientViewer.ShowMissionNotifications(true))
                {
                    astroController.clientViewer.EnterDefaultContext();
                }
            });
        }

        /// <summary>
        /// Returns the mission from the last Setup call, or null before the first one.
        /// </summary>
        Mission IDataBinding<Mission>.GetBinding() => mission;
    }
}
