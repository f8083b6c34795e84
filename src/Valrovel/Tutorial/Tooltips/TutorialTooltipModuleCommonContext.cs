/*
 * Builds module-type localisation keys for a tooltip. TryBindData stores a payload module, and the
 * header and description insert the module's type into a key pattern. Both return empty strings
 * while no module is bound. There is no subheader, and no format arguments are passed.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data.Payload;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipModuleCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized] private Module module;
		
		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args     = null;
			localise = true;

			if (module != null)
			{
				// The type is inserted through its string form, so a module of a given type yields
				// "Tooltip_Module_Type_" plus that text plus "_Header".
				return string.Format("Tooltip_Module_Type_{0}_Header", module.type);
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
			
			if (module != null)
			{
				return string.Format("Tooltip_Module_Type_{0}_Content", module.type);
			}
			
			return string.Empty;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Module) };
		}

		/// <summary>
		/// A null binding returns early, keeping the previously bound module.
		/// </summary>
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			module = binding.TryGetValue<Module>();
		}
	}
}
