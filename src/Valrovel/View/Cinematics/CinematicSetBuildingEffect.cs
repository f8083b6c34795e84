/*
 * Shows the scene's building objects that match the agency's buildings, each in its complete or
 * under-construction state and with the agency's swatch. Execute only turns matching objects on.
 * Reset turns every listed object off, so objects left from an earlier agency stay visible until
 * Reset runs.
 */
using System.Collections.Generic;
using Valrovel;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
	public class CinematicSetBuildingEffect : CinematicEffect
	{
		public override ETag Tag { get { return ETag.SetActive; } }

		public override bool IsLoading { get; protected set; }

		[SerializeField]
		private BuildingObject[] buildingObjects;

		public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			SetUpBuildings(data.agency);
		}

		public override void Reset()
		{
			if (buildingObjects == null || buildingObjects.Length == 0)
			{
				return;
			}
			for (int i = 0; i < buildingObjects.Length; i++)
			{
				if (buildingObjects[i] != null)
				{
					buildingObjects[i].gameObject.SetActive(false);
				}
			}
		}

		protected override IEnumerable<object> GetValidEventReferences()
		{
			yield return CinematicValidator.ETag.Building;
		}


		public void SetUpBuildings(Agency agency)
        {
			if (agency == null)
			{
				return;
			}
			BuildingObject buildingObject;
			// Buildings with no object whose blueprintId matches are skipped.
			foreach (Data.Building b in agency.buildings)
			{
				TryGetBuilding(b.Blueprint.id, out buildingObject);
				if (buildingObject != null && agency != null)
				{
					buildingObject.SetState(b.IsComplete ? BuildingObject.EState.Complete : BuildingObject.EState.UnderConstruction);
					buildingObject.gameObject.SetActive(true);
					ViewData.ApplySwatchToBuilding(buildingObject, agency);
				}
			}
		}

		/// <summary>
		/// Linear search that returns the first non-null entry whose blueprintId equals
		/// BlueprintID, or null when there is none.
		/// </summary>
		public void TryGetBuilding(string BlueprintID, out BuildingObject buildingObject)
        {
			for (int i = 0; i < buildingObjects.Length; i++)
			{
				if (buildingObjects[i] != null && buildingObjects[i].blueprintId == BlueprintID)
				{
					buildingObject = buildingObjects[i];
					return;
				}
			}
			buildingObject = null;
        }
	}
}
