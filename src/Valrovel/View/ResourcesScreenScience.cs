/*
 * Builds the science tab of the resources screen. It shows a per-turn forecast of science income
 * as two lines on a chart, a breakdown of each turn's sources, and estimated completion dates for
 * the agency's active research. Show fills two parallel lists indexed by turns from the current
 * turn: one for confirmed income (expiring event incomes, building income, diplomacy bonuses) and
 * one for science expected from launched missions and the installations they would complete. The
 * chart lines, peak value, completion search and the details panel read only those lists.
 * Initialise must run before Show, and Show before any column click, since the lists and dates are
 * unset until then.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using UnityEngine;
using UnityEngine.UI;
using ModifiedMissionRewards = Valrovel.Model.Modifiers.ModifiedMissionRewards;

namespace Valrovel.View
{
	public class ResourcesScreenScience : ResourcesScreenView
	{
		[Header("Chart")]
		[SerializeField] private ScienceLineChart lineChart = default;
		/// <summary>
		/// Colour of the confirmed-income line; plannedColor draws the line that stacks planned
		/// mission science on top of it.
		/// </summary>
		[SerializeField] private Color activeColor = default;
		[SerializeField] private Color plannedColor = default;
		
		[Header("Details")]
		[SerializeField] private TextSetter selectedDate = default;
		[SerializeField] private RectTransform plannedMissionsHeader = default;
		[SerializeField] private RectTransform detailsParent = default;
		[SerializeField] private ScienceIncomeSource incomeSourceTemplate = default;
		[SerializeField] private TextSetter baseScienceTotal = default;
		[SerializeField] private TextSetter plannedMissionsTotal = default;
		[SerializeField] private Image baseIncomeBackground = default;
		[SerializeField] private Image plannedMissionsBackground = default;
		/// <summary>
		/// Row backgrounds alternate between firstColor and secondColor by the parity of a running
		/// row index that also counts the two section headers.
		/// </summary>
		[SerializeField] private Color firstColor = default;
		[SerializeField] private Color secondColor = default;
		[SerializeField] private ScrollRect detailsScrollRect = default;
		
		[Header("Current Research")]
		[SerializeField] private GameObject researchObject = default;
		[SerializeField] private AutoLocalise researchName = default;
		[SerializeField] private TextSetter researchProgress = default;
		[SerializeField] private LocalisationVariables earliestDate = default;
		[SerializeField] private LocalisationVariables latestDate = default;
		
		/// <summary>
		/// Fraction of the normalised scroll range moved per frame at full stick deflection; 0.05
		/// means about 20 frames to cross the whole range.
		/// </summary>
		[SerializeField] private float controllerScrollSensitivity = 0.05f;
		
		/// <summary>
		/// Reused by GetBounds, which has GetWorldCorners fill these four entries on every call.
		/// </summary>
		private readonly Vector3[] corners = new Vector3[4];
		
		/// <summary>
		/// Column dates returned by the chart; their length is the minimum size of both income
		/// lists and the valid range of column indices.
		/// </summary>
		private Data.Date[] createdDates;
		
		/// <summary>
		/// Element i holds the entries for the turn i turns after currentTurn, the same column as
		/// createdDates[i]; both lists can grow past the chart's length when income runs beyond it.
		/// </summary>
		private List<ScienceIncomeCollection> activeScienceIncomes;
		private List<ScienceIncomeCollection> plannedScienceIncomes;
		
		private SimplePooler<ScienceIncomeSource> incomePooler;
		
		/// <summary>
		/// Captured in Show as the reference turn for all list indices.
		/// </summary>
		private int currentTurn;

		public override void Initialise(ResourcesScreen view)
		{
			base.Initialise(view);

			incomePooler = new SimplePooler<ScienceIncomeSource>(incomeSourceTemplate, detailsParent);
			
			lineChart.Initialise();
			//Add onclick event to chart
			lineChart.AddActions((bool isOn, int index) =>
			{
				if(isOn) SetActiveDataSlot(index);
			});

			// The template stays hidden so it never shows as a row; each pooled row turns itself
			// on in Set.
			incomeSourceTemplate.gameObject.SetActive(false);
		}
		
		public override void Show(ResourcesScreen view)
		{
			view.SetMode(ResourcesScreen.Mode.Science);
			
			Simulation sim = view.Sim;

			Agency displayedAgency = view.agency;
			
			// Create empty starting lists
			currentTurn = sim.universe.turn;
			Data.Date currentDate = Data.instance.GetDate(sim.universe.turn);
			createdDates = lineChart.SetStartDate(currentDate);
			// Fresh lists on every Show so entries from a previous showing never carry over.
			activeScienceIncomes = new List<ScienceIncomeCollection>();
			plannedScienceIncomes = new List<ScienceIncomeCollection>();
			// Pre-sized so every chart column has a collection even when it has no income.
			EnsureCollectionSize(activeScienceIncomes, createdDates.Length);
			EnsureCollectionSize(plannedScienceIncomes, createdDates.Length);
			
			// Figure out base science income from building effects
			ScienceIncome baseIncome = GetBaseScienceIncome(sim, displayedAgency);
			
			// Add ongoing / active science incomes
			AddActiveScienceIncomes(displayedAgency, activeScienceIncomes);
			
			// Add science based on inferred planned missions
			AddPlannedScienceIncomes(displayedAgency, sim, plannedScienceIncomes);
			
			// Add base income
			AddBaseScienceToIncomes(displayedAgency, sim, baseIncome);
			
			// Calculate the current research completion dates
			GetCompletionDates(displayedAgency, baseIncome, out Data.Date earliestDate, out Data.Date latestDate);
			
			// Set completion markers
			lineChart.SetEarliestMarker(createdDates, earliestDate);
			lineChart.SetLatestMarker(createdDates, latestDate);
			
			// Set max value
			lineChart.SetChartMaxValue(GetSciencePeak());
			
			// Draw planned lines
			lineChart.ClearLines();
			int[] activeLine = new int[createdDates.Length];
			int[] plannedLine = new int[createdDates.Length];
			for (int i = 0; i < activeLine.Length; i++)
			{
				// The planned line is cumulative: with 8 confirmed and 5 planned in a column, the
				// lines sit at 8 and 13. Only the first createdDates.Length turns are drawn, and
				// any later turns feed only the completion search.
				plannedLine[i] = activeLine[i] = activeScienceIncomes[i].Sum;
			}

			for (int i = 0; i < activeLine.Length; i++)
			{
				plannedLine[i] += plannedScienceIncomes[i].Sum;
			}
			
			lineChart.DrawLine(plannedLine, plannedColor);
			lineChart.DrawLine(activeLine, activeColor);
			
			SetCurrentResearchElement(displayedAgency, earliestDate, latestDate);
			
			lineChart.SetActiveColumn(0);

			// Activates the GameObject only after everything is filled.
			base.Show(view);
		}

		/// <summary>
		/// Walks the turn lists with two running totals that start from current progress plus the
		/// agency's stored science. The late total adds confirmed income only, and the early total
		/// adds confirmed plus planned. The first turn where a total reaches the research cost
		/// gives its date. Example: progress 40, stock 10, cost 80, 10 confirmed per turn gives 60,
		/// 70, 80, so the late date is createdDates[0].turn + 2. Both dates stay null without
		/// active research.
		/// </summary>
		private void GetCompletionDates(Agency agency, ScienceIncome fallbackIncome, out Data.Date earlyDate, out Data.Date lateDate)
		{
			earlyDate = null;
			lateDate = null;
			if (agency.activeResearch == null) return;

			Data.Research activeResearch = agency.activeResearch;

			int lateSciencePoints = agency.researchProgress[activeResearch.id] + agency.science;
			int earlySciencePoints = lateSciencePoints;
			
			int date = createdDates[0].turn;
			
			// Step through each turn until we find both early / late dates
			for (int i = 0; earlyDate == null || lateDate == null; i++)
			{
				// Exit loop when we have gone past the end of arrays
				if (i >= activeScienceIncomes.Count) break;

				int activeForTurn = GetIncomesSum(activeScienceIncomes, i);
				int plannedForTurn = GetIncomesSum(plannedScienceIncomes, i);
			
				// Only active missions / installations counted for the late date
				lateSciencePoints += activeForTurn;

				// Active + planned achieves the early date
				earlySciencePoints += activeForTurn + plannedForTurn;
			
				if (earlyDate == null && earlySciencePoints >= activeResearch.GetCost(agency, view.Sim, true))
				{
					earlyDate = Data.instance.GetDate(date);
				}

				if (lateDate == null && lateSciencePoints >= activeResearch.GetCost(agency, view.Sim, true))
				{
					lateDate = Data.instance.GetDate(date);
				}
				
				// After the loop, date is one turn past the last turn examined, which is where the
				// fallback counts from.
				date++;
			}
			
			// Fall back onto regular income modifier as we cannot work out the specific date
			if (earlyDate == null && fallbackIncome.PerTurnReward > 0)
			{
				int cost = activeResearch.GetCost(agency, view.Sim, true) - earlySciencePoints;
				int dateIndex = date + Mathf.CeilToInt((float)cost / fallbackIncome.PerTurnReward) - 1;
				earlyDate = Data.instance.GetDate(dateIndex);
			}
			
			if (lateDate == null && fallbackIncome.PerTurnReward > 0)
			{
				int cost = activeResearch.GetCost(agency, view.Sim, true) - lateSciencePoints;
				int dateIndex = date + Mathf.CeilToInt((float)cost / fallbackIncome.PerTurnReward) - 1;
				lateDate = Data.instance.GetDate(dateIndex);
			}
		}
		

		/// <summary>
		/// Returns the highest confirmed-plus-planned total over the chart's columns only, i.e. the
		/// top of the cumulative line; it is 0 when every column is empty.
		/// </summary>
		private int GetSciencePeak()
		{
			int peakValue = 0;
			
			// Determine peak value by combining active + planned
			for (int i = 0; i < createdDates.Length; i++)
			{
				int activeSum = GetIncomesSum(activeScienceIncomes, i);
				int plannedSum = GetIncomesSum(plannedScienceIncomes, i);

				int combinedSum = activeSum + plannedSum;
				if (peakValue < combinedSum)
				{
					peakValue = combinedSum;
				}
			}

			return peakValue;
		}

		/// <summary>
		/// Tolerates an index past the end and a null slot, counting either as 0.
		/// </summary>
		private static int GetIncomesSum(IReadOnlyList<ScienceIncomeCollection> incomes, int index)
		{
			// Return zero if out of bounds OR collection is empty
			if (index < 0 || index >= incomes.Count) return 0;
			
			return incomes[index]?.Sum ?? 0;
		}

		/// <summary>
		/// Hides the panel when there is no active research; otherwise fills the name, progress
		/// against cost, and both dates.
		/// </summary>
		private void SetCurrentResearchElement(Agency agency, Data.Date earlyDate, Data.Date lateDate)
		{
			if (agency.activeResearch == null)
			{
				researchObject.SetActive(false);
				return;
			}
			
			// Each found date is moved to the following turn before display, e.g. a cost reached
			// on turn 15 shows turn 16's date; null dates show "-".
			if (earlyDate != null) earlyDate = Data.instance.GetDate(earlyDate.turn + 1);
			if (lateDate != null) lateDate = Data.instance.GetDate(lateDate.turn + 1);
			
			Data.Research activeResearch = agency.activeResearch;
			researchName.tag = "Name_" + activeResearch.id;
			researchProgress.text = $"{agency.researchProgress[activeResearch.id]} / {activeResearch.GetCost(agency, view.Sim, true)} <sprite name=\"Science\">";
			earliestDate.Set("date", earlyDate != null ? Data.instance.FormatDate(earlyDate) : "-");
			latestDate.Set("date", lateDate != null ? Data.instance.FormatDate(lateDate) : "-");
			researchObject.SetActive(true);
		}
		
		/// <summary>
		/// Rebuilds the details list for one chart column, ignoring indices outside the chart.
		/// </summary>
		private void SetActiveDataSlot(int index)
		{
			if (index < 0 || index >= createdDates.Length) return;

			selectedDate.text = Data.instance.FormatDate(createdDates[index]);
			
			// Returns every row to the pool before refilling.
			incomePooler.FreeAll();
			
			int childIndex = 0;
			
			// Base income is always present, so add it at start
			baseIncomeBackground.color = firstColor;
			childIndex++;
			int baseSum = AddSourcesToList(activeScienceIncomes, index, true, ref childIndex);

			// Moves the header to the end of its parent's children before the planned rows are
			// fetched.
			plannedMissionsHeader.SetAsLastSibling();
			plannedMissionsBackground.color = childIndex % 2 == 0 ? firstColor : secondColor;
			childIndex++;
			int plannedSum = AddSourcesToList(plannedScienceIncomes, index, false, ref childIndex);
			
			
			// Totals
			baseScienceTotal.text = ResourcesScreen.FormatScienceIncome(baseSum);
			plannedMissionsTotal.text = ResourcesScreen.FormatScienceIncome(plannedSum);
			
			
			// Label
			int active = GetIncomesSum(activeScienceIncomes, index);
			int planned = active + GetIncomesSum(plannedScienceIncomes, index);
			lineChart.SetChartLabels(active, planned, index);
			
			// Deferred rather than called directly; IsScrollable measures the content rectangle
			// that the rows just added resize.
			DelayExtension.Delay(MonoBehaviourSingleton<CoroutineSingleton>.instance, 1, view.NotifyScrollableChange);
		}

		/// <summary>
		/// Adds one pooled row per entry in incomes[index] and returns their per-turn sum. The
		/// selected column's turn is the reference for expiry labels, and listIndex advances per
		/// row to keep colours alternating. index must lie within the list, which Show's sizing and
		/// the caller's bounds check ensure.
		/// </summary>
		private int AddSourcesToList(IReadOnlyList<ScienceIncomeCollection> incomes, int index, bool active, ref int listIndex)
		{
			int sum = 0;
			
			ScienceIncomeCollection collection = incomes[index];
			if (collection != null)
			{
				foreach (ScienceIncome income in collection.Incomes)
				{
					Color color = listIndex % 2 == 0 ? firstColor : secondColor;
					listIndex++;
					incomePooler.Get().Set(active, createdDates[index].turn, income, color);
					sum += income.PerTurnReward;
				}
			}
			
			return sum;
		}

		private static string GetDiplomacyModifierTag(Agency agency)
		{
			// If the agency is Russia and the soviet union hasn't fallen, use soviet union as title
			if (agency.type == Agency.Type.Russia && !Simulation.HasSovietUnionFallen())
				return "ResourceOverview_DiplomaticBonus_Soviet_Union";
			
			// Otherwise just use the regular diplomacy descriptor
			return $"ResourceOverview_DiplomaticBonus_{agency.type}";
		}
		
		/// <summary>
		/// Spreads each expiring event income evenly over indices 0 to endTurn - currentTurn - 1.
		/// For example, endTurn 12 at turn 10 fills indices 0 and 1 with the same multiplied,
		/// rounded-up value. Incomes that never expire (negative endTurn) or end by the current
		/// turn add nothing.
		/// </summary>
		private void AddActiveScienceIncomes(Agency agency, IList<ScienceIncomeCollection> incomes)
		{
			foreach (Agency.EventIncome income in agency.scienceIncomes)
			{
				// Skip if it doesn't expire
				if (income.endTurn < 0) continue;

				// Calculate remaining turns by subtracting current
				int turns =  income.endTurn - currentTurn;
				
				int perTurnValue = Mathf.CeilToInt(income.value * agency.scienceIncomeMultiplier);

				for (int i = 0; i < turns; i++)
				{
					// The lookup result is the same on every pass, so an income whose mission is
					// not in agency.missions adds nothing for any turn.
					Mission mission = agency.missions.Find(m => m.guid == income.missionGuid);
					if (mission == null) continue;
					
					if (income.context == mission.InstallationScienceContext())
					{
						// If this isn't the maintenance phase, we want to use the installation as the title
						string installationLocalisation = view.Sim.GetInstallation(mission.template.installationId).LocalisationContext(agency.type);
						// Keeps income.endTurn as the expiry so the row can show the turns left
						// relative to the selected column.
						AddScienceIncomeToList(incomes, i, new ScienceIncome($"Installation_{installationLocalisation}", income.endTurn, perTurnValue));
						continue;
					}

					// Skip if it is a lucrative mission (income collection is already done in another place) 
					if (mission.IsRequestMission && mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Lucrative)
					{
						continue;
					}
					
					// Otherwise it is a launch phase, so use mission title
					AddScienceIncomeToList(incomes, i, new ScienceIncome(mission.LocalisationTag(), income.endTurn, perTurnValue));
				}
			}
		}

		/// <summary>
		/// Places science from launched missions at the turn index each remaining phase starts,
		/// once per reward turn, and records installation missions in a map. Installations whose
		/// map entry has no requirements left then add their own income for their lifetime.
		/// Missions already among the active installations and lucrative request missions are left
		/// out.
		/// </summary>
		private void AddPlannedScienceIncomes(Agency agency, Simulation sim, IList<ScienceIncomeCollection> incomes)
		{
			// Invert the list by calculating latest turn and subtracting index
			int latestPlannedTurn = currentTurn + incomes.Count;
			
			// Pull all active installations
			List<Mission> activeInstallations = view.Sim.GetAgencyActiveInstallations(agency);
			
			// Map install ID to values + remaining requirements
			Dictionary<string, InstallationMapping> installationMapping = new Dictionary<string, InstallationMapping>();
			
			foreach (Mission mission in Simulation.GetActiveMissions(agency))
			{
				// Skip missions that aren't launched or exist as active installations
				if (mission.launchTurn < 0) continue;
				if(activeInstallations.Contains(mission)) continue;
				if (mission.IsRequestMission && mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Lucrative) continue;
				
				int startedTurn = mission.launchTurn;
				
				// Handle phases
				if (mission.template.PhaseCount > 0)
				{
					for (int i = 0; i < mission.template.phases.Length; i++)
					{
						Data.MissionTemplate.Phase phase = mission.template.phases[i];
					
						// Delays accumulate for every phase, completed ones included, so phase i
						// starts at launchTurn plus the delays of phases 0 to i. Example: launch
						// 10, delays 2 and 3, currentTurn 12 gives index 0 for phase 0 and index 3
						// for phase 1.
						startedTurn += phase.turnDelay;

						// Only interested in phases that aren't completed
						if (mission.currentPhaseIndex > i) continue;

						Data.MissionTemplate.MissionReward template = mission.template.GetPhaseMissionRewards(i);
						ModifiedMissionRewards rewards = sim.GetModifiedAgencyMissionRewards(agency, mission, template, false, false, false);
						int missionIndex = Mathf.Abs(latestPlannedTurn - startedTurn - (latestPlannedTurn - currentTurn));
						
						// Count the remaining turns for each phase
						int remaining = template.scienceTurns;
						int science = rewards.Science;
						
						science = Mathf.CeilToInt(science * agency.scienceIncomeMultiplier);
						
						// If this is an installation mission and final phase, add up requirements for the installation
						//  where science is worth 1
						if (i == mission.template.phases.Length - 1 && mission.template.IsInstallationMission)
						{
							string installationLocalisation = view.Sim.GetInstallation(mission.template.installationId).LocalisationContext(agency.type);
							AdjustInstallationRequirements(agency, sim, installationMapping, mission.template.installationId, missionIndex, $"Installation_{installationLocalisation}");
						}
						
						// Entries use expiry -1, so their rows show no remaining count; this can
						// grow the list past the chart's length.
						while (remaining > 0)
						{
							AddScienceIncomeToList(incomes, missionIndex, new ScienceIncome(mission.LocalisationTag(), -1, science));
							missionIndex++;
							remaining--;
						}
					}
				}
				else
				{
					// A mission without phases uses its total rewards, starting at the index of
					// its launch turn.
					UnifiedMissionRewards rewards = mission.GetTotalMissionRewards(agency, sim, false, false, false);
					
					// Count the remaining turns
					int missionIndex = Mathf.Abs(latestPlannedTurn - startedTurn - (latestPlannedTurn - currentTurn));
				
					int remaining = rewards.ScienceTurns;
					int science = rewards.Science;
					
					science = Mathf.CeilToInt(science * agency.scienceIncomeMultiplier);
				

					if (mission.template.IsInstallationMission)
					{
						string installationLocalisation = view.Sim.GetInstallation(mission.template.installationId).LocalisationContext(agency.type);
						AdjustInstallationRequirements(agency, sim, installationMapping, mission.template.installationId, missionIndex, $"Installation_{installationLocalisation}");
					}
				
					// Add remaining science turns for the specified science amount
					
					while (remaining > 0)
					{
						AddScienceIncomeToList(incomes, missionIndex, new ScienceIncome(mission.LocalisationTag(), -1, science));
						missionIndex++;
						remaining--;
					}
				}
			}

			// Add installation mappings that have all of there requirements met
			foreach (InstallationMapping mapping in installationMapping.Values)
			{
				if (mapping.requirementsLeft > 0) continue;
				
				int science = Mathf.CeilToInt(mapping.science * agency.scienceIncomeMultiplier);
				
				int index = mapping.latestTurn;
				for (int i = mapping.duration; i > 0; i--)
				{
					// Add science for a set duration
					AddScienceIncomeToList(incomes, index, new ScienceIncome(mapping.localisation, -1, science));
					index++;
				}
			}
		}

		/// <summary>
		/// Creates the entry on first sight with the count of milestone dependencies the agency has
		/// not completed; each call then subtracts one, counting the calling mission as one
		/// fulfilled requirement. Example: 3 dependencies with 1 completed gives 2, and two planned
		/// missions bring it to 0, so the income is added. An unknown id creates no entry and so no
		/// income.
		/// </summary>
		private static void AdjustInstallationRequirements(Agency agency, Simulation sim, IDictionary<string, InstallationMapping> map, string id, int index, string localisation)
		{
			if (id == null) return;
			
			// Get the installation data
			// If we don't have an installation with this id, create one
			if (!map.ContainsKey(id))
			{
				// Get the installation
				Installation installation = Array.Find(sim.gamedata.installations, i => i.id == id);
				if (installation == null) return;
				
				// Count the number of milestone dependencies
				int requirements = installation.milestoneDependencies.Length;
				// Subtract the number that are already completed by the agency
				foreach (string dependency in installation.milestoneDependencies)
				{
					if (sim.HasAgencyCompletedMilestone(agency, dependency))
					{
						requirements--;
					}
				}
				
				// latestTurn starts at index and localisation starts empty, so the SetLatestTurn
				// call below takes the empty-title branch and records this mission's tag.
				map.Add(id, new InstallationMapping(requirements, index, installation.data.science, installation.data.lifetime));
			}
			
			// Progress towards being complete
			map[id].requirementsLeft -= 1;
			
			// Set the latest turn to be the most recent mission
			map[id].SetLatestTurn(index, localisation);
		}

		private void AddBaseScienceToIncomes(Agency agency, Simulation simulation, ScienceIncome baseScience)
		{
			// Get the max turns
			var max = Mathf.Max(activeScienceIncomes.Count, plannedScienceIncomes.Count);
			EnsureCollectionSize(activeScienceIncomes, max);
			EnsureCollectionSize(plannedScienceIncomes, max);
			
			for (int i = 0; i < max; i++)
			{
				// Add base science
				AddScienceIncomeToList(activeScienceIncomes, i, baseScience);
				
				// Work out how the science modifier will affect the final value, then add to active and planned as appropriate
				int activeForTurn = GetIncomesSum(activeScienceIncomes, i);
				int plannedForTurn = GetIncomesSum(plannedScienceIncomes, i);
				
				// Work out diplomacy modifiers
				foreach (Agency other in simulation.universe.agencies)
				{
					if (agency == other) continue;
					
					Data.Diplomacy diplomacy = simulation.GetDiplomacy(agency, other);
					
					float percentage = simulation.GetDiplomacyEffectPercentage(agency, other, diplomacy.status, Data.Rules.DiplomaticEffects.EffectType.Research);
					
					// Confirmed bonuses use the confirmed sum, which includes base income; planned
					// bonuses use the planned-only sum. Each nonzero result is added as its own
					// entry.
					if (activeForTurn > 0)
					{
						ValueModifier modifier = new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, activeForTurn, percentage, $"Diplomacy_Agency_Status_{diplomacy.status}", EPolarity.Positive, other.type);

						int value = modifier.ModifiedValue;
						if (value != 0)
						{
							AddScienceIncomeToList(activeScienceIncomes, i, new ScienceIncome(GetDiplomacyModifierTag(other), -1, value));
						}
					}
					
					if (plannedForTurn > 0)
					{
						ValueModifier modifier = new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, plannedForTurn, percentage, $"Diplomacy_Agency_Status_{diplomacy.status}", EPolarity.Positive, other.type);

						int value = modifier.ModifiedValue;
						if (value != 0)
						{
							AddScienceIncomeToList(plannedScienceIncomes, i, new ScienceIncome(GetDiplomacyModifierTag(other), -1, value));
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Grows the list with empty collections up to index, so a slot is never null after this.
		/// </summary>
		private void AddScienceIncomeToList(IList<ScienceIncomeCollection> incomes, int index, ScienceIncome income)
		{
			// Add empty indices as required
			if (index >= incomes.Count)
				EnsureCollectionSize(incomes, index + 1);

			incomes[index] = incomes[index] ?? new ScienceIncomeCollection();

			incomes[index].Add(income);
		}

		/// <summary>
		/// Building science effect strength scaled by the agency multiplier and rounded up (7 × 1.5
		/// = 10.5 gives 11), with no expiry.
		/// </summary>
		private static ScienceIncome GetBaseScienceIncome(Simulation sim ,Agency agency)
		{
			int value = sim.GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Income_Science, false);
			
			value = Mathf.CeilToInt(value * agency.scienceIncomeMultiplier);
			
			return new ScienceIncome("ExpensesIncomeFromBuildings", -1, value);
		}

		/// <summary>
		/// Only grows the collection; a size at or below Count does nothing.
		/// </summary>
		private static void EnsureCollectionSize<T>(ICollection<T> list, int size) where T : class, new()
		{
			while (list.Count < size)
			{
				list.Add(new T());
			}
		}

		/// <summary>
		/// Runs every frame, but scrolls only while the screen is visible and a controller was the
		/// last input.
		/// </summary>
		private void Update()
		{
			if(!view.visible) return;
			
			// Check if the controller is being used. If it is, add it to the position of the scroll rect
			if (ActiveInputDeviceTracker.LastSourceWasController)
			{
				// First calc the y-axis js divided by the virtual height since the progress goes from 0 - 1
				float jsY = view.ActionSet.GetDirection(UIAction.Navigate_Scroll).y * controllerScrollSensitivity;
				
				// Then add it to the progress
				float progress = detailsScrollRect.verticalNormalizedPosition + jsY;
				
				// Clamp the progress and set the progress on the scroll rect
				detailsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(progress);
			}
		}
		
		/// <summary>
		/// Compares the content's height, taken in viewport-local space, with the viewport's
		/// height; the 0.01 margin keeps equal heights from counting as overflow. Null content
		/// gives zero-size bounds, so the result is false.
		/// </summary>
		public override bool IsScrollable()
		{
			var viewportBounds = detailsScrollRect.viewport.rect;
			var viewBounds = new Bounds(viewportBounds.center, viewportBounds.size);
			
			return GetBounds().size.y > viewBounds.size.y + 0.01f;
		}
		
		private Bounds GetBounds()
		{
			if (detailsScrollRect.content == null)
				return new Bounds();
			
			detailsScrollRect.content.GetWorldCorners(corners);
			var viewWorldToLocalMatrix = detailsScrollRect.viewport.worldToLocalMatrix;
			return InternalGetBounds(corners, ref viewWorldToLocalMatrix);
		}

		/// <summary>
		/// Per-installation accumulator filled while walking planned missions.
		/// </summary>
		private class InstallationMapping
		{
			/// <summary>
			/// Treated as met at zero or below.
			/// </summary>
			public int requirementsLeft;
			public int latestTurn;
			public string localisation;
			public readonly int science;
			public readonly int duration;

			public InstallationMapping(int requirementsLeft, int latestTurn, int science, int duration)
			{
				this.requirementsLeft = requirementsLeft;
				this.latestTurn = latestTurn;
				this.science = science;
				this.duration = duration;
				localisation = string.Empty;
			}

			/// <summary>
			/// A later index replaces both the turn and the title; otherwise a title is filled in
			/// only if none is set yet.
			/// </summary>
			public void SetLatestTurn(int turn, string localisation)
			{
				// Use the title of the most recent mission
				if (turn > latestTurn)
				{
					latestTurn = turn;
					this.localisation = localisation;
					return;
				}

				if (string.IsNullOrEmpty(this.localisation))
				{
					this.localisation = localisation;
				}
			}
		}
	}


	/// <summary>
	/// One source's science per turn; ExpiryTurn -1 marks an entry with no expiry, as used for
	/// base, planned and diplomacy entries.
	/// </summary>
	public struct ScienceIncome
	{
		public string Tag { get; }
		public int ExpiryTurn { get; }
		public int PerTurnReward { get; }
		public ScienceIncome(string tag, int expiryTurn, int perTurnReward)
		{
			this.Tag = tag;
			this.ExpiryTurn = expiryTurn;
			this.PerTurnReward = perTurnReward;
		}
	}
	/// <summary>
	/// All entries for one turn; Sum adds every entry again on each read and is 0 when empty.
	/// </summary>
	public class ScienceIncomeCollection
	{
		public IEnumerable<ScienceIncome> Incomes => incomes;
		private readonly List<ScienceIncome> incomes = new List<ScienceIncome>();
		
		public int Sum
		{
			get
			{
				int sum = 0;
				foreach (ScienceIncome income in incomes)
				{
					sum += income.PerTurnReward;
				}

				return sum;
			}
		}

		public void Add(ScienceIncome income)
		{
			incomes.Add(income);
		}
	}
	
	public class ScienceIncomeSource : MonoBehaviour
	{
		private enum ExpiryState
		{
			Default,
			Expiring,
			Indefinite
		}
		[Header("Text")]
		[SerializeField] private TextSetter incomeLabel = default;
		[SerializeField] private TextSetter incomeValue = default;
		
		[Header("Color")]
		[SerializeField] private Image background = default;
		[SerializeField] private Color activeColor = default;
		[SerializeField] private Color plannedColor = default;
		[SerializeField] private Image[] images = default;
		
		private const string MonthsRemainingTag = "ResourcesMonthsRemaining";
		private const string ExpiringTag = "ResourcesExpiring";

		/// <summary>
		/// currentTurn is the selected column's turn, so the remaining count is ExpiryTurn minus
		/// that turn.
		/// </summary>
		public void Set(bool active, int currentTurn, ScienceIncome income, Color backgroundColor)
		{
			background.color = backgroundColor;
			
			SetColors(active ? activeColor : plannedColor);
			
			incomeLabel.text = GetLabelText(income.Tag, GetExpiryState(currentTurn, income), income.ExpiryTurn - currentTurn);
			incomeValue.text = ResourcesScreen.FormatScienceIncome(income.PerTurnReward);
			
			gameObject.SetActive(true);
		}

		/// <summary>
		/// -1 means Indefinite, exactly one turn left means Expiring, and anything else is Default.
		/// Expiry 14 is "expiring" at turn 13 and shows 3 remaining at turn 11.
		/// </summary>
		private ExpiryState GetExpiryState(int currentTurn, ScienceIncome income)
		{
			if (income.ExpiryTurn == -1) return ExpiryState.Indefinite;
			if (income.ExpiryTurn - currentTurn == 1) return ExpiryState.Expiring;
			
			return ExpiryState.Default;
		}
		
		/// <summary>
		/// Indefinite rows show only the localised title; the other states add a second line.
		/// </summary>
		private string GetLabelText(string tag, ExpiryState state, int remaining)
		{
			string title = ScriptableObjectSingleton<Localisation>.instance.Localise(tag);
			
			switch (state)
			{
				case ExpiryState.Default:
					return $"{title}<br>{ScriptableObjectSingleton<Localisation>.instance.Localise(MonthsRemainingTag, "remaining", remaining)}";
				case ExpiryState.Expiring:
					return $"{title}<br>{ScriptableObjectSingleton<Localisation>.instance.Localise(ExpiringTag)}";
				default:
					return title;
			}
		}
		
		private void SetColors(Color clr)
		{
			foreach (Image i in images)
			{
				i.color = clr;
			}
		}
	}
}
