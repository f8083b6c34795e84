/*
 * Fills two text fields with a vehicle name and a launch date; if either reference is missing it
 * logs an error and sets neither.
 */
using TMPro;
using UnityEngine;

namespace Valrovel.View
{
	public class LaunchCinematicOverlay : MonoBehaviour
	{
		[SerializeField]
		private TextSetter vehicleName;

		[SerializeField]
		private TextSetter launchDate;

		public void Setup(string _vehicleName, string date)
		{
			if (vehicleName == null || launchDate == null)
			{
				Debug.LogError("LaunchCinematicOverlay does not have all of the references it needs");
				return;
			}

			vehicleName.text = _vehicleName;
			launchDate.text = date;
		}
	}
}
