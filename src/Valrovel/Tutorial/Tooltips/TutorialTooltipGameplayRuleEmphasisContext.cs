/*
 * Produces the body text of a gameplay rule tooltip for a bound MissionResourceModifier. It uses
 * the same five-type search as the header context, so header and body describe the same
 * sub-modifier. IsValid accepts only modifiers that contain such a sub-modifier.
 * GetLocalisationTag then returns the rule's content key together with named arguments taken from
 * that sub-modifier.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A specialized context used to display the content of gameplay rule tooltips.
    /// </summary>
    public class TutorialTooltipGameplayRuleEmphasisContext : TutorialTooltipEmphasisContext
    {
        [NonSerialized] public MissionResourceModifier modifier;

        public override string GetLocalisationTag(out object[] args)
        {
            args = null;
            if (modifier == null)
                return string.Empty;

            // This type list is repeated in IsValid and in the header context, so adding a rule
            // type means updating all three predicates together, or header, body and validity will
            // disagree.
            MissionResourceModifier.Modifier subModifier = modifier.modifiers == null ? null : Array.Find(modifier.modifiers, (MissionResourceModifier.Modifier m) =>
            m.type == MissionResourceModifier.Modifier.EType.Decaying || m.type == MissionResourceModifier.Modifier.EType.Ephemeral ||
            m.type == MissionResourceModifier.Modifier.EType.Generating || m.type == MissionResourceModifier.Modifier.EType.Replenish ||
            m.type == MissionResourceModifier.Modifier.EType.Fluctuating);

            if (subModifier == null)
                return $"Tooltip_MissionGameplay_Resource_{modifier.resourceName}";

            // Arguments are name/value pairs in sequence: the localised resource name, then the
            // sub-modifier's amount, min and max under value, valueMin and valueMax.
            args = new object[] {
            "resource", ScriptableObjectSingleton<Localisation>.instance.Localise($"Tooltip_MissionGameplay_Resource_{modifier.resourceName}"),
            "value", subModifier.amount, "valueMin", subModifier.min, "valueMax", subModifier.max };

            return $"Tooltip_Gameplay_Rule_{subModifier.type}_Content";
        }

        public override bool IsValid()
        {
            if (modifier == null || modifier.modifiers == null)
                return false;

            // True only when a rule sub-modifier exists, so for any modifier that passes,
            // GetLocalisationTag takes the rule branch rather than the resource-name fallback.
            return Array.Find(modifier.modifiers, (MissionResourceModifier.Modifier m) =>
                m.type == MissionResourceModifier.Modifier.EType.Decaying || m.type == MissionResourceModifier.Modifier.EType.Ephemeral ||
                m.type == MissionResourceModifier.Modifier.EType.Generating || m.type == MissionResourceModifier.Modifier.EType.Replenish ||
                m.type == MissionResourceModifier.Modifier.EType.Fluctuating) != null;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(MissionResourceModifier) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            modifier = binding.TryGetValue<MissionResourceModifier>();
        }
    }
}
