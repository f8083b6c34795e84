/*
 * Panel that previews the task after the current one. Initialise must run first to build the
 * resource pooler. Prepare hides the panel and fills a name-to-amount map with the next task's
 * requirements. For any Heat, Drift or Radiation mission-rule modifier whose name is not yet in
 * the map, it adds a zero-amount entry. It then shows one pooled resource element per key. Animate
 * returns a sequence that fades the panel back in.
 */
using System.Collections.Generic;
using System.Linq;
using static Valrovel.Data;
using DG.Tweening;
using UnityEngine;

namespace Valrovel.View
{
    public class TaskSummaryNextTask : MonoBehaviour
    {
        private const string Drift = "Drift";
        private const string Heat = "Heat";
        private const string Radiation = "Radiation";
        private Mission currentMission;
        /// <summary>
        /// Keyed by resource name, so each name gets exactly one element.
        /// </summary>
        private MonoBehaviourPooler<string, SimpleResourceElement> resourcePooler;
        private MonoBehaviourPooler<MissionResourceModifier, SimpleResourceElement> rulePooler;

        [Header ("Animation")]
        [SerializeField]
        private CanvasGroup canvasGroup;

        [Header ("Text")]
        [SerializeField]
        private AutoLocalise taskName;

        [Header ("Resources")]
        [SerializeField]
        private RectTransform resourcesContainer;

        [SerializeField]
        private SimpleResourceElement resourceTemplate;

        private List<MissionResource> requirements = new List<MissionResource> ();
        private Dictionary<string, int> requirementValues = new Dictionary<string, int> ();
        private List<string> requirementNames = new List<string> ();
        private List<int> requirementAmounts = new List<int> ();

        public void Initialise ()
        {
            this.resourcePooler = new MonoBehaviourPooler<string, SimpleResourceElement> (this.resourceTemplate, this.resourcesContainer);
            // The template itself is hidden, so only its pooled copies appear.
            this.resourceTemplate.gameObject.SetActive (false);
        }

        public void Hide ()
        {
            this.canvasGroup.alpha = 0f;
        }

        public void Prepare (Mission mission, int currentPhase, int currentTask)
        {
            this.Hide ();
            this.currentMission = mission;

            var simulation = Controller.Instance.simulation;

            // currentTask + 1 is the next task, so currentTask must be below the last index of its
            // phase or this lookup fails.
            MissionTemplate.Phase.Task task = mission.template.phases[currentPhase].tasks[currentTask + 1];

            this.requirements.Clear ();
            this.requirementValues.Clear ();
            // Each requirement's name goes into the map with Dictionary.Add, which throws if two
            // requirements share a name.
            this.requirements = task.GetRequirements (mission, true, true).ToList ();
            foreach (MissionResource resource in this.requirements)
            {
                this.requirementValues.Add (resource.name, resource.amount);
            }

            var rules = task.GetMissionRules(mission);
            foreach (var item in rules)
            {
                var resourceModifiers = item.resourceModifiers;
                foreach (var modifier in resourceModifiers)
                {
                    // Heat, Drift and Radiation modifiers get a zero-amount entry, showing an icon
                    // with no number, unless the same name is already present, for example
                    // from a second rule or a requirement.
                    if ((modifier.resourceName == Heat || modifier.resourceName == Drift || modifier.resourceName == Radiation)
                        && !this.requirementValues.ContainsKey (modifier.resourceName))
                    {
                        this.requirementValues.Add(modifier.resourceName, 0);
                    }
                }
            }

            this.taskName.tag = task.name;

            if (this.requirements == null)
            {
                this.resourcePooler.Clear ();
                return;
            }

            // Shows one pooled element per map key, whether it came from a requirement or a rule
            // marker; MapActive then sets each element from its name and stored amount.
            this.resourcePooler.SetActive (this.requirementValues.Keys, false);
            this.resourcePooler.MapActive ((resoureName, instance) =>
            {
                instance.Set (resoureName, this.GetResourceValue (resoureName));
            });
        }

        public int GetResourceValue (string name)
        {
            // Names missing from the map give 0, which SimpleResourceElement shows as an icon with
            // no number.
            this.requirementValues.TryGetValue (name, out int ret);
            return ret;
        }

        public Tween Animate ()
        {
            Sequence sequence = DOTween.Sequence ();

            // Joined to an empty sequence, the fade starts at time 0 and takes the panel from the
            // 0 alpha set by Hide to fully visible over 0.5 s.
            sequence.Join (this.canvasGroup.DOFade (1f, 0.5f));

            return sequence;
        }
    }
}
