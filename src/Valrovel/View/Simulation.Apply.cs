/*
 * Applies the effects of event options to agencies and handles the simulation's messages.
 * ApplyOption passes each chosen effect to ApplyEffect, which resolves a target agency from the
 * event context and then changes that agency's resources, incomes, research, diplomacy, crew
 * pools, memory switches and values, or items in the context. Static helpers clean, count, filter
 * and randomly trim the context arrays. Most message handlers come in pairs: a Validate method
 * that records errors on the message and returns whether it may proceed, and an ApplyEdits method
 * that changes the universe. History_HandleMessage saves or restores the shared random state, so
 * replayed history draws the same random numbers.
 */
namespace Valrovel.View {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public partial class Simulation {
		/// <summary>
		/// Applies one effect to the agency that the effect's target selects from the context. If
		/// the target is neither Target1 nor Target2, or the chosen context agency is null, the
		/// effect is skipped without any change. Most numeric arguments are read through
		/// GetIntArgument using the target's era and an argument position.
		/// </summary>
		private void ApplyEffect(
			Data.Event.Effect effect,
			Data.Event.Context context
		) {
			Agency target = null;

			switch (effect.target) {
				case Data.Event.Target.Target1:
					target = context.agency1;
					break;
				case Data.Event.Target.Target2:
					target = context.agency2;
					break;
				default:
					break;
			}
			// A context whose agency slot is empty drops the effect silently, so effects meant for
			// a missing second agency do nothing.
			if (target == null) {
				return;
			}

			switch (effect.type) {
				// Immediate Resource Effects
				case Data.Event.Effect.Type.Add_Funds: {
					int value = effect.GetIntArgument(target.era, 0);
					target.funds += value;
				}
				break;
				case Data.Event.Effect.Type.Add_Support: {
					int value = effect.GetIntArgument(target.era, 0);
					AgencyModifySupport(target, value);
				}
				break;
				// Turn Incremental Resource Effects
				case Data.Event.Effect.Type.Add_FundsIncome_ForXTurns: {
					// The end turn is relative to now. At turn 10 with turns 3, endTurn is 13, and
					// the entry is removed during the turn advance that reaches turn 13.
					int increment = effect.GetIntArgument(target.era, 0);
					int turns = effect.GetIntArgument(target.era, 1);
					target.fundsIncomes.Add(new Agency.EventIncome {
						agency = target,
						value = increment,
						endTurn = universe.turn + turns
					});
				}
				break;
				case Data.Event.Effect.Type.Add_FundsIncome_UntilTurnX: {
					// Here the second argument is an absolute turn. An endTurn of 0 or less is
					// never removed by the expiry in UniverseAdvanceTurn_ApplyEdits, because that
					// removal only looks at entries with endTurn above 0.
					int increment = effect.GetIntArgument(target.era, 0);
					int turn = effect.GetIntArgument(target.era, 1);
					target.fundsIncomes.Add(new Agency.EventIncome {
						agency = target,
						value = increment,
						endTurn = turn
					});
				}
				break;
				case Data.Event.Effect.Type.Add_Science: {
					int value = effect.GetIntArgument(target.era, 0);
					target.science += value;
				}
				break;
				case Data.Event.Effect.Type.Add_ScienceIncome_ForXTurns: {
					int increment = effect.GetIntArgument(target.era, 0);
					int turns = effect.GetIntArgument(target.era, 1);
					target.scienceIncomes.Add(new Agency.EventIncome {
						agency = target,
						value = increment,
						endTurn = universe.turn + turns
					});
				}
				break;
				case Data.Event.Effect.Type.Add_ScienceIncome_UntilTurnX: {
					int increment = effect.GetIntArgument(target.era, 0);
					int turn = effect.GetIntArgument(target.era, 1);
					target.scienceIncomes.Add(new Agency.EventIncome {
						agency = target,
						value = increment,
						endTurn = turn
					});
				}
				break;
				// Mars Readiness Effects
				case Data.Event.Effect.Type.Add_MarsExpertise: {
					int expertise = effect.GetIntArgument(target.era, 0);
					target.marsReadinessCurrent.expertise.value += expertise;
				}
				break;
				case Data.Event.Effect.Type.Add_MarsExperience: {
					int experience = effect.GetIntArgument(target.era, 0);
					target.marsReadinessCurrent.experience.value += experience;
				}
				break;
				// Research Effects
				case Data.Event.Effect.Type.CompleteResearch_Current: {
					// This break only leaves the switch, so an agency with no active research is
					// left unchanged.
					if(target.activeResearch == null) {
						break;
					}
					// The research is completed first, and then the era advance is tried using the
					// agency's active research node.
					AgencyCompleteResearch(target, target.activeResearch, true, true);
					AgencyTryProgressEra(target, target.ActiveResearchNode);
				}
				break;
				case Data.Event.Effect.Type.CompleteResearch_ByID: {
					// The research id comes from the first string argument, not from the era-based
					// integer arguments.
					Data.Research research = GetResearch(effect.strArguments[0]);
					AgencyCompleteResearch(target, research, true, true);
					Valrovel.TechTrees.Runtime.TechNodeData node = GetNodeFromResearch(research);
					AgencyTryProgressEra(target, node);
				}
				break;
				// Diplomacy Effects
				case Data.Event.Effect.Type.DiplomaticRating_Target_Set: {
					// GetDiplomacy picks the relation for this context, and its points are
					// overwritten rather than adjusted.
					int status = effect.GetIntArgument(target.era, 0);
					Data.Diplomacy diplomacy = GetDiplomacy(context);
					diplomacy.statusPoints = status;
				}
				break;
				case Data.Event.Effect.Type.DiplomaticRating_Target_Improve: {
					int improvement = effect.GetIntArgument(target.era, 0);
					Data.Diplomacy diplomacy = GetDiplomacy(context);
					ModifyDiplomacyStatusPoints(diplomacy, improvement);
				}
				break;
				case Data.Event.Effect.Type.DiplomaticRating_Target_Worsen: {
					int worsening = effect.GetIntArgument(target.era, 0);
					Data.Diplomacy diplomacy = GetDiplomacy(context);
					// Worsening reuses the improve path with the value negated. A worsening of 5
					// becomes a change of -5.
					ModifyDiplomacyStatusPoints(diplomacy, -worsening);
				}
				break;

				case Data.Event.Effect.Type.DiplomaticRating_All_Set: {
					int status = effect.GetIntArgument(target.era, 0);
					// Every diplomacy record in which the target is either side is changed,
					// whichever side it is listed on.
					foreach (Data.Diplomacy d in universe.diplomacies) {
						if(d.agencyA == target || d.agencyB == target) {
							d.statusPoints = status;
						}
					}
				}
				break;
				case Data.Event.Effect.Type.DiplomaticRating_All_Improve: {
					int improvement = effect.GetIntArgument(target.era, 0);
					foreach(Data.Diplomacy d in universe.diplomacies) {
						if (d.agencyA == target || d.agencyB == target) {
							ModifyDiplomacyStatusPoints(d, improvement);
						}
					}
				}
				break;
				case Data.Event.Effect.Type.DiplomaticRating_All_Worsen: {
					int worsening = effect.GetIntArgument(target.era, 0);
					foreach (Data.Diplomacy d in universe.diplomacies) {
						if (d.agencyA == target || d.agencyB == target) {
							ModifyDiplomacyStatusPoints(d, -worsening);
						}
					}
				}
				break;
				// Crew Effects
				case Data.Event.Effect.Type.Filtered_Crew_Fire: {
					// Fires each non-null crew member in the context from the target agency, one
					// at a time by guid.
					ApplyToItems<CrewMember>(
						context.crew,
						(crewMember) => {
							AgencyDismissCrew(target, crewMember.guid);
						}
					);
				}
				break;
				case Data.Event.Effect.Type.Filtered_Crew_Hire: {
					ApplyToItems<CrewMember>(
						context.crew,
						(crewMember) => {
							AgencyHireCrew(target, crewMember);
						}
					);
				}
				break;
				// Crew Pool Effects				
				case Data.Event.Effect.Type.CrewPool_AddXRandom: {
					// The count is read from argument position 1. The pool limit is kept in
					// GameStats under a key made from the agency's string form, and it starts from
					// 0 when no entry exists.
					int count = effect.GetIntArgument(target.era, 1);
					int value = GameStats.GetInt(target.ToString(), "Event_Astronaut_Pool_Limit", 0);
					value += count;
					GameStats.SetInt(target.ToString(), "Event_Astronaut_Pool_Limit", value);
				}
				break;
				case Data.Event.Effect.Type.CrewPool_RemoveXRandom: {
					int count = effect.GetIntArgument(target.era, 1);
					int value = GameStats.GetInt(target.ToString(), "Event_Astronaut_Pool_Limit", 0);
					value -= count;
					// A result at or below zero removes the entry instead of storing it. For
					// example, a stored 2 minus 3 gives -1, so the entry is removed and later
					// reads fall back to their default.
					if(value <= 0) {
						GameStats.RemoveEntry(target.ToString(), "Event_Astronaut_Pool_Limit");
					} else {
						GameStats.SetInt(target.ToString(), "Event_Astronaut_Pool_Limit", value);
					}
				}
				break;
				case Data.Event.Effect.Type.CrewPool_LimitToRange: {
					// The minimum and maximum come from positions 1 and 2. The trailing 0 and -1
					// are passed to AgencyRefreshAstronautPool as they stand.
					int min = effect.GetIntArgument(target.era, 1);
					int max = effect.GetIntArgument(target.era, 2);
					AgencyRefreshAstronautPool(target, min, max, 0, -1);
				}
				break;
				case Data.Event.Effect.Type.CrewPool_Regenerate: {
					int age = effect.GetIntArgument(target.era, 0);
					AgencyRegenerateRecruitPool(target, age);
				}
				break;
				// Global Memory Effects
				case Data.Event.Effect.Type.MemorySwitch_Global_SetOff: {
					// Passing null as the agency addresses the global switch store. The agency
					// variants below pass the target instead.
					SetSwitch(null, effect.strArguments[0], false);
				}
				break;
				case Data.Event.Effect.Type.MemorySwitch_Global_SetOn: {
					SetSwitch(null, effect.strArguments[0], true);
				}
				break;
				case Data.Event.Effect.Type.MemorySwitch_Global_Toggle: {
					ToggleSwitch(null, effect.strArguments[0]);
				}
				break;
				case Data.Event.Effect.Type.MemorySwitch_Global_SetOnRandom: {
					List<string> pool = new List<string>();
					// Null or empty names are skipped, so blank argument slots can never be
					// chosen.
					foreach (string switchName in effect.strArguments) {
						if (string.IsNullOrEmpty(switchName)) {
							continue;
						}
						pool.Add(switchName);
					}
					// With no usable names this break leaves the switch without setting anything.
					if (pool.Count <= 0) {
						break;
					}
					string randomSwitch = pool.RandomElement();
					// The chosen switch is set on, so a switch that is already on stays on.
					SetSwitch(null, randomSwitch, true);
				}
				break;
				case Data.Event.Effect.Type.MemorySwitch_Global_SetTemporary: {
					// The duration is read straight from intArguments[0], not through the
					// era-based lookup. The switch expires at the current turn plus that value.
					SetTemporaryGlobalSwitch(effect.strArguments[0], universe.turn + effect.intArguments[0]);
				}
				break;
				// Agency Memory Effects
				case Data.Event.Effect.Type.MemorySwitch_Agency_SetOff: {
					SetSwitch(target, effect.strArguments[0], false);
				}
				break;
				case Data.Event.Effect.Type.MemorySwitch_Agency_SetOn: {
					SetSwitch(target, effect.strArguments[0], true);
				}
				break;
				case Data.Event.Effect.Type.MemorySwitch_Agency_Toggle: {
					ToggleSwitch(target, effect.strArguments[0]);
				}
				break;
				// Global Memory Value Effects
				case Data.Event.Effect.Type.MemoryValue_Global_Set: {
					int value = effect.GetIntArgument(target.era, 0);
					SetValue(null, effect.strArguments[0], value);
				}
				break;
				case Data.Event.Effect.Type.MemoryValue_Global_Add: {
					int value = effect.GetIntArgument(target.era, 0);
					// The add is done by reading the stored value, adding to it, and writing the
					// sum back. For example, a stored 4 plus a value of 3 stores 7.
					string sargs = effect.strArguments[0];
					SetValue(
						null,
						sargs,
						GetValue(null, sargs) + value
					);
				}
				break;
				// Agency Memory Value Effects
				case Data.Event.Effect.Type.MemoryValue_Agency_Set: {
					int value = effect.GetIntArgument(target.era, 0);
					SetValue(target, effect.strArguments[0], value);
				}
				break;
				case Data.Event.Effect.Type.MemoryValue_Agency_Add: {
					int value = effect.GetIntArgument(target.era, 0);
					string sargs = effect.strArguments[0];
					SetValue(
						target,
						sargs,
						GetValue(target, sargs) + value
					);
				}
				break;
				// Filtered
				case Data.Event.Effect.Type.Filtered_Buildings_AdvanceConstructionXTurns: {
					int turns = effect.GetIntArgument(target.era, 0);
					ApplyToItems<Data.Building>(
						context.buildings,
						(buildingItem) => {
							// Age is set so that the remaining time shrinks by turns and never
							// goes below zero. With buildTime 10, 6 turns remaining and turns 4,
							// age becomes 10 - 2 = 8; with turns 8 the remainder clamps to 0 and
							// age becomes 10.
							buildingItem.age = buildingItem.buildTime - Mathf.Max(0, buildingItem.ConstructionTimeRemaining - turns);
						}
					);
				}
				break;
				case Data.Event.Effect.Type.Filtered_Any_AddFundsPerMatch: {
					// The per-match amount is at position 1, and position 0 holds the context
					// group to count. For example, 5 per match with a Crew group of 3 members adds
					// 15 funds.
					int value = effect.GetIntArgument(target.era, 1);
					int count = GetContextGroupCount(context, effect, 0);
					target.funds += value * count;
				}
				break;
				case Data.Event.Effect.Type.Filtered_Any_AddSupportPerMatch: {
					int value = effect.GetIntArgument(target.era, 1);
					int count = GetContextGroupCount(context, effect, 0);
					AgencyModifySupport(target, value * count);
				}
				break;
				case Data.Event.Effect.Type.Filtered_Missions_AddPayloadReliabilityMutator: {
					int strength = effect.GetIntArgument(target.era, 0);
					ApplyToItems<Mission>(
						context.scheduledMissions,
						(mission) => {
							// A new mutator is appended to each scheduled mission in the context,
							// so applying the effect twice stacks two entries.
							mission.mutatorEffects.Add(new Data.Effect() {
								type = Data.Effect.Type.Payload_Reliability, strength = strength
							});
						}
					);
				}
				break;
				case Data.Event.Effect.Type.Filtered_Missions_AddVehicleReliabilityMutator: {
					int strength = effect.GetIntArgument(target.era, 0);
					ApplyToItems<Mission>(
						context.scheduledMissions,
						(mission) => {
							mission.mutatorEffects.Add(new Data.Effect() {
								type = Data.Effect.Type.Vehicle_Reliability, strength = strength
							});
						}
					);
				}
				break;
				case Data.Event.Effect.Type.Filtered_Mission_AddTurnsScienceIncome: {
					int turns = effect.GetIntArgument(target.era, 0);
					ApplyToItems<Mission>(
						context.scheduledMissions,
						(mission) => {
							// Extends every science income of the mission's own agency that is
							// tied to this mission's guid, whichever agency is the event target.
							foreach (var income in mission.agency.scienceIncomes.Where(i => i.missionGuid == mission.guid)) income.endTurn += turns;
						}
					);
				}
				break;
				case Data.Event.Effect.Type.Filtered_Mission_AddValueScienceIncome: {
					int value = effect.GetIntArgument(target.era, 0);
					ApplyToItems<Mission>(
						context.scheduledMissions,
						(mission) => {
							// Raises the per-turn value of the same mission-linked science incomes
							// by the era-based amount.
							foreach (var income in mission.agency.scienceIncomes.Where(i => i.missionGuid == mission.guid)) income.value += value;
						}
					);
				}
				break;
				// Retired effects
				case Data.Event.Effect.Type.Legacy_GovernmentStatus_Target_Set:
				case Data.Event.Effect.Type.Legacy_GovernmentStatus_Target_Improve:
				case Data.Event.Effect.Type.Legacy_GovernmentStatus_Target_Worsen:
				case Data.Event.Effect.Type.Legacy_DiplomaticIntel_Research:
				case Data.Event.Effect.Type.Legacy_DiplomaticIntel_Launch:
				case Data.Event.Effect.Type.Legacy_Vehicle_OfferToBuy:
				case Data.Event.Effect.Type.Legacy_Vehicle_Damage:
				case Data.Event.Effect.Type.Filtered_Crew_ChangeStat:
				case Data.Event.Effect.Type.Legacy_CrewPool_Unused1:
				case Data.Event.Effect.Type.Legacy_ContractorPool_AddRandom:
				case Data.Event.Effect.Type.Legacy_ContractorPool_RemoveRandom:
				case Data.Event.Effect.Type.AI_TryCreateBuilding_LEGACY:
				case Data.Event.Effect.Type.AI_TryBuildVehicle_LEGACY:
				case Data.Event.Effect.Type.AI_RequestMission_TrySchedule_LEGACY:
				case Data.Event.Effect.Type.AI_RequestMission_TryGenerate_LEGACY:
				break;
				default: {

				}
				break;
			}
		}

		/// <summary>
		/// Runs the option's effects in the order given by effects, which holds indices into
		/// option.effects. An index outside that array throws before any later effect runs.
		/// </summary>
		private void ApplyOption(Data.Event.Option option, Data.Event.Context context, int[] effects) {
			//
			// NOTE: Keep executing effects as long as we have effects
			// The executed effects might affect the contexts (E.g. remove the mission vehicle) and means we cannot run
			// through a pre-computed list
			// We must constantly check the AgencyX values in the context to see if they are no longer null
			//
			for (int effectIndex = 0, effectCount = effects.Length; effectIndex < effectCount; ++effectIndex) {
				int effectId = effects[ effectIndex ];
				Data.Event.Effect effect = option.effects[ effectId ];

				ApplyEffect(effect, context);
			}
		}

		// Remove missing/null objects from contexts
		private static void CleanupContext(Data.Event.Context context) {
			// Each array is replaced by a new filtered array, so all six context arrays must be
			// non-null before this is called.
			context.buildings = context.buildings.Where(x => x != null).ToArray();
			context.vehicles = context.vehicles.Where(x => x != null).ToArray();
			context.crew = context.crew.Where(x => x != null).ToArray();
			// Mission requests are kept or dropped by their templateInstance, not by whether the
			// element itself is null.
			context.missionRequests = context.missionRequests.Where(x => x.templateInstance != null).ToArray();
			context.scheduledMissions = context.scheduledMissions.Where(x => x != null).ToArray();
			context.scienceIncomes = context.scienceIncomes.Where(x => x != null).ToArray();
		}

		/// <summary>
		/// Reads a group selector from intArguments at the given position and returns how many
		/// context items it covers. An unrecognised selector yields 0.
		/// </summary>
		private static int GetContextGroupCount(Data.Event.Context context, Data.Event.Effect effect, int position) {
			switch ((Data.Event.Context.Group)effect.intArguments[position]) {
				case Data.Event.Context.Group.All: {
					// All counts only buildings, vehicles, crew and scheduled missions. Mission
					// requests and science incomes are not included.
					return
						context.buildings.Length +
						context.vehicles.Length +
						context.crew.Length +
						context.scheduledMissions.Length;
				}
				case Data.Event.Context.Group.Buildings: {
					return context.buildings.Length;
				}
				case Data.Event.Context.Group.Vehicles: {
					return context.vehicles.Length;
				}
				case Data.Event.Context.Group.Crew: {
					return context.crew.Length;
				}
				case Data.Event.Context.Group.ScheduledMissions: {
					return context.scheduledMissions.Length;
				}
				default: {
				}
					break;
			}
			return 0;
		}

		/// <summary>
		/// Any, None, AnyCPU and Player are handled explicitly. Every other specifier matches when
		/// its integer value equals the integer value of the agency's type, so the two enums must
		/// use the same numbering.
		/// </summary>
		private static bool GetAgencyMatchesSpecifier(Agency agency, Data.Event.Agency specifier) {
			switch (specifier) {
				case Data.Event.Agency.Any: {
					return true;
				}
				case Data.Event.Agency.None: {
					return false;
				}
				case Data.Event.Agency.AnyCPU: {
					return agency.isAI;
				}
				case Data.Event.Agency.Player: {
					return !agency.isAI;
				}
				default:
				return (int)specifier == (int)agency.type;
			}
		}

		/// <summary>
		/// Does nothing when target is null. Otherwise target is replaced by a new array holding
		/// the same element references as source, and source is left as it was.
		/// </summary>
		private static void CopyContexts<T>(ref T[] source, ref T[] target) {
			if (target == null) {
				return;
			}
			int count = source.Length;
			target = new T[count];
			for(int i = 0; i < count; ++i) {
				target[ i ] = source[ i ];
			}
		}

		/// <summary>
		/// Makes a shallow copy, so the elements are shared with the original array.
		/// </summary>
		private static T[] CopyArray<T>(T[] original) {
			T[] copy = new T[original.Length];
			Array.Copy(original, copy, original.Length);
			return copy;
		}

		/// <summary>
		/// Null items are skipped. A null action means nothing is invoked, but the loop still walks
		/// the whole array.
		/// </summary>
		private static void ApplyToItems<T>(T[] items, Action<T> effect) where T : class {
			for(int i = 0, lastItem = items.Length; i < lastItem; ++i) {
				T item = items[ i ];
				if(item == null || effect == null) {
					continue;
				}
				effect(item);
			}
		}

		// Returns true if one or more matching items
		private static bool Filter<T>(ref T[] elements, Func<T, bool> predicate) {
			bool result = false;
			for(int k = 0; k < elements.Length; ++k) {
				T item = elements[ k ];
				if(item == null || item.Equals(default(T))) {
					continue;
				}
				if(predicate(item)) {
					result = true;
				} else {
					elements[k] = default(T);
				}
			}
			return result;
		}

		// Returns true if any items remain after reducing the array to at most the target count
		private static bool PickRandom<T>(ref T[] elements, int count)
			where T : class
		{
			// Nulls are compacted out first, so size counts only real items.
			elements = elements.Where(e => e != null).ToArray();

			int size = elements.Length;
			// For example, 5 items with count 2 gives a removalTarget of 3, leaving 2 items. A
			// count of 0 removes all of them, and the method returns false.
			int removalTarget = Mathf.Max(0, size - count);
			for(int itemsRemoved = 0; itemsRemoved < removalTarget; ) {
				// Keep removing random items until we're done
				int index = UnityEngine.Random.Range(0, elements.Length);
				if(elements[index] == null) {
					continue;
				}
				elements[index] = default(T);
				++itemsRemoved;
			}

			// Positive if any items remain
			return size - removalTarget > 0;
		}

		// MESSAGE HANDLERS
		#region Handle Events

		private void History_HandleMessage(NetMessages.Message @event) {
			// During live play the current random state is saved as JSON on the message. During
			// replay the saved state is restored, so later random draws repeat the original ones.
			NetMessages.Message message = @event;
			if (message != null) {
				if (!Host.isReplayingHistory) {
					message.randomState = JsonUtility.ToJson(UnityEngine.Random.state);
				} else if (!string.IsNullOrEmpty(message.randomState)) {
					UnityEngine.Random.state = JsonUtility.FromJson<UnityEngine.Random.State>(message.randomState);
				}
			}
			// An invalid history message is only logged as a warning here, and its recorded errors
			// are joined one per line.
			if (!Validate(@event)) {
				Debug.LogWarningFormat("INVALID HISTORY EVENT {0}\n{1}", @event, string.Join("\n", @event.errors.ToArray()));
			}
		}

		private void UniverseCreate_HandleMessage(NetMessages.UniverseCreate @event) {
			// The universe is replaced by the one in the message. The scenario is applied before
			// its modification, so the modification acts on the applied scenario.
			universe = @event.universe;
			universe.scenario = new Data.Scenario(@event.scenario);
			universe.scenarioModification = @event.modification;

			UniverseApplyScenario();
			UniverseApplyScenarioModification();
		}

		private void UniverseStart_HandleMessage(NetMessages.UniverseStart @event) {
			UniverseApplyScenarioLate();

			// The Started state is set on the message's universe object after the late scenario
			// step.
			@event.universe.state = Universe.EState.Started;

			for(int i = 0; i<universe.agencies.Count; ++i)
			{
				Agency agency = universe.agencies[i];
				// Each agency gets its first funding review at start. Only human agencies also get
				// a log entry for the next review, due fundingReviewInterval turns from now.
				AgencyReviewFunding(agency);

				if (!agency.isAI) // only show upcoming funding reviews to humans
				{
					EventLog.AddUpcoming(agency, Control.GameEventLog.GameEvent.EType.Funding_Review, string.Format("{0}_FundingReview", agency.type), universe.turn + Data.instance.rules.fundingReviewInterval, "EventLog_FundingReview");
				}
			}

			RefreshUniverseEvents();
		}

		private void AgencyCreate_HandleMessage(NetMessages.AgencyCreate @event) {
			Agency agency = @event.agency;

			// new agency
			universe.agencies.Add(agency);
			// The agency is linked to the universe before any research is completed for it below.
			agency.universe = universe;

			// settings and setup
			agency.type = @event.type;
			agency.isAI = @event.isAI;

			if (@event.customData != null) {
				agency.customAgencyName = @event.customData.customAgencyName;
				agency.customSpriteName = @event.customData.customSpriteName;
				agency.customBaseName = @event.customData.customBaseName;
				// Custom traits and diplomacy setups are only replaced when supplied, so a null in
				// the custom data keeps the agency's existing values.
				if (@event.customData.agencyTraits != null) {
					agency.customAgencyTraits = @event.customData.agencyTraits;
				}
				if (@event.customData.diplomacySetups != null) {
					agency.customDiplomacySetups = @event.customData.diplomacySetups;
				}
			}

			// A fresh progress table gets an entry of 0 for every research that a tech node yields
			// for this agency type. Dictionary.Add throws if the same research id is added twice.
			agency.researchProgress = new Dictionary<string, int>();
			foreach (TechTrees.Runtime.TechTreeData techTree in gamedata.techTrees) {
				foreach (TechTrees.Runtime.TechNodeData node in techTree.GetTechNodes()) {
					Data.Research research = node.GetResearch(@event.agency.type, this);
					if (research != null) {
						// setup agency research 
						@event.agency.researchProgress.Add(research.id, 0);
						if (research.unlockAtStart) {
							AgencyCompleteResearch(agency, research, false, true);
							if (node is TechTrees.Runtime.BuildingTechNodeData) {
								// This GameStats key is overwritten each time, so it ends up
								// holding the id of the last start-unlocked building research in
								// iteration order.
								GameStats.Set("BaseBuildingPurchaseElement", research.id);
							}
						}
					}
				}

				// also prime in era completion reward progress
				foreach (TechTrees.Runtime.EraCompletionReward reward in techTree.eraRewards) {
					Data.Research research = GetResearch(reward.id, false);
					if (research != null) {
						@event.agency.researchProgress.Add(research.id, 0);
					}
				}
			}

			// difficulty is set after initial research so it properly modifies exponential research requirements
			if (!agency.isAI) {
				agency.SetMinDifficulty();
				agency.SetInitialDifficulty();
			}

			if (!agency.isAI) {
				ViewData.TryUnlockSpacepediaArticles(agency);
			}

			// set a random milestone challenge reward
			int reward_type = UnityEngine.Random.Range(0, 4);
			SetMilestoneChallengeReward(agency, reward_type, @event.agency.activeMilestoneChallenge);
		}

		// NOTE: Starter Plot Purchase
		private bool AgencyBuyPlotLegacy_Validate(NetMessages.AgencyBuyPlotLegacy @event) {
			// All three checks run and each failing one adds its own error before the combined
			// result is returned.
			bool isOwned = @event.agency.plotsLegacy.Contains(@event.plot);
			bool isFree = @event.isFree;
			// Funds equal to the cost are enough, and a free purchase skips the cost check.
			bool canAfford = isFree || !(@event.agency.funds < GetAgencyCostToBuyPlot(@event.agency, @event.plot));
			// An agency that owns no plots may buy any plot. Otherwise the plot needs an adjacent
			// cell contained in one of its owned plots.
			bool isAdjacent = @event.agency.plotsLegacy.Count == 0 || @event.plot.adjacentCells.Any(c => @event.agency.plotsLegacy.Any(p => p.Contains(c)));

			if (isOwned) {
				@event.AddError("Plot already exists");
			}
			if (!canAfford) {
				@event.AddError("Cannot afford plot");
			}
			if (!isAdjacent) {
				@event.AddError("Plot is not adjacent");
			}
			
			if (!isOwned && canAfford && isAdjacent) {
				return true;
			}
			return false;
		}

		// NOTE: Starter Plot Purchase
		private void AgencyBuyPlotLegacy_ApplyEdits(NetMessages.AgencyBuyPlotLegacy @event) {
			AgencyBuyPlot(@event.agency, @event.plot, @event.isFree);
		}

		// NOTE: Starter Plot Purchase
		private void BaseLayoutCreate_ApplyEdits(NetMessages.BaseLayoutCreate @event) {
			// The agency receives a refreshed copy instead of the message's own layout object, and
			// adjacencies are recomputed against the new layout.
			Data.BaseLayout layout = @event.baseLayout.Copy();
			layout.Refresh();
			@event.agency.baseLayout = layout;

			RefreshAdjacencies(@event.agency);
		}

		private bool BlockerRemove_Validate(NetMessages.BlockerRemove @event) {
			// Validation looks at the blocker object carried by the message. The apply step below
			// finds the agency's own blocker again.
			bool removed = !@event.blocker.isActive;
			bool isFree = @event.isFree;
			bool canAfford = isFree || !(@event.agency.funds < GetAgencyCostToBuyBlocker(@event.agency, @event.blocker));

			if (removed) {
				@event.AddError("Blocker already cleared");
			}
			if (!canAfford) {
				@event.AddError("Cannot afford blocker");
			}

			if (!removed && canAfford) {
				return true;
			}
			return false;
		}

		private void BlockerRemove_ApplyEdits(NetMessages.BlockerRemove @event) {
			// The agency's blocker is matched by id, position and rotation. If nothing matches, or
			// the match is already inactive, nothing is cleared.
			Data.Blocker toRemove = @event.agency.baseLayout.blockers.FirstOrDefault(x => x.blockerId == @event.blocker.blockerId && x.position == @event.blocker.position && x.rotation == @event.blocker.rotation);
			if(toRemove != null && toRemove.isActive) {
				AgencyClearBlocker(@event.agency, toRemove, @event.isFree);
			}
		}

		private bool BuildingCreate_Validate(NetMessages.BuildingCreate @event) {
			Agency agency = @event.agency;
			Data.Building building = @event.building;
			Data.Blueprint blueprint = gamedata.blueprints.FirstOrDefault(x => x.id == @event.building.Blueprint.id);

			// A message with no sender counts as having authority. Otherwise the sender must
			// belong to the agency being acted for.
			bool senderHasAuthority =
                @event.sender == null ||
				@event.sender.agency == @event.agency;
			if (!senderHasAuthority) {
				@event.AddError("Can't act for this Agency");
			}

			bool alreadyBuilt = agency.buildings.Contains(building);
			if (alreadyBuilt) {
				@event.AddError("Agency already has this building");
			}

			// ignoreDependencies skips both the validity check and the unlock check below, but
			// affordability, the limit and base fit are still checked.
			bool isValid = @event.ignoreDependencies || GetAgencyIsBlueprintValid(agency, blueprint);
			if (!isValid) {
				@event.AddError("Blueprint is not valid for this agency");
			}

			bool isAffordable = @event.isFree || GetAgencyIsBuildingAffordable(agency, blueprint, @event.isRebuild);
			if (!isAffordable) {
				@event.AddError("Agency can't afford to begin construction");
			}

			bool limitReached = GetAgencyIsBuildingLimitReached(agency, blueprint);
			if (limitReached) {
				@event.AddError("Agency has built the maximum number of this building");
			}

			bool isUnlocked = @event.ignoreDependencies || GetAgencyIsBlueprintUnlocked(@event.agency, blueprint);
			if (!isUnlocked) {
				@event.AddError("Agency has not met the dependencies of this building");
			}

			// AI agencies skip the layout fit test. For human agencies, blocker objects are
			// ignored during the test.
			bool fitsInBase = agency.isAI || agency.baseLayout.IsBuildingValid(building, ignoreBlockerObjects: true, false);
			if (!fitsInBase) {
				@event.AddError("Building does not fit on Agency's land");
			}

			return
                senderHasAuthority &&
                !alreadyBuilt &&
                isValid &&
				isUnlocked &&
				isAffordable &&
				!limitReached &&
				fitsInBase;
		}

		private void BuildingCreate_ApplyEdits(NetMessages.BuildingCreate @event) {
			Agency agency = @event.agency;
			Data.Building building = @event.building;
			// The blueprint is looked up again by id so the building refers to the gamedata
			// instance, and the build time is worked out for this agency.
			Data.Blueprint blueprint = gamedata.blueprints.FirstOrDefault(x => x.id == @event.building.Blueprint.id);

			building.Blueprint = blueprint;
			building.position = @event.building.position;
			building.rotation = @event.building.rotation;
			building.age = @event.age;
			building.buildTime = GetAgencyBuildingBuildTime(@event.agency, blueprint);

			CreateBuilding(agency, building, @event.isImmediate, @event.isRebuild, @event.isFree);
		}

		// NOTE: Legacy Plot Purchase
		private void BuildingCreateLegacy_ApplyEdits(NetMessages.BuildingCreateLegacy @event) {
			@event.building.Blueprint = @event.blueprint;
			@event.building.position = new IntVector2(@event.x, @event.y);
			@event.building.rotation = @event.rotation;
			@event.building.age = @event.age;
			@event.building.buildTime = GetAgencyBuildingBuildTime(@event.agency, @event.blueprint);

			CreateBuildingLegacy(@event.agency, @event.building, @event.initial, @event.isRebuild, @event.isFree);
		}

		private void BuildingDestroy_ApplyEdits(NetMessages.BuildingDestroy @event) {
			// The first owned building with the same blueprint id, position and rotation is
			// removed.
			Data.Building building = @event.agency.buildings.FirstOrDefault(x => x.Blueprint.id == @event.building.Blueprint.id && x.position == @event.building.position && x.rotation == @event.building.rotation);

			RemoveBuilding(@event.agency, building);
		}

		private bool AgencyEndTurn_Validate(NetMessages.AgencyEndTurn @event) {
			if(!@event.agency.isAI) {
				// A human agency cannot end its turn while any non-background event is still
				// current. Returning early means only this error is recorded.
				bool isBlockedByUnseenEvents = universe.currentEvents.Any(e => !e.@event.background);
				if (isBlockedByUnseenEvents) {
					@event.AddError("Cannot end turn because there are events that need dealing with.");
					return false;
				}
			}

			// NOTE: This check used to be in AdvanceTurn, but users were able to bypass it by quickly double clicking the button
			// We're now moving it upfront to prevent the EndTurn messages from getting in the universe history without matching AdvanceTurns
			if(@event.agency.committedTurn) {
				@event.AddError("Cannot end turn because this agency has already ended this turn.");
				return false;
			}

			return true;
		}

		private bool UniverseAdvanceTurn_Validate(NetMessages.UniverseAdvanceTurn @event) {
			// Advancing needs every agency to have committed its turn. With no agencies this
			// returns true, and no error is added when it fails.
			for(int i = 0; i<universe.agencies.Count; ++i) {
				if(!universe.agencies[i].committedTurn) {
					return false;
				}
			}
			return true;
		}

		// NOTE: It's possible for someone to try an UndoTurn or go back in history between End Turn and Advance turn
		// This might change the agency .committedTurn value in addition to the timestamp, so it must be reset on both UndoTurns and Advance Turns
		private void UniverseAdvanceTurn_ApplyEdits(NetMessages.UniverseAdvanceTurn @event) {
			// Nothing happens unless the universe is active.
			if (universe.IsActive) {
				// The turn counter is raised first, so income expiry and the support history below
				// use the new turn number.
				universe.turn++;
				universe.CleanupEventLog();
				int agencyCount = universe.agencies.Count;
				for (int i = 0; i < agencyCount; i++) {
					Agency agency = universe.agencies[i];
					agency.committedTurn = false;

					agency.turnsUntilNextMissionRequest--;
					GenerateAgencyRequestMissions(agency);

					TickAgencyFunding(agency);
					TickAgencyMissions(agency);

					// Income is added before the timed incomes expire, so an entry is removed only
					// after this turn's funds and science have been added.
					agency.funds += GetAgencyIncomeFunds(agency);
					agency.science += GetAgencyIncomeScience(agency);
					agency.cachedScience = GetAgencyIncomeScience(agency);

					// Entries with endTurn above 0 are removed once the turn reaches endTurn.
					// Entries with endTurn 0 or less stay indefinitely.
					agency.fundsIncomes.RemoveAll(income => income.endTurn > 0 && !(income.endTurn > universe.turn));
					agency.scienceIncomes.RemoveAll(income => income.endTurn > 0 && !(income.endTurn > universe.turn));

					int tier = GetAgencyFundingTier(agency).tier;
					// Support and funding tier are recorded under the new turn number, overwriting
					// any earlier record for that turn.
					agency.supportHistory[universe.turn] = new Agency.SupportHistory(agency.support, tier);
				}

				// end of turn advancement
				AdvanceBuildingAge();
				// The world-wide steps run once per advance, after every agency's own updates in
				// the loop above.
				AdvancePayloadAge();
				AdvanceVehicleAge();

				// AI purchasing of new tech
				PerformAgencyResearch();

				UpdateAgencyRecruitPools();
				TickCrewStateDurations();

				TickAgencyRequestMissions();

				// Milestone challenges only tick once the turn reaches the configured delay.
				if(universe.turn >= ScriptableObjectSingleton<ViewData>.instance.milestoneChallengeDelay) {
					for (int i = 0; i < agencyCount; i++) {
						Agency agency = universe.agencies [ i ];
						TickAgencyMilestoneChallenge(agency);
					}
				}

				// Temporary switches are ticked before events are refreshed, so events are
				// refreshed using switch states that are already current for the new turn.
				TickTemporarySwitches();

				// update events
				RefreshUniverseEvents();

				// Check the state changes
				EvaluateMarsPreparationThresholds();

				EventLog.RefreshEvents(universe.turn, true);
			}
		}

		#endregion
	}
}
