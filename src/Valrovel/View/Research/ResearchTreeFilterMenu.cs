/*
 * Slide-out menu that lists the current mission and any planned missions as selectable filter
 * entries, with a tinted click-blocker behind it. Initialise must run before Refresh and Display.
 * Refresh rebuilds the entries and stores the state, which Display then uses to re-tick each entry
 * whenever the menu opens. Opening and closing run as one DOTween sequence that moves the panel
 * and fades the blocker together, and onFilterActive listeners are told of each change.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Research
{
    public class ResearchTreeFilterMenu : MonoBehaviour
    {
        [Header("Missions")]
        [SerializeField] private GameObject currentMissionObject;
        [SerializeField] private GameObject plannedMissionsObject;
        [SerializeField] private RectTransform missionsParent;
        [SerializeField] private ResearchTreeFilterMission currentMissionItem;

        [Header("Interaction")]
        [SerializeField] private Button hideButton;
        [SerializeField] private Button clearButton;

        [Header("Blocker")]
        [SerializeField] private Image menuBlocker;
        [SerializeField] private Button menuBlockerInteraction;

        [Header("Animation")]
        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;
        [SerializeField] private float activeOpacity = 0.15f;

        private RectTransform rectTransform;
        private ResearchTreeFilter filter;
        private ResearchTreeState state;

        private SimplePooler<ResearchTreeFilterMission> missionsPooler;

        private Tween tween;

        public delegate void OnActivateFilter(bool b);
        public event OnActivateFilter onFilterActive;

        public bool IsActive { get; private set; }

        public void Initialise(ResearchTreeFilter filter)
        {
            this.filter = filter;
            rectTransform = (RectTransform)transform;

            // The current-mission item is the template for planned-mission entries. Each pooled
            // copy gets the filter through the callback, while the template itself is initialised
            // directly.
            missionsPooler = new SimplePooler<ResearchTreeFilterMission>(currentMissionItem, missionsParent, 0, (ResearchTreeFilterMission i) => { i.Initialise(filter); });
            currentMissionItem.Initialise(filter);

            menuBlockerInteraction.onClick.AddListener(() => { Display(false); });
            hideButton.onClick.AddListener(() => { Display(false); });
            clearButton.onClick.AddListener(ClearFilter);

            // The blocker stays enabled; its visibility and clicks are controlled by the fade and
            // raycastTarget in Display.
            menuBlocker.gameObject.SetActive(true);

            // The menu starts closed with no animation. State is still null here, which is fine
            // because items are refreshed only when the menu opens.
            Display(false, true);
        }

        public void Refresh(ResearchTreeState state, Mission currentMission, List<Mission> plannedMissions)
        {
            this.state = state;

            if (currentMission == null)
            {
                currentMissionObject.SetActive(false);
            }
            else
            {
                currentMissionItem.Set(currentMission);
                currentMissionItem.gameObject.SetActive(true);
                currentMissionObject.SetActive(true);
            }

            // Old planned entries are freed before one entry is taken for each planned mission.
            missionsPooler.FreeAll();
            if(plannedMissions == null || plannedMissions.Count == 0)
            {
                plannedMissionsObject.SetActive(false);
            }
            else
            {
                foreach (Mission item in plannedMissions)
                {
                    missionsPooler.Get().Set(item);
                }
                plannedMissionsObject.SetActive(true);
            }
        }

        public void Display(bool active, bool instant = false)
        {
            // Calls made while a sequence is still referenced are ignored, so a second open or
            // close during the animation is dropped. The onComplete handler clears the reference.
            if(tween != null)
            {
                return;
            }

            if(active)
            {
                currentMissionItem.Refresh(state);
                missionsPooler.ForEach((ResearchTreeFilterMission item) => { item.Refresh(state); });
            }

            // When open, the panel sits at anchored x 0; when closed, it is shifted by
            // sizeDelta.x, for example 400 for a sizeDelta.x of 400.
            float x = active ? 0f : rectTransform.sizeDelta.x;
            // Instant calls use a duration of 0 rather than skipping the tween, so they also set
            // tween and block other calls until it completes.
            float t = instant ? 0f : tweenTime;

            menuBlocker.raycastTarget = active;
            menuBlockerInteraction.interactable = active;

            Sequence sequence = DOTween.Sequence();

            sequence.Join(rectTransform.DOAnchorPosX(x, t, false).SetEase(tweenEase));
            sequence.Join(menuBlocker.DOFade(active ? activeOpacity : 0f, t));
            sequence.onComplete += () => { tween = null; };

            tween = sequence;

            // IsActive changes at once, before the animation ends.
            IsActive = active;

            if (onFilterActive != null)
                onFilterActive(active);
        }

        public void ClearFilter()
        {
            if (filter == null)
                return;

            filter.SetFilteredMission(null);
        }
    }
}
