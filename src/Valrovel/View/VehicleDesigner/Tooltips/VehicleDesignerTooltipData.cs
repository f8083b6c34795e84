/*
 * Serializable inspector data for one hoverable element: a header localisation tag and the list of
 * tooltip items shown on hover.
 */
using UnityEngine;

namespace Valrovel.View.VehicleDesigner.Tooltips
{
	[System.Serializable]
	public class VehicleDesignerTooltipData
	{
		[Tooltip("The localisation tag that should be displayed as a header element. If this string is null or empty, the header will not be displayed.")]
        public string header;

        [Tooltip("The collection of tooltips to display on hover")]
        public VehicleDesignerTooltipItem[] tooltips;
	}
}
