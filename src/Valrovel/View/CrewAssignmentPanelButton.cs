/*
 * Shows one crew slot: a portrait, short name and trait for a valid crew member, or an empty state
 * otherwise. Left single and double clicks are forwarded with the crew member to the stored
 * callbacks. On selection, the inner button is selected again after a delay if it was not selected
 * when the event arrived.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valrovel.Model;
using Valrovel.Model.AstronautTraits;

namespace Valrovel.View
{
    public class CrewAssignmentPanelButton : MonoBehaviour, IPointerClickHandler, ISelectHandler
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private GameObject filledObject;
        [SerializeField]
        private GameObject emptyObject;
        [SerializeField]
        private Image crewPortrait;
        [SerializeField]
        private TextSetter crewName;
        [SerializeField]
        private AutoLocalise crewTalent;

        private CrewMember crewMember;

        private Action<CrewMember> onClick;
        private Action<CrewMember> onDoubleClick;

        public void SetCrewMember(CrewMember crewMember, Action<CrewMember> onClick = null, Action<CrewMember> onDoubleClick = null)
        {
            this.crewMember = crewMember;
            this.onClick = onClick;
            this.onDoubleClick = onDoubleClick;

            if (crewMember.isValid)
            {
                // The button can be used only when a click handler was supplied.
                button.interactable = onClick != null;
                filledObject.SetActive(true);
                emptyObject.SetActive(false);

                if (crewName)
                {
                    crewName.text = crewMember.ShortName;
                }

                // The portrait stays hidden until the icon callback delivers a sprite, so a
                // previous member's image is not shown meanwhile.
                crewPortrait.enabled = false;
                ViewData.instance.GetCrewMemberIcon(crewMember, sprite =>
                {
                    crewPortrait.sprite = sprite;
                    crewPortrait.enabled = true;
                });

                if(crewTalent)
                {
                    SetCrewTalent(crewMember.Trait);
                }
            }
            else
            {
                button.interactable = false;
                filledObject.SetActive(false);
                emptyObject.SetActive(true);
            }
        }

        private void SetCrewTalent(AstronautTrait talent)
        {
            // Trait_None hides the talent label instead of showing a tag.
            if(talent.Id == AstronautTrait.TraitId.Trait_None)
            {
                crewTalent.gameObject.SetActive(false);
                return;
            }

            crewTalent.gameObject.SetActive(true);
            crewTalent.tag = talent.LocalisationTag();
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Captured now, because the delayed action runs later and must act on the state at the
            // moment of selection.
            var forceSelection = !button.IsSelected();

            MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, () =>
            {
                if (forceSelection)
                {
                    button.Select();
                    button.OnSelect(null);
                }
            });
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only left clicks on an interactable button are handled.
            if (eventData.button != PointerEventData.InputButton.Left || !button.interactable)
                return;

            if (eventData.clickCount == 1 && onClick != null)
            {
                onClick(crewMember);
            }

            // clickCount rises with each click of a double click, so the first click fires onClick
            // and the second fires onDoubleClick.
            if (eventData.clickCount == 2 && onDoubleClick != null)
            {
                onDoubleClick(crewMember);
            }
        }
    }
}
