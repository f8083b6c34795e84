/*
 * One row in the vehicle designer's load/save list. It shows a vehicle's name, blueprint icon,
 * shuttle mission status and a warning icon derived from the vehicle's checklist. Initialise wires
 * the button once, and Setup fills in the vehicle and callbacks before any click is handled. A
 * button click runs onClick and records the row in the static Selected. A left double click or
 * ForceInvoke runs onDouble first and then the same click path, but only while the row is not
 * locked by a shuttle mission.
 */
using Valrovel;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
	/// <summary>
	/// Represents a vehicle which can be loaded or deleted from the vehicle designer.
	/// </summary>
	public class VehicleDesignerLoadSaveItem : MonoBehaviour, IPointerClickHandler
	{
		//Public statics

		public static VehicleDesignerLoadSaveItem Selected;

		//Public properties

		public Vehicle Vehicle { get; private set; }
		/// <summary>
		/// True only when the vehicle is a shuttle assigned to or flying a mission. It blocks
		/// double clicks and ForceInvoke, but button clicks still reach FireCallback.
		/// </summary>
		public bool IsLocked { get; private set; }

		//Private inspector data

		[Header("Text")]
		[SerializeField] TextSetter designName = null;
		[SerializeField] AutoLocalise shuttleText = null;
		[SerializeField] LocalisationVariables shuttleVariables = null;

		[Header("Images")]
		[SerializeField] Image icon = null;
		[SerializeField] Image background = null;
		[SerializeField] WarningIcon warningIcon = null;

		[Header("Interaction")]
		[SerializeField] Button button = null;
		[SerializeField] ScriptableColorBlock defaultBlock = null;
		[SerializeField] ScriptableColorBlock warningBlock = null;
		[SerializeField] ScriptableColorBlock invalidBlock = null;

		[Header("Button Sprites")]
		[SerializeField] Image highlighter = null;
		[SerializeField] Image highlightFrame = null;

		[Header("Sprites")]
		[SerializeField] Sprite firstBg = null;
		[SerializeField] Sprite firstHighlightFrame = null;
		[Space]
		[SerializeField] Sprite middleBg = null;
		[SerializeField] Sprite middleHighlightFrame = null;
		[Space]
		[SerializeField] Sprite lastBg = null;
		[SerializeField] Sprite lastHighlightFrame = null;
		[Space]
		[SerializeField] Sprite singleBG = null;
		[SerializeField] Sprite singleHighlightFrame = null;

		//Public enumns

		public enum ButtonPosition
		{
			First,
			Middle,
			Last,
			Single
		}

		//Private data
		private Action<Vehicle> onDouble;
		private Action<Vehicle> onClick;
		private bool initialised;

		public void Initialise()
		{
			// The guard keeps FireCallback from being added to the button twice, which would fire
			// onClick twice per click.
			if (initialised)
			{
				return;
			}

			button.onClick.AddListener(FireCallback);
			initialised = true;
		}

		//Public code

		public void Setup(VehicleDesignerState state, Vehicle vehicle, Action<Vehicle> onDouble, Action<Vehicle> onClick)
		{
			this.Vehicle = vehicle;
			this.onDouble = onDouble;
			this.onClick = onClick;
			// The lock and default colours are reset because Setup may run again on the same row
			// for another vehicle.
			IsLocked = false;
			defaultBlock.ApplyToSelectable(button);

			designName.text = vehicle.Name;

			if(vehicle.isShuttle && shuttleText != null)
			{
				// A mission in the Waiting state shows the assigned text, and any other state
				// shows the on-mission text. The row then gets the invalid colours and is locked,
				// so the checklist below is skipped and warningIcon is not updated.
				if(state.IsShuttleOnMission(vehicle, out Mission mission))
				{
					string text = mission.missionState == Mission.EState.Waiting ?
						"Vehicle_Designer_Shuttle_Assigned" : "Vehicle_Designer_Shuttle_OnMission";

					shuttleText.tag = text;
					shuttleVariables.Set("mission", mission.LocalisationTag());
					shuttleText.gameObject.SetActive(true);
					invalidBlock.ApplyToSelectable(button);
					IsLocked = true;
				}
				else
				{
					shuttleText.gameObject.SetActive(false);
				}
			}
			else if(shuttleText != null)
			{
				shuttleText.gameObject.SetActive(false);
			}

			if(!IsLocked)
			{
				//Set the warning highlight to the checklist status.
				var checklist = new VehicleDesignerChecklist(state.Agency, state.Sim, state.Mission, vehicle);

				var upper = checklist.GetUpperWarningState();
				var booster = checklist.GetBoosterWarningState();
				var finalState = VehicleDesignerChecklist.WarningState.None;

				//Determine the warning icon to show.
				if(booster == VehicleDesignerChecklist.WarningState.Critical || upper == VehicleDesignerChecklist.WarningState.Critical)
				{
					finalState = VehicleDesignerChecklist.WarningState.Critical;
				}
				else if(upper == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ||
						upper == VehicleDesignerChecklist.WarningState.ResearchRequired)
				{
					finalState = VehicleDesignerChecklist.WarningState.ResearchRequired;
				}
				else if(booster == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ||
						booster == VehicleDesignerChecklist.WarningState.ResearchRequired)
				{
					finalState = VehicleDesignerChecklist.WarningState.ResearchRequired;
				}
				else if(booster == VehicleDesignerChecklist.WarningState.BuildingRequired)
				{
					finalState = VehicleDesignerChecklist.WarningState.BuildingRequired;
				}

				warningIcon.Set(finalState);

				// Only Critical switches the row to invalid colours; research and building
				// warnings keep the default block.
				if(finalState != VehicleDesignerChecklist.WarningState.Critical)
				{
					defaultBlock.ApplyToSelectable(button);
				}
				else
				{
					invalidBlock.ApplyToSelectable(button);
				}
			}
			SetIcon();
		}

		public void SetBackgroundColor(Color c)
		{
			background.color = c;
		}

		public void SetBackgroundSprites(ButtonPosition spriteSet)
		{
			// The highlighter reuses the background sprite so its shape matches the row. Any value
			// outside the four cases leaves all sprites unchanged.
			switch (spriteSet)
			{
				case ButtonPosition.First:
					background.sprite = firstBg;
					highlighter.sprite = firstBg;
					highlightFrame.sprite = firstHighlightFrame;
					break;
				case ButtonPosition.Middle:
					background.sprite = middleBg;
					highlighter.sprite = middleBg;
					highlightFrame.sprite = middleHighlightFrame;
					break;
				case ButtonPosition.Last:
					background.sprite = lastBg;
					highlighter.sprite = lastBg;
					highlightFrame.sprite = lastHighlightFrame;
					break;
				case ButtonPosition.Single:
					background.sprite = singleBG;
					highlighter.sprite = singleBG;
					highlightFrame.sprite = singleHighlightFrame;
					break;
			}
		}

		//Private code

		private void SetIcon()
		{
			// The icon stays hidden until the callback supplies a sprite, and stays hidden if that
			// sprite is null.
			icon.enabled = false;
			MonoBehaviourSingleton<Bundles>.instance.GetBlueprintSprite(Vehicle, sprite =>
			{
				icon.sprite = sprite;
				icon.enabled = sprite != null;
			});

		}

		/// <summary>
		/// Forces selection.
		/// </summary>
		public void Select()
		{
			// Selection is set on the button in code rather than by a pointer, and FireCallback
			// then runs onClick as if the row had been clicked.
			button.OnSelect(null);
			button.Select();
			FireCallback();
		}

		private void FireCallback()
		{
			onClick?.Invoke(Vehicle);
			Selected = this;
		}

		public void ForceInvoke()
		{
			if (IsLocked)
			{
				return;
			}
			// Runs the double-click action, then the normal click path, which updates Selected.
			onDouble(Vehicle);
			FireCallback();
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			//Left clicks only.
			if(eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}

			if(IsLocked)
			{
				return;
			}

			// Single clicks are handled through the button listener, so this handles only the
			// second click of a double click; counts above two are ignored.
			if(eventData.clickCount == 2 && onDouble != null)
			{
				onDouble(Vehicle);
				FireCallback();
			}
		}
	}
}
