/*
 * Fills one row of an expenses breakdown list with a name label, a cost formatted through
 * ResourcesScreen.FormatCost and a background colour picked by row index, then shows the row. Hide
 * turns the row off so it can be set again later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ExpensesBreakdownItem : MonoBehaviour
    {
        [Header("Text")]
        [SerializeField]
        private TextSetter nameText;
        [SerializeField]
        private TextSetter costText;

        [Header("Colours")]
        [SerializeField]
        private Image background;
        [SerializeField]
        private Color firstColor;
        [SerializeField]
        private Color secondColor;

        public void Set(string itemName, int cost, int count, int index)
        {
            // The count comes before the name, so a count of 3 and the name "Drill" give "3x
            // Drill".
            nameText.text = string.Format("{0}x {1}", count, itemName);

            ResourcesScreen.FormatCost(costText, cost, false, true);

            // Even indices get firstColor and odd ones get secondColor, so rows 0, 1 and 2 come
            // out first, second, first.
            background.color = index % 2 == 0 ? firstColor : secondColor;

            gameObject.SetActive(true);
        }

        public void Set(string itemName, int cost, int index)
        {
            nameText.text = itemName;

            ResourcesScreen.FormatCost(costText, cost, false, true);

            background.color = index % 2 == 0 ? firstColor : secondColor;

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
