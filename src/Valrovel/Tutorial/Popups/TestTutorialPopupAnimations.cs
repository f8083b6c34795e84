/*
 * Wires six inspector buttons to animation calls on a tutorial popup, an objective list and a
 * single objective element, so those tweens can be triggered by hand. Awake registers every
 * listener, and the handlers forward to the tween methods on those components.
 */
namespace Valrovel.Tutorial.Popups
{
    using Valrovel.Tutorial.Objectives;
    using UnityEngine;
    using UnityEngine.UI; 

    public class TestTutorialPopupAnimations : MonoBehaviour
    {
        [SerializeField]
        private TutorialPopupElement popup = null;

        [SerializeField]
        private TutorialObjectiveList objectives = null;

        [SerializeField]
        private TutorialObjectiveElement objective = null;

        [SerializeField]
        private Button buttonPopupIntroduction = null;

        [SerializeField]
        private Button buttonPopupIn = null;

        [SerializeField]
        private Button buttonPopupOut = null;

        [SerializeField]
        private Button buttonObjectiveIntroduction = null;

        [SerializeField]
        private Button buttonObjectiveOut = null;

        [SerializeField]
        private Button buttonObjectiveComplete = null;

        public void Awake()
        {
            // All six buttons must be assigned; a null one throws here and the listeners after it
            // are never added.
            buttonPopupIntroduction.onClick.AddListener(PopupIntroduction);
            buttonPopupIn.onClick.AddListener(PopIn);
            buttonPopupOut.onClick.AddListener(PopupOut);
            buttonObjectiveIntroduction.onClick.AddListener(ObjectiveIn);
            buttonObjectiveOut.onClick.AddListener(ObjectivesOut);
            buttonObjectiveComplete.onClick.AddListener(ObjectiveComplete);
        }

        public void PopupIntroduction()
        {
            // The introduction button plays the sequenced entrance, not the plain TweenIn used by
            // PopIn.
            popup.TweenSequenceIn();
        }

        public void PopIn()
        {
            popup.TweenIn();
        }

        public void PopupOut()
        {
            popup.TweenOut();
        }

        public void ObjectiveIn()
        {
            // Drives the whole objectives list rather than the single objective element.
            objectives.TweenSequenceIn();
        }

        public void ObjectivesOut()
        {
        }

        public void ObjectiveComplete()
        {
            // Acts on the single objective element, not on the list.
            objective.TweenCompleteObjective();
        }
    }
} 
