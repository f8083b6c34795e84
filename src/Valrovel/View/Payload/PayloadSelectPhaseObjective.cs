/*
 * Fills one phase-objective row: the task's localised name, one text entry per resource
 * requirement, and one icon per resource modifier from the mission's rules. The two poolers are
 * created lazily on first use, so a row with no resource or modifier slots assigned never builds
 * them. Set also appends this task's modifiers to a list shared by the caller, adding only
 * resource names not already present, so several rows together build one deduplicated list.
 */
using static Valrovel.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Valrovel.View.Payload
{
    public class PayloadSelectPhaseObjective : MonoBehaviour
    {
        [Header("Item")]

        [SerializeField] private AutoLocalise taskName;
        [SerializeField] private Image background;

        [Header("Resources")]

        [SerializeField] private RectTransform resourcesParent;
        [SerializeField] private TextSetter resourceTemplate;

        [Header("Modifiers")]

        [SerializeField] private RectTransform modifierParent;
        [SerializeField] private Image modifierTemplate;

        private MonoBehaviourPooler<MissionResource, TextSetter> resourcePooler;
        private MonoBehaviourPooler<MissionResourceModifier, Image> modifierPooler;

        /// <summary>
        /// Building the pool hides the template, so only pooled copies appear among the entries.
        /// </summary>
        private MonoBehaviourPooler<MissionResource, TextSetter> ResourcePooler
        {
            get
            {
                if (resourcePooler == null)
                {
                    resourcePooler = new MonoBehaviourPooler<MissionResource, TextSetter>(resourceTemplate, resourcesParent);
                    resourceTemplate.gameObject.SetActive(false);
                }

                return resourcePooler;
            }
        }

        private MonoBehaviourPooler<MissionResourceModifier, Image> ModifierPooler
        {
            get
            {
                if (modifierPooler == null)
                {
                    modifierPooler = new MonoBehaviourPooler<MissionResourceModifier, Image>(modifierTemplate, modifierParent);
                    modifierTemplate.gameObject.SetActive(false);
                }

                return modifierPooler;
            }
        }

        public void Set(Mission mission, MissionTemplate.Phase.Task task, List<MissionResourceModifier> modifiers)
        {
            taskName.tag = task.name;

            task.GetRequirements(mission, true);

            // Resources are filled only when both slots are assigned. The pool is cleared, one
            // entry is activated per requirement, and each shows its sprite and amount; for
            // example, a requirement named X needing 3 reads "<sprite name=X> 3".
            if (resourcesParent != null && resourceTemplate != null)
            {
                ResourcePooler.Clear();
                ResourcePooler.SetActive(task.GetRequirements(mission, true));
                ResourcePooler.MapActive((req, instance) => instance.text = CompileRequirementsString(req));
            }

            var modifierArr = GetMissionModifiers(mission, task);

            if (modifierParent != null && modifierTemplate != null)
            {
                ModifierPooler.Clear();
                ModifierPooler.SetActive(modifierArr, false);
                ModifierPooler.MapActive((modifier, instance) =>
                {
                    ViewData.TryGetResourceSprite(modifier.resourceName, out Sprite modifierSprite);
                    instance.sprite = modifierSprite;

                    // The shared list is extended only here, inside the icon mapping, so when the
                    // modifier slots are unassigned this task adds nothing to it.
                    var exists = modifiers.Any(m => m.resourceName == modifier.resourceName);
                    if (!exists)
                    {
                        modifiers.Add(modifier);
                    }
                });
            }
        }

        public void SetBackgroundColor(Color c)
        {
            background.color = c;
        }

        private string CompileRequirementsString(MissionResource req)
        {
            return string.Format("<sprite name={0}> {1}", req.Name, req.amount);
        }

        private List<MissionResourceModifier> GetMissionModifiers(Mission mission, MissionTemplate.Phase.Task task)
        {
            // Takes the modifiers of every rule in order and keeps the first one per resource
            // name, as copies, so later rules naming the same resource are dropped; no rules gives
            // an empty list.
            var rules = task.GetMissionRules(mission).ToArray();

            if (rules == null || rules.Length == 0)
            {
                return new List<MissionResourceModifier>();
            }

            var modifiers = new List<MissionResourceModifier>();

            for (int i = 0; i < rules.Length; i++)
            {
                var rule = rules[i];

                foreach (var modifier in rule.resourceModifiers)
                {
                    var alreadyExists = modifiers.Any(m => m.resourceName == modifier.resourceName);
                    if (alreadyExists == false)
                    {
                        modifiers.Add(modifier.Copy());
                    }
                }
            }

            return modifiers;
        }
    }
}
