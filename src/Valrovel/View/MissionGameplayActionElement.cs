/*
 * Shows one mission action as a UI element: its localised label, module icon, the resources it
 * takes in and gives out, and animator-driven highlight and disabled states. SetupActionResources
 * builds two name-keyed dictionaries of ResourceElement from the action and, when an event is
 * passed, rewrites them through the mission simulation. It then fills one pooled
 * MissionGameplayActionResourceElement per entry under the in or out parent. Entries whose amount
 * changed join one DOTween sequence that pulses their count text without end. The poolers are
 * created on the first SetupActionResources call, so SetAllResourcesToRemoved needs that call
 * first, while ClearPooler works without it.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

using TMPro;

namespace Valrovel.View
{
    public class MissionGameplayActionElement : MonoBehaviour
    {

        [Header("Animation")]
        [SerializeField] private Animator animator;

        [Header("Text, Icons & Backgrounds")]
        [SerializeField] AutoLocalise actionName;
        [SerializeField] private Image moduleImage;
        [SerializeField] private Image moduleBackground;

        [Header("Dark Mode")]
        [SerializeField] private UIDarkMode darkMode;

        [Header("Resource Parents")]
        [SerializeField] private Transform inParent;
        [SerializeField] private Transform outParent;

        [Header("Resource Template")]
        [SerializeField] private MissionGameplayActionResourceElement resourceTemplate;

        [Header("Events")] 
        public UIOnClicks onClicks;

        /// <summary>
        /// View data for one resource icon: the resource with its amount, how an event changed it,
        /// and whether its count must show even when the amount is one.
        /// </summary>
        public class ResourceElement
        {
            public MissionResource resource;
            public ModifierState state;
            public bool showCount;
            
            /// <summary>
            /// Positive means a smaller amount taken in or a larger amount given out, and Negative
            /// the reverse. New marks a resource that appears only in the event's list.
            /// </summary>
            public enum ModifierState
            {
                None,
                Positive,
                Negative,
                New
            }
        }

        /// <summary>
        /// Looked up through ClientViewer on every access rather than cached.
        /// </summary>
        private MissionGameplayScreen screen => ClientViewer.GetViewElement<MissionGameplayScreen>();
        
        private MonoBehaviourPooler<ResourceElement, MissionGameplayActionResourceElement> inResourcesPooler;
        private MonoBehaviourPooler<ResourceElement, MissionGameplayActionResourceElement> outResourcesPooler;

        /// <summary>
        /// Shared by all count pulses of this element. It is replaced on each setup, so the
        /// previous endless loop is stopped before the pooled elements are reused.
        /// </summary>
        private Sequence sequence;

        /// <summary>
        /// Write-only. SetupActionResources assigns the same label tag from the action name, so
        /// whichever runs last decides the text.
        /// </summary>
        public string Name
        {
            set { actionName.tag = value; }
        }

        public Sprite ModuleIcon
        {
            set
            {
                if (moduleImage != null)
                    moduleImage.sprite = value;
            }
        }

        public Color ModuleIconBackgroundColor
        {
            set
            {
                if (moduleBackground != null)
                    moduleBackground.color = value;
            }
        }

        public bool DarkMode
        {
            set
            {
                // Null-conditional, so an element without a UIDarkMode component ignores the
                // setting.
                darkMode?.SetDarkMode(value);
            }
        }

        public void SetupActionResources(MissionAction action, MissionEvent @event = null, bool isResisted = false)
        {
            actionName.tag = "Mission_Gameplay_Action_" + action.name;
            
            // Created once per element and reused on later setups; Clear then empties whatever the
            // previous setup showed.
            inResourcesPooler = inResourcesPooler ?? new MonoBehaviourPooler<ResourceElement, MissionGameplayActionResourceElement>(resourceTemplate, inParent);
            outResourcesPooler = outResourcesPooler ?? new MonoBehaviourPooler<ResourceElement, MissionGameplayActionResourceElement>(resourceTemplate, outParent);
            inResourcesPooler.Clear();
            outResourcesPooler.Clear();
            // Keeps the template object hidden so only pooled copies show.
            resourceTemplate.gameObject.SetActive(false);
            
            Dictionary<string, ResourceElement> inResources = new Dictionary<string, ResourceElement>();
            Dictionary<string, ResourceElement> outResources = new Dictionary<string, ResourceElement>();
            
            // In amounts are stored as costs, so they must be zero or negative. Positive entries
            // are logged and skipped, and the rest are kept as absolute values, e.g. -3 becomes 3.
            // Add throws if one resource name appears twice.
            foreach (var resource in action.resourcesFrom)
            {
                if (resource.amount > 0)
                {
                    Debug.LogErrorFormat("[Mission Gameplay] Error: In Resource {0} amount is positive (should be negative)", resource.Name);
                    continue;
                }
                int amount = Mathf.Abs(resource.amount);
                inResources.Add(resource.Name, new ResourceElement { resource = new MissionResource(resource.Name, amount), state = ResourceElement.ModifierState.None });
            }
            
            // Out amounts must be zero or positive and keep their sign; negative entries are
            // logged and skipped.
            foreach (var resource in action.resourcesTo)
            {
                if (resource.amount < 0)
                {
                    Debug.LogErrorFormat("[Mission Gameplay] Error: Out Resource {0} amount is negative (should be positive)", resource.Name);
                    continue;
                }
                
                int amount = resource.amount;
                outResources.Add(resource.Name, new ResourceElement { resource = new MissionResource(resource.Name, amount), state = ResourceElement.ModifierState.None });
            }

            // Event amounts are laid over the base dictionaries, so ModifyResourceList can compare
            // old and new values per resource name.
            if (@event != null)
            {
                MissionResource[] additionalResourcesIn = SetupAdditionalResources(action, @event, isResisted, true);
                MissionResource[] additionalResourcesOut = SetupAdditionalResources(action, @event, isResisted, false);
                ModifyResourceList(inResources, additionalResourcesIn, true);
                ModifyResourceList(outResources, additionalResourcesOut, false);
            }
            
            // The previous loop is killed before a new sequence is made, because
            // MapResourcesPooler joins tweens into whatever sequence is current.
            sequence?.Kill();
            sequence = DOTween.Sequence();
            
            inResourcesPooler.SetActive(inResources.Values, false);
            outResourcesPooler.SetActive(outResources.Values, false);

            // Both calls need the new sequence to exist. Their Positive or Negative count tweens
            // are joined, so all of them pulse together.
            MapResourcesPooler(inResourcesPooler);
            MapResourcesPooler(outResourcesPooler);
            
            // -1 loops forever. Yoyo makes each count scale up to textTweenScale and back down,
            // rather than snapping to one at each cycle.
            sequence.SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// Shortcuts and Instances are read as parallel lists, so index i pairs each data entry
        /// with the element that shows it.
        /// </summary>
        private void MapResourcesPooler(MonoBehaviourPooler<ResourceElement, MissionGameplayActionResourceElement> pooler)
        {
            for (int i = 0; i < pooler.Instances.Count; i++)
            {
                ResourceElement shortcut = pooler.Shortcuts[i];
                MissionGameplayActionResourceElement element = pooler.Instances[i];
                SetupResource(shortcut, element);

                // Only changed amounts pulse; None and New entries stay still.
                if (shortcut.state == ResourceElement.ModifierState.Positive || shortcut.state == ResourceElement.ModifierState.Negative)
                {
                    sequence.Join(element.DOTextScale());
                }
            }
        }

        /// <summary>
        /// Marks every in and out icon with the removed overlay without touching amounts. The
        /// poolers must exist, so call this after SetupActionResources.
        /// </summary>
        public void SetAllResourcesToRemoved()
        {
            foreach (MissionGameplayActionResourceElement actionResource in inResourcesPooler.Instances)
            {
                actionResource.Removed = true;
            }

            foreach (MissionGameplayActionResourceElement actionResource in outResourcesPooler.Instances)
            {
                actionResource.Removed = true;
            }
        }

        /// <summary>
        /// Merges event amounts into baseResources by resource name. For a known name, the amount
        /// becomes the absolute event amount, and the sign of the change picks the state. An in
        /// cost going from 3 to 2 gives delta -1 and Positive; an out gain going from 1 to 2 gives
        /// delta 1 and Positive. Unknown names are added as New, using the event's resource object
        /// as it is.
        /// </summary>
        private void ModifyResourceList(Dictionary<string, ResourceElement> baseResources, MissionResource[] additionalResources,  bool isResourcesIn)
        {
            foreach (MissionResource modifiedResource in additionalResources)
            {
                string key = modifiedResource.name;
                if (baseResources.ContainsKey(key))
                {
                    int baseValue = baseResources[key].resource.amount;
                    // Recorded before the amount is overwritten, so a count that was above one
                    // stays visible even when the new amount is one, e.g. 2 reduced to 1 still
                    // shows 1.
                    baseResources[key].showCount = baseValue > 1;
                    baseResources[key].resource.amount = Mathf.Abs(modifiedResource.amount);
                    int delta = (baseResources[key].resource.amount) - baseValue;

                    if (delta == 0) baseResources[key].state = ResourceElement.ModifierState.None;
                    else if (delta < 0) baseResources[key].state = isResourcesIn ? ResourceElement.ModifierState.Positive : ResourceElement.ModifierState.Negative;
                    else baseResources[key].state = isResourcesIn ? ResourceElement.ModifierState.Negative : ResourceElement.ModifierState.Positive;
                }
                else
                {
                    baseResources.Add(key, new ResourceElement { resource = modifiedResource, state = ResourceElement.ModifierState.New });
                }
            }
        }

        /// <summary>
        /// Returns the event's version of one side of action. When not resisted, it is that side of
        /// the simulation's modified action. When resisted, the in side is the action's cost run
        /// through ModifyActionResources with the event's resistCost, and the out side is the
        /// action's unmodified resourcesTo.
        /// </summary>
        private MissionResource[] SetupAdditionalResources(MissionAction action, MissionEvent @event, bool isResisted, bool isResourcesIn)
        {
            MissionGameplaySimulation missionSim = screen.MissionSim;
            MissionResource[] actionResources = isResourcesIn ? action.resourcesFrom : action.resourcesTo;
            MissionResource[] baseActionResources = new MissionResource[actionResources.Length];
            
            for (int i = 0; i < actionResources.Length; i++)
            {
                baseActionResources[i] = actionResources[i].Copy();
            }

            var locResourcesNotMod = isResourcesIn ? missionSim.GetModifiedAction(action, @event).resourcesFrom : missionSim.GetModifiedAction(action, @event).resourcesTo;
            var locResources = isResourcesIn ? missionSim.ModifyActionResources(actionResources, @event.resistCost, false) : action.resourcesTo;
            
            return isResisted ? locResources : locResourcesNotMod;
        }
        
        /// <summary>
        /// Applies one entry to one pooled icon. New entries keep the event's sign, so the absolute
        /// value is taken here.
        /// </summary>
        private static void SetupResource(ResourceElement resource, MissionGameplayActionResourceElement element)
        {
            int amount = Mathf.Abs(resource.resource.amount);
            // A zero amount shows the removed overlay, and New entries are drawn at half opacity
            // through Potential.
            element.Removed = amount <= 0;
            element.Potential = resource.state == ResourceElement.ModifierState.New;

            // Show without a tween snaps the scale to one. If no sprite is found, Show is not
            // called for this element at all.
            if (ViewData.TryGetResourceSprite(resource.resource.Name, out Sprite sprite))
            {
                element.Show(sprite, false);
            }
            else
            {
                Debug.LogError("[Mission Gameplay Screen] Action Resource sprite not found!");
            }

            // Must follow Show, which hides the count text. A single unit shows no number unless
            // showCount was set in ModifyResourceList.
            if (amount > 1 || resource.showCount)
                element.ShowResourceCount(amount, resource.state);
        }

        /// <summary>
        /// Null-safe, so a parent pooler's cleanup can call it on elements that never ran
        /// SetupActionResources.
        /// </summary>
        public void ClearPooler()
        {
            inResourcesPooler?.Clear();
            outResourcesPooler?.Clear();
        }
        
        /// <summary>
        /// MissionGameplayModuleElement waits on this before writing the disabled flag.
        /// </summary>
        public bool isAnimatorInitialised => animator.isInitialized;
        /// <summary>
        /// Write-only animator parameters; the state machine decides how they look.
        /// </summary>
        public bool disabled
        {
            set { animator.SetBool("Disabled", value); }
        }
        public bool highlighted
        {
            set { animator.SetBool("Highlighted", value); }
        }
    }
}
