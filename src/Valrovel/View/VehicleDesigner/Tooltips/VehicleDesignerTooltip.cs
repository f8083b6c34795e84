/*
 * Fills a tooltip panel by setting localisation tags on its header and body labels, picking a
 * valid or invalid background colour and, in one overload, setting a warning icon. The warning
 * overload turns the combined building-and-research state into research-only, then hands off to
 * the plain overload.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner.Tooltips
{
	public class VehicleDesignerTooltip : MonoBehaviour
	{
		#region Fields

		[SerializeField]
		private Image background;
		[SerializeField]
		private Color validColor;
		[SerializeField]
		private Color invalidColor;

		[SerializeField]
		private WarningIcon warningIcon;

		[Space, SerializeField]
		private AutoLocalise header;
		[SerializeField]
		private AutoLocalise tooltip;

		#endregion

		public void Set(VehicleDesignerChecklist.WarningState warning, string headerTag, string tooltipTag, bool isValid)
		{
			// A combined building-and-research warning is shown as research required, and other
			// states pass through unchanged.
			warning = warning == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ? VehicleDesignerChecklist.WarningState.ResearchRequired : warning;

			// Warning icon
			if (warningIcon)
				warningIcon.Set(warning);

			Set(headerTag, tooltipTag, isValid);
		}

		/// <summary>
		/// Each part is optional, and unassigned references are skipped.
		/// </summary>
		public void Set(string headerTag, string tooltipTag, bool isValid)
		{
			// Header
			if (header)
				header.tag = headerTag;

			// Tooltip
			if (tooltip)
				tooltip.tag = tooltipTag;

			// Background
			if (background)
				background.color = isValid ? validColor : invalidColor;
		}
	}
}
