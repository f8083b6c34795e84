/*
 * Runs the vehicle stage of a mission plan panel. SetMission either shows a build prompt or shows
 * the vehicle's info view. For an existing vehicle, the info view shows preview, reliability and a
 * confirm, constructing or ready state. SetVehicleWarnings shows or hides badges for missing part
 * research, missing launchpad and missing astronaut training, and moves and shrinks the preview
 * texture when the research and launchpad badges both show. Button handlers send build, modify,
 * scrap and reschedule messages through client, then reopen mission control on the mission found
 * again by guid. The data binding interfaces expose the agency, mission, vehicle and reliability
 * modifiers.
 */
using Valrovel.Common.Utilities;
using Valrovel.Model.Modifiers;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.VehicleDesigner;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.TechTrees;

namespace Valrovel.View
{
	/// <summary>
	/// AstroInitialise wires the research button and fixes both warning icon states once;
	/// SetMission is then called for each mission shown.
	/// </summary>
	public class MissionPlanVehicle : MissionPlanConstruction, IDataBinding<Agency>, IDataBinding<Vehicle>, IDataBinding<Mission>, IDataBinding<List<ValueModifier>>
	{
		[Header("Warnings")]
		[SerializeField]
		GameObject researchWarningObject;
		[SerializeField]
		WarningIcon researchWarningIcon;
		[SerializeField]
		AutoLocalise researchWarningMessage;
		[SerializeField]
		RectTransform launchpadWarningObject;
		[SerializeField]
		WarningIcon launchpadWarningIcon;
		[SerializeField]
		AutoLocalise launchpadWarningMessage;
		[SerializeField]
		Button researchButton;
		[SerializeField]
		RectTransform astronautWarningObject;
		[SerializeField]
		WarningIcon astronautWarningIcon;
		[SerializeField]
		AutoLocalise astronautWarningMessage;

		/// <summary>
		/// Only when both the research and launchpad warnings are visible does the preview texture
		/// move to modifiedYPos and scale to modifiedScale (0.8 by default); otherwise defaultYPos
		/// and defaultScale apply.
		/// </summary>
		[Header("Warnings - Texture Modification")]
		[SerializeField]
		RectTransform textureTransform;
		[SerializeField]
		float defaultYPos;
		[SerializeField]
		float modifiedYPos;
		[SerializeField]
		float defaultScale = 1;
		[SerializeField]
		float modifiedScale = 0.8f;
		[SerializeField]
		float launchpadWarningDefaultYPos = 100;
		[SerializeField]
		float launchpadWarningModifiedYPos = 190;

		MissionPlanScreen screen;

		/// <summary>
		/// Filled through the out parameter of GetAgencyVehicleReliability in SetMission and reset
		/// to null for each new mission, so a mission without a vehicle exposes no modifiers from a
		/// previous one.
		/// </summary>
		List<ValueModifier> modifiers;

		// Initializers
		public override void AstroInitialise(Controller astroController, MissionPlanScreen screen)
		{
			base.AstroInitialise(astroController, screen);
			this.screen = screen;
			// UnityEvent keeps every listener added, so a second AstroInitialise call would run
			// GoToResearch twice per click.
			researchButton.onClick.AddListener(GoToResearch);
			researchWarningIcon.Set(VehicleDesignerChecklist.WarningState.ResearchRequired);
			launchpadWarningIcon.Set(VehicleDesignerChecklist.WarningState.BuildingRequired);
		}

		public override void SetMission(Mission mission)
		{
			// A null mission only hides the panel; the previous mission and modifiers stay stored.
			if (mission == null)
			{
				SetActive(false);
				return;
			}

			this.mission = mission;
			modifiers = null;

			// No vehicle yet: only the build prompt is shown and the warning badges are left as
			// they were.
			if (mission.vehicle == null)
			{
				buildObject.SetActive(true);
				infoObject.SetActive(false);
			}
			else
			{
				buildObject.SetActive(false);
				infoObject.SetActive(true);

				// The preview image stays disabled until the blueprint texture arrives through the
				// SetPreviewTexture callback.
				infoPreview.enabled = false;
				Bundles.instance.GetBlueprint(mission.vehicle, SetPreviewTexture);

				SetPreviewName(mission.vehicle.Name);
				SetReliabilityTag(mission.vehicle.isReady ? "MissionControl_ConstructionReport_LaunchReliability_Title" : "MissionControl_ConstructionReport_ExpectedReliability_Title_Vehicle");
				// The out parameter replaces modifiers with the breakdown behind this reliability
				// figure.
				SetReliability(simulation.GetAgencyVehicleReliability(agency, mission, out modifiers).RoundToInt());

				SetContructionTrait(mission.vehicle.ConstructionTrait, mission.vehicle.Name);

				var vehicle = mission.vehicle;
				// Runs before the branch below because its count of missing researches chooses
				// between the research button and the confirm button.
				SetVehicleWarnings(out int warningCount);
				// Temporary design: offer confirmation. Confirm is enabled only when the cost fits
				// the funds, e.g. cost 120 with funds 100 gives a disabled button. Any missing
				// research hides confirm and shows the research button instead.
				if (vehicle == null || vehicle.isTemp)
				{
					int cost = this.simulation.GetAgencyVehicleMissionCost(agency, mission.vehicle, mission, mission.vehicle.contractor);

					SetConstuctionState(EConstructionState.Confirm);
					if (warningCount == 0)
					{
						researchButton.gameObject.SetActive(false);
						confirmConstructionButton.gameObject.SetActive(true);
						confirmConstructionButton.interactable = cost <= agency.funds;
					}
					else
					{
						researchButton.gameObject.SetActive(true);
						confirmConstructionButton.gameObject.SetActive(false);
					}

					SetCost(cost);
					// Shuttle wording is used only when the vehicle is a shuttle and the agency
					// already owns a ready vehicle with the same guid.
					confirmConstructionText.tag = VehicleExists(vehicle) ? "MissionControl_Vehicle_Shuttle_Confirm" : "MissionControl_Vehicle_Confirm";
				}
				else if (!vehicle.isReady)
				{
					researchButton.gameObject.SetActive(false);
					SetConstuctionState(EConstructionState.Constructing);
					confirmConstructionButton.interactable = true;

					// Refit and construction keep separate remaining counters and separate totals,
					// and the progress below uses the matching pair.
					int time = (vehicle.isUnderRefit) ? vehicle.remainingRefitTime : vehicle.remainingConstructionTime;
					SetConstructionTimeRemaining(time);

					// Progress is elapsed over total, e.g. buildTime 10 with
					// remainingConstructionTime 4 gives (10 - 4) / 10 = 0.6.
					float progress = 0f;
					if (vehicle.isUnderRefit) {
						progress = (vehicle.fittingTime - vehicle.remainingRefitTime) / (float)vehicle.fittingTime;
					} else {
						progress = (vehicle.buildTime - vehicle.remainingConstructionTime) / (float)vehicle.buildTime;
					}
					SetConstructionProgress(progress);
				}
				else
				{
					researchButton.gameObject.SetActive(false);
					confirmConstructionButton.interactable = true;
					SetConstuctionState(EConstructionState.Ready);
					SetScrapTag("MissionControl_Vehicle_Scrap");
				}

			}
			// Scrap is locked while the mission is scheduled, whichever branch ran above,
			// including the build prompt case.
			scrapButton.interactable = !mission.isScheduled;
		}

		// Get information from the vehicle itself
		private bool VehicleExists(Vehicle vehicle) => agency.vehicles.Any(v => v.guid == vehicle.guid && v.isReady) && vehicle.isShuttle;

		/// <summary>
		/// Returns through count the number of unresearched parts, which SetMission uses to choose
		/// its buttons.
		/// </summary>
		private void SetVehicleWarnings(out int count)
		{
			var missingResearches = this.GetMissingResearches(mission.agency, mission.vehicle);
			count = missingResearches.Count;

			if (count > 0)
			{
				// A single missing part is named in the message; for more than one, only the count
				// is given.
				if (count == 1)
				{
					researchWarningMessage.tag = "MissionControl_Vehicle_RequiredResearches_Single";
					// referenced via object as part may exist in format string, but may also only be a singular localised term
					researchWarningMessage.variables.Set("part", missingResearches[0]);
				}
				else
				{
					researchWarningMessage.tag = "MissionControl_Vehicle_RequiredResearches_Plural";
					researchWarningMessage.variables.Set("count", count);
				}
				researchWarningObject.SetActive(true);
			}
			else
			{
				researchWarningObject.SetActive(false);
			}

			// Without a vehicle, the launchpad and astronaut warnings keep whatever state they had
			// before.
			if (mission.vehicle != null)
			{
				// The required pad size is derived from the vehicle size and is only shown in the
				// message when the agency lacks a suitable launchpad.
				var requirementSize = Simulation.GetLaunchpadSize(Simulation.GetVehicleSize(mission.vehicle));
				if (Controller.Instance.simulation.AgencyHasVehicleLaunchpad(agency, mission.vehicle, false))
				{
					launchpadWarningObject.gameObject.SetActive(false);
				}
				else
				{
					launchpadWarningMessage.tag = "MissionControl_Vehicle_RequiredLaunchpad";
					launchpadWarningMessage.variables.Set("launchpad", requirementSize);
					launchpadWarningObject.gameObject.SetActive(true);
				}

				SetAstronautWarning(mission);
			}

			// The astronaut warning plays no part here; only research and launchpad together
			// trigger the compact layout.
			if (researchWarningObject.activeSelf && launchpadWarningObject.gameObject.activeSelf)	// if /all/
			{
				textureTransform.anchoredPosition = new Vector2(textureTransform.anchoredPosition.x, modifiedYPos);
				textureTransform.localScale = Vector3.one * modifiedScale;
			}
			else 	// if any of them are false
			{
				textureTransform.anchoredPosition = new Vector2(textureTransform.anchoredPosition.x, defaultYPos);
				textureTransform.localScale = Vector3.one * defaultScale;
			}
		}

		/// <summary>
		/// Collects the ids of the booster, upper and supplementary parts the agency has not
		/// researched, in that order. A supplementary part counts only when supplementaryCount is
		/// above zero. A null agency or vehicle gives an empty list.
		/// </summary>
		private List<string> GetMissingResearches(Agency agency, Vehicle vehicle)
		{
			var result = new List<string>();

			if (agency == null || vehicle == null) return result;
			if (vehicle.booster != null && !agency.HasCompletedResearch(vehicle.booster.id))
				result.Add(vehicle.booster.id);
			if (vehicle.upper != null && !agency.HasCompletedResearch(vehicle.upper.id))
				result.Add(vehicle.upper.id);
			if (vehicle.supplementary != null && vehicle.supplementaryCount > 0 && !agency.HasCompletedResearch(vehicle.supplementary.id))
				result.Add(vehicle.supplementary.id);

			return result;
		}

		/// <summary>
		/// A design or a vehicle still being built does not count; the stage is complete only when
		/// the agency owns a ready vehicle with the mission vehicle's guid.
		/// </summary>
		public override bool IsStageComplete(Mission mission)
		{
			if (mission == null)
				return false;

			return mission.vehicle != null && agency.vehicles.Any(x => x.guid == mission.vehicle.guid && x.isReady);
		}

		// Event Handling
		public override void OnEdit()
		{
			var designerScreen = ClientViewer.GetViewElement<VehicleDesignerScreen>();

			if (designerScreen == null)
			{
				Debug.LogError("[Mission Setup] Vehicle Designer Screen not found!");
				return;
			}

			// Vehicles already ordered (under construction, under refit or ready) open the
			// designer in Preview mode; a missing or temporary design opens in MissionFlow mode.
			VehicleDesignerScreen.Mode state = (mission.vehicle != null && (mission.vehicle.isUnderConstruction || mission.vehicle.isUnderRefit || mission.vehicle.isReady)) ? VehicleDesignerScreen.Mode.Preview : VehicleDesignerScreen.Mode.MissionFlow;

			designerScreen.Setup(
				state,
				mission,
				null,
				() => OnVehicleSelected(mission));

			astroController.gameUI.SetViewState(viewState, true);
		}

		/// <summary>
		/// Called by the designer once a vehicle is picked. It sends the design as a build or
		/// modify request with the plan left in Editing, then reopens mission control on the
		/// vehicle stage.
		/// </summary>
		private void OnVehicleSelected(Mission mission)
		{
			client.Send(new NetMessages.MissionVehicleBuildOrModify()
			{
				agency = agency,
				missionGuid = mission.guid,
				vehicleDesign = mission.vehicle,
				isRefit = IsRefit(mission.vehicle),
				planState = Mission.EPlanState.Editing
			});

			// Get the refreshed mission:
			var plannedMission = agency.missions.Find(x => x.guid == mission.guid);

			// The mission is looked up again by guid, so the reopened screen receives the agency's
			// current entry rather than the instance passed in.
			MissionControl.Open(MissionControl.EState.PlannedMissions, plannedMission, MissionPlanScreen.EState.Vehicle, null);
		}

		/// <summary>
		/// Maps each missing part id to its tech node and opens the vehicle tech tree on those
		/// nodes; returning reopens planned missions on this mission. With nothing missing it does
		/// nothing.
		/// </summary>
		public void GoToResearch()
		{
			var missingResearches = GetMissingResearches(mission.agency, mission.vehicle);
			if (missingResearches.Count > 0)
			{
				var missingNodes = new Valrovel.TechTrees.Runtime.TechNodeData[missingResearches.Count];

				// Fill array with research nodes
				for (int i = 0; i < missingResearches.Count; i++)
				{
					var node = astroController.simulation.GetNodeFromResearch(missingResearches[i]);
					missingNodes[i] = node;
				}

				// now actually open research
				astroController.clientViewer.EnterResearchContext(TechTree.Type.Vehicles, missingNodes, () =>
				{
					var plannedMission = agency.missions.Find(x => x.guid == mission.guid);
					MissionControl.Open(MissionControl.EState.PlannedMissions, plannedMission, null);
				});
			}
		}

		/// <summary>
		/// The same reusability test picks refit in build requests and the _Shuttle wording in the
		/// scrap popup.
		/// </summary>
		private bool IsRefit(Vehicle vehicle) => simulation.IsAgencyVehicleReuseable(agency, mission, vehicle);

		/// <summary>
		/// Confirm is switched off before sending and stays off until SetMission sets it again. The
		/// approval popup appears only when Send returns true.
		/// </summary>
		public override void OnBuild()
		{
			confirmConstructionButton.interactable = false;

			if (client.Send(new NetMessages.MissionVehicleBuildOrModify()
			{
				agency = agency,
				missionGuid = mission.guid,
				vehicleDesign = mission.vehicle,
				isRefit = IsRefit(mission.vehicle)
			}))
			{
				// Name, turn and build time are read now and captured by the blueprint callback,
				// which may run later.
				var vehicleName = mission.vehicle.Name;
				var currentTurn = simulation.universe.turn;
				var turnsToComplete = simulation.GetAgencyVehicleBuildTime(mission.agency, mission.vehicle, mission.payload, mission.vehicle.contractor, mission.vehicle.vehicleUpgrade);

				Bundles.instance.GetBlueprint(mission.vehicle, (Texture2D tex) => {
					astroController.clientViewer.ShowApprovalPopupVehicle(vehicleName, tex, currentTurn, turnsToComplete, () =>
					{
						var plannedMission = agency.missions.Find(x => x.guid == mission.guid);
						MissionControl.Open(MissionControl.EState.PlannedMissions, plannedMission, null);
					}, astroController.clientViewer.EnterDefaultContext);
					return;
				});
			}
		}

		/// <summary>
		/// On confirm, the popup sends a scrap message and then a reschedule that clears astronauts
		/// and training, sets launchTurn to -1 and returns the plan to Editing. After that it
		/// reopens the mission.
		/// </summary>
		public override void OnScrap()
		{
			var scrapPopup = astroController.clientViewer.GetPopup<GenericPopupElement>(
				astroController.clientViewer.genericPopupPrefab, true, true);

			// Reusable vehicles switch both the title and the description to their _Shuttle
			// variants.
			var suffix = (IsRefit(mission.vehicle) ? "_Shuttle" : string.Empty);

			scrapPopup.Setup(
				"MissionControl_Vehicle_Scrap_Message_Title" + suffix,
				"MissionControl_Vehicle_Scrap_Message_Description" + suffix,
				false,
				new GenericPopupElement.Option("MissionControl_Vehicle_Scrap_Message_Cancel", UIAction.Navigate_Cancel),
				new GenericPopupElement.Option("MissionControl_Vehicle_Scrap_Message_Confirm", UIAction.Navigate_Additional_Action_1, () => {
					client.Send(new NetMessages.MissionVehicleScrap()
					{
						agency = agency,
						missionGuid = mission.guid
					});
					client.Send(new NetMessages.MissionScheduleOrReschedule()
					{
						agency = agency,
						missionGuid = mission.guid,
						astronauts = new string[0],
						missionTraining = default,
						launchTurn = -1,
						launchRecommendation = Data.LaunchRecommendation.None,
						planState = Mission.EPlanState.Editing
					}, false);

					var plannedMission = agency.missions.Find(x => x.guid == mission.guid);
					MissionControl.Open(MissionControl.EState.PlannedMissions, plannedMission, null);
				})
			);

			// The refund is computed when the popup opens, not when scrap is confirmed, and fills
			// the popup's refund variable next to the vehicle name.
			var refund = simulation.GetAgencyVehicleRefund(agency, mission);
			scrapPopup.variables.Set(
				"name", mission.vehicle.Name,
				"refund", Data.instance.FormatCost(refund));
		}

		/// <summary>
		/// Hidden whenever the agency owns an astronaut training building; otherwise shown only if
		/// the mission template needs at least one crew member.
		/// </summary>
		private void SetAstronautWarning(Mission mission) 
		{
			foreach (var building in agency.buildings) 
			{
				if (building.blueprintId == "Building_AstronautTraining") 
				{
					astronautWarningObject.gameObject.SetActive(false);
					return;
				}
			}
			if (mission.template.minCrew > 0) {
				astronautWarningObject.gameObject.SetActive(true);
				return;
			}
			astronautWarningObject.gameObject.SetActive(false);
		}

		// Data binding
		Agency IDataBinding<Agency>.GetBinding() => agency;
		/// <summary>
		/// With no mission the vehicle binding is null rather than throwing.
		/// </summary>
		Vehicle IDataBinding<Vehicle>.GetBinding() => mission?.vehicle;
		Mission IDataBinding<Mission>.GetBinding() => mission;
		List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding() => modifiers;


	}
}
