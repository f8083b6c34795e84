/*
 * Turns a ValueModifier into a display name and an icon for tooltips. Both lookups branch on the
 * modifier's Source. The name lookup first tries source-specific localisation tags or game data
 * keyed by the modifier Id. If that fails, it falls back to a generic tag built from the source
 * name. The icon lookup returns null whenever no sprite applies. Both read live game state through
 * Controller.Instance via the two private Try helpers. A missing simulation or agency degrades the
 * result instead of throwing.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	/// <summary>
	/// Component that exposes a modifier list as a data binding. It keeps a reference to the list
	/// handed to SetModifiers, so later changes to that list are visible through GetBinding.
	/// </summary>
	public class TooltipModifierBindingHelper : MonoBehaviour, IDataBinding<List<ValueModifier>>
	{
		private List<ValueModifier> modifiers;
		
		public void SetModifiers(List<ValueModifier> modifiers)
		{
			this.modifiers = modifiers;
		}
		
		public List<ValueModifier> GetBinding()
		{
			return modifiers;
		}
	}
	
	public static class TooltipModifierUtility
	{
		/// <summary>
		/// Returns an empty string for a null modifier or when no Localisation asset is loaded;
		/// otherwise it always produces some localised text.
		/// </summary>
		public static string GetModifierName(ValueModifier modifier)
		{
			if (modifier == null)
			{
				return string.Empty;
			}
			
			var localisation = ScriptableObjectSingleton<Localisation>.instance;
			if (localisation == null)
			{
				return string.Empty;
			}
			
			// Id-based lookups run only for a non-empty Id. Cases that break out fall through to
			// the generic source tag below.
			if (!string.IsNullOrEmpty(modifier.Id))
			{
				switch (modifier.Source)
				{
					case EModifierSource.AgencyTrait:
					{
						return localisation.Localise(AgencyTrait.GetLocalisationTitleTag(modifier.Id));
					}

					case EModifierSource.Contractor:
					{
						// Contractor names need both the active client's agency and the
						// simulation. If either is missing, or no contractor matches the Id, the
						// name falls back to the generic Contractor tag.
						if (TryGetAgency(out var agency)
						    && TryGetSimulation(out var simulation))
						{
							var contractor = simulation.GetAgencyContractor(agency, modifier.Id, null, null);
							if (contractor != null)
							{
								return contractor.NameLocalised(agency);
							}
						}
						break;
					}
					case EModifierSource.Crew:
					{
						return localisation.Localise(modifier.Id);
					}
					case EModifierSource.DiplomacyModifier:
					{
						return localisation.Localise(modifier.Id); 
					}
					case EModifierSource.LaunchEvent:
					{
						return localisation.Localise(modifier.Id ?? string.Empty);
					}
					case EModifierSource.MissionTraining:
					{
						// The Id is spliced into a fixed tag prefix, so an Id of X localises
						// "MissionTraining_X".
						return localisation.Localise($"MissionTraining_{modifier.Id}");
					}
					case EModifierSource.RequestMission:
					{
						return localisation.Localise($"Request_Type_{modifier.Id}");
					}
					case EModifierSource.ResearchBoost:
					{
						return localisation.Localise($"Name_Research_{modifier.Id}");
					}
					case EModifierSource.VehicleUpgrade:
					{
						if (TryGetSimulation(out var simulation))
						{
							// Matches the upgrade by exact, case-sensitive id equality. If nothing
							// matches, Find returns null and the name falls back to the generic
							// tag.
							var vehicleUpgrade =
								Array.Find(simulation.gamedata.vehicleUpgrades, upgrade => upgrade.id == modifier.Id);

							if (vehicleUpgrade != null)
							{
								return vehicleUpgrade.NameLocalised;
							}
						}
						break;
					}
					case EModifierSource.AutoresolveMissionCompletion:
					{
						if (TryGetAgency(out var agency)
						    && TryGetSimulation(out var simulation))
						{
							// Counts the agency's successful missions whose template id equals the
							// modifier Id, ignoring case.
							var missionsCompleted = 0;
							foreach (var mission in agency.missions)
							{
								if (mission.IsSuccess
								    && string.Equals(mission.template.id, modifier.Id, StringComparison.OrdinalIgnoreCase))
								{
									missionsCompleted++;
								}
							}
							
							// Caps the count at the rules maximum. For example, 5 successes with a
							// maximum of 3 gives a value of 3.
							missionsCompleted = Mathf.Min(missionsCompleted, simulation.gamedata.rules.autoresolvePerMissionMax);
							
							return localisation.Localise($"Tooltip_Modifier_AutoresolveMissionCompletion",
							
								"value",
								missionsCompleted);
						}
						break;
					}
				}
			}

			// Reached when the Id is empty or a case above broke out. SuboptimalDate has its own
			// tag, whatever its Id.
			if (modifier.Source == EModifierSource.SuboptimalDate)
			{
				return localisation.Localise("MissionControl_LaunchInfo_LaunchModifier_SubOptimal");
			}
			
			// Generic fallback built from the enum name, so a Buildings source localises
			// "Tooltip_Modifier_Buildings".
			return localisation.Localise($"Tooltip_Modifier_{modifier.Source}");
		}
		
		/// <summary>
		/// Returns null for a null modifier, for sources not listed, and whenever a lookup by Id
		/// fails.
		/// </summary>
		public static Sprite GetModifierIcon(ValueModifier modifier)
		{
			if (modifier == null)
			{
				return null;
			}
			
			switch (modifier.Source)
			{
				// These three sources share the trait icons chosen by polarity. An unlisted
				// polarity gives no icon.
				case EModifierSource.AgencyTrait:
				case EModifierSource.UniversityTrainingProgram:
				case EModifierSource.AutoresolveMissionCompletion:
				{
					switch (modifier.Polarity)
					{
						case EPolarity.Positive:
						{
							return ViewData.PositiveTraitIcon;
						}
						
						case EPolarity.Neutral:
						{
							return ViewData.NeutralTraitIcon;
						}
						
						case EPolarity.Negative:
						{
							return ViewData.NegativeTraitIcon;
						}
						default:
						{
							return null;
						}
					}
				}
				
				case EModifierSource.Buildings:
				{
					return ViewData.BuildingsIcon;
				}

				case EModifierSource.Contractor:
				{
					return ViewData.ContractorIcon;
				}

				case EModifierSource.Crew:
				{
					return ViewData.CrewIcon;
				}

				case EModifierSource.DiplomacyModifier:
				case EModifierSource.DiplomacyTreaty:
				{
					// The success flag is not checked; the out sprite is returned as it was set.
					ViewData.TryGetAgencyTypeSprite(modifier.OtherAgency, Simulation.HasSovietUnionFallen(), out var sprite, false, false);
					return sprite;
				}
				
				case EModifierSource.LaunchEvent:
				{
					if (!string.IsNullOrEmpty(modifier.Id)
					    && TryGetSimulation(out var simulation))
					{
						// Launch events are matched by exact id. Neutral and positive ratings
						// reuse the trait icons. A rating not listed in the switch, or a missing
						// event, ends at the null return below.
						var launchEvent = Array.Find(simulation.gamedata.launchEvents, e => e.id == modifier.Id);
						if (launchEvent != null)
						{
							switch (launchEvent.rating)
							{
								case Mission.LaunchResult.LaunchEvent.Rating.Critical:
								{
									return ViewData.CriticalLaunchEventIcon;
								}
								
								case Mission.LaunchResult.LaunchEvent.Rating.Negative:
								{
									return ViewData.NegativeLaunchEventIcon;
								}
								
								case Mission.LaunchResult.LaunchEvent.Rating.Neutral:
								{
									return ViewData.NeutralTraitIcon;
								}
								
								case Mission.LaunchResult.LaunchEvent.Rating.Positive:
								{
									return ViewData.PositiveTraitIcon;
								}
							}
						}
					}
					break;
				}
				
				case EModifierSource.MissionTraining:
				{
					// The Id must name a MissionTraining.EType member, compared without case. If
					// it does not parse, no icon is returned.
					if (!string.IsNullOrEmpty(modifier.Id)
					    && Enum.TryParse(modifier.Id, true, out MissionTraining.EType type))
					{
						return ViewData.GetMissionTrainingSprite(type);
					}
					break;
				}
				
				case EModifierSource.RequestMission:
				{
					if (!string.IsNullOrEmpty(modifier.Id)
					    && Enum.TryParse(modifier.Id, true, out MissionTemplate.RequestMissionType.EType requestType))
					{
						return ViewData.GetMissionModifierSprite(requestType);
					}
					break;
				}
				
				case EModifierSource.ResearchBoost:
				{
					return ViewData.ScienceIcon;
				}
				
				case EModifierSource.VehicleUpgrade:
				{
					if (!string.IsNullOrEmpty(modifier.Id))
					{
						return ViewData.GetVehicleUpgradeSprite(modifier.Id, modifier.OtherAgency);
					}
					break;
				}

				case EModifierSource.Radiation:
				{
					// The radiation icon comes from the resource sprite table by that fixed key.
					// The lookup's result flag is ignored.
					ViewData.TryGetResourceSprite("Radiation", out var sprite);
					return sprite;
				}
				
				case EModifierSource.Milestones:
				{
					if (!string.IsNullOrEmpty(modifier.Id))
					{
						return ViewData.GetMilestoneSprite(modifier.Id);
					}
					break;
				}
				
				case EModifierSource.SuboptimalDate:
				{
					return ViewData.NegativeTraitIcon;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Gives false when the controller or its simulation is missing, leaving the out value
		/// null.
		/// </summary>
		private static bool TryGetSimulation(out Simulation simulation)
		{
			simulation = null;
			
			if (Controller.Instance == null || Controller.Instance.simulation == null)
			{
				return false;
			}
			
			simulation = Controller.Instance.simulation;
			return true;
		}

		/// <summary>
		/// Succeeds only if the controller, the active client and that client's agency all exist.
		/// </summary>
		private static bool TryGetAgency(out Agency agency)
		{
			agency = null;
			
			if (Controller.Instance == null || Controller.Instance.activeClient == null)
			{
				return false;
			}
			
			agency = Controller.Instance.activeClient.agency;
			return agency != null;
		}
	}
}
