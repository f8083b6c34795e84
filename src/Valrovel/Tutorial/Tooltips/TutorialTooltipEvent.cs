/*
 * Shows a tooltip for its own RectTransform while the pointer is over it and hides the tooltip on
 * exit, on click or when disabled. Before showing, it binds the optional DataBinding to itself so
 * the tooltip's contexts can read live values. The Enabled flag gates the pointer handlers but not
 * OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public bool Enabled { get; set; } = true;

        [SerializeField]
        private TutorialTooltipData data;
        [SerializeField]
        private DataBinding dataBinding;

        [SerializeField]
        private bool propagateEventUpHierarchy;
        [SerializeField]
        private bool preventObscuringContext = true;
        [SerializeField]
        private bool overrideWidth;
        [SerializeField]
        private float overrideWidthSize = 620.0f;

        public DataBinding DataBinding => this.dataBinding;

        /// <summary>
        /// Returns null when no tooltip asset is assigned.
        /// </summary>
        public List<BaseTutorialTooltipContext> Context => this.data != null ? this.data.tooltipContext : null;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!this.Enabled)
            {
                return;
            }

            if (this.dataBinding != null)
            {
                this.dataBinding.Bind(this);
            }

            if (this.overrideWidth)
            {
                // The override size or -1 is passed on; TutorialTooltipElement.Set treats any
                // width of zero or less as its default width.
                TutorialTooltipManager.Show(this.transform as RectTransform, this.data, this.dataBinding, this.preventObscuringContext, this.overrideWidthSize);
            }
            else
            {
                TutorialTooltipManager.Show(this.transform as RectTransform, this.data, this.dataBinding, this.preventObscuringContext, -1.0f);
            }            
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!this.Enabled)
            {
                return;
            }

            TutorialTooltipManager.Hide();
        }

        public void OnDisable()
        {
            // Passes its own rect, unlike the pointer handlers, and runs even when Enabled is
            // false.
            TutorialTooltipManager.Hide(this.transform as RectTransform);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!this.Enabled)
            {
                return;
            }

            TutorialTooltipManager.Hide();

            // Because this object handles the click itself, the event is re-sent from the parent
            // upward so an ancestor click handler still receives it.
            if (this.transform.parent != null && this.propagateEventUpHierarchy)
            {
                ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
                eventData.Reset();
            }
        }

        public void SetTooltipData(TutorialTooltipData _data)
        {
            this.data = _data;
        }
    }
}
