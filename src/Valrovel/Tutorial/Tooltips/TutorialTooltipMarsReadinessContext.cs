/*
 * Supplies the data behind a Mars readiness tooltip: the agency's readiness, optionally overridden
 * by a mission's locked-in values, its overall and per-category percentages, and the boost a bound
 * research gives to expertise. TryBindData fills the non-serialised fields from a DataBinding.
 * GetMarsReadiness builds a working copy of the agency's current readiness, and GetPercentage,
 * TryGetCategoryPercentage and GetCategoryLoc read from that copy and the bound category. The
 * serialised flags decide which types are required, whether IsValid checks the research and
 * simulation, and whether the total is shown.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMarsReadinessContext : TutorialTooltipContentContext
	{
		[Tooltip("Should we try to use mission locked readiness if we can?")]
		public bool useLockedMissionReadiness;
		
		[Tooltip("Show total mars readiness? Defaults to true if category is null")]
		public bool showTotalMarsReadiness = true;

		[Tooltip("Validate on the optional research binding to see if we should show this context or not")]
		public bool validateOnResearch;
		
		[NonSerialized] public Agency                agency;
		[NonSerialized] public Mission               mission;
		[NonSerialized] public MarsReadiness.Catergory category;
		[NonSerialized] public Research              research;
		[NonSerialized] public int                   increase;

		/// <summary>
		/// True whenever no category is bound, so a tooltip without a category shows the total
		/// regardless of the flag.
		/// </summary>
		public bool ShouldShowTotalMarsReadiness => category == null || showTotalMarsReadiness;

		public override IEnumerable<Type> GetRequiredTypes()
		{
			// The mission is required only in this mode, because only then does GetMarsReadiness
			// read from it.
			if (useLockedMissionReadiness)
			{
				return new[] { typeof(Agency), typeof(Mission) };
			}
			
			return new[] { typeof(Agency) };
		}

		public override IEnumerable<Type> GetOptionalTypes()
		{
			return new[] { typeof(MarsReadiness.Catergory), typeof(Research), typeof(int) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			agency   = binding.TryGetValue<Agency>();
			mission  = binding.TryGetValue<Mission>();
			category = binding.TryGetValue<MarsReadiness.Catergory>();
			research = binding.TryGetValue<Research>();
			// The bound int is the increase reported for experience and preparation. Expertise
			// computes its increase from the research instead.
			increase = binding.TryGetValue<int>();
		}

		/// <summary>
		/// With validateOnResearch off, the context is always shown. Otherwise it needs a
		/// simulation, a bound research with positive expertise, and an agency that has unlocked
		/// Mars preparation.
		/// </summary>
		public override bool IsValid()
		{
			if (!validateOnResearch)
			{
				return true;
			}
			
			if (!BaseTutorialTooltipContext.TryGetSimulation(out Simulation sim))
			{
				return false;
			}
			
			return research != null && research.expertise > 0 && sim.HasAgencyUnlockedMarsPreparation(agency);
		}

		public int GetPercentage(out MarsReadiness increased)
		{
			increased = null;
			
			// Returns 0 before GetMarsReadiness is reached, because that method reads the agency's
			// readiness directly.
			if (agency == null)
			{
				return 0;
			}

			var readiness = GetMarsReadiness();
			
			if (category != null)
			{
				switch (category)
				{
					// Only the Expertise category with a bound research fills increased. In every
					// other case it stays null.
					case MarsReadiness.Expertise _ when research != null:
					{
						// Copied again, so the added expertise goes into the separate increased
						// object and not into readiness.
						increased                  = readiness.Copy();
						increased.expertise.value += GetIncrease(research);
						break;
					}
				}
			}
			
			return readiness.GetPercentage();
		}

		/// <summary>
		/// Returns false with both outputs 0 when no category is bound or it is none of the three
		/// known subtypes. Otherwise the percentage is that category's share of the possibly
		/// mission-overridden readiness.
		/// </summary>
		public bool TryGetCategoryPercentage(out int percentage, out int increase)
		{
			if (category == null)
			{
				percentage = 0;
				increase   = 0;
				
				return false;
			}

			var readiness = GetMarsReadiness();
			
			switch (category)
			{
				case MarsReadiness.Experience _:
					percentage = readiness.GetCategory<MarsReadiness.Experience>().GetPercentage();
					increase   = this.increase;
					break;
				case MarsReadiness.Expertise _:
					percentage = readiness.GetCategory<MarsReadiness.Expertise>().GetPercentage();
					increase   = GetIncrease(research);
					break;
				case MarsReadiness.Preparation _:
					percentage = readiness.GetCategory<MarsReadiness.Preparation>().GetPercentage();
					increase   = this.increase;
					break;
				default:
					percentage = 0;
					increase   = 0;
					return false;
			}

			return true;
		}

		/// <summary>
		/// Converts the research's expertise into a percentage through the Expertise category's
		/// static conversion. With no research the increase is 0.
		/// </summary>
		private static int GetIncrease(Research research)
		{
			if (research != null)
			{
				return MarsReadiness.Expertise.GetPercentage(research.expertise);
			}

			return 0;
		}

		/// <summary>
		/// Pairs the category's sprite with the same header tag the common Mars readiness context
		/// uses. Unknown or null categories get a null sprite and an empty tag.
		/// </summary>
		public Tuple<Sprite, string> GetCategoryLoc()
		{
			switch (category)
			{
				case MarsReadiness.Experience _:
					return new Tuple<Sprite, string>(ViewData.GetMarsReadinessExperienceSprite, "Tooltip_Reward_MarsExperience_Header");
				case MarsReadiness.Expertise _:
					return new Tuple<Sprite, string>(ViewData.GetMarsReadinessExpertiseSprite, "Tooltip_Reward_MarsExpertise_Header");
				case MarsReadiness.Preparation _:
					return new Tuple<Sprite, string>(ViewData.GetMarsReadinessPreparationSprite, "Tooltip_Reward_MarsPreparation_Header");
				default:
					return new Tuple<Sprite, string>(null, string.Empty);
			}
		}

		private MarsReadiness GetMarsReadiness()
		{
			// Copies, so we don't accidentally modify the real DB values
			var readiness = agency.marsReadinessCurrent.Copy();

			if (useLockedMissionReadiness)
			{
				// If the mission or its readiness is missing, the agency's own values are returned
				// unchanged.
				if (mission?.marsReadiness != null)
				{
					// Payload readiness is only available once ready
					if (mission.Payload != null && mission.Payload.IsReady)
					{
						// Expertise and preparation are replaced together once the payload is
						// ready. Experience is replaced below on its own condition, so either
						// override can apply without the other.
						readiness.expertise   = mission.marsReadiness.expertise.Copy<MarsReadiness.Expertise>();
						readiness.preparation = mission.marsReadiness.preparation.Copy<MarsReadiness.Preparation>();
					}

					// Crew experience updates when launched but should be copied back in
					if (mission.isScheduled)
					{
						// For example, a scheduled mission whose payload is not ready yields the
						// mission's experience combined with the agency's current expertise and
						// preparation.
						readiness.experience = mission.marsReadiness.experience.Copy<MarsReadiness.Experience>();
					}
				}
			}

			return readiness;
		}
	}
}
