/*
 * Shows a tick or a cross for a pass/fail check. When showTooltip is set, it gives the matching
 * pass or fail tutorial tooltip data to the tooltip event; otherwise it clears the event's data
 * with null.
 */
using UnityEngine;

using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleStatsCheckBox : MonoBehaviour
	{
        [SerializeField]
        private GameObject tickObject;
        [SerializeField]
        private GameObject crossObject;

		[Space, SerializeField]
		private bool showTooltip;

		[SerializeField]
		private TutorialTooltipEvent tooltipEvent;
		[Space, SerializeField]
		private TutorialTooltipData passTooltipData;
		[SerializeField]
		private TutorialTooltipData failTooltipData;

        public void Set(bool check)
        {
            tickObject.SetActive(check);
            crossObject.SetActive(!check);

			if (showTooltip)
				tooltipEvent.SetTooltipData(check ? passTooltipData : failTooltipData);
			else
				tooltipEvent.SetTooltipData(null);
        }
	}
}
