/*
 * Action-prompt context for toggling a research item. It holds the input action and four
 * localisation tags, one for each research state. At runtime it receives the research tree state
 * and the research item from a binding.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using Valrovel.View.Research;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialToggleResearchActionContext : TutorialTooltipActionContext
	{
		public UIAction action;
		
		public string isSetLocalisation;
		public string isNotSetLocalisation;
		public string isCompleteLocalisation;
		public string isUnavailableLocalisation;
		
		/// <summary>
		/// Runtime-only references set by TryBindData. Either can be null if the binding lacks that
		/// type.
		/// </summary>
		[NonSerialized]
		public ResearchTreeState researchTreeState;
		
		[NonSerialized]
		public Data.Research research;
		
		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[]
			{
				typeof(ResearchTreeState),
				typeof(Data.Research)
			};
		}
		
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			researchTreeState = binding.TryGetValue<ResearchTreeState>();
			research = binding.TryGetValue<Data.Research>();
		}
	}
}
