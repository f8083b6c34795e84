/*
 * Splits an agency's science income into building, mission and installation totals when bound.
 * Each total is scaled by the agency's science multiplier and adjusted by a diplomacy percentage
 * summed over every other agency. IsValid holds when any total is positive.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using static Valrovel.Data;
using static Valrovel.Data.Rules;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipScienceIncomeContext : TutorialTooltipContentContext
	{
		[NonSerialized]
		public Agency agency;

		private Simulation simulation;

		public int BuildingScience { get; private set; }

		public int MissionScience { get; private set; }

		public int InstallationScience { get; private set; }

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(Agency) };
		}

		public override void TryBindData(DataBinding binding)
		{
			agency = binding.TryGetValue<Agency>();
			// Totals are reset first so that rebinding does not accumulate. Without a simulation
			// they stay zero and the context is invalid.
			BuildingScience = 0;
			MissionScience = 0;
			InstallationScience = 0;
			if (TryGetSimulation(out simulation))
			{
				float diplomacyScienceModifier = GetDiplomacyScienceModifier(agency, simulation);
				AddActiveScienceIncomes(agency, diplomacyScienceModifier);
				int agencyBuildingEffectStrength = simulation.GetAgencyBuildingEffectStrength(agency, Effect.Type.Income_Science, false);
				BuildingScience = Mathf.CeilToInt((float)agencyBuildingEffectStrength * agency.scienceIncomeMultiplier);
				BuildingScience += new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, BuildingScience, diplomacyScienceModifier).ModifiedValue;
			}
		}

		public override bool IsValid()
		{
			if (BuildingScience <= 0 && MissionScience <= 0)
			{
				return InstallationScience > 0;
			}
			return true;
		}

		private void AddActiveScienceIncomes(Agency agency, float modifier)
		{
			foreach (Agency.EventIncome scienceIncome in agency.scienceIncomes)
			{
				// Only incomes with endTurn zero or above are counted.
				if (scienceIncome.endTurn >= 0)
				{
					// Rounds up after scaling; e.g. value 5 with multiplier 1.5 gives 8 before the
					// diplomacy adjustment is added.
					int income = Mathf.CeilToInt((float)scienceIncome.value * agency.scienceIncomeMultiplier);
					income += new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, income, modifier).ModifiedValue;
					// Incomes whose mission guid matches no agency mission are skipped. For a
					// match, the income counts as installation science if its context equals the
					// mission's installation science context, otherwise as mission science.
					Mission mission = agency.missions.Find((Mission m) => m.guid == scienceIncome.missionGuid);
					if (mission != null)
					{
						if (scienceIncome.context == mission.InstallationScienceContext())
						{
							InstallationScience += income;
						}
						else
						{
							MissionScience += income;
						}
					}
				}
			}
		}

		private static float GetDiplomacyScienceModifier(Agency agency, Simulation sim)
		{
			// Adds the Research diplomacy effect percentage for each other agency under the
			// current diplomatic status.
			float total = 0f;
			foreach (Agency otherAgency in sim.universe.agencies)
			{
				if (agency != otherAgency)
				{
					Data.Diplomacy diplomacy = sim.GetDiplomacy(agency, otherAgency);
					total += sim.GetDiplomacyEffectPercentage(agency, otherAgency, diplomacy.status, DiplomaticEffects.EffectType.Research);
				}
			}
			return total;
		}
	}
}
