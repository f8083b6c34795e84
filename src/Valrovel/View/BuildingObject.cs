/*
 * Grid view of a Data.Building whose footprint and adjacent cells come from its blueprint. The
 * blueprint is looked up by blueprintId in Data.instance.blueprints when the object is initialised
 * or validated. Until a blueprint is found, Cells and AdjacentCells are empty. Setting Coordinates
 * or Rotation writes the value into the building data and calls Refresh. Initialise also places
 * the transform from the stored data. SetState switches child objects on or off through a
 * state-to-GameObject table.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
	[ExecuteInEditMode]
	public class BuildingObject : BaseInteractableGridObject
	{
		public enum EState
		{
			Complete,
			UnderConstruction,
		}

		[System.Serializable]
		private struct StateMapping
		{
			public EState state;
			public GameObject gameObject;
		}

		public Data.Building building = new Data.Building();

		/// <summary>
		/// The popup names GetBlueprintIds, which lists building ids from DataUtility.
		/// </summary>
		[Popup("GetBlueprintIds")]
		public string blueprintId;
		[SerializeField]
		private StateMapping[] stateMapper;
		public Renderer[] mainRenderers;
		public Renderer[] decalRenderers;

		private EState state;

		private IEnumerable<string> GetBlueprintIds()
		{
			return DataUtility.GetBuildingIds();
		}

		public override IEnumerable<IntVector2> Cells
		{
			get
			{
				// With no blueprint assigned, the building has no cells and the sequence is empty.
				if (building.Blueprint != null)
					foreach (var cell in building.Cells)
						yield return cell;
			}
		}

		public IEnumerable<IntVector2> AdjacentCells
		{
			get
			{
				if (building.Blueprint != null)
					foreach (var cell in building.AdjacentCells)
						yield return cell;
			}
		}

		public override IntVector2 Coordinates
		{
			get
			{
				return base.Coordinates;
			}
			set
			{
				var coordinates = value;
				base.Coordinates = coordinates;
				building.position = coordinates;
				Refresh();
			}
		}

		public override int Rotation
		{
			get
			{
				return base.Rotation;
			}
			set
			{
				base.Rotation = value;
				building.rotation = value;
				Refresh();
			}
		}

		public override IBaseData GetData()
		{
			return building;
		}

		public override void SetData(IBaseData data)
		{
			building = data as Data.Building ?? new Data.Building();
		}

		public override void Initialise()
		{
			base.Initialise();
			// Looks up the blueprint only when none is set or its id differs; an unknown id yields
			// null, which leaves Cells empty.
			if (building.Blueprint == null || building.Blueprint.id != blueprintId)
				building.Blueprint = Data.instance.blueprints.FirstOrDefault(x => x.id == blueprintId);

			transform.localPosition = new Vector3(building.position.x, transform.localPosition.y, building.position.y);
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, building.rotation, transform.localEulerAngles.z);
			// Refresh runs after the transform is placed, so it sees the final position.
			Refresh();
		}

		public override void OnValidate()
		{
			base.OnValidate();

			if (building.Blueprint == null || building.Blueprint.id != blueprintId)
				building.Blueprint = Data.instance.blueprints.FirstOrDefault(x => x.id == blueprintId);

			// When the list is empty, it is filled with every renderer under this object, inactive
			// ones included.
			if (mainRenderers == null || mainRenderers.Length == 0)
			{
				mainRenderers = GetComponentsInChildren<Renderer>(true);
			}
		}

		public void SetState(EState state)
		{
			this.state = state;
			// Several entries may share a state; every object whose state matches is shown and all
			// others are hidden.
			foreach (var map in stateMapper)
				map.gameObject.SetActive(state == map.state);
		}

		private void OnDrawGizmos()
		{
			foreach (var cell in Cells)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawWireCube(new Vector3(cell.x, 0.0f, cell.y), new Vector3(1.0f, 0.1f, 1.0f));
			}

			// Green marks cells next to the building; red marks the cells it occupies.
			foreach (var cell in AdjacentCells)
			{
				Gizmos.color = Color.green;
				Gizmos.DrawWireCube(new Vector3(cell.x, 0.0f, cell.y), new Vector3(1.0f, 0.1f, 1.0f));
			}
		}
	}
}
