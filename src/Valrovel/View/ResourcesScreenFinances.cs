/*
 * Builds the finances tab. Show computes gross government income, the three expense categories and
 * the net income, then selects the first expense toggle. Each ExpenseToggle is bound to a closure
 * that sends one category's source list to SetExpensesBreakdown. That method converts the list
 * into ExpenseItems, drops zero-cost entries, optionally merges entries by name, and fills pooled
 * rows sorted by cost. The expense toggles wrap when stepped through with buttons or controller
 * actions. Update scrolls the breakdown with a controller, and IsScrollable compares the content
 * height with the viewport height.
 */
using Valrovel.Common;
using static Valrovel.Data;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using Valrovel.Common.Utilities;

namespace Valrovel.View
{
    public class ResourcesScreenFinances : ResourcesScreenView
    {
        [Header("Income")]
        [SerializeField] private TextSetter grossMonthlyIncome = null;
        /// <summary>
        /// Its "value" variable receives the funding tier fixed at the last review.
        /// </summary>
        [SerializeField] private LocalisationVariables tierVariables = null;

        [Header("Expenses")]
        [SerializeField] private TextSetter totalMonthlyExpenses = null;
        [SerializeField] private ExpenseToggle astronautsToggle = null;
        [SerializeField] private ExpenseToggle buildingsToggle = null;
        [SerializeField] private ExpenseToggle installationsToggle = null;

        [Header("Expenses Breakdown")]
        [SerializeField] private LocalisationVariables noXMessage = null;
        [SerializeField] private AutoLocalise breakdownTitle = null;
        [SerializeField] private Button decrementButton = null;
        [SerializeField] private Button incrementButton = null;
        [SerializeField] private RectTransform breakdownParent = null;
        [SerializeField] private ExpensesBreakdownItem breakdownItemTemplate = null;
        [SerializeField] private ScrollRect breakdownScrollrect = null;

        [Header("Net Income")]
        [SerializeField] private TextSetter netMonthlyIncome = null;
        [SerializeField] private Color positiveColor = default;
        [SerializeField] private Color negativeColor = default;

        [SerializeField] private float controllerScrollSensitivity = 0.05f;

        /// <summary>
        /// Maps each ExpenseItem to a pooled row. The loop in SetExpensesBreakdown relies on
        /// Shortcuts[i] and Instances[i] describing the same row.
        /// </summary>
        private MonoBehaviourPooler<ExpenseItem, ExpensesBreakdownItem> expensesBreakdownPooler = null;

        /// <summary>
        /// Count starts at 1. GroupExpenseItemList raises it and adds to Cost when it merges items
        /// that share a name.
        /// </summary>
        private class ExpenseItem
        {
            public string Name { get; }
            public int Cost { get; set; }
            public int Count { get; set; }

            public ExpenseItem(string name, int cost)
            {
                this.Name = name;
                this.Cost = cost;
                this.Count = 1;
            }
        }

        [Serializable]
        public class ExpenseToggle
        {
            [SerializeField] private Toggle toggle = null;
            [SerializeField] private TextSetter value = null;

            /// <summary>
            /// Stored so that ForceInvoke can rebuild the breakdown when the toggle is already on.
            /// </summary>
            private Action toggleOnAction = null;

            public Toggle Toggle { get { return toggle; } }
            public TextSetter Value { get { return value; } }

            public void Bind(Action action)
            {
                toggleOnAction = action;
                // Only turning on acts, because the toggle that turns on rebuilds the whole
                // breakdown.
                toggle.onValueChanged.AddListener((bool isOn) =>
                {
                    if (isOn)
                    {
                        toggleOnAction?.Invoke();
                    }
                });
            }

            public void ForceInvoke()
            {
                toggleOnAction?.Invoke();
            }
        }

        /// <summary>
        /// A reusable buffer that GetBounds fills with the content's four world corners.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];

        private ExpenseToggle[] expenseToggles;
        /// <summary>
        /// Can go stale when the user clicks a toggle directly, so ValidateToggleIndex resyncs it
        /// before stepping.
        /// </summary>
        private int currentToggleIndex = 0;

        public override void Initialise(ResourcesScreen view)
        {
            base.Initialise(view);

            // Astronauts give one row each, with salary as the cost and no count.
            astronautsToggle.Bind(() =>
            {
                SetExpensesBreakdown("astronauts",
                    view.agency.astronauts,
                    a => new ExpenseItem(a.Name, a.monthlySalary),
                    false);
            });

            buildingsToggle.Bind(() =>
            {
                // Buildings are grouped.
                SetExpensesBreakdown("buildings",
                    view.agency.buildings,
                    b =>
                    {
                        // The name comes from the blueprint and the cost is that blueprint's
                        // upkeep, so buildings of one blueprint share a name. Grouping then merges
                        // them: three such buildings at 20 each become one row with cost 60 and
                        // count 3.
                        string name = Localisation.instance.Localise("Name_" + b.Blueprint.id);
                        int cost = view.Sim.GetAgencyBuildingUpkeepCost(view.agency, b.Blueprint);
                        return new ExpenseItem(name, cost);
                    },
                    true);
            });

            installationsToggle.Bind(() =>
            {
                SetExpensesBreakdown("installations",
                    view.Sim.GetAgencyActiveInstallations(view.agency),
                    i =>
                    {
                        // The localisation key combines the installation's context for this
                        // agency's type.
                        string context = "Installation_" + view.Sim.GetInstallation(i.template.installationId).LocalisationContext(view.agency.type);
                        string name = Localisation.instance.Localise(context);
                        int cost = view.Sim.GetInstallationRewards(i.template.installationId).upkeep;
                        return new ExpenseItem(name, cost);
                    },
                    false);
            });

            // Array order defines the toggle indices: 0 for astronauts, 1 for buildings and 2 for
            // installations.
            expenseToggles = new ExpenseToggle[]
            {
                astronautsToggle,
                buildingsToggle,
                installationsToggle
            };

            expensesBreakdownPooler = new MonoBehaviourPooler<ExpenseItem, ExpensesBreakdownItem>(
                breakdownItemTemplate,
                breakdownParent);

            // The template belongs to the pooler, which gets it before it is hidden, so only
            // pooled copies appear as rows.
            breakdownItemTemplate.Hide();

            decrementButton.onClick.AddListener(GoToPreviousToggle);
            incrementButton.onClick.AddListener(GoToNextToggle);

            // These bindings apply only in Finances mode: action 9 steps to the previous toggle
            // and action 8 to the next.
            view.SetAction(UIAction.Navigate_Additional_Action_9, GoToPreviousToggle, ResourcesScreen.Mode.Finances);
            view.SetAction(UIAction.Navigate_Additional_Action_8, GoToNextToggle, ResourcesScreen.Mode.Finances);
        }

        public override void Show(ResourcesScreen view)
        {
            // The mode is set first so that the Finances-only actions apply.
            view.SetMode(ResourcesScreen.Mode.Finances);

            var agency = view.agency;

            int currentTurn = view.Sim.universe.turn;
            int turnsSinceReview = agency.turnsSinceLastFundingReview;

            // The tier is read at the turn of the last review: at turn 40 with 6 turns since the
            // review, it is the tier at turn 34.
            var currentTier = view.Sim.GetAgencyFundingTierAtTurn(agency, currentTurn - turnsSinceReview);

            tierVariables.Set("value", currentTier.tier);

            int grossIncome = view.Sim.GetAgencyGovernmentIncome(agency);
            ResourcesScreen.FormatCost(grossMonthlyIncome, grossIncome, true, true);

            // Astronaut salaries
            int astronautSalaries = Simulation.GetAgencyAstronautSalaries(agency);

            // Building upkeep
            int buildingUpkeep = view.Sim.GetAgencyBuildingsUpkeep(agency);

            // Installation upkeep
            int installationUpkeep = view.Sim.GetAgencyInstallationUpkeep(agency);

            int expenses = astronautSalaries + buildingUpkeep + installationUpkeep;
            ResourcesScreen.FormatCost(totalMonthlyExpenses, expenses, false, true);

            ResourcesScreen.FormatCost(astronautsToggle.Value, astronautSalaries, false, true);
            ResourcesScreen.FormatCost(buildingsToggle.Value, buildingUpkeep, false, true);
            ResourcesScreen.FormatCost(installationsToggle.Value, installationUpkeep, false, true);

            // Positive is strict. If expenses equal income, the net amount of 0 uses the negative
            // color and has no sign.
            bool positive = expenses < grossIncome;
            ResourcesScreen.FormatCost(netMonthlyIncome, grossIncome - expenses, positive, true);

            netMonthlyIncome.color = positive ? positiveColor : negativeColor;

            // The astronaut breakdown is rebuilt every time this tab is shown.
            SetToggleActive(0);

            base.Show(view);
        }

        /// <summary>
        /// The tag names the category for the title and is also the localisation key used in the
        /// empty-list message.
        /// </summary>
        private void SetExpensesBreakdown<T>(string tag, IList<T> items, Func<T, ExpenseItem> convert, bool includeCount)
        {
            breakdownTitle.tag = tag;

            // Rows from the previous category are released before the new list is built.
            expensesBreakdownPooler.Clear();

            List<ExpenseItem> expenses = new List<ExpenseItem>();

            foreach (var element in items)
            {
                ExpenseItem item = convert(element);

                // Negative costs fail this test as well, so only costs above zero are listed.
                if (item.Cost > 0) // Don't display zero-cost expenses.
                {
                    expenses.Add(item);
                }
            }

            // Grouping runs after filtering, so dropped items never add to a count.
            if (includeCount)
            {
                // Offset same-type items by count, and update total cost.
                expenses = GroupExpenseItemList(expenses);
            }

            // Rows are ordered by cost from highest to lowest, with grouped totals used when
            // grouping ran. OrderByDescending is stable, so equal costs keep their list order.
            expensesBreakdownPooler.SetActive(expenses.OrderByDescending(x => x.Cost));

            for (int i = 0; i < expensesBreakdownPooler.Instances.Count; i++)
            {
                ExpenseItem item = expensesBreakdownPooler.Shortcuts[i];
                ExpensesBreakdownItem instance = expensesBreakdownPooler.Instances[i];

                if (includeCount)
                {
                    // The row index i is passed on as the row's position in the sorted list.
                    instance.Set(item.Name, item.Cost, item.Count, i);
                }
                else
                {
                    instance.Set(item.Name, item.Cost, i);
                }
            }

            // Show no-x message if nothing is shown.
            if (expenses.Count == 0)
            {
                noXMessage.Set("field", Localisation.instance.Localise(tag));
                noXMessage.gameObject.SetActive(true);
            }
            else
            {
                noXMessage.gameObject.SetActive(false);
            }

            // This is to ensure the manual refresh has been completed.
            this.Delay(1, view.NotifyScrollableChange);
        }

        /// <summary>
        /// Merges by name, so items with different sources but the same name also merge. The first
        /// item with a name becomes the group entry and is mutated in place: costs of 10, 10 and 5
        /// under one name give cost 25 and count 3.
        /// </summary>
        private List<ExpenseItem> GroupExpenseItemList(List<ExpenseItem> items)
        {
            // Group together the same item and update the cost total.
            Dictionary<string, ExpenseItem> grouped = new Dictionary<string, ExpenseItem>();

            foreach (var item in items)
            {
                string name = item.Name;

                if (grouped.ContainsKey(name))
                {
                    grouped[name].Cost += item.Cost;
                    grouped[name].Count++;
                }
                else
                {
                    grouped.Add(name, item);
                }
            }

            return grouped.Values.ToList();
        }

        /// <summary>
        /// Wraps backwards, so from index 0 it moves to the last toggle (2).
        /// </summary>
        private void GoToPreviousToggle()
        {
            ValidateToggleIndex();

            int newToggleIndex = currentToggleIndex - 1;

            if (newToggleIndex < 0)
            {
                newToggleIndex = expenseToggles.Length - 1;
            }

            SetToggleActive(newToggleIndex);
        }

        /// <summary>
        /// Wraps forwards, so from the last toggle it returns to 0.
        /// </summary>
        private void GoToNextToggle()
        {
            ValidateToggleIndex();

            int newToggleIndex = currentToggleIndex + 1;

            if (newToggleIndex >= expenseToggles.Length)
            {
                newToggleIndex = 0;
            }

            SetToggleActive(newToggleIndex);
        }

        private void ValidateToggleIndex()
        {
            // If no toggle is on, the stored index is kept.
            for (int i = 0; i < expenseToggles.Length; i++)
            {
                if (expenseToggles[i].Toggle.isOn)
                {
                    currentToggleIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same pattern as the tab switching. ForceInvoke covers a toggle that is already
        /// on, because turning it on again would raise no event.
        /// </summary>
        private void SetToggleActive(int index)
        {
            currentToggleIndex = index;

            for (int i = 0; i < expenseToggles.Length; i++)
            {
                ExpenseToggle toggle = expenseToggles[i];

                if (i == currentToggleIndex)
                {
                    if (toggle.Toggle.isOn)
                    {
                        toggle.ForceInvoke();
                    }
                    else
                    {
                        toggle.Toggle.SelectAndSetOn();
                    }
                }
                else
                {
                    toggle.Toggle.isOn = false;
                }
            }
        }

        private void Update()
        {
            // Scrolling runs only while the view is visible and the last input came from a
            // controller.
            if (!view.visible)
            {
                return;
            }

            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                float y = view.ActionSet.GetDirection(UIAction.Navigate_Scroll).y;

                // The stick's y value times the sensitivity is added to the normalized position,
                // then clamped to 0..1. With y = 1 and 0.05 sensitivity, 0.50 becomes 0.55 on that
                // frame.
                float change = y * controllerScrollSensitivity;
                float current = breakdownScrollrect.verticalNormalizedPosition;

                breakdownScrollrect.verticalNormalizedPosition = Mathf.Clamp01(current + change);
            }
        }

        public override bool IsScrollable()
        {
            var viewport = breakdownScrollrect.viewport.rect;
            Bounds viewportSize = new Bounds(viewport.center, viewport.size);

            // A 0.01 tolerance avoids small rounding differences: content 300.005 tall in a
            // 300-tall viewport counts as not scrollable.
            return GetBounds().size.y > viewportSize.size.y + 0.01f;
        }

        private Bounds GetBounds()
        {
            // With no content, empty bounds of zero size are returned, so IsScrollable reports
            // false.
            if (breakdownScrollrect.content == null)
            {
                return new Bounds();
            }

            breakdownScrollrect.content.GetWorldCorners(corners);
            // Despite the variable's name, it holds the viewport's world-to-local matrix, which is
            // passed to InternalGetBounds with the corners.
            var viewportLocalToWorldMatrix = breakdownScrollrect.viewport.worldToLocalMatrix;

            return InternalGetBounds(corners, ref viewportLocalToWorldMatrix);
        }
    }
}
