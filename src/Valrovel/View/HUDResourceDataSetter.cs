/*
 * Stores an agency and a list of income modifiers and exposes them through two data bindings.
 * HUDResourceElement fills one such setter for funds and one for science on each refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View
{
	public class HUDResourceDataSetter : MonoBehaviour, IDataBinding<Agency>, IDataBinding<List<ValueModifier>>
	{
		Agency agency;
		List<ValueModifier> modifiers;

		public void Set(Agency agency, List<ValueModifier> modifiers)
		{
			this.agency = agency;
			this.modifiers = modifiers;
		}

		Agency IDataBinding<Agency>.GetBinding()
		{
			return agency;
		}

		List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding()
		{
			return modifiers;
		}
	}
}
