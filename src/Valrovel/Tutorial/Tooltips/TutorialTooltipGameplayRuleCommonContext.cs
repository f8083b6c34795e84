/*
 * Builds the header of a gameplay rule tooltip from a bound MissionResourceModifier. The header
 * key depends on the first of the modifier's sub-modifiers whose type is Decaying, Ephemeral,
 * Generating, Replenish or Fluctuating. The subheader and description are always empty, so only
 * the header carries text.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using Valrovel.View;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A specialized context used to display the header of gameplay rule tooltips.
    /// </summary>
    public class TutorialTooltipGameplayRuleCommonContext : TutorialTooltipCommonContext
    {
        [NonSerialized] private MissionGameplaySimulation gameplaySim;
        [NonSerialized] private MissionResourceModifier modifier;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;

            if (modifier == null)
                return string.Empty;

            // Array.Find returns the first match in array order, so when several rule
            // sub-modifiers exist only the earliest one names the header.
            MissionResourceModifier.Modifier subModifier = modifier.modifiers == null ? null : Array.Find(modifier.modifiers, (MissionResourceModifier.Modifier m) =>
            m.type == MissionResourceModifier.Modifier.EType.Decaying || m.type == MissionResourceModifier.Modifier.EType.Ephemeral ||
            m.type == MissionResourceModifier.Modifier.EType.Generating || m.type == MissionResourceModifier.Modifier.EType.Replenish ||
            m.type == MissionResourceModifier.Modifier.EType.Fluctuating);

            // With no rule sub-modifier, the header falls back to the resource's own name key, the
            // same key the emphasis context localises for its resource argument.
            if (subModifier == null)
                return $"Tooltip_MissionGameplay_Resource_{modifier.resourceName}";

            // The enum value's name goes into the key, so a Generating sub-modifier yields
            // Tooltip_Gameplay_Rule_Generating_Header, and each of the five types needs such a
            // key.
            return $"Tooltip_Gameplay_Rule_{subModifier.type}_Header";
        }

        public override string GetSubheaderTag()
        {
            return string.Empty;
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            return string.Empty;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(MissionGameplaySimulation), typeof(MissionResourceModifier) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            gameplaySim = binding.TryGetValue<MissionGameplaySimulation>();
            modifier = binding.TryGetValue<MissionResourceModifier>();
        }
    }
}
