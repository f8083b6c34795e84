/*
 * One column of the science chart. It reports its x position, holds its toggle and index, and
 * forwards toggle changes together with that index. It also shows a short month label with an
 * optional two-digit year and a current-date indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;

namespace Valrovel.View
{
    public class ScienceListChartColumn : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private TextSetter label;
        [SerializeField] private GameObject currentDateIndicator;

        public float X
        {
            get {return ((RectTransform)transform).anchoredPosition.x;}
        }

        public Toggle Toggle
        {
            get { return toggle; }
        }

        public int Index
        {
            get; private set;
        }

        public void SetIndex(int index)
        {
            Index = index;
        }

        public void ForceInvoke()
        {
            // Fires the toggle's listeners as if it were switched on, without changing its state.
            Toggle.onValueChanged.Invoke(true);
        }

        public void AddAction(System.Action<bool, int> action)
        {
            // Index is read when the toggle fires, so SetIndex can run after listeners are added.
            toggle.onValueChanged.AddListener(isOn => action(isOn, Index));
        }

        public void SetLabel(Date date, bool showYear, bool currentDate)
        {
            // The localisation key is built from the month's enum name, for example
            // Month_January_Short.
            string month = ScriptableObjectSingleton<Localisation>.instance.Localise(string.Format("Month_{0}_Short", date.month));
            // The year is taken modulo 100, and "##" drops leading zeros; for example 1987 gives "
            // '87" and 2005 gives " '5".
            string year = showYear ? " '" + (date.year % 100).ToString("##") : string.Empty;
            label.text = string.Format("{0}{1}", month, year);
            currentDateIndicator.SetActive(currentDate);
        }
    }
}
