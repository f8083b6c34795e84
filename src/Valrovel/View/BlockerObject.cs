/*
 * Keeps a grid blocker's data (a Data.Blocker) in step with its placement. The data holds the
 * blocker's position, rotation and a Shape of cells relative to its home cell. Setting Coordinates
 * or Rotation copies the new value into the data and calls Refresh. Cells, AddCell, RemoveCell and
 * ClearCells all go through GetShape, which creates the shape if it is missing and puts the home
 * cell back if it was removed. SetData replaces the data but keeps the current shape, and
 * Initialise moves the transform to the stored position and rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valrovel.View
{
	public class BlockerObject : BaseInteractableGridObject
	{
		public enum EState
		{
			Active,
			Inactive,
		}

		public Data.Blocker blocker = new Data.Blocker();

		public bool IsActive
		{
			get
			{
				// A null blocker counts as inactive rather than throwing.
				return blocker != null && blocker.isActive;
			}
		}

		public override IEnumerable<IntVector2> Cells
		{
			get
			{
				// Each shape cell is turned by the current Rotation and offset by Coordinates;
				// GetShape may add the home cell before the cells are read.
				foreach (var cell in GetShape().CellsOriented(Coordinates, Rotation))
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
				base.Coordinates = value;
				// Copies what the base now reports rather than the raw value, so the data matches
				// what the object itself returns.
				blocker.position = base.Coordinates;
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
				blocker.rotation = base.Rotation;
				Refresh();
			}
		}

		public override void Reset()
		{
			base.Reset();
			// In the editor, Reset names the blocker after its GameObject.
			blocker.blockerId = name;
		}

		public override void OnValidate()
		{
			base.OnValidate();

			// Bounds are only rebuilt while min and max are still equal, e.g. both zero; min can
			// only shrink and max only grow. With cells (0,0) and (2,1) and both sizes at (0,0),
			// min stays (0,0) and max becomes (3,2), because max is one past the last cell.
			if (blocker.shape != null && blocker.shape.maxSize == blocker.shape.minSize)
			{
				// Validate Shape
				foreach (var shapeCell in blocker.shape.cells)
				{
					// Min size let's go!
					blocker.shape.minSize.x = Mathf.Min(shapeCell.x, blocker.shape.minSize.x);
					blocker.shape.minSize.y = Mathf.Min(shapeCell.y, blocker.shape.minSize.y);
					// Max size, don't let the shape get bigger then needed
					blocker.shape.maxSize.x = Mathf.Max(shapeCell.x + 1, blocker.shape.maxSize.x);
					blocker.shape.maxSize.y = Mathf.Max(shapeCell.y + 1, blocker.shape.maxSize.y);
				}
			}
		}

		public override IBaseData GetData()
		{
			if (String.IsNullOrEmpty(blocker.blockerId))
				blocker.blockerId = name;

			return blocker;
		}

		public override void SetData(IBaseData data)
		{
			// Null or non-blocker data gives a fresh blocker; the incoming shape is always
			// overwritten by the one already on this object.
			var blocker = data as Data.Blocker ?? new Data.Blocker();
			// Keep the shape we've set and set it
			blocker.shape = this.blocker.shape;
			this.blocker = blocker;
		}

		public override void Initialise()
		{
			base.Initialise();

			if (String.IsNullOrEmpty(blocker.blockerId))
				blocker.blockerId = name;
			// Make sure we're in the right position
			transform.localPosition = new Vector3(blocker.position.x, transform.localPosition.y, blocker.position.y);
			// The stored rotation is applied about the vertical axis in degrees; the other two
			// angles are kept.
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, blocker.rotation, transform.localEulerAngles.z);
		}

		public void SetState(EState state)
		{
			// Inactive hides the whole GameObject, including its Refresh and gizmos.
			gameObject.SetActive(state == EState.Active);
		}

		private Shape GetShape()
		{
			// Validate shape
			if (blocker.shape == null)
				blocker.shape = new Shape(new List<IntVector2>() { IntVector2.zero });

			// Shape always contains the home position
			if (!blocker.shape.cells.Contains(IntVector2.zero))
				blocker.shape.Add(IntVector2.zero);

			return blocker.shape;
		}

		public void AddCell(IntVector2 coordinates)
		{
			if (!GetShape().cells.Contains(coordinates))
				GetShape().Add(coordinates);
		}

		public void RemoveCell(IntVector2 coordinates)
		{
			// The home cell cannot be removed, so every shape keeps the blocker's own position.
			if (coordinates == IntVector2.zero)
				return;

			GetShape().Remove(coordinates);
		}

		public void ClearCells()
		{
			// This also removes the home cell, but the next GetShape call adds it back.
			GetShape().cells.Clear();
		}

		private void OnDrawGizmos()
		{
			foreach (var cell in Cells)
			{
				Gizmos.color = Color.red;

				// Cells are drawn at grid x and y mapped onto world x and z, one unit square and a
				// tenth high.
				var cell3D = new Vector3(cell.x, 0.0f, cell.y);
				Gizmos.DrawWireCube(cell3D, new Vector3(1.0f, 0.1f, 1.0f));

				// A translucent fill at a quarter alpha is drawn over the red outline.
				var color = Gizmos.color;
				color.a = 0.25f;
				Gizmos.color = color;
				Gizmos.DrawCube(cell3D, new Vector3(1.0f, 0.1f, 1.0f));
			}
		}
	}
}
