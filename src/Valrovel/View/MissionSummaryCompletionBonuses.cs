/*
 * Shows the turns-remaining text and one resource element per task reward after a successful
 * phase. Initialise must run first to build the pooler from the template. Prepare hides the panel
 * and fills it, and Animate fades it back in over half a second when the summary's reward sequence
 * inserts it.
 */
using DG.Tweening;
using UnityEngine;
using TaskReward = Valrovel.Data.MissionTemplate.Phase.Task.TaskReward;

namespace Valrovel.View
{
    /// <summary>
    /// Mission summary success view.
    /// </summary>
    public class MissionSummaryCompletionBonuses : MonoBehaviour
    {
        [Header("Animation")]

        [SerializeField] private CanvasGroup canvasGroup;

        [Header("Turns")]

        [SerializeField] private LocalisationVariables variables;

        [Header("Resources")]

        [SerializeField] private RectTransform resourcesContainer;
        [SerializeField] private SimpleResourceElement resourceTemplate;

        private MonoBehaviourPooler<TaskReward, SimpleResourceElement> resourcePooler;

        /// <summary>
        /// Initialise the visual.
        /// </summary>
        public void Initialise()
        {
            this.resourcePooler = new MonoBehaviourPooler<TaskReward, SimpleResourceElement>(this.resourceTemplate, this.resourcesContainer);
            // The template is hidden so only pooled copies appear in the container.
            this.resourceTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        public void Hide()
        {
            this.canvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Prepare visual.
        /// </summary>
        /// <param name="turnsRemaining">Remaining turns.</param>
        /// <param name="taskRewards">Task rewards.</param>
        public void Prepare(int turnsRemaining, TaskReward[] taskRewards)
        {
            // Preparing leaves the panel transparent; only Animate makes it visible.
            this.Hide();
            this.variables.Set("turns", turnsRemaining);

            // A null array clears every element; an empty array goes through SetActive with
            // nothing to show.
            if (taskRewards == null)
            {
                this.resourcePooler.Clear();
                return;
            }

            this.resourcePooler.SetActive(taskRewards);
            this.resourcePooler.MapActive((TaskReward reward, SimpleResourceElement instance) =>
            {
                // Each element shows the reward's resource name and amount.
                instance.Set(reward.resourceName, reward.amount);
            });
        }

        /// <summary>
        /// Animate this instance.
        /// </summary>
        /// <returns>The Tween.</returns>
        public Tween Animate()
        {
            var sequence = DOTween.Sequence();
            sequence.Join(this.canvasGroup.DOFade(1, 0.5f));
            return sequence;
        }
    }
}
