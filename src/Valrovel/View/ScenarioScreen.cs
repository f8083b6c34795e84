/*
 * A scenario selection screen. It fills a navigable list from the game data's scenarios each time
 * it becomes visible and shows the selected scenario's name and description. On confirm it starts
 * the scenario game. If the scenario lets the player choose an agency, the new-game screen's
 * agency selection opens and the chosen agency starts the game; otherwise the first agency slot
 * marked available to the player is used. Cancel returns to the title context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using static Valrovel.Data;

namespace Valrovel.View
{
    public class ScenarioScreen : AstroViewElement
    {
        public enum Mode
        {
            Default
        }

        [SerializeField] private ScenarioItem scenarioPrefab;
        [SerializeField] private RectTransform scenarioParent;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button confirmButton;

        [Header("Selected Scenario")]
        [SerializeField] private Image flavourImage;
        [SerializeField] private AutoLocalise nameText;
        [SerializeField] private AutoLocalise descriptionText;

        private NavigatableList<Scenario, ScenarioItem> scenarios;
        private List<Agency.Type> validAgencyTypes = new List<Agency.Type>();

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            scenarios = new NavigatableList<Scenario, ScenarioItem>();
            scenarios.Setup(scenarioPrefab, scenarioParent, null, null, false, true);
            // The item callbacks give each item its scenario and switch its toggle on when
            // selected; the last callback runs OnConfirm.
            scenarios.Initialise((s, i) =>
            {
                i.SetConfig(s);
            }, null, i =>
            {
                i.Select();
            }, i => OnConfirm());
            scenarios.OnSelectionChanged += OnSelectionChanged;

            cancelButton.onClick.AddListener(OnCancel);
            // The button and the additional action both go through the list's Confirm rather than
            // calling OnConfirm directly.
            confirmButton.onClick.AddListener(scenarios.Confirm);

            SetAction(UIAction.Navigate_Cancel, OnCancel, Mode.Default);
            SetAction(UIAction.Navigate_Additional_Action_1, scenarios.Confirm, Mode.Default);
        }

        protected override void OnVisible()
        {
            // The list is refilled on every show, so changes to the scenario data appear the next
            // time the screen opens.
            scenarios.SetActive(astroController.GameData.scenarios);
        }

        private void OnCancel()
        {
            astroController.clientViewer.EnterTitleContext();
        }

        private void StartScenario(Scenario scenario, Agency.Type human)
        {
            Scenario.Modification mods = new Scenario.Modification();
            // Every agency listed in the scenario is made active, whatever its isActive flag is.
            mods.activeAgencies = scenario.agencies.Select(x => x.type).ToArray();
            mods.humanAgencyType = human;
            // Scenario games started here always use era 0 and the default diplomacy generation.
            mods.startingEra = 0;
            mods.diplomacyGeneration = Scenario.DiplomacyGeneration.Default;
            astroController.clientViewer.StartScenarioGame(scenario, mods);
        }

        private void OnConfirm()
        {
            Scenario scenario = scenarios.current;
            if (scenario.canChooseAgency)
            {
                validAgencyTypes.Clear();
                for (int j = 0; j < scenario.agencies.Length; j++)
                {
                    if (scenario.agencies[j].isActive && scenario.agencies[j].availableToPlayer)
                    {
                        // The array index j maps to agency type j + 1; for example index 0 becomes
                        // type 1.
                        validAgencyTypes.Add((Agency.Type)j + 1);
                    }
                }

                Action<Agency.Type> onComplete = (human) => StartScenario(scenario, human);
                // Backing out of agency selection returns to scenario selection, not to the title.
                Action onCancel = () => astroController.clientViewer.EnterScenarioSelectionContext();
                ClientViewer.GetViewElement<NewGameScreen>().EnterAgencySelect(onComplete, onCancel);
                return;
            }

            StartScenario(scenario, GetAvailableAgencyType(scenario));
        }

        private Agency.Type GetAvailableAgencyType(Scenario scenario)
        {
            for (int i = 0; i < scenario.agencies.Length; i++)
            {
                if (scenario.agencies[i].availableToPlayer)
                {
                    // Uses the same index-plus-one mapping, and the first slot available to the
                    // player wins; for example slots [false, true] give type 2.
                    return (Agency.Type)i + 1;
                }
            }
            // Returned when no slot is available to the player.
            return Agency.Type.None;
        }

        public void Select(Scenario scenario)
        {
            scenarios.Select(scenario);
        }

        private void OnSelectionChanged(Scenario scenario)
        {
            // These keys match the ones ScenarioItem builds, so the list entry and the detail
            // panel show the same texts.
            nameText.tag = "Name_" + scenario.id;
            descriptionText.tag = "Description_" + scenario.id;
        }
    }
}
