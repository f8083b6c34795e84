/*
 * Precomputes the success and failure percentages shown in a payload reliability tooltip.
 * TryBindData stores the agency, the payload and an optional mission. It asks the simulation for
 * the agency's reliability for that payload under the mission's setup, then turns the payload
 * action chances derived from it into whole-number percentages. With no simulation, both chances
 * are 0.
 */
using System;
using System.Collections.Generic;
using Valrovel.Common.Utilities;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipPayloadReliabilityContext : TutorialTooltipContentContext
	{
		[NonSerialized] public Valrovel.Agency  agency;
		[NonSerialized] public Valrovel.Mission mission;
		[NonSerialized] public Data.Payload              payload;
		
		/// <summary>
		/// Whole-number percentages stored as floats and set only in TryBindData, so they reflect
		/// the data at bind time.
		/// </summary>
		public float PositiveChance { get; private set; }
		public float NegativeChance { get; private set; }

		public override IEnumerable<Type> GetOptionalTypes()
		{
			return new[] { typeof(Valrovel.Mission) };
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Valrovel.Agency), typeof(Data.Payload) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			agency  = binding.TryGetValue<Valrovel.Agency>();
			mission = binding.TryGetValue<Valrovel.Mission>();
			payload = binding.TryGetValue<Data.Payload>();
			
			if (TryGetSimulation(out var sim))
			{
				// Every mission-dependent argument becomes null or its type's default when no
				// mission is bound. Reliability is then requested for the agency and payload
				// without a mission setup.
				var modifiedReliability = sim.GetAgencyPayloadReliability(agency, payload, mission?.vehicle, mission != null ? mission.ModifiedMissionTraining : default(Data.MissionTraining), mission?.requestMissionType, mission?.marsReadiness, mission?.astronauts.ToArray(), mission?.mutatorEffects, mission?.vehicle?.vehicleUpgrade, mission?.vehicle?.contractor, mission?.launchRecommendation ?? default(Data.LaunchRecommendation), mission?.launchResult, mission?.gameplayData);
				var chances             = View.MissionGameplaySimulation.GetPayloadActionChances(agency, mission, modifiedReliability);
				
				// The first chance is inverted before scaling, so 0.25 gives a positive chance of
				// 75. The second is scaled directly, so 0.1 gives a negative chance of 10.
				PositiveChance = MathUtility.RoundToInt((1 - chances.Item1) * 100);
				NegativeChance = MathUtility.RoundToInt((    chances.Item2) * 100);
			}
			else
			{
				PositiveChance = 0;
				NegativeChance = 0;
			}
		}
	}
}
