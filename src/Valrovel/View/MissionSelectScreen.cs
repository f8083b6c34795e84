/*
 * Shows the missions for one planetary body in category panels, with details, warnings and a
 * select button for the highlighted mission. Setup stores the body and a back callback, then
 * RefreshCategories sorts the simulation's missions into five categories, fills pooled category
 * elements and selects the first mission any of them can select. RefreshMissionInfo takes the
 * chosen mission, its button, category and shortcut index. It records them in fields that the
 * navigation, select and back handlers read, and updates every info panel. Directional input moves
 * the shortcut index inside the current category grid, or into a neighbouring category when it
 * runs off the edge. AstroInitialise must run before Setup, because it creates the poolers.
 */
using Valrovel.View.Elements;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSelectScreen : AstroViewElement
	{
		/// <summary>
		/// Default is the only mode, and every input action in PostInitialise is registered under
		/// it.
		/// </summary>
		public enum Mode
		{
			Default,
		}

		[Header("Mission List")]
		[SerializeField]
		private MissionSelectScreenCategoryTemplate categoryTemplate;
		[SerializeField]
		private Transform categoryParent;
		/// <summary>
		/// Its constraintCount is read as the number of mission columns per row when navigating.
		/// </summary>
		[SerializeField]
		private GridLayoutGroup gridLayoutGroup;

		[Header("Mission Info")]
		[SerializeField]
		private AutoLocalise missionName;
		[SerializeField]
		private AutoLocalise missionDesc;
		[SerializeField]
		private CrewSetter crewSetter;
		[SerializeField]
		private MissionRewardsSetter rewardsSetter;
		[SerializeField]
		private MilestoneRewardsSetter milestoneRewards;
		[SerializeField]
		private MarsReadinessRewardsSetter marsReadinessSetter;
		[SerializeField]
		private GameObject modifierHeader;
		[SerializeField]
		private GameObject rewardsHeader;
		[SerializeField]
		private RequestModifierSetter requestMissionSetter;
		[SerializeField]
		private DiplomacyModifierSetterLegacy diplomacySetter;
		[SerializeField]
		private InstallationRewardsSetter installationSetter;
		[Header("Leaderboard")]
		[SerializeField]
		private GameObject leaderboardObject;
		[SerializeField]
		private Transform leaderboardParent;
		[SerializeField]
		private CompletedMilestoneTemplate completedMilestoneTemplate;

		[Header("Warning Tags")]
		[SerializeField]
		private Transform warningsParent;
		[SerializeField]
		private AutoLocalise warningMessageTemplate;

		[Header("Buttons")]
		[SerializeField]
		private AutoLocalise selectMissionText;
		[SerializeField]
		private Button selectMissionButton;
		[SerializeField]
		private Button inProgressButton;
		[SerializeField]
		private Button backButton;

		/// <summary>
		/// Every simulation query on this screen goes through this shorthand.
		/// </summary>
		public Simulation Sim => client.simulation;

		/// <summary>
		/// Pools the top-three rows shown for a milestone that has already been completed.
		/// </summary>
		MonoBehaviourPooler<CompletedMilestoneTemplate.Data, CompletedMilestoneTemplate> leaderboardPooler;
		MonoBehaviourPooler<CategoryData, MissionSelectScreenCategoryTemplate> categoryPooler;
		MonoBehaviourPooler<Warning, AutoLocalise> warningsPooler;

		private Data.MissionTemplateInstance currentMission;
		private MissionSelectScreenMissionTemplate currentMissionButton;
		private CategoryData currentCategory;
		private CategoryData.CategoryType currentCategoryType;
		private Data.RequestMissionData currentRequestMissionData;
		private Data.PlanetaryBody currentPlanetaryBody;
		/// <summary>
		/// Position of the selected mission inside its category. It is the origin for OnNavigate
		/// and is reset to 0 on each refresh.
		/// </summary>
		private int currentShortcutIndex;
		private System.Action onBack;
		/// <summary>
		/// These three flags are set by RefreshMissionInfo and read by OnMissionSelected. Any of
		/// them being true turns the select button into a shortcut to mission control.
		/// </summary>
		private bool inProgress;
		private bool marsInProgress;
		private bool marsJointInProgress;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			// Each pooler clones a template from the scene, and the template is then hidden so
			// only pooled copies are visible.
			leaderboardPooler = new MonoBehaviourPooler<CompletedMilestoneTemplate.Data, CompletedMilestoneTemplate>(completedMilestoneTemplate, leaderboardParent);
			completedMilestoneTemplate.gameObject.SetActive(false);

			categoryPooler = new MonoBehaviourPooler<CategoryData, MissionSelectScreenCategoryTemplate>(categoryTemplate, categoryParent);
			categoryTemplate.gameObject.SetActive(false);

			warningsPooler = new MonoBehaviourPooler<Warning, AutoLocalise>(warningMessageTemplate, warningsParent);
			warningMessageTemplate.gameObject.SetActive(false);

			backButton.onClick.AddListener(Back);
			selectMissionButton.onClick.AddListener(OnMissionSelected);
		}

		/// <summary>
		/// Up is +y here but lowers the shortcut index in OnNavigate, because grid rows count
		/// downward.
		/// </summary>
		public override void PostInitialise()
		{
			base.PostInitialise();
			SetAction(UIAction.Navigate_Right, () => OnNavigate(new Vector2Int(1, 0)), Mode.Default);
			SetAction(UIAction.Navigate_Left, () => OnNavigate(new Vector2Int(-1, 0)), Mode.Default);
			SetAction(UIAction.Navigate_Down, () => OnNavigate(new Vector2Int(0, -1)), Mode.Default);
			SetAction(UIAction.Navigate_Up, () => OnNavigate(new Vector2Int(0, 1)), Mode.Default);

			// Routing through InvokeIfEnabled makes controller input respect the same enabled
			// state as a mouse click.
			SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(selectMissionButton), Mode.Default);
			SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(backButton), Mode.Default);
		}

		/// <summary>
		/// onBack may be null, in which case Back falls through to the default context.
		/// </summary>
		public void Setup(Data.PlanetaryBody planetaryBody, Action onBack = null)
		{
			this.onBack = onBack;
			currentPlanetaryBody = planetaryBody;
			RefreshCategories();
		}

		/// <summary>
		/// Rebuilt on every refresh; each entry becomes one pooled category element.
		/// </summary>
		List<CategoryData> categories;

		/// <summary>
		/// Mars preparation and Mars-required missions are taken out of the milestone list whether
		/// or not Mars preparation is unlocked. While it is locked they appear in no category at
		/// all.
		/// </summary>
		private void RefreshCategories()
		{
			currentShortcutIndex = 0;

			// Get the valid missions
			List<Data.MissionTemplateInstance> milestoneMissions = Sim
				.GetMissionTemplates(currentPlanetaryBody)
				.Select((x) => new Data.MissionTemplateInstance(x))
				.ToList();
			List<Data.RequestMissionData> requests = agency.missionRequests.ToList();
			List<Data.RequestMissionData> joints = agency.jointMissionRequests.ToList();

			List<Data.MissionTemplateInstance> marsPreps = new List<Data.MissionTemplateInstance>();
			List<Data.MissionTemplateInstance> finalMarsMissions = new List<Data.MissionTemplateInstance>();
			// A deferred query, so the Contains check in RemoveAll below re-runs this filter
			// rather than using a stored list.
			IEnumerable<Data.MissionTemplateInstance> otherMarsMissions = milestoneMissions.Where((m) => m.template.isMarsPreparationMission || m.template.isMarsRequiredMission);
			foreach (Data.MissionTemplateInstance mission in otherMarsMissions)
			{
				if (Sim.HasAgencyUnlockedMarsPreparation(agency))
				{
					if (mission.template.isMarsPreparationMission)
					{
						marsPreps.Add(mission);
					}
					else
					{
						finalMarsMissions.Add(mission);
					}
				}
			}
			milestoneMissions.RemoveAll(m => otherMarsMissions.Contains(m));

			// The final Mars mission is always removed from the milestone list. Only after the
			// unlock is it shown, together with its joint variants from
			// GetJointMissionsFromTemplate.
			Data.MissionTemplateInstance finalMarsMission = milestoneMissions.Find(m => m.template.IsFinalMarsMission);
			if (finalMarsMission != null)
			{
				if (Sim.HasAgencyUnlockedMarsPreparation(agency))
				{
					finalMarsMissions.Add(finalMarsMission);
					finalMarsMissions.AddRange(Sim.GetJointMissionsFromTemplate(agency, finalMarsMission.template));
				}
				milestoneMissions.Remove(finalMarsMission);
			}

			// Sorts missions flagged as Mars-required first, then solo before joint, because
			// descending order puts true before false. For example, [joint final, solo final,
			// required] becomes [required, solo final, joint final]; the ordering is stable within
			// ties.
			finalMarsMissions = finalMarsMissions
				.OrderByDescending(m => m.template.isMarsRequiredMission)
				.ThenByDescending(m => !m.isJointMission)
				.ToList();

			// Remove those for other planets
			requests.RemoveAll(m => m.templateInstance.template.planetaryBody != currentPlanetaryBody);
			joints.RemoveAll(m => m.templateInstance.template.planetaryBody != currentPlanetaryBody);

			// For the request and joint categories, missions and requestMissionDatas are built
			// from the same list in the same order, so index i in one matches index i in the
			// other. TryGetRequestMissionData relies on this.
			categories = new List<CategoryData>
			{
				new CategoryData { type = CategoryData.CategoryType.Milestone, missions = milestoneMissions },
				new CategoryData { type = CategoryData.CategoryType.MarsPreparation, missions = marsPreps },
				new CategoryData { type = CategoryData.CategoryType.MarsMission, missions = finalMarsMissions },
				new CategoryData { type = CategoryData.CategoryType.Request, missions = requests.Select(x => x.templateInstance).ToList(), requestMissionDatas = requests },
				new CategoryData { type = CategoryData.CategoryType.Joint, missions = joints.Select(x => x.templateInstance).ToList(), requestMissionDatas = joints },
			};

			// Clear then SetActive rebuilds the pool from the new data, and MapActive runs
			// SetCategory on every active element.
			categoryPooler.Clear();
			categoryPooler.SetActive(categories);
			categoryPooler.MapActive(SetCategory);

			if (categoryPooler.Instances.Count > 0)
			{
				// Stops at the first category whose first mission can be selected, so empty
				// categories are skipped.
				foreach (MissionSelectScreenCategoryTemplate element in categoryPooler.Instances)
				{
					// Select the first available mission
					if (element.TrySelectMission(0))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Gives the element a back-reference to this screen along with its data.
		/// </summary>
		private void SetCategory(CategoryData categoryData, MissionSelectScreenCategoryTemplate element)
		{
			element.name = "Category: " + categoryData.type;
			element.screen = this;
			element.Setup(categoryData);
		}

		public void RefreshMissionInfo(Data.MissionTemplateInstance mission, MissionSelectScreenMissionTemplate element, CategoryData category, int shortcutIndex)
		{
			// Before switching, the previous button is deselected. Its new marker is cleared and a
			// stat recorded only if the agency meets that mission's research requirements.
			// OnMissionSelected and Back repeat the same rule.
			if (currentMissionButton != null)
			{
				currentMissionButton.IsSelected = false;
				if (currentMissionButton.IsNew && Sim.AgencyMeetMissionResearchRequirements(agency, currentMission.template))
				{
					GameStats.Set("MissionSelect", currentMission.GetStatsId(currentRequestMissionData));
					currentMissionButton.IsNew = false;
				}
			}
			currentShortcutIndex = shortcutIndex;
			currentMissionButton = element;
			currentMission = mission;
			currentCategory = category;
			currentCategoryType = category.type;
			// Milestone and Mars categories have no requestMissionDatas, so the lookup fails and
			// currentRequestMissionData takes its default value. The request fields read below
			// then come from that default.
			currentCategory.TryGetRequestMissionData(mission, out currentRequestMissionData);
			element.IsSelected = true;

			// Template-based keys are set first, so SetupRequestMissionInfo can override them for
			// request missions.
			missionName.tag = "name_" + mission.template.id;
			missionDesc.tag = "description_" + mission.template.id;

			// Collects whether any modifier section was filled, which decides whether the modifier
			// header is shown.
			bool modifier = false;
			// Set up the request mission info
			modifier |= SetupRequestMissionInfo();

			// Refresh warning logic
			inProgress = Sim.GetAgencyMissionInProgress(agency, mission, out Mission.EState missionState, currentRequestMissionData.requestMissionType, currentRequestMissionData.requestMissionContext) &&
				!(missionState == Mission.EState.InstallationActive);
			bool researchMet = Sim.AgencyMeetMissionResearchRequirements(agency, mission.template);
			bool slotsFree = Sim.GetAgencyAvailableMissionSlots(agency) > 0;
			// Missions needing no crew pass at once; otherwise the agency needs a nonzero recruit
			// talent tier.
			bool crewReady = mission.template.minCrew <= 0 || Sim.GetAgencyRecruitTalentTier(agency) != 0;
			bool marsReady = true;
			bool marsDiplomacy = true;
			marsInProgress = false;
			marsJointInProgress = false;
			bool marsEraReached = true;
			// The final Mars mission needs all required Mars missions done and era 4 or later. For
			// a joint version, the diplomacy status points with the partner must also reach the
			// rule value; for example, 40 points against 50 needed leaves marsDiplomacy false.
			if (mission.template.IsFinalMarsMission)
			{
				marsReady = !Sim.GetAgencyMarsRequiredMissionsRemaining(agency).Any();
				marsInProgress = Sim.GetAgencyFinalMarsMissionInProgress(agency, mission.template);
				marsEraReached = agency.era >= 4;
				
				
				if (mission.isJointMission)
				{
					Agency otherAgency = mission.jointMission.friendlyAgency;
					// Check if the other agency is performing the mission
					if (Sim.GetAgencyFinalMarsMissionInProgress(otherAgency))
					{
						marsJointInProgress = true;
					}

					int diplomacyPoints = Sim.GetDiplomacy(agency, otherAgency).statusPoints;
					int diplomacyNeeded = Sim.gamedata.rules.marsRequiredDiplomacyPoints;
					marsDiplomacy = mission.isJointMission && diplomacyPoints >= diplomacyNeeded;
				}
			}
			// When any in-progress flag is true the button stays interactable regardless of the
			// other checks, because it then leads to mission control.
			selectMissionText.tag = (inProgress || marsInProgress || marsJointInProgress) ? "Mission_Select_GoToMissions" : "Mission_Select_Select_Mission";
			selectMissionButton.interactable = (inProgress || marsInProgress || marsJointInProgress) || (slotsFree && researchMet && crewReady && marsReady && marsDiplomacy && marsEraReached);

			// Counts as completed only in the milestone and Mars categories, so request and joint
			// entries that share the milestone stay selectable.
			bool milestoneMissionCompleted = agency.HasCompletedMilestone(mission.template.primaryMilestone) &&
				(currentCategoryType == CategoryData.CategoryType.Milestone || currentCategoryType == CategoryData.CategoryType.MarsMission);
			selectMissionButton.gameObject.SetActive(!milestoneMissionCompleted);

			// An in-progress mission always swaps the select button for the in-progress button.
			if (inProgress || marsInProgress || marsJointInProgress)
			{
				selectMissionButton.gameObject.SetActive(false);
				inProgressButton.gameObject.SetActive(true);
			}
			else
			{
				selectMissionButton.gameObject.SetActive(selectMissionButton.gameObject.activeSelf);
				inProgressButton.gameObject.SetActive(false);
			}

			// Setup reward modifiers
			modifier |= diplomacySetter.Set(currentMission);

			// Set up the milestone info
			SetupMilestoneInfo(milestoneMissionCompleted);
			// Set up total rewards info
			SetupTotalRewardsInfo(milestoneMissionCompleted);

			SetupMarsReadiness(mission, milestoneMissionCompleted);

			if (milestoneMissionCompleted) crewSetter.Populate(null);
			else crewSetter.Populate(mission.template);

			// Passing null instead of the template when the milestone is done.
			installationSetter.Set(agency, Sim, milestoneMissionCompleted ? null : mission.template);
			// For a completed milestone, the leaderboard lists agencies that completed it with
			// rank 3 or better, sorted by rank. For example, ranks 2, 1 and 4 show as 1 then 2.
			leaderboardPooler.Clear();
			// Set up leaderboard
			if (milestoneMissionCompleted)
			{
				List<CompletedMilestoneTemplate.Data> data = new List<CompletedMilestoneTemplate.Data>();
				foreach (Agency compare in Sim.universe.agencies)
				{
					int completedTurn;
					if (Sim.TryGetAgencyTurnCompletedMilestone(compare, mission.template.primaryMilestone, out completedTurn))
					{
						int rank = Sim.GetAgencyMilestoneRank(compare, mission.template.primaryMilestone);
						if (rank <= 3)
						{
							data.Add(new CompletedMilestoneTemplate.Data
							{
								agency = compare,
								turn = completedTurn,
								rank = rank,
								isAI = compare.isAI,
							});
						}
					}
				}
				leaderboardPooler.SetActive(data.OrderBy(d => d.rank), false);
				leaderboardPooler.MapActive((data, instance) => instance.Setup(data));
				leaderboardObject.SetActive(true);
			}
			else
			{
				leaderboardObject.SetActive(false);
			}
			rewardsHeader.SetActive(!milestoneMissionCompleted);
			modifierHeader.SetActive(modifier);
			// The modifier header's parent is always shown, even when the header itself is hidden.
			modifierHeader.transform.parent.gameObject.SetActive(true);

			SetupWarningTags(mission, inProgress, researchMet, slotsFree, crewReady, marsReady, marsDiplomacy, marsInProgress, marsJointInProgress, marsEraReached, milestoneMissionCompleted);
		}

		/// <summary>
		/// Builds the warning list from the flags computed in RefreshMissionInfo. A completed
		/// milestone shows none, and neither does a mission the agency is already running.
		/// </summary>
		private void SetupWarningTags(
			Data.MissionTemplateInstance mission, bool inProgress, bool researchMet, bool slotsFree,
			bool crewReady, bool marsReady, bool marsDiplomacy, bool marsInProgress, bool marsJointInProgress, bool marsEraReached, bool milestoneMissionCompleted)
		{
			List<Warning> warnings = new List<Warning>();
			if (milestoneMissionCompleted)
			{
				// With an empty list, Clear and SetActive simply hide every pooled warning.
				warningsPooler.Clear();
				warningsPooler.SetActive(warnings);
				return;
			}
			// marsJointInProgress is not part of this check, so a joint Mars mission the partner
			// is running still lists its warnings.
			if (!inProgress && !marsInProgress)
			{
				if (!slotsFree)
				{
					warnings.Add(new Warning
					{
						tag = "Mission_Select_Information_Mission_Slots_Short",
					});
				}
				if (!crewReady)
				{
					warnings.Add(new Warning
					{
						tag = "Mission_Select_Information_NoCrewBuilding",
					});
				}
				// The final Mars mission shows the era warning in place of the research warning.
				if (mission.template.IsFinalMarsMission)
				{
					if (!marsEraReached)
					{
						warnings.Add(new Warning
						{
							tag = "Mission_Select_Category_Locked_Era_4",
						});
					}
				}
				else if (!researchMet)
				{
					warnings.Add(new Warning
					{
						tag = "Mission_Select_Information_Required_Research",
						arg = mission.template.id,
					});
				}
				if (!marsReady)
				{
					warnings.Add(new Warning
					{
						tag = "Mission_Select_Information_Mars_Preparation",
					});
				}
				if (!marsDiplomacy)
				{
					warnings.Add(new Warning
					{
						tag = "Mission_Select_Information_Mars_Diplomacy",
						arg = mission.jointMission.friendlyAgency.NameLocalised
					});
				}
			}
			warningsPooler.Clear();
			warningsPooler.SetActive(warnings);
			warningsPooler.MapActive(SetWarning);
		}

		/// <summary>
		/// Wraps the template instance in a temporary Mission, since the readiness setter takes a
		/// Mission.
		/// </summary>
		private void SetupMarsReadiness(Data.MissionTemplateInstance template, bool milestoneComplete = false)
		{
			if (milestoneComplete)
			{
				marsReadinessSetter.gameObject.SetActive(false);
				return;
			}
			marsReadinessSetter.Populate(agency, Sim, new Mission
			{
				templateInstance = template
			});
		}

		private void SetupMilestoneInfo(bool milestoneMissionCompleted)
		{
			if (milestoneMissionCompleted)
			{
				milestoneRewards.gameObject.SetActive(false);
				return;
			}
			// Reads the mission from the currentMission field rather than a parameter, so it must
			// run after RefreshMissionInfo sets that field.
			milestoneRewards.Populate(currentMission.template);
		}

		/// <summary>
		/// Returns whether the request modifier section counts toward the modifier header. If the
		/// setter reports request info, or the mission is a sounding rocket request, the name and
		/// description keys are replaced by the request context's localisation reference, with
		/// "_Desc" appended for the description. Sounding rocket requests return false, so the
		/// header stays hidden for them.
		/// </summary>
		private bool SetupRequestMissionInfo()
		{
			// Setup the request info and set the next dialogue to the request dialogue
			if (requestMissionSetter.Set(currentMission, currentRequestMissionData.requestMissionType) ||
				(currentMission.template.IsSoundingRocking && currentMission.isRequestMission))
			{
				string tag = currentRequestMissionData.requestMissionContext.localisationReference;
				missionName.tag = tag;
				missionDesc.tag = tag + "_Desc";
				return !currentMission.template.IsSoundingRocking;
			}
			return false;
		}

		private void SetupTotalRewardsInfo(bool milestoneComplete = false)
		{
			if (milestoneComplete)
			{
				rewardsSetter.gameObject.SetActive(false);
				return;
			}

			// A temporary Mission built only for the rewards display. The request context and type
			// are copied only for request missions.
			Mission mission = new Mission
			{
				templateInstance = currentMission,
			};

			if (currentMission.isRequestMission)
			{
				mission.requestMissionContext = currentRequestMissionData.requestMissionContext;
				mission.requestMissionType = currentRequestMissionData.requestMissionType;
			}
			rewardsSetter.PopulateRewards(agency, Sim, mission);
			rewardsSetter.gameObject.SetActive(true);
		}

		private void OnMissionSelected()
		{
			// Both mouse clicks and the controller action arrive here, so the handler returns when
			// the button is disabled or hidden.
			if (!selectMissionButton.interactable || !selectMissionButton.gameObject.activeInHierarchy)
			{
				return;
			}
			if (currentMission != null)
			{
				ClientViewer cv = astroController.clientViewer;
				// Every branch passes a callback that reopens this screen for the same body with
				// the same back action.
				if (inProgress || marsInProgress || marsJointInProgress)
				{
					// Open the Control panel to edit the Mission
					cv.EnterMissionControl(MissionControl.EState.MissionSelect, currentMission, currentRequestMissionData.requestMissionContext, currentRequestMissionData.requestMissionType, () =>
					{
						cv.EnterMissionSelectContext(currentPlanetaryBody, onBack);
					});
				}
				else
				{
					if (currentMissionButton != null)
					{
						currentMissionButton.IsSelected = false;
						if (currentMissionButton.IsNew && Sim.AgencyMeetMissionResearchRequirements(agency, currentMission.template))
						{
							GameStats.Set("MissionSelect", currentMission.GetStatsId(currentRequestMissionData));
							currentMissionButton.IsNew = false;
						}
					}
					// Without valid request data, the new mission is started with null context and
					// type.
					if (currentRequestMissionData.IsValid)
					{
						// We have valid request mission data
						cv.BeginCreatingNewMissionLegacy(currentMission, currentRequestMissionData.requestMissionContext, currentRequestMissionData.requestMissionType, () => cv.EnterMissionSelectContext(currentPlanetaryBody, onBack));
					}
					else
					{
						// No valid request mission data
						cv.BeginCreatingNewMissionLegacy(currentMission, null, null, () => cv.EnterMissionSelectContext(currentPlanetaryBody, onBack));
					}
				}
			}
		}

		/// <summary>
		/// The arg variable is set only when the warning carries one. Otherwise the pooled
		/// element's variables are left untouched.
		/// </summary>
		private void SetWarning(Warning warning, AutoLocalise element)
		{
			element.tag = warning.tag;
			if (!string.IsNullOrEmpty(warning.arg))
			{
				element.variables.Set("arg", warning.arg);
			}
		}

		/// <summary>
		/// Finds the current category's position among the shortcuts, or falls back to 0 if its
		/// type is not found, then shifts the shortcut index. With 3 columns and index 4, down
		/// gives 7, up gives 1 and right gives 5. If the category cannot select the target, such as
		/// -1 after pressing left at index 0, the move passes to NavigateToNextCategory.
		/// </summary>
		private void OnNavigate(Vector2Int direction)
		{
			if (categoryPooler == null || categoryPooler.Shortcuts.Count == 0)
                return;

			int columns = gridLayoutGroup.constraintCount;

			// Get index of the current category
			int currentCategoryIndex = 0;
			// The index found in Shortcuts is later used as a position in Instances, so both lists
			// must share the same order.
			for (int i = 0; i < categoryPooler.Shortcuts.Count; i++)
			{
				if (categoryPooler.Shortcuts[i].type == currentCategoryType)
				{
					currentCategoryIndex = i;
					break;
				}
			}

			// Get the instance
			MissionSelectScreenCategoryTemplate currentCategory = categoryPooler.Get(categoryPooler.Shortcuts[currentCategoryIndex]);

			// Calculate the new shortcut index
			// get target index
			int targetShortcutIndex = 0;
			if (direction.x == 1)
			{
				targetShortcutIndex = currentShortcutIndex + 1;
			}
			else if (direction.x == -1)
			{
				targetShortcutIndex = currentShortcutIndex - 1;
			}
			else if (direction.y == -1)
			{
				targetShortcutIndex = currentShortcutIndex + columns;
			}
			else if (direction.y == 1)
			{
				targetShortcutIndex = currentShortcutIndex - columns;
			}

			if (currentCategory.TrySelectMission(targetShortcutIndex))
			{
				// successfully navigated within the current category
				if (ActiveInputDeviceTracker.LastSourceWasMouse) return;
				AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
				return;
			}

			// otherwise play the sound and try to navigate to the next category
			if (!ActiveInputDeviceTracker.LastSourceWasMouse)
			{
				AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
			}
			// Passes the index from before the move, so the row logic in the next category uses
			// the original column.
			NavigateToNextCategory(direction, currentShortcutIndex);
		}

		/// <summary>
		/// Navigates to the next category preserving the navigation axis and attempting to preserve the row if moving from the top or bottom rows
		/// </summary>
		private void NavigateToNextCategory(Vector2Int direction, int currentIndex)
		{
			int columns = gridLayoutGroup.constraintCount;

			for (int i = 0; i < categoryPooler.Shortcuts.Count; i++)
			{
				if (categoryPooler.Shortcuts[i].type == currentCategoryType)
				{
					// if at right of row and not end of the list, more elements to the right
					if (direction.x == 1 && i + 1 < categoryPooler.Shortcuts.Count)
					{
						// try move to head of next list
						if (!GetNextActiveInPooler(categoryPooler, i, out MissionSelectScreenCategoryTemplate next) || !next.TrySelectMission(0))
						{
							break;
						}
						if (!ActiveInputDeviceTracker.LastSourceWasMouse) return;
					}
					// if at left of row and current is not the head of the list
					else if (direction.x == -1 && i > 0)
					{
						// try move to tail of prev list
						if (!GetPreviousActiveInPooler(categoryPooler, i, out MissionSelectScreenCategoryTemplate prev) || !prev.TrySelectLastMissionInCategory())
						{
							break;
						}
						if (!ActiveInputDeviceTracker.LastSourceWasMouse) return;
					}
					// if at down of row and not end of the list, more elements to the down
					else if (direction.y == -1 && i + 1 < categoryPooler.Shortcuts.Count)
					{
						// try move to the same position in the next row
						if (GetNextActiveInPooler(categoryPooler, i, out MissionSelectScreenCategoryTemplate next)
							&& !next.TrySelectMissionInRow(false, currentIndex, columns))
						{
							// try move to head of next list
							if (!next.TrySelectMission(0))
							{
								break;
							}
							if (ActiveInputDeviceTracker.LastSourceWasMouse) return;
						}
					}
					else if (direction.y == 1 && i > 0)
					{
						// try move to the same position in the next row from bottom
						if (GetPreviousActiveInPooler(categoryPooler, i, out MissionSelectScreenCategoryTemplate prev) && 
							!prev.TrySelectMissionInRow(true, currentIndex, columns))
						{
							// move to tail of prev list
							if (!prev.TrySelectLastMissionInCategory())
							{
								break;
							}
							if (!ActiveInputDeviceTracker.LastSourceWasMouse) return;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Scans forward from origin for the first instance that is active and enabled. An
		/// out-of-range origin or no match returns false. For example, with [A active, B inactive,
		/// C active] and origin 0, the result is C.
		/// </summary>
		private bool GetNextActiveInPooler<S, I>(MonoBehaviourPooler<S, I> pooler, int origin, out I instance) where I : MonoBehaviour
		{
			instance = default;
			int max = pooler.Instances.Count;
			if (origin < 0 || origin >= max)
			{
				return false;
			}
			// get the nearest element to the right that is active in hierarchy
			for (int i = origin + 1; i < max; i++)
			{
				I element = pooler.Instances[i];
				if (element.isActiveAndEnabled)
				{
					instance = element;
					break;
				}
			}
			return instance != null;
		}

		/// <summary>
		/// Mirror of GetNextActiveInPooler, scanning toward index 0.
		/// </summary>
		private bool GetPreviousActiveInPooler<S, I>(MonoBehaviourPooler<S, I> pooler, int origin, out I instance) where I : MonoBehaviour
		{
			instance = default;
			int max = pooler.Instances.Count;
			if (origin < 0 || origin >= max)
			{
				return false;
			}
			// get the nearest element to the left that is active in hierarchy
			for (int i = origin - 1; i >= 0; i--)
			{
				I element = pooler.Instances[i];
				if (element.isActiveAndEnabled)
				{
					instance = element;
					break;
				}
			}
			return instance != null;
		}

		/// <summary>
		/// Clears the current button's new marker under the same research rule as
		/// RefreshMissionInfo before leaving.
		/// </summary>
		private void Back()
		{
			if (currentMissionButton != null && currentMissionButton.IsNew && Sim.AgencyMeetMissionResearchRequirements(agency, currentMission.template))
			{
				GameStats.Set("MissionSelect", currentMission.GetStatsId(currentRequestMissionData));
				currentMissionButton.IsNew = false;
			}
			if (onBack != null)
			{
				onBack();
				return;
			}
			astroController.clientViewer.EnterDefaultContext();
		}


		/// <summary>
		/// One category panel's contents. For request and joint categories, requestMissionDatas is
		/// index-aligned with missions; for the other categories it is null.
		/// </summary>
		public class CategoryData
		{
			public enum CategoryType
			{
				Milestone,
				Request,
				Joint,
				MarsMission,
				MarsPreparation
			}

			public CategoryType type;
			public List<Data.MissionTemplateInstance> missions;
			public List<Data.RequestMissionData> requestMissionDatas;

			/// <summary>
			/// Any exception counts as not found. This covers a null requestMissionDatas and a
			/// mission that FindIndex does not match, where -1 is out of range. Matching uses ==.
			/// </summary>
			public bool TryGetRequestMissionData(Data.MissionTemplateInstance mission, out Data.RequestMissionData requestMissionData)
			{
				try
				{
					requestMissionData = requestMissionDatas[missions.FindIndex(x => x == mission)];
					return true;
				}
				catch
				{
					requestMissionData = default;
					return false;
				}
			}
		}

		/// <summary>
		/// A localisation key plus an optional value passed to the text as the "arg" variable.
		/// </summary>
		public class Warning
		{
			public string tag;
			public string arg;
		}
	}
}
