/*
 * Shows the report screen after a payload or vehicle finishes construction, plays a timed reveal
 * of the report, and then sends the player on to notifications or mission planning. One of the two
 * Setup overloads must run before Animate. Setup fills the header, background, report text,
 * reliability and continue text, and rebuilds activeTraits, the list of trait-effect widgets that
 * the reveal turns on later. Animate starts RunAnimation. That coroutine holds both timelines on
 * their first frame, then starts the scene timeline, then the UI timeline, and pauses the UI
 * timeline to switch on each trait widget in turn. While the coroutine runs, the skip action jumps
 * straight to the end state; after it finishes, the same action leaves the screen. Continue, Exit
 * and DismissOrSkip share the exiting flag, so only one fade-out transition can begin.
 */
using Valrovel.Common.Utilities;
using Valrovel.Model.ConstructionTraits;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ConstructionCompleteScreen : AstroViewElement
    {
        [Header("Header")]
        [SerializeField] private AutoLocalise headerText;
        [SerializeField] private LocalisationVariables headerVariables;

        [Header("Background")]
        [SerializeField] private Image background;
        [SerializeField] private Color backgroundColorPayload;
        [SerializeField] private Color backgroundColorVehicle;

        [Header("Report Header - Payload")]
        [SerializeField] private GameObject payloadHeaderObject;
        [SerializeField] private Image payloadIcon;
        [SerializeField] private AutoLocalise payloadName;
        [SerializeField] private AutoLocalise payloadVariant;

        [Header("Report Header - Vehicle")]
        [SerializeField] private TextSetter vehicleName;

        [Header("Report")]
        [SerializeField] private AutoLocalise reportDesc;
        [SerializeField] private ConstructionReportTraitEffect ctEffect;
        [SerializeField] private ConstructionReportTraitEffect ctEffectAdditional;

        [Header("Continue Button")]
        [SerializeField] private Button continueButton;
        [SerializeField] private AutoLocalise continueText;

        [Header("Construction Report")]
        [SerializeField] private ConstructionReport constructionReport;

        [Header("Animation")]
        [SerializeField] private PlayableDirector playable;
        /// <summary>
        /// Chosen per effect by SetConstructionTraitAnimator according to its polarity; the None
        /// polarity also uses the neutral controller.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController positiveTraitController;
        [SerializeField] private RuntimeAnimatorController neutralTraitController;
        [SerializeField] private RuntimeAnimatorController negativeTraitController;
        /// <summary>
        /// Seconds to wait after switching on each trait widget before the next one; for example,
        /// two effects at 0.5 spend 1 second here while the UI timeline is paused.
        /// </summary>
        [SerializeField] private float traitAnimationDuration;
        [Tooltip("The amount of time before the UI playable starts playing")]
        [SerializeField] private float playableWaitTime = 4f;

        [Header("Footer")]
        [SerializeField] private AutoLocalise footerSkipMessage;

        /// <summary>
        /// Trait widgets filled for the current trait, in reveal order: ctEffect first, then
        /// ctEffectAdditional. It holds at most two entries and is cleared on every Setup.
        /// </summary>
        private readonly List<ConstructionReportTraitEffect> activeTraits = new List<ConstructionReportTraitEffect>();
        private PlayableDirector scenePlayable;
        private Mission mission;
        /// <summary>
        /// Non-null only while RunAnimation is in progress or a skip fade is pending; DismissOrSkip
        /// uses it to choose between skipping and dismissing.
        /// </summary>
        private Coroutine routine;
        /// <summary>
        /// Written by whichever Setup overload ran last. It picks the scene controller used for
        /// blend and camera cleanup, and the mission plan state opened by Continue.
        /// </summary>
        private bool isPayload;

        /// <summary>
        /// Set when a fade-out transition begins and cleared only by Setup, so the screen must be
        /// set up again before it reacts to continue or dismiss input.
        /// </summary>
        private bool exiting;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Mouse clicks and the additional navigation action both reach Continue through
            // continueButton, while the skip action goes to DismissOrSkip.
            continueButton.onClick.AddListener(Continue);
            SetAction(UIAction.Skip, DismissOrSkip);
            SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(continueButton));
        }

        public void Animate(float startTime, PlayableDirector scenePlayable)
        {
            this.scenePlayable = scenePlayable;
            // The footer shows the skip prompt while the reveal runs; the end of RunAnimation or a
            // skip switches it to the dismiss prompt.
            footerSkipMessage.tag = "MissionReady_PressToSkip";

            // The handle is kept so DismissOrSkip can stop the reveal part-way through.
            routine = StartCoroutine(RunAnimation(startTime, scenePlayable));
        }

        private IEnumerator RunAnimation(float startTime, PlayableDirector scenePlayable)
        {
            // Waits one frame before touching the timelines.
            yield return null;
            if (scenePlayable != null)
            {
                // Setting time 0, evaluating, then calling Play and Pause shows the first frame of
                // the timeline but holds it still until the timed stages below start it.
                scenePlayable.time = 0;
                scenePlayable.DeferredEvaluate();
                scenePlayable.Play();
                scenePlayable.Pause();
            }
            if (playable != null)
            {
                playable.time = 0;
                playable.DeferredEvaluate();
                playable.Play();
                playable.Pause();
            }

            // After startTime seconds the scene timeline restarts from zero, and the UI timeline
            // follows playableWaitTime seconds later (4 by default).
            yield return Wait(startTime);

            if(scenePlayable != null)
            {
                scenePlayable.time = 0;
                scenePlayable.DeferredEvaluate();
                scenePlayable.Play();
            }

            yield return Wait(playableWaitTime);

            if(playable != null)
            {
                playable.time = 0;
                playable.DeferredEvaluate();
                playable.Play();

                // The UI timeline plays for half a second and then pauses. After another half
                // second the trait widgets appear one by one, and then the timeline resumes.
                yield return Wait(0.5f);
                playable.Pause();
                yield return Wait(0.5f);
                foreach (ConstructionReportTraitEffect effect in activeTraits)
                {
                    effect.gameObject.SetActive(true);
                    yield return Wait(traitAnimationDuration);
                }
                playable.Play();
            }

            // Half a second of the UI timeline has already played, so only the rest is waited out;
            // for example, a 3 second timeline waits 2.5 more seconds after the trait reveal.
            yield return Wait((float)playable.duration - 0.5f);
            SkipCleanup();

            footerSkipMessage.tag = "MissionReady_PressToDismiss";
            // With routine cleared, the next skip input dismisses the screen instead of skipping.
            routine = null;
        }

        /// <summary>
        /// Counts scaled frame time, so a paused time scale stalls the wait. A zero or negative
        /// time finishes without yielding. For example, 0.5 seconds at 60 frames per second takes
        /// about 30 frames.
        /// </summary>
        private static IEnumerator Wait(float time)
        {
            for (float timer = 0; timer < time; timer += Time.deltaTime)
            {
                yield return null;
            }
        }

        public void Setup(Mission mission, Data.Payload payload)
        {
            this.mission = mission;
            // Clears the flag left by an earlier exit so this showing of the screen accepts
            // continue and dismiss input.
            exiting = false;

            isPayload = true;
            headerText.tag = "ConstructionComplete_Header_Payload";
            headerVariables.Set("mission", mission.LocalisationTag());
            background.color = backgroundColorPayload;

            RefreshPayloadHeader(payload);
            payloadHeaderObject.SetActive(true);
            vehicleName.gameObject.SetActive(false);

            ConstructionTrait trait = payload.ConstructionTrait;
            RefreshReport(trait);

            // The payload path uses the reliability as an int directly, while the vehicle overload
            // rounds its value with MathUtility.RoundToInt.
            int reliability = astroController.simulation.GetAgencyPayloadReliability(agency, mission, null);
            constructionReport.SetReliabilityTag("ConstructionComplete_ReliabilityHeader_Payload");
            constructionReport.SetReliability(reliability);
            // When mission notifications are pending, the footer names the next notification,
            // which matches Continue exiting to those notifications.
            continueText.tag = astroController.clientViewer.HasMissionNotifications() ?
                "ConstructionComplete_NextNotification" : "ConstructionComplete_ReportFooter_Payload";
        }

        /// <summary>
        /// Mirrors the payload overload, but shows the vehicle's name text in place of the payload
        /// header object.
        /// </summary>
        public void Setup(Mission mission, Vehicle vehicle)
        {
            this.mission = mission;
            exiting = false;

            isPayload = false;
            headerText.tag = "ConstructionComplete_Header_Vehicle";
            headerVariables.Set("mission", mission.LocalisationTag());
            background.color = backgroundColorVehicle;

            vehicleName.text = vehicle.Name;
            vehicleName.gameObject.SetActive(true);
            payloadHeaderObject.SetActive(false);

            RefreshReport(vehicle.ConstructionTrait);

            int reliability = MathUtility.RoundToInt(astroController.simulation.GetAgencyVehicleReliability(agency, mission));
            constructionReport.SetReliabilityTag("ConstructionComplete_ReliabilityHeader_Vehicle");
            constructionReport.SetReliability(reliability);
            continueText.tag = astroController.clientViewer.HasMissionNotifications() ?
                "ConstructionComplete_NextNotification" : "ConstructionComplete_ReportFooter_Vehicle";
        }

        /// <summary>
        /// The name tag is built from the payload id, as in "Name_" plus the id. A payload without
        /// a variant uses icon index -1 and the localisation tag of a new PayloadStandard.
        /// </summary>
        private void RefreshPayloadHeader(Data.Payload payload)
        {
            payloadName.tag = "Name_" + payload.id;

            if (payload.TryGetVariant(out Model.PayloadVariation.PayloadVariant variant))
            {
                payloadIcon.sprite = ViewData.GetPayloadVariantIcon((int)variant.VariantType);
                payloadVariant.tag = variant.LocalisationTag();
            }
            else
            {
                payloadIcon.sprite = ViewData.GetPayloadVariantIcon(-1);
                payloadVariant.tag = (new Model.PayloadVariation.PayloadStandard()).LocalisationTag();
            }
        }

        /// <summary>
        /// A null trait hides the description and leaves both trait widgets hidden with
        /// activeTraits empty, so the reveal shows no effects.
        /// </summary>
        private void RefreshReport(ConstructionTrait trait)
        {
            if (trait != null)
            {
                reportDesc.tag = trait.LocalisationTag;
                if (trait.JointAgency != null)
                {
                    reportDesc.variables.Set("otherAgency", trait.JointAgency.NameLocalised);
                }
                // Sets crew to an empty string when the trait has no crew member, so the variable
                // is always assigned for the description.
                reportDesc.variables.Set("crew", (trait.CrewMember != null) ? trait.CrewMember.Name : string.Empty);
                reportDesc.gameObject.SetActive(true);

                RefreshConstructionTraitEffects(trait, trait.Effects);
            }
            else
            {
                reportDesc.gameObject.SetActive(false);

                RefreshConstructionTraitEffects(null, null);
            }
        }

        /// <summary>
        /// Always clears activeTraits and hides both widgets first. The first effect fills ctEffect
        /// and the second fills ctEffectAdditional; a list of three effects still gives only two
        /// widgets. The widgets stay hidden until RunAnimation or a skip switches them on.
        /// </summary>
        private void RefreshConstructionTraitEffects(ConstructionTrait trait,
            IList<ConstructionTraitEffect> effects)
        {
            activeTraits.Clear();
            ctEffect.gameObject.SetActive(false);
            ctEffectAdditional.gameObject.SetActive(false);
            if (trait == null || effects == null || effects.Count == 0)
            {
                return;
            }

            ConstructionTraitEffect ctEffectEntry = effects[0];
            ctEffect.Refresh(trait, ctEffectEntry, "");
            SetConstructionTraitAnimator(ctEffect, ctEffectEntry);
            activeTraits.Add(ctEffect);

            if (effects.Count > 1)
            {
                ConstructionTraitEffect ctEffectAdditionalEntry = effects[1];
                ctEffectAdditional.Refresh(trait, ctEffectAdditionalEntry, "");
                SetConstructionTraitAnimator(ctEffectAdditional, ctEffectAdditionalEntry);
                activeTraits.Add(ctEffectAdditional);
            }
        }

        private void SetConstructionTraitAnimator(ConstructionReportTraitEffect traitEffect,
            ConstructionTraitEffect effect)
        {
            // A polarity that matches none of these cases leaves the widget's animator as it was.
            switch (effect.Polarity)
            {
                case ConstructionTraitEffect.EPolarity.None:
                case ConstructionTraitEffect.EPolarity.Neutral:
                    traitEffect.SetAnimator(neutralTraitController);
                    break;
                case ConstructionTraitEffect.EPolarity.Positive:
                    traitEffect.SetAnimator(positiveTraitController);
                    break;
                case ConstructionTraitEffect.EPolarity.Negative:
                    traitEffect.SetAnimator(negativeTraitController);
                    break;
            }
        }

        private void Continue()
        {
            if (exiting)
                return;

            // With notifications pending, Exit shows them. Otherwise the screen fades to
            // MissionControl's planned missions for this mission, at the payload or vehicle plan
            // state. exiting is set before the fade so repeated presses are ignored.
            if (astroController.clientViewer.HasMissionNotifications())
            {
                Exit();
            }
            else
            {
                var planState = isPayload ? MissionPlanScreen.EState.Payload : MissionPlanScreen.EState.Vehicle;
                exiting = true;
                Blackout.instance.FadeInOut(() =>
                {
                    CameraCleanup();
                    MissionControl.Open(MissionControl.EState.PlannedMissions, mission, planState);
                });
            }
        }

        private void DismissOrSkip()
        {
            // Once a transition has started, a skip's fade would kill it.
            if (exiting)
                return;

            // During the reveal: stops the coroutine, then in the callback of a short 0.15 second
            // fade skips the scene's current blend, jumps the UI timeline to its end, shows every
            // trait widget and switches the footer to the dismiss prompt.
            if (routine != null)
            {
                StopCoroutine(routine);
                Blackout.instance.FadeInOut(0.15f, () =>
                {
                    
                    if (isPayload)
                        astroController.scenes.GetController<PayloadCompleteScene>().SkipCurrentBlend();
                    else
                        astroController.scenes.GetController<VehicleHangarScene>().SkipCurrentBlend();
                    
                    playable.time = playable.duration;
                    playable.DeferredEvaluate();
                    foreach (ConstructionReportTraitEffect effect in activeTraits)
                    {
                        effect.gameObject.SetActive(true);
                    }
                    footerSkipMessage.tag = "MissionReady_PressToDismiss";
                    routine = null;
                });
            }
            else
            {
                // After the reveal, a skip input made while the pointer is over a UI object is
                // ignored, so clicking a button does not also dismiss the screen.
                if (EventSystem.current.IsPointerOverGameObject())
                    return;
                
                Exit();
            }
        }

        private void Exit()
        {
            if (exiting)
                return;

            exiting = true;
            // Behind the fade, the matching scene's cameras are cleaned up and mission
            // notifications are shown; if ShowMissionNotifications returns false, the viewer
            // enters its default context.
            Blackout.instance.FadeInOut(() =>
            {
                CameraCleanup();
                if (!astroController.clientViewer.ShowMissionNotifications(true))
                {
                    astroController.clientViewer.EnterDefaultContext();
                }
            });
        }

        /// <summary>
        /// Resets blend modes on the payload or vehicle scene controller, chosen by isPayload; it
        /// runs when the reveal finishes without a skip.
        /// </summary>
        private void SkipCleanup()
        {
            if (isPayload)
                astroController.scenes.GetController<Valrovel.View.PayloadCompleteScene>().ResetBlendModes();
            else
                astroController.scenes.GetController<Valrovel.View.VehicleHangarScene>().ResetBlendModes();
        }
        
        private void CameraCleanup()
        {
            if (isPayload)
                astroController.scenes.GetController<Valrovel.View.PayloadCompleteScene>().CleanupCameras();
            else
                astroController.scenes.GetController<Valrovel.View.VehicleHangarScene>().CleanupCameras();
        }
    }
}
