/*
 * Lists saved designs or existing shuttles so the player can save, overwrite, load, reuse, delete
 * or scrap them, depending on the mode. Enable stores state.TempVehicle in slot 1, so every back
 * or overwrite path can restore it with RestoreDesignInSlot(1). It then rebuilds the list from one
 * of two poolers, auto-selects a row after a delay and fades in. Each row gets a mode-specific
 * action plus RefreshDesign, which loads that design into the state and refreshes the buttons. The
 * selected row lives in the static VehicleDesignerLoadSaveItem.Selected, which the Delete and
 * Select buttons read.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleDesignerLoadSave : MonoBehaviour, IVehicleDesignerElement
	{
		/// <summary>
		/// Set through SetMode before Enable. It picks the header, the source list, the pooler,
		/// each row's action, the button labels and where back returns to.
		/// </summary>
		public enum Mode
		{
			SaveDesign = 0,
			LoadDesign = 1,
			ReuseDesign = 2,
			ReuseShuttle = 3
		}

		[SerializeField]
		[Header("Animation")]
		private float tweenTime = 0.25f;

		[SerializeField]
		private Ease tweenEase = Ease.InOutQuad;

		[Header("New Design")]
		[SerializeField]
		private GameObject newDesignObject;

		[SerializeField]
		private VehicleDesignerLoadSaveItem saveNewDesign;

		[Header("List Headers")]
		[SerializeField]
		private GameObject listObject;

		[SerializeField]
		private GameObject loadDesignHeader;

		[SerializeField]
		private GameObject saveDesignHeader;

		[SerializeField]
		private GameObject reuseShuttleHeader;

		[Header("List")]
		[SerializeField]
		private RectTransform listParent;

		[SerializeField]
		private LayoutElement listLayout;

		[SerializeField]
		private VehicleDesignerLoadSaveItem designItem;

		[SerializeField]
		private VehicleDesignerLoadSaveItem shuttleItem;

		[Header("Buttons")]
		[SerializeField]
		private Button deleteButton;

		[SerializeField]
		private AutoLocalise deleteText;

		[SerializeField]
		private Button selectButton;

		[SerializeField]
		private AutoLocalise selectText;

		[Header("Colours")]
		[SerializeField]
		private Color firstColor;

		[SerializeField]
		private Color secondColor;

		[Header("Canvas Groups")]
		[SerializeField]
		private CanvasGroup mainCanvasGroup;

		private MonoBehaviourPooler<Vehicle, VehicleDesignerLoadSaveItem> designPooler;

		private MonoBehaviourPooler<Vehicle, VehicleDesignerLoadSaveItem> shuttlePooler;

		private VehicleDesignerScreen screen;

		private VehicleDesignerState state;

		private Mode mode;

		/// <summary>
		/// Every branch restores the slot-1 copy saved by Enable. Save and load return to Designer
		/// mode, the reuse modes to Select mode. The default branch returns null only for values
		/// outside the four cases.
		/// </summary>
		public Action BackOverride
		{
			get
			{
				switch (mode)
				{
				default:
					return null;
				case Mode.SaveDesign:
				case Mode.LoadDesign:
					return delegate
					{
						state.RestoreDesignInSlot(1);
						screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
					};
				case Mode.ReuseDesign:
				case Mode.ReuseShuttle:
					return delegate
					{
						state.RestoreDesignInSlot(1);
						screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Select);
					};
				}
			}
		}

		/// <summary>
		/// The templates are hidden after the poolers take them, so only pooled copies show; both
		/// poolers share listParent.
		/// </summary>
		public void Initialise(VehicleDesignerScreen screen)
		{
			this.screen = screen;
			saveNewDesign.Initialise();
			designPooler = new MonoBehaviourPooler<Vehicle, VehicleDesignerLoadSaveItem>(designItem, listParent, delegate(Vehicle _, VehicleDesignerLoadSaveItem i)
			{
				i.Initialise();
			});
			shuttlePooler = new MonoBehaviourPooler<Vehicle, VehicleDesignerLoadSaveItem>(shuttleItem, listParent, delegate(Vehicle _, VehicleDesignerLoadSaveItem i)
			{
				i.Initialise();
			});
			designItem.gameObject.SetActive(value: false);
			shuttleItem.gameObject.SetActive(value: false);
			deleteButton.onClick.AddListener(DeleteAction);
			selectButton.onClick.AddListener(SelectAction);
		}

		/// <summary>
		/// The vehicle is captured before the popup opens, so a confirmed action applies to the row
		/// that was selected at click time. Shuttle mode scraps the vehicle and other modes delete
		/// the design. Either way the list is rebuilt and auto-selection is deferred.
		/// </summary>
		private void DeleteAction()
		{
			if (VehicleDesignerLoadSaveItem.Selected != null)
			{
				Vehicle vehicle = VehicleDesignerLoadSaveItem.Selected.Vehicle;
				if (mode == Mode.ReuseShuttle)
				{
					screen.OpenConfirmationPopup("Vehicle_Scrap_Warning_Title", "Vehicle_Scrap_Warning_Description", "Vehicle_Scrap_Cancel", "Vehicle_Scrap_Confirm", delegate
					{
						screen.ScrapVehicle(vehicle);
						RefreshList();
						MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, delegate
						{
							AutoSelect();
						});
					});
				}
				else
				{
					screen.OpenConfirmationPopup("Vehicle_Screen_Delete_Blueprint", "Vehicle_Select_Confirm_Delete_Message", "Vehicle_Select_Confirm_Delete_Cancel", "Vehicle_Select_Confirm_Delete_Accept", delegate
					{
						screen.DeleteDesign(vehicle);
						RefreshList();
						MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, delegate
						{
							AutoSelect();
						});
					});
				}
			}
		}

		/// <summary>
		/// Runs the selected row's own action, as a click on that row would.
		/// </summary>
		private void SelectAction()
		{
			if (VehicleDesignerLoadSaveItem.Selected != null)
			{
				VehicleDesignerLoadSaveItem.Selected.ForceInvoke();
			}
		}

		private void RefreshButtons()
		{
			// Both buttons start enabled only when something is selected; each mode below then
			// adjusts them.
			selectButton.interactable = (deleteButton.interactable = VehicleDesignerLoadSaveItem.Selected != null);
			switch (mode)
			{
			case Mode.SaveDesign:
				deleteText.tag = "Vehicle_Screen_Delete_Blueprint";
				// In save mode the new-design row can't be deleted and shows a save label; an
				// existing row offers overwrite and delete.
				if (VehicleDesignerLoadSaveItem.Selected == saveNewDesign)
				{
					selectText.tag = "Vehicle_Save_Design";
					deleteButton.interactable = false;
				}
				else
				{
					selectText.tag = "Vehicle_Designer_OverwriteDesign";
					deleteButton.interactable = true;
				}
				break;
			case Mode.LoadDesign:
			case Mode.ReuseDesign:
				deleteText.tag = "Vehicle_Screen_Delete_Blueprint";
				selectText.tag = "Vehicle_Designer_LoadDesign";
				// Locked rows keep Delete enabled but can't be loaded or reused.
				selectButton.interactable = (VehicleDesignerLoadSaveItem.Selected != null && !VehicleDesignerLoadSaveItem.Selected.IsLocked);
				break;
			case Mode.ReuseShuttle:
				deleteText.tag = "Vehicle_Scrap_Warning_Title";
				selectText.tag = "Vehicle_Designer_ReuseShuttle";
				selectButton.interactable = (VehicleDesignerLoadSaveItem.Selected != null && !VehicleDesignerLoadSaveItem.Selected.IsLocked);
				break;
			}
		}

		public void SetMode(Mode mode)
		{
			this.mode = mode;
		}

		/// <summary>
		/// Slot 1 is filled before anything can preview another design. Selection and both pools
		/// are reset before the rebuild, so no stale row stays selected.
		/// </summary>
		public void Enable(VehicleDesignerState state)
		{
			this.state = state;
			state.SaveDesignInSlot(1, state.TempVehicle);
			RefreshNewDesign();
			VehicleDesignerLoadSaveItem.Selected = null;
			designPooler.Clear();
			shuttlePooler.Clear();
			RefreshList();
			MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, delegate
			{
				AutoSelect();
			});
			EnableCanvasGroup(mainCanvasGroup);
		}

		/// <summary>
		/// The new-design row exists only in save mode. Its action saves, returns to the designer,
		/// loads the saved design and shows a notification.
		/// </summary>
		private void RefreshNewDesign()
		{
			if (mode == Mode.SaveDesign)
			{
				saveNewDesign.Setup(state, state.TempVehicle, delegate(Vehicle design)
				{
					screen.SaveDesign(design);
					screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
					state.LoadDesign(design);
					screen.ShowPopupNotification("Vehicle_Designer_Notification_DesignSaved");
				}, RefreshDesign);
				newDesignObject.SetActive(value: true);
			}
			else
			{
				newDesignObject.SetActive(value: false);
			}
		}

		/// <summary>
		/// Design modes convert each VehicleDesign to Vehicle, and shuttle mode uses state.Shuttles
		/// directly. An empty list outside save mode calls BackOverride and returns before
		/// SetListSize. In save mode an empty list only hides listObject, leaving the new-design
		/// row.
		/// </summary>
		private void RefreshList()
		{
			List<Vehicle> list = new List<Vehicle>();
			switch (mode)
			{
			case Mode.SaveDesign:
				SetListHeaders(saveDesignHeader);
				list.AddRange(state.Designs.ConvertAll((Data.VehicleDesign x) => (Vehicle)x));
				break;
			case Mode.LoadDesign:
			case Mode.ReuseDesign:
				SetListHeaders(loadDesignHeader);
				list.AddRange(state.Designs.ConvertAll((Data.VehicleDesign x) => (Vehicle)x));
				break;
			case Mode.ReuseShuttle:
				SetListHeaders(reuseShuttleHeader);
				list.AddRange(state.Shuttles);
				break;
			}
			if (list.Count > 0)
			{
				switch (mode)
				{
				case Mode.SaveDesign:
					designPooler.SetActive(list);
					designPooler.MapActive(delegate(Vehicle vehicle, VehicleDesignerLoadSaveItem instance)
					{
						instance.Setup(state, vehicle, OverwriteDesign, RefreshDesign);
					});
					SetButtonBackgrounds(designPooler.Instances);
					break;
				case Mode.ReuseShuttle:
					shuttlePooler.SetActive(list);
					shuttlePooler.MapActive(delegate(Vehicle vehicle, VehicleDesignerLoadSaveItem instance)
					{
						instance.Setup(state, vehicle, ReuseShuttle, RefreshDesign);
					});
					SetButtonBackgrounds(shuttlePooler.Instances);
					break;
				default:
					designPooler.SetActive(list);
					designPooler.MapActive(delegate(Vehicle vehicle, VehicleDesignerLoadSaveItem instance)
					{
						instance.Setup(state, vehicle, LoadDesign, RefreshDesign);
					});
					SetButtonBackgrounds(designPooler.Instances);
					break;
				}
				listObject.SetActive(value: true);
			}
			else
			{
				listObject.SetActive(value: false);
				if (mode != Mode.SaveDesign)
				{
					BackOverride();
					return;
				}
			}
			SetListSize(list.Count);
		}

		private void SetListSize(int count)
		{
			// The height is 48 plus 108 per row plus 16, capped at 564. Three rows give 388; five
			// rows give 604, which is clamped to 564.
			float height = 48f + 108f * count + 16f;
			listLayout.minHeight = Mathf.Min(height, 564f);
		}

		/// <summary>
		/// After confirmation it first restores the slot-1 design saved by Enable. It then writes
		/// state.TempVehicle over the chosen design and applies it.
		/// </summary>
		private void OverwriteDesign(Vehicle design)
		{
			screen.OpenConfirmationPopup("Vehicle_Designer_OverwriteDesign", "Vehicle_Designer_OverwriteDesign_Message", "Vehicle_Designer_OverwriteDesign_Cancel", "Vehicle_Designer_OverwriteDesign_Confirm", delegate
			{
				state.RestoreDesignInSlot(1);
				screen.OverwriteDesign(state.TempVehicle, design);
				screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
				state.ApplyDesign(state.TempVehicle);
				screen.ShowPopupNotification("Vehicle_Designer_Notification_DesignOverwritten");
			});
		}

		/// <summary>
		/// Reusing a shuttle applies it at once, with no confirmation.
		/// </summary>
		private void ReuseShuttle(Vehicle design)
		{
			screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
			state.ApplyDesign(design);
		}

		/// <summary>
		/// Only LoadDesign mode asks for confirmation; ReuseDesign applies the design directly.
		/// </summary>
		private void LoadDesign(Vehicle design)
		{
			if (mode == Mode.LoadDesign)
			{
				screen.OpenConfirmationPopup("Vehicle_Designer_LoadDesign", "Vehicle_Designer_LoadDesign_Message", "Vehicle_Designer_LoadDesign_Cancel", "Vehicle_Designer_LoadDesign_Confirm", delegate
				{
					screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
					state.ApplyDesign(design);
					screen.ShowPopupNotification("Vehicle_Designer_Notification_DesignLoaded");
				});
			}
			else
			{
				screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
				state.ApplyDesign(design);
			}
		}

		/// <summary>
		/// Used as each row's second callback. RefreshButtons runs through this.Delay(2), so it
		/// reads Selected when the delay fires, not now.
		/// </summary>
		private void RefreshDesign(Vehicle design)
		{
			state.LoadDesign(design);
			this.Delay(2, delegate
			{
				RefreshButtons();
			});
		}

		/// <summary>
		/// The new-design row is drawn as a standalone Single row in firstColor. List rows
		/// alternate colours, starting with firstColor. Three rows get First/first, Middle/second,
		/// Last/first; a single row becomes Single.
		/// </summary>
		private void SetButtonBackgrounds(List<VehicleDesignerLoadSaveItem> buttons)
		{
			VehicleDesignerLoadSaveItem lastButton = null;
			if (newDesignObject.activeSelf)
			{
				saveNewDesign.SetBackgroundColor(firstColor);
				saveNewDesign.SetBackgroundSprites(VehicleDesignerLoadSaveItem.ButtonPosition.Single);
			}
			int rowCount = 0;
			for (int i = 0; i < buttons.Count; i++)
			{
				VehicleDesignerLoadSaveItem button = buttons[i];
				if (rowCount == 0)
				{
					button.SetBackgroundSprites(VehicleDesignerLoadSaveItem.ButtonPosition.First);
				}
				else
				{
					button.SetBackgroundSprites(VehicleDesignerLoadSaveItem.ButtonPosition.Middle);
				}
				button.SetBackgroundColor((rowCount % 2 == 0) ? firstColor : secondColor);
				rowCount++;
				lastButton = button;
			}
			if (lastButton != null)
			{
				if (rowCount == 1)
				{
					lastButton.SetBackgroundSprites(VehicleDesignerLoadSaveItem.ButtonPosition.Single);
				}
				else
				{
					lastButton.SetBackgroundSprites(VehicleDesignerLoadSaveItem.ButtonPosition.Last);
				}
			}
		}

		/// <summary>
		/// Exactly one header is active whenever the argument is one of the three headers.
		/// </summary>
		private void SetListHeaders(GameObject active)
		{
			loadDesignHeader.SetActive(loadDesignHeader == active);
			saveDesignHeader.SetActive(saveDesignHeader == active);
			reuseShuttleHeader.SetActive(reuseShuttleHeader == active);
		}

		public void Disable()
		{
			DisableCanvasGroup(mainCanvasGroup);
		}

		/// <summary>
		/// In save mode the new-design row is always chosen. Otherwise the first design row is
		/// chosen, or failing that the first shuttle row. Buttons are refreshed even when nothing
		/// is selected, which leaves both disabled.
		/// </summary>
		private void AutoSelect()
		{
			if (newDesignObject.activeSelf)
			{
				saveNewDesign.Select();
				RefreshButtons();
				return;
			}
			VehicleDesignerLoadSaveItem vehicleDesignerLoadSaveItem = null;
			if (designPooler.active > 0)
			{
				vehicleDesignerLoadSaveItem = designPooler.Instances[0];
			}
			else if (shuttlePooler.active > 0)
			{
				vehicleDesignerLoadSaveItem = shuttlePooler.Instances[0];
			}
			if (vehicleDesignerLoadSaveItem != null)
			{
				vehicleDesignerLoadSaveItem.Select();
				screen.ScrollToShowItem(vehicleDesignerLoadSaveItem.gameObject);
			}
			RefreshButtons();
		}

		private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			// Killing tweens first stops a pending fade-out from deactivating the panel after the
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

		/// <summary>
		/// The object is deactivated only once the fade to zero completes.
		/// </summary>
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
