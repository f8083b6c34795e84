/*
 * Defines a tooltip asset that pairs a list of content contexts with an on/off switch and a list
 * of validators. A tooltip counts as valid only when it is enabled and every non-null validator
 * accepts the given agency, simulation and optional mission. The add helpers create context and
 * validator instances from a runtime type and append them to these lists. The remove helpers take
 * entries back out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Tutorial Tooltip", menuName = "Tutorial/Tutorial Tooltip")]
    public class TutorialTooltipData : ScriptableObject
    {
        [Header("Content")]
        public List<BaseTutorialTooltipContext> tooltipContext = new List<BaseTutorialTooltipContext>();
        
        [Header("Validation")]
        public bool enabled = true;
        public List<Validation.BaseTutorialValidation> validators = new List<Validation.BaseTutorialValidation>();

        /// <summary>
        /// An empty or null validator list counts as valid, so an enabled tooltip with no
        /// validators always passes.
        /// </summary>
        public bool IsValid(Agency agency, View.Simulation simulation, Mission mission = null)
        {
            if (!enabled)
            {
                return false;
            }

            if (validators != null)
            {
                foreach (Validation.BaseTutorialValidation validator in validators)
                {
                    if (validator != null && !validator.IsValid(agency, simulation, mission))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public Validation.BaseTutorialValidation AddValidator(Type type)
        {
            // The `as` cast gives null when the type does not derive from BaseTutorialValidation,
            // and that null is still appended; IsValid skips null entries.
            Validation.BaseTutorialValidation validator = ScriptableObject.CreateInstance(type) as Validation.BaseTutorialValidation;
            validators.Add(validator);

            return validator;
        }

        public void RemoveValidator(Validation.BaseTutorialValidation validator)
        {
            // Remove takes out only the first matching entry, so a validator added twice needs two
            // calls.
            if (validators.Contains(validator))
            {
                validators.Remove(validator);
            }
        }

        public BaseTutorialTooltipContext AddContext(Type type)
        {
            BaseTutorialTooltipContext context = ScriptableObject.CreateInstance(type) as BaseTutorialTooltipContext;
            tooltipContext.Add(context);

            return context;
        }

        public void RemoveContext(BaseTutorialTooltipContext instance)
        {
            if (tooltipContext.Contains(instance))
            {
                tooltipContext.Remove(instance);
            }
        }
    }
}
