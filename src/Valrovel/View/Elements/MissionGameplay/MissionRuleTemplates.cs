/*
 * Displays mission rules for one resource. MissionRulesetTemplate shows the resource's icon, if a
 * sprite exists, and one pooled MissionRuleTemplate row for each modifier except those of type
 * None or Output. Each row turns its Modifier into title and description localisation tags plus
 * variables.
 */
using static Valrovel.Data;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data.MissionResourceModifier;

namespace Valrovel.View.Elements.MissionGameplay
{
    public class MissionRuleTemplate : MonoBehaviour
    {
        [SerializeField] private AutoLocalise ruleTitle = default;
        [SerializeField] private AutoLocalise ruleDesc = default;
        [SerializeField] private LocalisationVariables variables = default;

        public void Populate(Modifier modifier, string resource)
        {
            // Tags are built from the enum name; a Precision modifier, for example, gives
            // "MissionRule_Precision_Title" and "MissionRule_Precision_Desc".
            ruleTitle.tag = $"MissionRule_{modifier.type}_Title";
            ruleDesc.tag = $"MissionRule_{modifier.type}_Desc";
            // All four variables are set for every modifier type, whether or not its text uses
            // them.
            variables.Set(
                "resource", resource,
                "value", modifier.amount,
                "min", modifier.min,
                "max", modifier.max
                );
        }
    }

    public class MissionRulesetTemplate : MonoBehaviour
    {
        [SerializeField] private Transform ruleParent = default;
        [SerializeField] private MissionRuleTemplate ruleTemplate = default;
        [SerializeField] private Image resourceIcon = default;

        private MonoBehaviourPooler<Modifier, MissionRuleTemplate> rulePooler;
        /// <summary>
        /// The pooler is created on first access, and the scene template is hidden then so it does
        /// not show up as an extra rule row.
        /// </summary>
        private MonoBehaviourPooler<Modifier, MissionRuleTemplate> Pooler
        {
            get
            {
                if (rulePooler == null)
                {
                    rulePooler = new MonoBehaviourPooler<Modifier, MissionRuleTemplate>(ruleTemplate, ruleParent);
                    ruleTemplate.gameObject.SetActive(false);
                }
                return rulePooler;
            }
        }

        private string resourceName;

        /// <summary>
        /// A null modifier hides the whole ruleset object; otherwise the object is shown and its
        /// rows are rebuilt.
        /// </summary>
        public void Populate(MissionResourceModifier resourceModifier)
        {
            if (resourceModifier == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            resourceName = resourceModifier.resourceName;

            if (ViewData.TryGetResourceSprite(resourceName, out Sprite icon))
            {
                resourceIcon.sprite = icon;
                resourceIcon.enabled = true;
            }
            else
                resourceIcon.enabled = false;

            // Clearing before SetActive means rows from a previous Populate call are not kept.
            Pooler.Clear();
            Pooler.SetActive(resourceModifier.modifiers.Where(m => m.type != Modifier.EType.None && m.type != Modifier.EType.Output));
            Pooler.MapActive(SetupRule);

        }

        private void SetupRule(Modifier modifier, MissionRuleTemplate rule)
        {
            rule.Populate(modifier, resourceName);
            rule.gameObject.SetActive(true);
        }
    }
}
