/*
 * Abstract tutorial condition asset; subclasses decide IsValid from the agency, simulation and
 * mission.
 */
using System;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
    [Serializable]
	public abstract class BaseTutorialValidation : ScriptableObject
	{
		public abstract bool IsValid(Agency agency, View.Simulation simulation, Mission mission);
	}
}
