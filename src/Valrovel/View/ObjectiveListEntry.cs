/*
 * Shows one mission task: it clears the fatal markers, sets the task name tag and, when resource
 * slots are assigned, fills pooled resource elements from the task's requirements for the mission.
 */
using Valrovel.View.Elements.MissionGameplay;
using UnityEngine.UI;
using UnityEngine;
using Data = Valrovel.Data;


namespace Valrovel.View
{
    public class ObjectiveListEntry : MonoBehaviour
    {
        [SerializeField] Image[] fatalImages;
        [SerializeField] AutoLocalise taskName;
        [Header("Resources")]
        [SerializeField] Transform resourceContent;
        [SerializeField] MissionGameplayResourceElement resourceTemplate;
        [Header("Rewards")]
        [SerializeField] MissionRewardsSetter phaseRewards;

        MonoBehaviourPooler<Data.MissionResource, MissionGameplayResourceElement> resourcePooler;

        public void Set(Mission mission, Data.MissionTemplate.Phase.Task task)
        {
            foreach (var image in fatalImages)
                image.gameObject.SetActive(false);

            taskName.tag = task.name;

            // The resource section is optional; entries without a container or template show only
            // the name.
            if(resourceContent != null && resourceTemplate != null)
            {
                // The pooler is built once and the template hidden so it never shows as an entry.
                if(resourcePooler == null)
                {
                    resourcePooler = new MonoBehaviourPooler<Data.MissionResource, MissionGameplayResourceElement>(resourceTemplate, resourceContent, null, null);
                    resourceTemplate.gameObject.SetActive(false);
                }

                // Earlier entries are cleared before the new requirement list is set and mapped
                // onto instances.
                resourcePooler.Clear();
                resourcePooler.SetActive(task.GetRequirements(mission, true));
                resourcePooler.MapActive(Mapping);
            }
        }

        /// <summary>
        /// Each instance gets the required amount and a sprite looked up by the resource's name.
        /// </summary>
        static void Mapping(Data.MissionResource resource, MissionGameplayResourceElement instance)
        {
            instance.CurrentValue = resource.amount;
            instance.SetResourceSprite(resource.Name);
        }
    }
}
