/*
 * A list entry for one scenario. It points its localised name and description at keys built from
 * the scenario id and hides the new and complete markers. When clicked, it asks the scenario
 * screen to select its scenario; Select only switches its toggle on.
 */
using UnityEngine;
using UnityEngine.UI;

using static Valrovel.Data;

namespace Valrovel.View
{
    public class ScenarioItem : InstanceView<Scenario>
    {
        [SerializeField] private ScenarioScreen screen;
        [SerializeField] private Toggle toggle;
        [SerializeField] private UIOnClicks clicks;
        [SerializeField] private AutoLocalise nameText;
        [SerializeField] private AutoLocalise descriptionText;
        [SerializeField] private Image iconImage;
        [SerializeField] private GameObject newObject;
        [SerializeField] private GameObject completeObject;

        private void Awake()
        {
            // The lambda reads config at click time, so it uses the scenario configured most
            // recently.
            clicks.onClick.AddListener(() => screen.Select(config));
        }

        protected override void Configure()
        {
            nameText.tag = "Name_" + config.id;
            descriptionText.tag = "Description_" + config.id;
            newObject.SetActive(false);
            completeObject.SetActive(false);
        }

        public void Select()
        {
            toggle.isOn = true;
        }
    }
}
