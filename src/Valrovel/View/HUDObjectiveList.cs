/*
 * Shows the active tutorial objective set while the tutorial stat entry exists, refreshing on
 * every universe turn. Each refresh waits listAnimWait. If the set on screen is complete, it shows
 * that set, plays its hide routine and waits listHideExtendedTime. It then shows the collection's
 * next active set, or hides the list if none is active. After a history replay, the list is
 * prepared again and the collection state reset without any animation.
 */
using System.Collections;
using static Valrovel.View.NetMessages;
using UnityEngine;
using Valrovel.Tutorial.Objectives;

namespace Valrovel.View
{
	public class HUDObjectiveList : AstroViewElement
	{
		[Header("Objectives Data")]
		[SerializeField] 			private TutorialObjectiveCollection			objectiveCollection;

		[Header("Objectives View")]
		[SerializeField] 			private TutorialObjectiveList				objectiveList;
		[SerializeField] 			private float								listAnimWait=					0.25f;
		[SerializeField] 			private float								listHideExtendedTime =			1.0f;

		#region Init

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			
			if (objectiveList != null)
			{
				objectiveList.Initialise();
				objectiveList.Prepare();
			}
			
			Host.onAfterHistory += ResetObjectiveState;
			ListenUpdate<UniverseAdvanceTurn>(_ => Refresh());
		}

		#endregion Init
		
		#region Refreshing

		protected override void _Refresh()
		{

			// Without the tutorial entry, any shown list is hidden and the base refresh is
			// skipped.
			if (!GameStats.HasEntry("Tutorial", "Tutorial_Active")) 
			{
				if (objectiveList.ActiveSet != null) 
				{
					objectiveList.Hide();
				}
				
				return;
			}
			
			base._Refresh();
	
			//Do not continue if variables are not set
			if(objectiveList == null)
				return;
			
			if(objectiveCollection == null || objectiveCollection.SetCount == 0)
				return;
			
			objectiveCollection.EnsureInitialised();
			// Coroutines stop when their host object is disabled. Running this one on the shared
			// singleton keeps the delayed sequence independent of this element's active state.
			MonoBehaviourSingleton<CoroutineSingleton>.instance.StartCoroutine(LoadObjectiveList());
		}

		private IEnumerator LoadObjectiveList()
		{
			yield return new WaitForSeconds(listAnimWait);
			
			if((objectiveList.ActiveSet != null) && (objectiveList.ActiveSet.IsComplete(agency, astroController.simulation)))
			{
				objectiveList.Show(agency, astroController.simulation, objectiveList.ActiveSet);
				yield return objectiveList.HideRoutine();
				yield return new WaitForSeconds(listHideExtendedTime);
			}

			TutorialObjectiveSet activeObjectiveSet = objectiveCollection.GetActiveObjectiveSet(agency, astroController.simulation);
			if (activeObjectiveSet == null)
			{
				objectiveList.Hide();
			}
			else
			{
				objectiveList.Show(agency, astroController.simulation, activeObjectiveSet);
			}
		}
		
		/// <summary>
		/// During Objective/Journal Time Machine scrubs, we don't want to animate the lists so we instead change underlying data silently.
		/// </summary>
		private void ResetObjectiveState()
		{
			if (objectiveList != null)
			{
				objectiveList.Prepare();
			}

			objectiveCollection.ResetState();
		}

		#endregion Refreshing
	}
}
