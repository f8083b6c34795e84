using System;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Base class for a tutorial validation
	/// </summary>
	[System.Serializable]
	public abstract class BaseTutorialValidation
	{
		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public abstract bool IsValid( Agency agency, View.Simulation simulation, Mission mission );
	}
}
