/*
 * Emphasis line for building research. The key is "Description_" plus the research id, and the
 * value argument is the matching blueprint's effect strength. IsValid holds only when a simulation
 * exists and maps the research to a building tech node.
 */
using System;
using System.Collections.Generic;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipResearchEmphasisContext : TutorialTooltipEmphasisContext
	{
		[NonSerialized]
		public Research research;

		public override string GetLocalisationTag(out object[] args)
		{
			args = null;
			if (research == null)
			{
				return string.Empty;
			}
			if (!TryGetSimulation(out var sim))
			{
				return string.Empty;
			}
			// A failed blueprint lookup yields 0 rather than an error.
			int? effectStrength = Array.Find(sim.gamedata.blueprints, (Blueprint b) => b.id == research.id)?.effect?.strength;
			int value = effectStrength ?? 0;
			args = new object[2] { "value", value };
			return "Description_" + research.id;
		}

		public override bool IsValid()
		{
			if (!TryGetSimulation(out var sim))
			{
				return false;
			}
			return sim.GetNodeFromResearch(research) is BuildingTechNodeData;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(Research) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				research = binding.TryGetValue<Research>();
			}
		}
	}
}
