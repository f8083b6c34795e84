/*
 * Abstract ScriptableObject base for tutorial tooltip contexts. Subclasses declare the data types
 * they need and copy those values out of a DataBinding, and can report whether they are valid.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public abstract class BaseTutorialTooltipContext : ScriptableObject
	{
		public abstract IEnumerable<Type> GetRequiredTypes();

		public virtual IEnumerable<Type> GetOptionalTypes()
		{
			return Array.Empty<Type>();
		}
		
		public abstract void TryBindData(DataBinding binding);

		public virtual bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// Gives false and a null simulation when the controller or its simulation is missing, so
		/// callers can skip a lookup instead of dereferencing null.
		/// </summary>
		protected static bool TryGetSimulation(out Simulation simulation)
		{
			simulation = null;
			
			if (Controller.Instance == null || Controller.Instance.simulation == null)
			{
				return false;
			}
			
			simulation = Controller.Instance.simulation;
			return true;
		}
	}
}
