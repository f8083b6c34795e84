/*
 * Drives the vehicle designer's statistics panel from a VehicleDesignerState. Enable stores the
 * state, runs Refresh and fades the panel in. Refresh always updates the payload info, then either
 * shows the vehicle-selection tooltip with an optional joint-mission note, or fills the upper
 * stage, booster, launch reliability, upgrade and cost/time sections from the state's checklist.
 * Initialise must run first, because Refresh reads the screen's SelectingVehicle and
 * PreviewingVehicle flags. The stored state also backs this panel's agency, payload, vehicle and
 * mission data bindings, and the two reliability sliders get their own bindings during refresh.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Valrovel.Tutorial.Tooltips;

using Valrovel.Model.Modifiers;

using static Valrovel.Data;

using Valrovel.View.VehicleDesigner;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleDesignerVehicleStats : MonoBehaviour, IVehicleDesignerElement, IDataBinding<Valrovel.Agency>, IDataBinding<Valrovel.Data.Payload>, IDataBinding<Valrovel.Vehicle>, IDataBinding<Valrovel.Mission>
	{
        /// <summary>
        /// Placeholder text shown when no stage or booster is chosen and no figure applies.
        /// </summary>
        private const string Empty = "- - -";

		#region Fields

		[Header("Canvas Groups")]
		[SerializeField]
		private CanvasGroup mainCanvasGroup;
        
		[Header("Animation")]
		[SerializeField]
		private float tweenTime = 0.25f;
		[SerializeField]
		private Ease tweenEase = Ease.InOutQuad;

		[Header("Payload")]
		[SerializeField]
		private GameObject payloadObject;
		[SerializeField]
		private TextSetter payloadWeight;
		[SerializeField]
		private VehicleStatsReliabilitySlider payloadReliabilty;
		[SerializeField]
		WarningIcon payloadWarningIcon;

		[Header("Upper Stage")]
		[SerializeField]
		private GameObject upperObject;
		[SerializeField]
		private TextSetter upperCapacity;
		[SerializeField]
		private TextSetter upperCapacityMin;
		[SerializeField]
		private VehicleStatsCheckBox upperCapacityCheckBox;
		[SerializeField]
		private TextSetter upperDistance;
		[SerializeField]
		private TextSetter upperDistanceMin;
		[SerializeField]
		private VehicleStatsCheckBox upperDistanceCheckBox;
		[SerializeField]
		private WarningIcon upperWarningIcon;

		[Header("Booster")]
		[SerializeField]
		private GameObject boosterObject;
		[SerializeField]
		private TextSetter boosterCapacity;
		[SerializeField]
		private TextSetter boosterCapacityMin;
		[SerializeField]
		private VehicleStatsCheckBox boosterCapacityCheckBox;
		[SerializeField]
		private TextSetter boosterLaunchpad;
		[SerializeField]
		private VehicleStatsCheckBox boosterLaunchpadCheckBox;
		[SerializeField]
		private WarningIcon boosterWarningIcon;
		[SerializeField]
		private WarningIcon launchpadWarningIcon;

		[Header("Launch Reliability")]
		[SerializeField]
		private GameObject generalObject;
		[SerializeField]
		private VehicleStatsReliabilitySlider launchReliability;

		[Header("Vehicle Upgrade")]
		[SerializeField]
		private GameObject upgradeObject;
		[SerializeField]
		private TextSetter upgradeName;
		[SerializeField]
		private TextSetter upgradeDesc;
		[SerializeField]
		private AutoLocalise pointsText;
		[SerializeField]
		private LocalisationVariables pointsVariables;
		[SerializeField]
		private Image upgradeBackground;
		[SerializeField]
		private Color upgradeBgDefault;
		[SerializeField]
		private Color upgradeBgError;

		[Header("Cost")]
		[SerializeField]
		private GameObject costObject;
		[SerializeField]
		private AutoLocalise timeText;
		[SerializeField]
		private TutorialTooltipEvent buildTooltipEvent;
		[SerializeField]
		private TutorialTooltipEvent refitTooltipEvent;
		[SerializeField]
		private LocalisationVariables timeVariables;
		[SerializeField]
		private TextSetter cost;
		[SerializeField]
		private LocalisationVariables jointMissionVariables;
		[SerializeField]
		private TooltipModifierBindingHelper buildTimeModifiers;
		[SerializeField]
		private TooltipModifierBindingHelper buildCostModifiers;

		[Header("Vehicle Tooltip")]
		[SerializeField]
		private GameObject vehicleTooltip;
		[SerializeField]
		private AutoLocalise tooltip;

		[Header("Joint Mission Tooltip")]
		[SerializeField]
		private GameObject jointTooltipObject;
		[SerializeField]
		private Image jointSprite;
		[SerializeField]
		private LocalisationVariables jointTooltip;

		/// <summary>
		/// Set by Initialise and read on every Refresh for the selecting and previewing flags.
		/// </summary>
		private VehicleDesignerScreen screen;
		/// <summary>
		/// The latest state passed to Enable or Refresh; the data-binding getters read from it, so
		/// one of those calls must come first.
		/// </summary>
		private VehicleDesignerState state;

		#endregion

		#region IVehicleDesignerElement

		public void Initialise(VehicleDesignerScreen screen)
		{
			this.screen = screen;
		}

		public void Enable(VehicleDesignerState state)
		{
			this.state = state;
			// Refresh runs before the fade so the panel appears with current values.
			Refresh(state);

			EnableCanvasGroup(mainCanvasGroup);
		}

		public void Disable()
		{
			// The fade-out deactivates the panel's object when it completes.
			DisableCanvasGroup(mainCanvasGroup);
		}

		public void Refresh(VehicleDesignerState state)
		{
			this.state = state;

			// Fetched once and shared by the upper stage and booster sections.
			var checklist = state.GetChecklist();

			// Payload info
			RefreshPayloadInfo(state);

			// Init
			if (screen.SelectingVehicle)
			{
				// While a vehicle is being selected, the stage, reliability and cost sections are
				// hidden and the selection tooltip is shown instead, with the joint-mission note
				// when relevant.
				upperObject.SetActive(false);
				boosterObject.SetActive(false);
				generalObject.SetActive(false);
				costObject.SetActive(false);

				vehicleTooltip.SetActive(true);

				RefreshJointTooltip(state);
			}
			// Upper, booster and reliability stats
			else
			{
				// In design mode the selection tooltips are hidden, and each section is refreshed
				// before it is activated.
				vehicleTooltip.SetActive(false);
				jointTooltipObject.SetActive(false);

				RefreshUpperInfo(state, checklist);
				upperObject.SetActive(true);

				RefreshBoosterInfo(state, checklist);
				boosterObject.SetActive(true);

				RefreshGeneralInfo(state);
				generalObject.SetActive(true);

				RefreshCostTimeInfo(state);
				costObject.SetActive(true);
			}
		}

		/// <summary>
		/// Maps the selection button interaction to the tooltip's localisation tag; an unlisted
		/// interaction leaves the previous tag in place.
		/// </summary>
		public void RefreshTooltip(VehicleDesignerSelectVehicle.ButtonInteraction interaction)
		{
			switch (interaction)
			{
				case VehicleDesignerSelectVehicle.ButtonInteraction.Payload:	tooltip.tag = "Vehicle_Designer_VehicleStats_PayloadTooltip"; break;
				case VehicleDesignerSelectVehicle.ButtonInteraction.BuildNew:	tooltip.tag = "Vehicle_Designer_VehicleStats_BuildNewTooltip"; break;
				case VehicleDesignerSelectVehicle.ButtonInteraction.LoadDesign:	tooltip.tag = "Vehicle_Designer_VehicleStats_LoadDesignTooltip"; break;
				case VehicleDesignerSelectVehicle.ButtonInteraction.BuildSoundingRocket: tooltip.tag = "Vehicle_Designer_VehicleStats_BuildSoundingRocketTooltip"; break;
				case VehicleDesignerSelectVehicle.ButtonInteraction.BuildShuttle: tooltip.tag = "Vehicle_Designer_VehicleStats_BuildShuttleTooltip"; break;
				case VehicleDesignerSelectVehicle.ButtonInteraction.ReuseShuttle: tooltip.tag = "Vehicle_Designer_VehicleStats_ReuseShuttleTooltip"; break;
			}
		}

		#endregion

		#region Vehicle/Joint mission tooltip

		private void RefreshJointTooltip(VehicleDesignerState state)
		{
			var mission = state.Mission;

			// Shown only for a joint mission; a null mission or a non-joint mission hides the
			// note.
			if (mission != null && mission.IsJointMission)
			{
				var jointMission = mission.templateInstance.jointMission;

				float contribution = jointMission.otherAgencyContribution;
				// The contribution is a fraction shown as a whole percent, so 0.25 becomes "25%".
				jointTooltip.Set("contribution", string.Format("{0:0%}", contribution));

				Sprite logo;
				jointMission.friendlyAgency.TryGetSprite(out logo, false, false);
				jointSprite.sprite = logo;

				jointTooltipObject.SetActive(true);
			}
			else
				jointTooltipObject.SetActive(false);
		}

		#endregion

		#region Payload

		private void RefreshPayloadInfo(VehicleDesignerState state)
		{
			if (state.Payload != null)
			{
				payloadWeight.text = Data.instance.FormatWeight(state.Payload.weight);

				var requestMissionType = state.Mission.requestMissionType;
				float payloadReliabilityModified = state.GetPayloadReliability(true, true);

				// For an experimental-payload request, the slider also gets the unmodified
				// reliability and the request's value, so it draws both fills and the penalty
				// badge; otherwise it shows only the modified value.
				if (requestMissionType != null && requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.ExperimentalPayload)
				{
					float payloadReliabilityUnModified = state.GetPayloadReliability(false, true);
					payloadReliabilty.Set(payloadReliabilityModified, payloadReliabilityUnModified, requestMissionType.GetValue(false), requestMissionType.type);
				}
				else
				{
					payloadReliabilty.Set(payloadReliabilityModified);
				}
				
				var modifiers = state.GetPayloadModifiers();
				payloadReliabilty.SetPayloadDataBindings(state.Agency, state.Mission, modifiers, state.Payload);
				// The payload warning icon is always set to None here.
				payloadWarningIcon.Set(VehicleDesignerChecklist.WarningState.None);
				payloadObject.SetActive(true);
			}
			else
				payloadObject.SetActive(false);
		}

		#endregion

		#region Upper

		private void RefreshUpperInfo(VehicleDesignerState state, VehicleDesignerChecklist checklist)
		{
			// With no upper stage chosen, a sounding rocket shows its minimum requirements as its
			// figures, a shuttle shows the checklist's computed values, and any other vehicle
			// shows the placeholder.
			if (state.TempVehicle.upper == null)
			{
				if (state.IsSoundingRocket)
				{
					upperCapacity.text = Data.instance.FormatWeight(checklist.UpperCapacityMin);
					upperDistance.text = LocaliseDistance(checklist.UpperDistanceMin);
				}
				else if (state.TempVehicle.isShuttle)
				{
					upperCapacity.text = Data.instance.FormatWeight(checklist.UpperCapacity);
					upperDistance.text = LocaliseDistance(checklist.UpperDistance);
				}
				else
				{
					upperCapacity.text = Empty;
					upperDistance.text = Empty;
				}
			}
			else
			{
				upperCapacity.text = Data.instance.FormatWeight(checklist.UpperCapacity);
				upperDistance.text = LocaliseDistance(checklist.UpperDistance);
			}
			// Minimums and pass/fail ticks are updated whether or not a stage is chosen.
			upperCapacityMin.text = Data.instance.FormatWeight(checklist.UpperCapacityMin);
			upperCapacityCheckBox.Set(checklist.UpperCapacityReq);
			upperDistanceMin.text = LocaliseDistance(checklist.UpperDistanceMin);
			upperDistanceCheckBox.Set(checklist.UpperDistanceReq);
			// Only research-related warnings reach the upper stage icon, and any other state is
			// shown as None.
			upperWarningIcon.Set(FilterWarningState(checklist.GetUpperWarningState("None"), VehicleDesignerChecklist.WarningState.ResearchRequired, VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired));
		}

		#endregion

		#region Booster

		private void RefreshBoosterInfo(VehicleDesignerState state, VehicleDesignerChecklist checklist)
		{
			// Without a booster, capacity and launchpad show the placeholder, but the minimum
			// capacity and both ticks still update.
			if (state.TempVehicle.booster == null)
			{
				boosterCapacity.text = Empty;
				boosterLaunchpad.text = Empty;
			}
			else
			{
				boosterCapacity.text = Data.instance.FormatWeight(checklist.BoosterCapacity);
				boosterLaunchpad.text = LocaliseLaunchpad(checklist.BoosterLaunchpad);
			}
			boosterCapacityMin.text = Data.instance.FormatWeight(checklist.BoosterCapacityMin);
			boosterCapacityCheckBox.Set(checklist.BoosterCapacityReq);
			boosterLaunchpadCheckBox.Set(checklist.BoosterLaunchpadReq);

			// The booster warning is split across two icons. The booster icon shows only
			// ResearchRequired and the launchpad icon only BuildingRequired, with
			// BuildingAndResearchRequired mapped to each. For example, BuildingAndResearchRequired
			// lights both icons, while BuildingRequired alone lights just the launchpad icon.
			var boosterWarning = checklist.GetBoosterWarningState("None");
			boosterWarningIcon.Set(FilterWarningState(boosterWarning == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ? VehicleDesignerChecklist.WarningState.ResearchRequired : boosterWarning, VehicleDesignerChecklist.WarningState.ResearchRequired));
		    launchpadWarningIcon.Set(FilterWarningState(boosterWarning == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ? VehicleDesignerChecklist.WarningState.BuildingRequired : boosterWarning, VehicleDesignerChecklist.WarningState.BuildingRequired));
		    // The launchpad tick is shown only while the launchpad warning icon's object is
		    // inactive, as read after the Set call above.
		    boosterLaunchpadCheckBox.gameObject.SetActive(!launchpadWarningIcon.gameObject.activeSelf);
		}

		/// <summary>
		/// Returns the warning unchanged if it is one of the listed states, otherwise None; for
		/// example, (BuildingRequired, ResearchRequired) gives None.
		/// </summary>
		private VehicleDesignerChecklist.WarningState FilterWarningState(VehicleDesignerChecklist.WarningState warning, params VehicleDesignerChecklist.WarningState[] valid)
		{
			return Array.IndexOf(valid, warning) >= 0 ? warning : VehicleDesignerChecklist.WarningState.None;
		}

		#endregion
		
		#region General

		private void RefreshGeneralInfo(VehicleDesignerState state)
		{
			// Same split as the payload slider, but it applies only to an experimental-fuel
			// request.
			var requestMissionType = state.Mission.requestMissionType;
			var launchReliabilityMod = state.GetLaunchReliability(true, true);
			if (requestMissionType != null && requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.ExperimentalFuel)
			{
				float launchReliabilityUnmod = state.GetLaunchReliability(false, true);
				launchReliability.Set(launchReliabilityMod, launchReliabilityUnmod, requestMissionType.GetValue(false), requestMissionType.type);
			}
			else
			{
				launchReliability.Set(launchReliabilityMod);
			}

			var modifiers = state.GetLaunchModifiers();
			launchReliability.SetVehicleDataBindings(state.Agency, state.Mission, modifiers, state.TempVehicle);

			// Sounding rockets, and states without unlocked upgrades, hide the upgrade block.
			if (state.IsSoundingRocket || !state.UnlockedUpgrades)
			{
				upgradeObject.SetActive(false);
			}
			else
			{
				int upgradeCost;
				// With no upgrade chosen, the empty name and effect are shown and the upgrade
				// counts as costing 0 points.
				if (state.TempVehicle.vehicleUpgrade == null)
				{
					upgradeName.text = Data.VehicleUpgrade.EmptyName;
					upgradeDesc.text = Data.VehicleUpgrade.EmptyEffect;
					upgradeCost = 0;
				}
				else
				{
					upgradeName.text = state.TempVehicle.vehicleUpgrade.NameLocalised;
					upgradeDesc.text = state.TempVehicle.vehicleUpgrade.EffectLocalised;
					upgradeCost = state.GetVehicleUpgradePointsCost();
				}

				int points = state.GetVehicleUpgradePoints();
				// A cost within the available points keeps the default look; for example, a cost
				// of 3 with 2 points switches the background and the text tag to their error
				// variants.
				upgradeBackground.color = upgradeCost <= points ? upgradeBgDefault : upgradeBgError;
				pointsText.tag = upgradeCost <= points ? "Vehicle_Designer_UpgradePts" : "Vehicle_Designer_UpgradePts_Error"; 
                pointsVariables.Set(
					"usedPts", upgradeCost, 
					"totalPts", points
				);
	
				upgradeObject.SetActive(true);
			}
		}

		#endregion

		#region Cost/Time

		private void RefreshCostTimeInfo(VehicleDesignerState state)
		{
			// When TempVehicleExists is true, the refit time label and refit tutorial tooltip are
			// used; otherwise the build ones are.
			if (state.TempVehicleExists)
			{
				timeText.tag = "Vehicle_Screen_Refit_Time";

				buildTooltipEvent.Enabled = false;
				refitTooltipEvent.Enabled = true;
			}
			else
			{
				timeText.tag = "Vehicle_Screen_Build_Time";

				buildTooltipEvent.Enabled = true;
				refitTooltipEvent.Enabled = false;
			}

			List<ValueModifier> timeModifiers;
			// Both getters also return their modifier lists, which go to the tooltip helpers
			// below.
			timeVariables.Set("duration", Data.instance.FormatTurnDuration(state.GetVehicleBuildOrRefitTime(out timeModifiers)));

			List<ValueModifier> costModifiers;
			cost.text = Data.instance.FormatCost(state.GetVehicleCost(out costModifiers));

			buildTimeModifiers.SetModifiers(timeModifiers);
			buildCostModifiers.SetModifiers(costModifiers);

			// Time and cost are still computed but are hidden while a vehicle is being previewed.
			timeText.gameObject.SetActive(!screen.PreviewingVehicle);
			cost.gameObject.SetActive(!screen.PreviewingVehicle);

			// A joint mission adds a contribution line with the partner agency's small icon name;
			// a contribution of 0.4 shows as "40%".
			if (state.Mission.IsJointMission)
			{
				var mission = state.Mission.templateInstance.jointMission;

				float contribution = mission.otherAgencyContribution;
				jointMissionVariables.Set(
					"contribution", string.Format("{0:0%}", contribution),
					"agencyIcon", mission.friendlyAgency.IconNameSmall
				);
				jointMissionVariables.gameObject.SetActive(true);
			}
			else
				jointMissionVariables.gameObject.SetActive(false);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Localises a key built from the distance enum's name, in the form
		/// Distance_&lt;name&gt;_Long.
		/// </summary>
		private string LocaliseDistance(Data.Distance distance)
		{
			return Localisation.instance.Localise(string.Format("Distance_{0}_Long", distance));
		}

		/// <summary>
		/// Localises a key built from the effect type's name, in the form
		/// Building_Effect_&lt;name&gt;.
		/// </summary>
		private string LocaliseLaunchpad(Data.Effect.Type launchpad)
		{
			return Localisation.instance.Localise(string.Format("Building_Effect_{0}", launchpad));
		}

		#endregion

		#region Animation

		/// <summary>
		/// Running tweens on the group are killed first, so a pending fade-out cannot deactivate
		/// the object after it is re-enabled. The animated path activates the object and then fades
		/// up from the current alpha.
		/// </summary>
		private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			cg.DOKill();
			if (instant)
			{
				cg.alpha = 1;
				cg.gameObject.SetActive(true);
			}
			else
			{
				cg.gameObject.SetActive(true);
				cg.DOFade(1, tweenTime).SetEase(tweenEase);
			}
		}

		/// <summary>
		/// The animated path leaves the object active until the fade to zero finishes, then
		/// deactivates it in the completion callback.
		/// </summary>
		private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			if (instant)
			{
				cg.alpha = 0;
				cg.gameObject.SetActive(false);
			}
			else
				cg.DOFade(0, tweenTime).SetEase(tweenEase).onComplete += () => cg.gameObject.SetActive(false);
		}

		#endregion
		
		/// <summary>
		/// These getters return values from the state stored by Enable or Refresh.
		/// </summary>
		Agency IDataBinding<Agency>.GetBinding()
		{
			return state.Agency;
		}

		Data.Payload IDataBinding<Data.Payload>.GetBinding()
		{
			return state.Payload;
		}

		Vehicle IDataBinding<Vehicle>.GetBinding()
		{
			return state.TempVehicle;
		}

		Mission IDataBinding<Mission>.GetBinding()
		{
			return state.Mission;
		}
	}
}
