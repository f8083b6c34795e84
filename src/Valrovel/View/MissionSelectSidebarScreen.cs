/*
 * Builds the mission-select sidebar: category tabs (milestones or request missions) that each
 * rebuild a scrolling list of pooled groups, with one toggle per mission, filtered to
 * MissionControl.PlanetaryBody. Every tab change and every Setup call goes through SetState.
 * SetState frees all groups and clears missionToggleMapping and the static
 * MissionSelectSidebarToggle.selectedToggle, then refills the groups and picks a toggle to select
 * through GetSelectedToggle. FindOrCreateMission supplies each Mission, either reusing the
 * agency's last matching one or making a fresh one. RefreshCategories separately recomputes each
 * tab's "new" badge through StateHasNewMissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.TechTrees.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View
{
    using static Valrovel.Data;

	public class MissionSelectSidebarScreen : AstroViewElement
	{
        /// <summary>
        /// Category tabs, matched to Toggles through stateMappings. None has no branch of its own
        /// in SetState, so it builds the milestone list, and StateHasNewMissions returns false for
        /// it.
        /// </summary>
        public enum EState
		{
			None,
			Milestones,
			RequestMissions
		}

		/// <summary>
		/// Inspector pairing of a category with its tab toggle and an optional badge image. Several
		/// entries may share a state, and RefreshCategory updates all of them.
		/// </summary>
		[System.Serializable]
		private struct StateMapper
		{
			public EState state;
			public Toggle toggle;
			public Image newIcon;
		}

		[Header("Missions")]
		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private MissionSelectSidebarGroup missionGroupTemplate;
		/// <summary>
		/// Array order matters: PrevState and NextState move between tabs by index.
		/// </summary>
		[SerializeField] private StateMapper[] stateMappings;
		[SerializeField] private AutoLocalise emptyText;
		private Mission selectedMission;
		private SimplePooler<MissionSelectSidebarGroup> missionGroupPooler;
		private EState CategoryState;
        /// <summary>
        /// Mission/toggle pairs for the list currently shown, in the order they were added.
        /// SetState clears and refills it, and GetSelectedToggle searches it for a requested
        /// template.
        /// </summary>
        private readonly List<Tuple<Mission, MissionSelectSidebarToggle>> missionToggleMapping = new List<Tuple<Mission, MissionSelectSidebarToggle>>();

        /// <summary>
        /// Creates the group pooler, which starts with zero instances, parents new groups under the
        /// template's parent and initialises each one with this screen. It then hides the template
        /// itself so only pooled copies show, wires the tab toggles and binds the tab navigation
        /// actions.
        /// </summary>
        public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			missionGroupPooler = new SimplePooler<MissionSelectSidebarGroup>(missionGroupTemplate, missionGroupTemplate.transform.parent, 0, delegate (MissionSelectSidebarGroup missionGroup)
			{
				missionGroup.AstroInitialise(astroController, this);
			});
			missionGroupTemplate.gameObject.SetActive(false);

			foreach (StateMapper stateMapping in stateMappings)
			{
				// Only the switch-on event rebuilds, so a tab being switched off triggers no
				// rebuild. Each iteration's lambda captures its own stateMapping.
				stateMapping.toggle.onValueChanged.AddListener(delegate (bool isOn)
				{
					if (isOn)
					{
						SetState(stateMapping.state, MissionControl.PlanetaryBody);
						RefreshCategories();
					}
				});
			}

			SetAction(UIAction.Navigate_Tab_Prev, PrevState);
			SetAction(UIAction.Navigate_Tab_Next, NextState);
		}

		/// <summary>
		/// Finds the first tab that is on and turns on the one before it; on the first tab nothing
		/// changes. Turning a toggle on fires its listener from AstroInitialise, which rebuilds the
		/// list. Example: with tabs [Milestones, RequestMissions] and RequestMissions on, index 1
		/// matches and index 0 is turned on.
		/// </summary>
		private void PrevState()
		{
			for (int i = 0; i < stateMappings.Length; ++i)
			{
				if (stateMappings[i].toggle.isOn && i > 0)
				{
					stateMappings[i - 1].toggle.isOn = true;
					return;
				}
			}
		}

		/// <summary>
		/// Mirror of PrevState: turns on the next tab, and does nothing when the last tab is on.
		/// </summary>
		private void NextState()
		{
			for (int i = 0; i < stateMappings.Length; ++i)
			{
				if (stateMappings[i].toggle.isOn && i < (stateMappings.Length - 1))
				{
					stateMappings[i + 1].toggle.isOn = true;
					return;
				}
			}
		}

		/// <summary>
		/// With a template, the tab follows the template's kind and SetState tries to preselect
		/// that mission. Without one, the Milestones tab opens with the first listed mission
		/// selected. The badges are refreshed after the list is built.
		/// </summary>
		public void Setup(MissionTemplate missionTemplate = null, MissionTemplate.RequestMissionContext requestMissionContext = null, MissionTemplate.RequestMissionType requestMissionType = null)
		{
			if (missionTemplate != null)
				SetCategoryToggle(missionTemplate, requestMissionContext, requestMissionType);
			else
				SetCategoryToggle(EState.Milestones);
			RefreshCategories();
		}

		/// <summary>
		/// Tutorial popups follow the currently selected toggle. The result is null before any
		/// selection and right after SetState clears selectedToggle.
		/// </summary>
		protected override Mission GetTutorialPopupMission()
		{
			return MissionSelectSidebarToggle.selectedToggle != null ? MissionSelectSidebarToggle.selectedToggle.Mission : null;
		}

		public void RefreshCategories()
		{
			RefreshCategory(EState.Milestones);
			RefreshCategory(EState.RequestMissions);
		}

		/// <summary>
		/// Shows or hides the badge on every tab mapped to this state. A mapping with no newIcon
		/// assigned is skipped.
		/// </summary>
		private void RefreshCategory(EState state)
		{
			bool hasNew = StateHasNewMissions(state, MissionControl.PlanetaryBody);
			foreach (StateMapper mapping in stateMappings)
			{
				if (state == mapping.state)
				{
					if (mapping.newIcon)
						mapping.newIcon.gameObject.SetActive(hasNew);
				}
			}
		}

		/// <summary>
		/// A non-null requestMissionType picks RequestMissions; otherwise Milestones is picked. The
		/// toggles are set before SetState because turning a tab on fires its listener, which
		/// builds the list with no template. The later SetState call then rebuilds it with the
		/// template, so the requested mission is the one selected.
		/// </summary>
		private void SetCategoryToggle(MissionTemplate missionTemplate, MissionTemplate.RequestMissionContext requestMissionContext = null, MissionTemplate.RequestMissionType requestMissionType = null)
		{
			EState categoryState = requestMissionType != null ? EState.RequestMissions : EState.Milestones;
			foreach (StateMapper mapping in stateMappings)
				mapping.toggle.isOn = categoryState == mapping.state;
			SetState(categoryState, MissionControl.PlanetaryBody, missionTemplate, requestMissionContext, requestMissionType);
		}

		/// <summary>
		/// Here SetState runs first. If a tab then flips from off to on, its listener rebuilds the
		/// same state once more with the same arguments.
		/// </summary>
		private void SetCategoryToggle(EState state)
		{
			SetState(state, MissionControl.PlanetaryBody);
			foreach (StateMapper mapping in stateMappings)
				mapping.toggle.isOn = state == mapping.state;
		}

		/// <summary>
		/// Returns true at the first mission in the category whose toggle state is New, and false
		/// otherwise. PlanetaryBody.None turns off the body filter. Missions come from
		/// FindOrCreateMission, so a template the agency has never flown is still checked, through
		/// a fresh Mission.
		/// </summary>
		private bool StateHasNewMissions(EState state, PlanetaryBody planetaryBody)
		{
			switch (state)
			{
				case EState.Milestones:
					foreach (MissionTemplate missionTemplate in client.simulation.gamedata.missionTemplates.OrderBy(x => x.missionOrder))
					{
						if (planetaryBody != PlanetaryBody.None && missionTemplate.planetaryBody != planetaryBody)
							continue;
						MissionTemplateInstance missionTemplateInstance = new MissionTemplateInstance(missionTemplate);
						Mission mission = FindOrCreateMission(missionTemplateInstance);
						if (MissionSelectSidebarToggle.GetState(mission) == MissionSelectSidebarToggle.EState.New)
							return true;

						// The final Mars template also stands for the agency's joint final
						// missions, so those are checked alongside it.
						if (mission.template.IsFinalMarsMission)
						{
							foreach (MissionTemplateInstance templateInstance in client.simulation.GetAgencyFinalJointMissionTemplates(agency))
							{
								Mission jointMission = FindOrCreateMission(templateInstance);
								if (MissionSelectSidebarToggle.GetState(jointMission) == MissionSelectSidebarToggle.EState.New)
									return true;
							}
						}
					}
					break;
				case EState.RequestMissions:
					foreach (RequestMissionData requestMissionData in agency.missionRequests)
					{
						if (planetaryBody != PlanetaryBody.None && requestMissionData.templateInstance.template.planetaryBody != planetaryBody)
							continue;
						if (MissionSelectSidebarToggle.GetState(FindOrCreateMission(requestMissionData.templateInstance, requestMissionData.requestMissionContext, requestMissionData.requestMissionType, ignoreComplete: false)) == MissionSelectSidebarToggle.EState.New)
							return true;
					}
					foreach (RequestMissionData requestMissionData2 in agency.jointMissionRequests)
					{
						if (planetaryBody != PlanetaryBody.None && requestMissionData2.templateInstance.template.planetaryBody != planetaryBody)
							continue;
						if (MissionSelectSidebarToggle.GetState(FindOrCreateMission(requestMissionData2.templateInstance, requestMissionData2.requestMissionContext, requestMissionData2.requestMissionType, ignoreComplete: true)) == MissionSelectSidebarToggle.EState.New)
							return true;
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the list for a category. The scroll resets to the top (1 is the top of a
		/// vertical ScrollRect), all groups return to the pool, and the static selectedToggle is
		/// cleared so that OnClick on a reused toggle is not skipped as already selected. The
		/// optional template, context and type only decide which toggle gets selected.
		/// </summary>
		private void SetState(EState state, PlanetaryBody planetaryBody, MissionTemplate missionTemplate = null, MissionTemplate.RequestMissionContext requestMissionContext = null, MissionTemplate.RequestMissionType requestMissionType = null)
		{
			CategoryState = state;
			scrollRect.verticalNormalizedPosition = 1f;
			missionGroupPooler.FreeAll();
			missionToggleMapping.Clear();
			MissionSelectSidebarToggle.selectedToggle = null;
			MissionSelectSidebarToggle selectedMissionToggle;
			// Request tab: three titled groups are filled in order from agency.missionRequests and
			// agency.jointMissionRequests, filtered by body. With ignoreComplete set, a completed
			// request is not reused and gets a fresh Mission instead.
			if (state == EState.RequestMissions)
			{
				MissionSelectSidebarGroup missionGroup = missionGroupPooler.Get();
				missionGroup.Setup("MissionControl_RequestMissions_Title");
				MissionSelectSidebarGroup missionGroup2 = missionGroupPooler.Get();
				missionGroup2.Setup("MissionControl_JointMissions_Title");
				MissionSelectSidebarGroup missionGroup3 = missionGroupPooler.Get();
				missionGroup3.Setup("MissionControl_Ongoing_Title");
				foreach (RequestMissionData requestMissionData in agency.missionRequests)
				{
					if (planetaryBody == PlanetaryBody.None || requestMissionData.templateInstance.template.planetaryBody == planetaryBody)
					{
						Mission mission = FindOrCreateMission(requestMissionData.templateInstance, requestMissionData.requestMissionContext, requestMissionData.requestMissionType, ignoreComplete: true);
						MissionSelectSidebarToggle missionToggle = missionGroup.AddMission(mission);
						missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission, missionToggle));
					}
				}
				foreach (RequestMissionData requestMissionData2 in agency.jointMissionRequests)
				{
					if (planetaryBody == PlanetaryBody.None || requestMissionData2.templateInstance.template.planetaryBody == planetaryBody)
					{
						Mission mission2 = FindOrCreateMission(requestMissionData2.templateInstance, requestMissionData2.requestMissionContext, requestMissionData2.requestMissionType, ignoreComplete: true);
						MissionSelectSidebarToggle missionToggle2 = missionGroup2.AddMission(mission2);
						missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission2, missionToggle2));
					}
				}
				selectedMissionToggle = GetSelectedToggle(missionTemplate, requestMissionContext, requestMissionType, missionGroup, missionGroup2, missionGroup3);
				emptyText.tag = "MissionControl_MissionSelectList_Request_Empty";
			}
			else
			{
				// Milestone tab: groups are created in display order. Templates are walked by
				// missionOrder, and a template is listed only when GetNodeFromResearch returns a
				// node for its id.
				MissionSelectSidebarGroup era1Group = missionGroupPooler.Get();
				era1Group.Setup("MissionControl_Era1_Title");
				MissionSelectSidebarGroup era2Group = missionGroupPooler.Get();
				era2Group.Setup("MissionControl_Era2_Title");
				MissionSelectSidebarGroup era3Group = missionGroupPooler.Get();
				era3Group.Setup("MissionControl_Era3_Title");
				MissionSelectSidebarGroup era4Group = missionGroupPooler.Get();
				era4Group.Setup("MissionControl_Era4_Title");
				MissionSelectSidebarGroup finalMissionGroup = missionGroupPooler.Get();
				finalMissionGroup.Setup("MissionControl_FinalMissions_Title");
				MissionSelectSidebarGroup onGoingMissionGroup = missionGroupPooler.Get();
				onGoingMissionGroup.Setup("MissionControl_Ongoing_Title");
				MissionSelectSidebarGroup completedMissionGroup = missionGroupPooler.Get();
				completedMissionGroup.Setup("MissionControl_CompletedMissions_Title");
				foreach (MissionTemplate missionTemplate2 in client.simulation.gamedata.missionTemplates.OrderBy(x => x.missionOrder))
				{
					if (planetaryBody != PlanetaryBody.None)
					{
						if (missionTemplate2.planetaryBody != planetaryBody)
							continue;
					}

					MissionTechNodeData missionTechNode = (MissionTechNodeData)client.simulation.GetNodeFromResearch(missionTemplate2.id, true);
					if (missionTechNode != null)
					{
						MissionTemplateInstance missionTemplateInstance = new MissionTemplateInstance(missionTemplate2);
						Mission mission3 = FindOrCreateMission(missionTemplateInstance);
						// The solo final Mars entry shows unless the agency has already succeeded
						// at the final Mars mission as a joint mission. Each joint entry shows
						// while no success exists, or else only for the successful joint mission's
						// friendly agency. Example: after a joint success with agency X, the solo
						// entry is hidden and only X's entry remains; after a solo success, only
						// the solo entry remains.
						if (mission3.template.IsFinalMarsMission)
						{
							Mission agencyFinalMarsMission = agency.missions.Find(x => x.template.IsFinalMarsMission && x.IsSuccess);
							if (agencyFinalMarsMission == null || agencyFinalMarsMission.IsJointMission == false)
							{
								MissionSelectSidebarToggle lastFinalMissionToggle = finalMissionGroup.AddMission(mission3);
								missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission3, lastFinalMissionToggle));
							}
							MissionTemplateInstance[] finalMilestonesToDisplay = client.simulation.GetAgencyFinalJointMissionTemplates(agency).ToArray();
							foreach (MissionTemplateInstance finalMissionTemplate in finalMilestonesToDisplay)
							{
								Mission finalMission = FindOrCreateMission(finalMissionTemplate);
								if (agencyFinalMarsMission == null || agencyFinalMarsMission.IsJointMission == true && agencyFinalMarsMission.templateInstance.jointMission.friendlyAgency == finalMissionTemplate.jointMission.friendlyAgency)
								{
									MissionSelectSidebarToggle lastFinalMissionToggle = finalMissionGroup.AddMission(finalMission);
									missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(finalMission, lastFinalMissionToggle));
								}
							}
						}
						else
						{
							// Eras 0 and 1 share the first group. A node whose era is outside 0–4
							// adds no toggle.
							switch (missionTechNode.era)
							{
								case 0:
								case 1:
									MissionSelectSidebarToggle era1MissionToggle = era1Group.AddMission(mission3);
									missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission3, era1MissionToggle));
									break;
								case 2:
									MissionSelectSidebarToggle era2MissionToggle = era2Group.AddMission(mission3);
									missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission3, era2MissionToggle));
									break;
								case 3:
									MissionSelectSidebarToggle era3MissionToggle = era3Group.AddMission(mission3);
									missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission3, era3MissionToggle));
									break;
								case 4:
								{
									MissionSelectSidebarToggle era4MissionToggle = era4Group.AddMission(mission3);
									missionToggleMapping.Add(new Tuple<Mission, MissionSelectSidebarToggle>(mission3, era4MissionToggle));
									break;
								}
							}
						}
					}
				}
				// With no matching template, the first toggle of the first non-empty group, in
				// argument order, is chosen. DoSelectToggle runs OnClick directly, which pushes
				// the mission to the plan and sidebar screens and, for a New mission, records it
				// as seen.
				selectedMissionToggle = GetSelectedToggle(missionTemplate, requestMissionContext, requestMissionType, era1Group, era2Group, era3Group, era4Group, finalMissionGroup, onGoingMissionGroup);
				if (selectedMissionToggle != null)
					selectedMissionToggle.DoSelectToggle();
				emptyText.tag = "MissionControl_MissionSelectList_Milestones_Empty";
				// The message names the body by localising "Name_Body_" plus the enum value's
				// name.
				emptyText.variables.Set("body", Localisation.instance.Localise("Name_Body_" + planetaryBody));
			}
			// Select() forces the toggle's change event with ignoreNew set, so this programmatic
			// selection does not clear a New badge. Scrolling to the toggle is deferred through
			// CoroutineSingleton.Delay.
			if (selectedMissionToggle != null)
			{
				emptyText.gameObject.SetActive(false);
				selectedMissionToggle.Select();
				MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, delegate
				{
					ScrollToShowItem(selectedMissionToggle.gameObject);
				});
			}
			else
			{
				// When there is nothing to select, the empty message shows and both the plan and
				// sidebar screens are set up with no mission.
				emptyText.gameObject.SetActive(true);
				MissionControl.MissionPlan.Setup(MissionControl.EState.MissionSelect, null, MissionPlanScreen.EState.Overview);
				MissionControl.MissionSidebar.Setup(MissionControl.EState.MissionSelect, null, MissionPlanScreen.EState.Overview);
			}
		}

		public void SetSelectedMission(Mission mission)
		{
			selectedMission = mission;
		}

		/// <summary>
		/// Choice in two steps. First, an exact match in missionToggleMapping on template id,
		/// request context and request type wins. Otherwise the result is the first toggle of the
		/// first group whose MissionPooler is non-null and yields one. Example: with era 1 empty
		/// and era 2 populated, era 2's first toggle is chosen. Returns null when every group is
		/// empty.
		/// </summary>
		private MissionSelectSidebarToggle GetSelectedToggle(MissionTemplate missionTemplate, MissionTemplate.RequestMissionContext requestMissionContext, MissionTemplate.RequestMissionType requestMissionType, params MissionSelectSidebarGroup[] groups)
		{
			MissionSelectSidebarToggle result = null;
			if (missionTemplate != null)
			{
				Tuple<Mission, MissionSelectSidebarToggle> mapping = missionToggleMapping.Find(delegate (Tuple<Mission, MissionSelectSidebarToggle> tuple)
				{
					return tuple.Item1.template.id == missionTemplate.id && MissionTemplate.RequestMissionContext.Match(tuple.Item1.requestMissionContext, requestMissionContext) && MissionTemplate.RequestMissionType.Match(tuple.Item1.requestMissionType, requestMissionType);
				});
				if (mapping != null)
				{
					result = mapping.Item2;
				}
			}

			if (groups != null && result == null)
			{
				for (int i = 0, len = groups.Length; i < len; ++i)
				{
					SimplePooler<MissionSelectSidebarToggle> missionPooler = groups[i].MissionPooler;
					if (missionPooler == null)
						continue;
					result = missionPooler.FirstOrDefault();
					if (result != null)
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Reuses the last mission in agency.missions with the same template, request type and
		/// context, solo/joint kind and friendly agency. Aborted and failed missions never match,
		/// and completed ones are also skipped when ignoreComplete is set. If nothing matches, a
		/// new Mission with a fresh GUID is returned; it is not added to agency.missions here.
		/// </summary>
		private Mission FindOrCreateMission(MissionTemplateInstance missionTemplate, MissionTemplate.RequestMissionContext requestMissionContext = null, MissionTemplate.RequestMissionType requestMissionType = null, bool ignoreComplete = false)
		{
			Mission result = agency.missions.FindLast(delegate (Mission x)
			{

				if (x.agency == agency && x.template.id == missionTemplate.template.id && MissionTemplate.RequestMissionType.Match(x.requestMissionType, requestMissionType) && MissionTemplate.RequestMissionContext.Match(x.requestMissionContext, requestMissionContext) && x.templateInstance.isJointMission == missionTemplate.isJointMission && (!x.templateInstance.isJointMission || x.templateInstance.jointMission.friendlyAgency == missionTemplate.jointMission.friendlyAgency))
				{
					return (!ignoreComplete || !x.IsComplete) && (x.missionState != Mission.EState.Aborted) && (x.missionState != Mission.EState.Failed);
				}
				return false;
			});

			if (result == null)
			{
				result = new Mission
				{
					agency = agency,
					guid = Guid.NewGuid().ToString(),
					templateInstance = missionTemplate,
					requestMissionContext = requestMissionContext,
					requestMissionType = requestMissionType
				};
			}
			return result;
		}
	}
}
