/*
 * Builds a research node's tooltip keys. The header comes from the research id. The description
 * key comes from the simulation's tech node for that research, and its arguments depend on the
 * node kind. Without research or a simulation, the description and its args stay empty.
 */
using System;
using System.Collections.Generic;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipResearchCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized]
		private Agency agency;

		[NonSerialized]
		private Research research;

		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args = null;
			localise = true;
			if (research != null)
			{
				return "Name_Research_" + research.id;
			}
			return string.Empty;
		}

		public override string GetSubheaderTag()
		{
			return string.Empty;
		}

		public override string GetDescriptionTag(out object[] args)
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
			TechNodeData nodeFromResearch = sim.GetNodeFromResearch(research);
			// Node kinds not listed below leave args null.
			switch (nodeFromResearch)
			{
			case BuildingLimitTechNodeData _:
			{
				// Drops a suffix as long as "_LimitX" (seven characters), so an id such as
				// "Lab_Limit2" yields "Lab". Ids shorter than seven characters would make
				// Substring throw.
				string buildingId = research.id.Substring(0, research.id.Length - "_LimitX".Length);
				string nameKey = "Name_" + buildingId;
				args = new object[2] { "building", nameKey };
				break;
			}
			case BuildingTechNodeData _:
			{
				// The blueprint with the research's id supplies its effect strength; a missing
				// blueprint or effect gives 0.
				int? effectStrength = Array.Find(sim.gamedata.blueprints, (Blueprint b) => b.id == research.id)?.effect?.strength;
				int strength = effectStrength ?? 0;
				args = new object[2] { "value", strength };
				break;
			}
			case EraNodeData _:
				args = new object[2] { "value", research.value };
				break;
			}
			return nodeFromResearch.GetNodeDescLocalisation(agency.type, sim);
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[2]
			{
				typeof(Agency),
				typeof(Research)
			};
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				agency = binding.TryGetValue<Agency>();
				research = binding.TryGetValue<Research>();
			}
		}
	}
}
