/*
 * Shows the shared tooltip manager's content when the pointer enters the element, and hides it on
 * exit and on click unless hideOnClick is off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner.Tooltips
{
	[RequireComponent(typeof(Selectable))]
	public class VehicleDesignerTooltipEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		[SerializeField]
		private VehicleDesignerTooltipData tooltips;
        [SerializeField]
        private bool hideOnClick = true;
		private VehicleDesignerButtonCategory buttonCategory;

		public void Start()
		{
			// This component is optional: when it is absent, hovering always shows the tooltip.
			buttonCategory = GetComponent<VehicleDesignerButtonCategory>();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// A locked category shows no tooltip, except when its warning is BuildingRequired.
			if (buttonCategory != null && buttonCategory.IsLocked && buttonCategory.Warning != VehicleDesignerChecklist.WarningState.BuildingRequired)
				return;

			VehicleDesignerTooltipManager.Show(tooltips);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			VehicleDesignerTooltipManager.Hide();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if(hideOnClick)
				VehicleDesignerTooltipManager.Hide();
		}
	}
}
