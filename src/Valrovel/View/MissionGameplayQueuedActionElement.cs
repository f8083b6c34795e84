/*
 * Shows one queued action in the mission gameplay UI: the resource's icon and modifier value, plus
 * either a pulsing power icon for recharge actions or a two-digit queue number. SetResource with
 * the agency, simulation and modifier must run before the data bindings are read, because the
 * MissionResource binding looks up the current resource by the modifier's resource name.
 * Write-only properties set the icon sprites and drive animator bools. Enabling or disabling the
 * element asks the parent action container to reposition its children.
 */
using System;
using System.Linq;
using Valrovel.Tutorial.Tooltips;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;

namespace Valrovel.View
{
    public class MissionGameplayQueuedActionElement : MonoBehaviour, IDataBinding<MissionResource>, IDataBinding<Agency>, IDataBinding<MissionGameplaySimulation>, IDataBinding<MissionResourceModifier>
    {
        [Header("Images")]
        [SerializeField] private Image actionIcon;
        [SerializeField] private Image actionBackground;
        [SerializeField] private CanvasGroup powerIcon;

        [Header("Text")]
        [SerializeField] private TextSetter powerValue;
        [SerializeField] private TextSetter resourceValue;
        [SerializeField] private TextSetter queueNumber;

        [Header("Other")]
        [SerializeField] private Animator animator;
        
        public UIOnClicks onClicks;
        
        [Header("Recharge Icon Animation")]
        [SerializeField] private AnimationCurve animationCurve;

        MissionResourceModifier modifier;
        MissionGameplaySimulation gameplaySimulation;
        Agency agency;

        /// <summary>
        /// Parameter hashes are computed once and shared by all instances for the IsFailing and
        /// Highlighted setters.
        /// </summary>
        private static readonly int failing = Animator.StringToHash("Failing");
        private static readonly int highlighted = Animator.StringToHash("Highlighted");

        public void SetResource(Agency agency, MissionGameplaySimulation gameplaySimulation, MissionResourceModifier modifier)
        {
            this.agency = agency;
            this.gameplaySimulation = gameplaySimulation;
            this.modifier = modifier;

            // The sprite is assigned whether or not the lookup succeeds. The background is
            // replaced only when a custom one exists, so otherwise the previous sprite stays.
            ViewData.TryGetResourceSprite(modifier.resourceName, out var icon);
            actionIcon.sprite = icon;
                
            if (ViewData.TryGetCustomResourceBackground(modifier.resourceName, out var background))
            {
                actionBackground.sprite = background;
            }

            resourceValue.enabled = true;
            
            // Modifier types are checked in a fixed order (Generating, Decaying, Ephemeral,
            // Fluctuating), and the first type found decides the text. For example, a Generating
            // amount of 3 shows "+3", and a Fluctuating range of 1 to 4 shows 1, the range sprite,
            // then 4.
            if (Array.Find(modifier.modifiers, m => m.type == MissionResourceModifier.Modifier.EType.Generating) is { } generatingModifier)
            {
                resourceValue.text = $"+{generatingModifier.amount}";
            }
            else if (Array.Find(modifier.modifiers, m => m.type == MissionResourceModifier.Modifier.EType.Decaying) is { } decayingModifier)
            {
                resourceValue.text = $"{decayingModifier.amount}";
            }
            else if (Array.Find(modifier.modifiers, m => m.type == MissionResourceModifier.Modifier.EType.Ephemeral) is { } ephemeralModifier)
            {
                resourceValue.text = $"<sprite name=SetValueLeft>{ephemeralModifier.amount}<sprite name=SetValueRight>";
            }
            else if (Array.Find(modifier.modifiers, m => m.type == MissionResourceModifier.Modifier.EType.Fluctuating) is { } fluctuatingModifier)
            {
                resourceValue.text = $"{fluctuatingModifier.min}<sprite name=ValueRange>{fluctuatingModifier.max}";
            }
            else
            {
                // No recognised modifier type hides the value text.
                resourceValue.enabled = false;
            }
        }
        
        /// <summary>
        /// A recharge action shows the power icon; any other action shows a one-based, two-digit
        /// queue number, so index 0 gives "01" and index 9 gives "10". Either widget may be
        /// unassigned.
        /// </summary>
        public void SetResource(bool isRechargeAction, int index)
        {
            if (powerIcon != null)
            {
                powerIcon.gameObject.SetActive(isRechargeAction);
                // Sets the alpha at once so the icon does not show a stale value until the next
                // Update.
                TickPowerAlpha();
            }
            if (queueNumber != null)
            {
                queueNumber.gameObject.SetActive(!isRechargeAction);
                if (!isRechargeAction)
                {
                    queueNumber.text = (index + 1).ToString("D2");
                }
            }
        }

        private void TickPowerAlpha()
        {
            
            // Evaluates the curve at absolute game time, so every active power icon pulses in
            // step, and the curve's wrap mode decides whether the pulse repeats.
            powerIcon.alpha = animationCurve.Evaluate(Time.time);
        }

        public void Update()
        {
            // Runs only while the power icon is active in the hierarchy.
            if (powerIcon != null && powerIcon.gameObject.activeInHierarchy)
            {
                TickPowerAlpha();
            }
        }

        public Sprite Icon { set { if (actionIcon != null) actionIcon.sprite = value; } }
        
        public Sprite IconBackgroundSprite { set { if (actionBackground != null) actionBackground.sprite = value; } }
        
        public bool IsFailing { set { if (animator != null) animator.SetBool(failing, value); } }
        
        public bool Highlighted { set { if (animator != null) animator.SetBool(highlighted, value); } }

        private void OnEnable()
        {
            // if this element is responsible for moving things around, 
            // it should probably tell it to if it gets disabled or re-enabled
            var container = GetComponentInParent<MissionGameplayActionContainer>();
            if (container != null)
            {
                container.RefreshChildPositions();
            }
        }
        
        private void OnDisable()
        {
            // if this element is responsible for moving things around, 
            // it should probably tell it to if it gets disabled or re-enabled
            var container = GetComponentInParent<MissionGameplayActionContainer>();
            if (container != null)
            {
                container.RefreshChildPositions();
            }
        }

        MissionResource IDataBinding<MissionResource>.GetBinding()
        {
            // Searches the simulation's current resources by name on every call and returns null
            // when none matches.
            return gameplaySimulation.GetCurrentResources().FirstOrDefault(r => r.Name == modifier.resourceName);
        }

        Agency IDataBinding<Agency>.GetBinding() => agency;

        MissionResourceModifier IDataBinding<MissionResourceModifier>.GetBinding() => modifier;

        MissionGameplaySimulation IDataBinding<MissionGameplaySimulation>.GetBinding() => gameplaySimulation;
    }
}
