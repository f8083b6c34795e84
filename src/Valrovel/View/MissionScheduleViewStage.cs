/*
 * Displays one phase in the mission schedule: its number or a completion icon, sprite styles for
 * complete or incomplete, and a toggle. When the toggle turns on, the stage reports its index to
 * the owning view.
 */
using UnityEngine.UI;
using UnityEngine;


namespace Valrovel.View
{
    public class MissionScheduleViewStage : MonoBehaviour
    {
        [Header("Setup")]
        [SerializeField] Toggle toggle;
        [SerializeField] TextSetter phaseNumber;
        [SerializeField] GameObject iconPhaseComplete;

        [Header("States")]
        [SerializeField] ScriptableSpriteBlock incompleteBlock;
        [SerializeField] ScriptableSpriteBlock completeBlock;
        
        MissionScheduleView view;
        int index;

        public void Set(MissionScheduleView view, int index, bool isComplete)
        {
            this.view = view;
            this.index = index;

            phaseNumber.text = (index + 1).ToString();
            SetCompletionStateVisuals(isComplete);
            // The listener is removed while the toggle is reset, so the reset does not report this
            // stage as active, and then re-added, so a reused instance never holds it twice.
            toggle.onValueChanged.RemoveListener(SetState);
            toggle.isOn = false;
            toggle.onValueChanged.AddListener(SetState);
        }

        public void SetToggle(bool isOn)
        {
            if(isOn)
            {
                toggle.SelectAndSetOn();
            }
            else
                toggle.isOn = false;

        }

        /// <summary>
        /// Only turning on is reported; switching off is ignored, since another stage's turn-on
        /// sets the new index.
        /// </summary>
        void SetState(bool isOn)
        {
            if (isOn)
            {
                view.UpdateActiveInstance(index);
            }
        }

        void SetCompletionStateVisuals(bool isPhaseComplete)
        {
            if(isPhaseComplete)
            {
                completeBlock.ApplyToToggle(toggle);
                iconPhaseComplete.SetActive(true);
                phaseNumber.gameObject.SetActive(false);

            }
            else
            {
                incompleteBlock.ApplyToToggle(toggle);
                iconPhaseComplete.SetActive(false);
                phaseNumber.gameObject.SetActive(true);

            }

        }
    }
}
