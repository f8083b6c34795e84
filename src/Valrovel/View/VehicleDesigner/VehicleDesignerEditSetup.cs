/*
 * Shows the name of the vehicle being edited and offers two buttons. One edits the assigned design
 * by opening vehicle select in Designer mode. The other starts a new design by calling ClearDesign
 * and then opening vehicle select in Select mode. Enable and Disable fade the panel in and out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleDesignerEditSetup : MonoBehaviour, IVehicleDesignerElement
	{
		[Header("Buttons")]
		[SerializeField]
		private Button editAssignedButton;

		[SerializeField]
		private Button startNewDesignButton;

		[Header("Text")]
		[SerializeField]
		private TextSetter vehicleName;

		[Header("Canvas Groups")]
		[SerializeField]
		private CanvasGroup mainCanvasGroup;

		[Header("Animation")]
		[SerializeField]
		private float tweenTime = 0.25f;

		[SerializeField]
		private Ease tweenEase = Ease.InOutQuad;

		public void Initialise(VehicleDesignerScreen screen)
		{
			editAssignedButton.onClick.AddListener(delegate
			{
				screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
			});
			startNewDesignButton.onClick.AddListener(delegate
			{
				// ClearDesign runs before the screen switch, so vehicle select opens with the
				// design already cleared.
				screen.ClearDesign();
				screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Select);
			});
		}

		public void Enable(VehicleDesignerState state)
		{
			vehicleName.text = state.CurrentVehicle.Name;
			EnableCanvasGroup(mainCanvasGroup);
		}

		public void Disable()
		{
			DisableCanvasGroup(mainCanvasGroup);
		}

		private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			// Killing tweens first stops a pending fade-out from deactivating the panel once the
			// fade-in starts.
			cg.DOKill();
			if (instant)
			{
				cg.alpha = 1f;
				cg.gameObject.SetActive(value: true);
			}
			else
			{
				cg.gameObject.SetActive(value: true);
				cg.DOFade(1f, tweenTime).SetEase(tweenEase);
			}
		}

		private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			if (instant)
			{
				cg.alpha = 0f;
				cg.gameObject.SetActive(value: false);
			}
			else
			{
				cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += delegate
				{
					cg.gameObject.SetActive(value: false);
				};
			}
		}
	}
}
