/*
 * Drives one resource row in the mission gameplay resource bar. Setup picks a State, which decides
 * which child widgets show and how the target text is worded, and stores the resource, simulation
 * and bar for later calls. Callers then use UpdateResourceColours to tint the objective as met or
 * unmet, IncrementCurrentValue and GetTween to animate the count, and PulseResource to flash the
 * background while an objective is unmet. In the Radiation state, a callback recomputes the
 * reliability loss label whenever CurrentValue changes.
 */
using System;
using Valrovel.Tutorial;
using Valrovel.Tutorial.Tooltips;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using static Valrovel.Mission;
using static Valrovel.Data;

namespace Valrovel.View.Elements.MissionGameplay
{
    public class MissionGameplayResourceElement : MonoBehaviour, ITweenSync, IDataBinding<Agency>, IDataBinding<MissionResource>,
        IDataBinding<MissionGameplaySimulation>, IDataBinding<MissionResourceModifier>, IDataBinding<MissionGameplayResourcesBar>
    {
        /// <summary>
        /// Standard, Exactly and Range show an objective box; NoTotal, Crew and Radiation do not.
        /// SetState and SetTargetText branch on these values.
        /// </summary>
        public enum State
        {
            Standard,
            NoTotal,
            Exactly,
            Range,
            Crew,
            Radiation
        }

        #region SerializedFields

        [Header("Container")]
        [SerializeField]
        private Image containerBackground;
        [SerializeField] 
        private Color backgroundNegColor;
        [SerializeField]
        private Color defaultBackgroundColor;

        [Header("Objective Box")]
        [SerializeField]
        private Image objectiveBox;
        [SerializeField]
        private Image objectiveTick;
        [SerializeField]
        private Color objectivePosColor;
        [SerializeField] 
        private Color objectiveNegColor;
        [Header("Icon")]
        [SerializeField]
        private Image resourceIcon;

        [Header("Resource")]
        [SerializeField]
        private TextSetter currentText;
        [SerializeField]
        private AutoLocalise targetText;
        [SerializeField]
        private Image resourceArrow;
        [SerializeField]
        private Color resourcePosColor;
        [SerializeField]
        private Color resourceNegColor;
        [SerializeField]
        private Color defaultColor;

        [Header("Animation")]
        [SerializeField]
        private float potentialScale = 1.2f;
        [SerializeField]
        private float potentialTime = 1f;
        [SerializeField]
        private Color potentialColor = Color.white;
        [SerializeField]
        private Color nonPotentialColor = Color.white;
        [SerializeField]
        private float increaseScale = 2f;
        [SerializeField]
        private float increaseTime = 0.1f;
        [SerializeField]
        private float decreaseTime = 0.25f;

        [Header("Radiation")]
        [SerializeField]
        private AutoLocalise reliabilityLoss;
        [SerializeField]
        private Color reliabilityLossColor;

        /// <summary>
        /// Setup enables one of these two events, depending on whether the row is in the Radiation
        /// state.
        /// </summary>
        [Header("Tooltip Events")]
        [SerializeField]
        private TutorialTooltipEvent standardEvent;
        [SerializeField]
        private TutorialTooltipEvent threatEvent;
        #endregion

        /// <summary>
        /// The setter always refreshes the label and runs the value callback. Assigning the field
        /// directly skips both.
        /// </summary>
        public int CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                currentText.text = value.ToString();
                onCurrentValueUpdated?.Invoke(currentValue);
            }
        }

        /// <summary>
        /// Set only for the Radiation state, and cleared on every Setup so a reused row drops an
        /// old callback.
        /// </summary>
        private Action<int> onCurrentValueUpdated;

        private MissionResource resource;
        private int currentValue;
        private MissionGameplaySimulation sim;
        private MissionGameplayResourcesBar resources;
        private State state;
        /// <summary>
        /// Kept so the looping pulse started in PulseResource can be killed later.
        /// </summary>
        private Sequence pulsingSeq;

        public void Setup(State state, MissionGameplaySimulation sim, MissionGameplayResourcesBar resources,  MissionResource resource, int currentValue)
        {

            this.resource = resource;
            this.sim = sim;
            this.resources = resources;
            SetState(state);
            SetResourceSprite(resource.Name);
            
            // Stops any pulse left from an earlier setup of this row before it is reconfigured.
            KillPulseResourceTween();

            onCurrentValueUpdated = null;

            // Specific radiation stuff
            if (state == State.Radiation)
            {
                // The first Volatile modifier supplies the damage per unit, and damage stays 0 if
                // there is none. For example, damage -2 with value 3 gives a loss of -6, shown in
                // reliabilityLossColor. A loss of 0 or more uses defaultColor.
                int damage = 0;
                var modifiers = sim.GetResourceModifiers(resource.name);

                foreach (MissionResourceModifier.Modifier modifier in modifiers)
                {
                    if (modifier.type == MissionResourceModifier.Modifier.EType.Volatile)
                    {
                        damage = modifier.amount;
                        break;
                    }
                }

                onCurrentValueUpdated = val =>
                {
                    int loss = damage * val;
                    reliabilityLoss.variables.Set("value", loss);
                    reliabilityLoss.color = (loss < 0) ? reliabilityLossColor : defaultColor;
                };
            }
            
            // Runs after the callback is assigned, so the radiation label shows the starting
            // value.
            CurrentValue = currentValue;

            SetTargetText(state, sim, resource);

            // Matches only tweens whose id is exactly "finalturnresourcepulse".
            if (DOTween.IsTweening("finalturnresourcepulse"))
            {
                DOTween.Kill("finalturnresourcepulse");
            }

            containerBackground.color = defaultBackgroundColor;

            if (state == State.Radiation)
            {
                // The events are optional and checked for null. The Radiation state enables the
                // threat event instead of the standard one.
                if (standardEvent != null)
                {
                    standardEvent.Enabled = false;
                }

                if (threatEvent != null)
                {
                    threatEvent.Enabled = true;
                }

            }
            else
            {
                if (standardEvent != null)
                {
                    standardEvent.Enabled = true;
                }

                if (threatEvent != null)
                {
                    threatEvent.Enabled = false;
                }

            }
            
        }

        /// <summary>
        /// The tag follows the state name. For example, State.Range gives
        /// "Mission_Gameplay_Target_Range".
        /// </summary>
        private void SetTargetText(State state, MissionGameplaySimulation sim, MissionResource resource)
        {
            targetText.tag = $"Mission_Gameplay_Target_{state}";
            switch (state)
            {
                case State.Standard:
                    targetText.variables.Set("targetCount", resource.amount);
                    break;
                case State.Exactly:
                    // Only the first Precision modifier is used. If there is none, targetCount is
                    // not set here.
                    foreach (MissionResourceModifier.Modifier modifier in sim.GetResourceModifiers(resource.name))
                    {
                        if (modifier.type == MissionResourceModifier.Modifier.EType.Precision)
                        {
                            targetText.variables.Set("targetCount", modifier.amount);
                            break;
                        }
                    }
                    break;
                case State.Range:
                    // The first PrecisionRange modifier supplies both the min and max variables.
                    foreach (MissionResourceModifier.Modifier modifier in sim.GetResourceModifiers(resource.name))
                    {
                        if (modifier.type == MissionResourceModifier.Modifier.EType.PrecisionRange)
                        {
                            targetText.variables.Set("min", modifier.min, "max", modifier.max);
                            break;
                        }
                    }
                    break;
                case State.NoTotal:
                    break;
                case State.Crew:
                    targetText.variables.Set("targetCount", resource.amount);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fixes which widgets show: objective states show the box, arrow and target; NoTotal hides
        /// them all; Crew shows only the target; Radiation shows the arrow and the reliability
        /// loss.
        /// </summary>
        private void SetState(State state)
        {
            this.state = state;
            switch (state)
            {
                case State.Standard:
                case State.Exactly:
                case State.Range:
                    objectiveBox.gameObject.SetActive(true);
                    resourceArrow.gameObject.SetActive(true);
                    targetText.gameObject.SetActive(true);
                    reliabilityLoss.gameObject.SetActive(false);

                    break;
                case State.NoTotal:
                    objectiveBox.gameObject.SetActive(false);
                    resourceArrow.gameObject.SetActive(false);
                    targetText.gameObject.SetActive(false);
                    reliabilityLoss.gameObject.SetActive(false);
                    break;
                case State.Crew:
                    objectiveBox.gameObject.SetActive(false);
                    resourceArrow.gameObject.SetActive(false);
                    targetText.gameObject.SetActive(true);
                    reliabilityLoss.gameObject.SetActive(false);
                    break;
                case State.Radiation:
                    objectiveBox.gameObject.SetActive(false);
                    resourceArrow.gameObject.SetActive(true);
                    targetText.gameObject.SetActive(false);
                    reliabilityLoss.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Uses the resource and value stored by Setup and only takes the simulation as an
        /// argument. Only objective states are checked against it.
        /// </summary>
        public void UpdateResourceColours(MissionGameplaySimulation sim)
        {
            switch (state)
            {
                case State.Standard:
                case State.Exactly:
                case State.Range:
                    // Met gives the positive colours and a visible tick; unmet gives the negative
                    // colours and no tick.
                    if (sim.EvaluateResource(resource, currentValue))
                    {
                        objectiveBox.color = objectivePosColor;
                        objectiveTick.color = objectivePosColor;
                        objectiveTick.enabled = true;

                        resourceArrow.color = resourcePosColor;
                        targetText.color = resourcePosColor;
                    }
                    else 
                    {
                        objectiveBox.color = objectiveNegColor;
                        objectiveTick.color = objectiveNegColor;
                        objectiveTick.enabled = false;

                        resourceArrow.color = resourceNegColor;
                        targetText.color = resourceNegColor;
                    }
                    break;
                case State.NoTotal:
                    break;
                case State.Crew:
                    targetText.color = defaultColor;
                    break;
                case State.Radiation:
                    resourceArrow.color = defaultColor;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If no sprite is found, the icon keeps whatever sprite it had before and a log line is
        /// written.
        /// </summary>
        public void SetResourceSprite(string resourceName)
        {
            Sprite sprite;
            if (ViewData.TryGetResourceSprite(resourceName, out sprite))
            {
                resourceIcon.sprite = sprite;
            }
            else
            {
                Debug.Log("[MissionGameplayResourceElement] Resource sprite not found!");
            }
        }

        /// <summary>
        /// Bumps the value, then pops the label. With the defaults, it scales to 2x in 0.1s and
        /// back to 1 in 0.25s. The sequence is not stored.
        /// </summary>
        public void IncrementCurrentValue()
        {
            CurrentValue++;
            Sequence finishSeq = DOTween.Sequence();
            finishSeq
                .Join(currentText.transform.DOScale(increaseScale, increaseTime))
                .Append(currentText.transform.DOScale(1, decreaseTime));
        }

        /// <summary>
        /// Splits potentialTime across two phases. With the defaults, the label scales to 1.2 while
        /// moving to potentialColor in 0.5s, then goes back to scale 1 and nonPotentialColor in
        /// another 0.5s.
        /// </summary>
        public Tween GetTween()
        {
            Sequence seq = DOTween.Sequence();
            float time = potentialTime / 2;
            seq
                .Join(currentText.transform.DOScale(potentialScale, time))
                .Join(currentText.DOColor(potentialColor, time))
                .Append(currentText.transform.DOScale(1, time))
                .Join(currentText.DOColor(nonPotentialColor, time))
            ;
            return seq;
        }

        public void ResetTween()
        {
            // Puts back the scale and background colour that the tweens change.
            currentText.transform.localScale = Vector3.one;
            containerBackground.DOColor(defaultBackgroundColor, 0f);
        }

        /// <summary>
        /// Only objective states pulse. An existing pulse is always killed first, so in the
        /// resolution phase the row ends up still.
        /// </summary>
        public void PulseResource(MissionGameplaySimulation sim, bool isResolutionPhase = false)
        {
            if ((state == State.Standard || state == State.Exactly || state == State.Range))
            {
                KillPulseResourceTween();

                if (isResolutionPhase)
                {
                    return;
                }

                if (!sim.EvaluateResource(resource, currentValue))
                {
                    // Runs one loop every 2.5s: fading to the negative colour over 1s, then from
                    // 1.5s fading back to default over 1s. SetLoops(-1) repeats it until it is
                    // killed.
                    Sequence finishSeq = DOTween.Sequence();
                    // The id includes the resource name, so each row's pulse has its own id.
                    pulsingSeq = finishSeq.SetId("finalturnresourcepulse_" + resource.name);
                    finishSeq
                    .Join(containerBackground.DOColor(backgroundNegColor, 1f))
                    .Insert(1.5f, containerBackground.DOColor(defaultBackgroundColor, 1f))
                    .SetLoops(-1);
                }
            }
        }

        /// <summary>
        /// Null-safe, so it can run before any pulse exists. It also resets scale and colour.
        /// </summary>
        public void KillPulseResourceTween()
        {
            pulsingSeq?.Kill();
            ResetTween();
        }

        /// <summary>
        /// Explicit implementations, so these bound objects can only be reached through the
        /// IDataBinding interfaces.
        /// </summary>
        MissionResource IDataBinding<MissionResource>.GetBinding() => resource;
        MissionGameplaySimulation IDataBinding<MissionGameplaySimulation>.GetBinding() => sim;
        Agency IDataBinding<Agency>.GetBinding() => sim.Mission.agency;
        MissionResourceModifier IDataBinding<MissionResourceModifier>.GetBinding()
        {
            // The call's return value is ignored, and whatever modifier it outputs is handed back.
            resources.UsedInMissionRule(resource, out var modifier);
            return modifier;
        }
        MissionGameplayResourcesBar IDataBinding<MissionGameplayResourcesBar>.GetBinding() => resources;
    }
}
