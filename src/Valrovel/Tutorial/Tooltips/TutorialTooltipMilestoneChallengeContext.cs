/*
 * Binds an agency and a milestone challenge for a tooltip content section and declares both as
 * required types. IsValid shows the section only when a milestone challenge was bound. The agency
 * is stored but not checked.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.MilestoneChallenge;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMilestoneChallengeContext : TutorialTooltipContentContext
	{
		[NonSerialized] public Agency               agency;
		[NonSerialized] public MilestoneChallenge   milestoneChallenge;

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new []{ typeof(Agency), typeof(MilestoneChallenge) };
		}

		/// <summary>
		/// A null binding returns early and keeps the previously bound fields.
		/// </summary>
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			agency              = binding.TryGetValue<Agency>();
			milestoneChallenge  = binding.TryGetValue<MilestoneChallenge>();
		}

		public override bool IsValid()
		{
			return milestoneChallenge != null;
		}
	}
}
