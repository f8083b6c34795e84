/*
 * Records a building placed on a grid: its blueprint, cell position, rotation and construction
 * progress. Intersects and Adjacent pass both blueprints' oriented shapes to Shape.Intersects.
 * Adjacent tests a's shape against b's adjacency shape, so swapping the arguments can change the
 * result.
 */
using System.Collections.Generic;
using static Valrovel.Data;
using Newtonsoft.Json;

namespace Valrovel
{
	[System.Serializable]
	[JsonObject]
	public class BuildingLegacy
	{
		public Blueprint blueprint;
		public IntVector2 position;
		public int rotation;

		public int age;
		public int buildTime;

		/// <summary>
		/// Passing the same instance twice returns false, so a building never counts as overlapping
		/// itself.
		/// </summary>
		public static bool Intersects(BuildingLegacy a, BuildingLegacy b)
		{
			if(a == b)
				return false;

			return Shape.Intersects(a.blueprint.shape, a.position, a.rotation, b.blueprint.shape, b.position, b.rotation);
		}

		public static bool Adjacent(BuildingLegacy a, BuildingLegacy b)
		{
			if(a == b)
				return false;

			return Shape.Intersects(a.blueprint.shape, a.position, a.rotation, b.blueprint.adjacent, b.position, b.rotation);
		}

		/// <summary>
		/// For example, with buildTime 4 and age 3 the building is incomplete with 1 turn
		/// remaining. At age 4 it is complete with 0 remaining.
		/// </summary>
		public bool complete {get {return age >= buildTime;}}

		public int ConstructionTimeRemaining {get {return buildTime - age;}}

		[JsonIgnore] public IEnumerable<IntVector2> cells {get {return blueprint.shape.CellsOriented(position, rotation);}}
		[JsonIgnore] public IEnumerable<IntVector2> adjacentCells {get {return blueprint.adjacent.CellsOriented(position, rotation);}}
		[JsonIgnore] public IntVector2 size {get {return blueprint.shape.SizeOriented(position, rotation);}}
		[JsonIgnore] public IntVector2 center {get {return cells.Average();}}

		public override string ToString()
		{
			return $"BUILDING {Localisation.instance.Localise("Name_" + blueprint.id)} AT {position} (ROTATION {rotation})";
		}
	}
}
