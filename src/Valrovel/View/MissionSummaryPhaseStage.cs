/*
 * Drives one stage marker on a mission summary's phase track. Prepare stores the summary's three
 * colours, compares this stage's phase with the mission's current phase index, and sets the icons,
 * colours, number label and width before activating the object. A Standard stage at or below the
 * current index starts completed, with a check and the positive colour. Later stages show their
 * number in the neutral colour. A Launch stage shows the launch icon, coloured by the launch
 * result. AnimateToPositive returns a sequence that swaps the number for the check and tints the
 * stage positive, so Prepare must run first to fill the colours it uses.
 */
using DG.Tweening;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionSummaryPhaseStage : MonoBehaviour
    {
        public enum Type
        {
            Standard,
            Launch,
        }

        [SerializeField]
        private float defaultWidth = 64f;

        [SerializeField]
        private float expandedWidth = 96f;

        [Header ("Icons")]
        [SerializeField]
        private Image iconLaunch;

        [SerializeField]
        private Image iconCheck;

        [SerializeField]
        private GameObject iconCross;

        [SerializeField]
        private TextSetter iconNumber;
        [SerializeField]
        private CanvasGroup iconNumberCg;

        [Header ("Images")]
        [SerializeField]
        private Image imageLine;

        [SerializeField]
        private Image imageAnchorBottom;

        [SerializeField]
        private Image imageFrame;

        [SerializeField]
        private Image imageFramePop;

        [Header ("Sizing")]
        [SerializeField]
        private LayoutElement layoutElement;

        /// <summary>
        /// Filled by Prepare from the summary and read by SetInitialColor and AnimateToPositive;
        /// until Prepare runs they hold the default all-zero colour.
        /// </summary>
        private Color positiveColor;
        private Color neutralColor;
        private Color negativeColor;

        /// <summary>
        /// The width this stage asks of its layout; MissionSummaryProgressTrack adds these up to
        /// place phases along the track.
        /// </summary>
        public float Size => this.layoutElement.preferredWidth;

        public void Prepare (MissionSummary summary, Type type, int phase)
        {
            this.positiveColor = summary.GetPositiveColor ();
            this.neutralColor = summary.GetNeutralColor ();
            this.negativeColor = summary.GetNegativeColor ();

            int previousPhase = summary.Mission.currentPhaseIndex;
            // A Standard stage always counts as successful here; only a Launch stage checks the
            // mission's launch result, which then picks the positive or the negative colour.
            bool launchSuccessful = type != Type.Launch || summary.Mission.launchResult.state == Mission.LaunchResult.State.Success;

            // Setup the icons.
            this.SetInitialIcon (type, phase, previousPhase);

            // Setup the colors.
            this.SetInitialColor (type, phase, previousPhase, launchSuccessful);

            // Do this here, in case the text setter is re-used.
            this.iconNumber.text = phase.ToString ();

            // Set the initial size.
            this.SetSize (type == Type.Launch);

            // Show the stage.
            this.gameObject.SetActive (true);
        }

        public Tween AnimateToPositive ()
        {
            Sequence sequence = DOTween.Sequence ();

            sequence.InsertCallback (0f, () => this.iconCheck.gameObject.SetActive (true));

            // At time zero each element snaps to its starting look: number visible, check
            // transparent at double size, pop frame hidden at normal scale, so the sequence starts
            // from the same state every time it is played.
            sequence.Insert (0f, this.iconNumberCg.DOFade (1f, 0f));
            sequence.Insert (0f, this.iconCheck.DOFade (0f, 0f));
            sequence.Insert (0f, this.iconCheck.transform.DOScale (2f, 0f));
            sequence.Insert (0f, this.imageFramePop.DOFade (0f, 0f));
            sequence.Insert (0f, this.imageFramePop.transform.DOScale (1f, 0f));

            // From 0.05 s the number fades out over 0.1 s while the check fades in and shrinks
            // back to normal size over 0.2 s, finishing at 0.25 s.
            sequence.Insert (0f + 0.05f, this.iconNumberCg.DOFade (0f, 0.1f));
            sequence.Insert (0f + 0.05f, this.iconCheck.DOFade (1f, 0.2f));
            sequence.Insert (0f + 0.05f, this.iconCheck.transform.DOScale (1f, 0.2f));

            // At 0.15 s the line, anchor and frame take on the positive colour within 0.05 s.
            sequence.Insert (0.15f, this.imageLine.DOColor (this.positiveColor, 0.05f));
            sequence.Insert (0.15f, this.imageAnchorBottom.DOColor (this.positiveColor, 0.05f));
            sequence.Insert (0.15f, this.imageFrame.DOColor (this.positiveColor, 0.05f));
            
            // The pop frame becomes opaque at once, then fades out while growing to 1.6 times its
            // size over 0.35 s, so the whole sequence ends at 0.5 s.
            sequence.Insert (0.15f, this.imageFramePop.DOFade (1f, 0f));
            sequence.Insert (0.15f, this.imageFramePop.DOFade (0f, 0.35f));
            sequence.Insert (0.15f, this.imageFramePop.transform.DOScale (1.6f, 0.35f));

            return sequence;
        }

        public void SetSize (bool expanded)
        {
            this.layoutElement.preferredWidth = expanded ? this.expandedWidth : this.defaultWidth;
        }

        private void SetInitialIcon (Type type, int phase, int previousPhase)
        {
            // No branch turns the cross on, so it stays hidden after Prepare.
            this.iconCross.SetActive (false);

            switch (type)
            {
                case Type.Standard:
                {
                    // Example: with previousPhase 2, phases 1 and 2 show the check, while phase 3
                    // shows its number at full alpha; the canvas-group alpha is set as well
                    // because AnimateToPositive fades it.
                    this.iconCheck.gameObject.SetActive (phase <= previousPhase);
                    this.iconLaunch.gameObject.SetActive (false);

                    this.iconNumber.gameObject.SetActive (phase > previousPhase);
                    iconNumberCg.alpha = (phase > previousPhase) ? 1f : 0f;

                    return;
                }

                case Type.Launch:
                {
                    this.iconCheck.gameObject.SetActive (false);
                    this.iconLaunch.gameObject.SetActive (true);
                    this.iconNumber.gameObject.SetActive (false);
                    return;
                }
            }
        }

        private void SetInitialColor (Type type, int phase, int previousPhase, bool launchSuccessful)
        {
            // White is kept only if the type matches neither case.
            Color color = Color.white;
            switch (type)
            {
                case Type.Standard:
                {
                    color = (phase <= previousPhase) ? this.positiveColor : this.neutralColor;
                    break;
                }

                case Type.Launch:
                {
                    color = (launchSuccessful) ? this.positiveColor : this.negativeColor;
                    break;
                }
            }

            this.imageLine.color = color;
            this.imageAnchorBottom.color = color;
            this.imageFrame.color = color;
            // The launch icon takes the same tint even on Standard stages, where it is hidden.
            this.iconLaunch.color = color;

            // A zero-length fade hides the pop frame, so it only appears during the pop in
            // AnimateToPositive.
            this.imageFramePop.DOFade (0f, 0f);
        }
    }
}
