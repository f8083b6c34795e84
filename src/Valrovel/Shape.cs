using Valrovel.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel
{
    /// <summary>
    /// Series of IntVector2 including references to where on a grid the object exists
    /// </summary>
    [Serializable]
    public class Shape
    {
        private string encoding;

        /// <summary>
        /// The size of the shape.
        /// </summary>
        public IntVector2 size { get { return maxSize - minSize; } }

        /// <summary>
        /// The relative cell sizes by size (which may be negative).
        /// </summary>
        public List<IntVector2> cells = new List<IntVector2>();
        /// <summary>
        /// Bounds always include the origin, since Add and Remove start from zero and widen only
        /// outward; minSize is the inclusive lower corner and maxSize the exclusive upper one.
        /// </summary>
        public IntVector2 minSize;
        public IntVector2 maxSize;

        /// <summary>
        /// Create an empty shape.
        /// </summary>
        public Shape()
        {
        }

        /// <summary>
        /// Provide a series of relative cells.
        /// </summary>
        public Shape(List<IntVector2> cells)
        {
            encoding = "???";
            for (int i = 0; i < cells.Count; i++)
            {
                Add(cells[i]);
            }
        }

        /// <summary>
        /// Construct from a string-based encoding, where the place X occurs indicates a position taken up by a cell: 
        ///     /WWXWW/
        ///     W/W/W/W
        ///         W
        /// </summary>
        /// <param name="encoding"></param>
        public Shape(string encoding)
        {
            // The encoding is kept only so ToString can print the shape back out.
            this.encoding = encoding;

            cells = new List<IntVector2>();
            int x = 0;
            int y = 0;

            for (int i = 0; i < encoding.Length; i++)
            {
                char t = encoding[i];

                // A '/' starts a new row; x becomes -1 so the x++ at the end of the loop brings
                // the next character to column 0.
                if (t == '/')
                {
                    x = -1;
                    y++;
                }
                else if (t == 'X')
                {
                    // Any character other than 'X' or '/' leaves an empty column, so padding
                    // characters only shift later cells along the row.
                    Add(new IntVector2(x, y));
                }
                x++;
            }

            // Recentre the cells on the origin. For "XXX" the size is (3,1), x shifts by
            // Round((3-1)*0.5) = 1 and the cells become -1, 0, 1.
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                // Size is read from bounds set before this loop and is not updated while cells
                // move, so every cell gets the same offset.
                cell.x -= MathUtility.RoundToInt((size.x - 1) * 0.5f);
                cell.y -= MathUtility.RoundToInt((size.y - 1) * 0.5f);
                cells[i] = cell;
            }

            // Move the bounds by the same offset so they stay in line with the cells.
            int shiftX = MathUtility.RoundToInt((size.x - 1) * 0.5f);
            int shiftY = MathUtility.RoundToInt((size.y - 1) * 0.5f);
            minSize.x -= shiftX;
            maxSize.x -= shiftX;
            minSize.y -= shiftY;
            maxSize.y -= shiftY;
        }

        /// <summary>
        /// Add the given relative cell.
        /// </summary>
        public void Add(IntVector2 cell)
        {
            cells.Add(cell);

            minSize.x = Mathf.Min(cell.x, minSize.x);
            minSize.y = Mathf.Min(cell.y, minSize.y);

            maxSize.x = Mathf.Max(cell.x + 1, maxSize.x);
            maxSize.y = Mathf.Max(cell.y + 1, maxSize.y);
        }

        /// <summary>
        /// Remove the given relative cell.
        /// </summary>
        public void Remove(IntVector2 cell)
        {
            cells.Remove(cell);

            // Bounds only need rebuilding when the removed cell touched an edge; if the cell was
            // never in the list, the bounds may still be rebuilt but end up the same.
            if (cell.x == minSize.x || cell.x + 1 == maxSize.x || cell.y == minSize.y || cell.y + 1 == maxSize.y)
            {
                // Removed a corner, have to recalculate entire bounds.
                minSize = IntVector2.zero;
                maxSize = IntVector2.zero;
                for (int i = 0; i < cells.Count; i++)
                {
                    minSize.x = Mathf.Min(cells[i].x, minSize.x);
                    minSize.y = Mathf.Min(cells[i].y, minSize.y);
                    maxSize.x = Mathf.Max(cells[i].x + 1, maxSize.x);
                    maxSize.y = Mathf.Max(cells[i].y + 1, maxSize.y);
                }
            }
        }

        /// <summary>
        /// Rotation is applied to the size vector itself and each axis made positive, so at 90
        /// degrees (2,3) gives (3,2). The translate argument is not used.
        /// </summary>
        public IntVector2 SizeOriented(IntVector2 translate, int rotation)
        {
            var ret = Oriented(size, IntVector2.zero, rotation);
            ret.x = Mathf.Abs(ret.x);
            ret.y = Mathf.Abs(ret.y);
            return ret;
        }

        /// <summary>
        /// Return absolute cell positions by the transform.
        /// </summary>
        public IEnumerable<IntVector2> CellsOriented(IntVector2 translate, int rotation)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                var p = cells[i];
                yield return Oriented(p, translate, rotation);
            }
        }

        /// <summary>
        /// Convert relative point to absolute point.
        /// </summary>
        public static IntVector2 Oriented(IntVector2 point, IntVector2 translate, int rotation)
        {
            // Rotation is clockwise in degrees. Rounding snaps results to whole cells, so only
            // multiples of 90 keep the shape's cells distinct.
            var a = Mathf.Sin(Mathf.Deg2Rad * -rotation);
            var b = Mathf.Cos(Mathf.Deg2Rad * -rotation);

            var x = MathUtility.RoundToInt(b * point.x - a * point.y);
            var y = MathUtility.RoundToInt(a * point.x + b * point.y);
            return new IntVector2(x, y) + translate;
        }

        /// <summary>
        /// Shapes overlap when any absolute cell is shared; this relies on IntVector2 equality and
        /// hashing by value.
        /// </summary>
        public static bool Intersects(Shape a, IntVector2 aPosition, int aRotation, Shape b, IntVector2 bPosition, int bRotation)
        {
            var aOrientedCells = a.CellsOriented(aPosition, aRotation);
            var bOrientedCells = b.CellsOriented(bPosition, bRotation);
            return aOrientedCells.Intersect(bOrientedCells).Any();
        }

        /// <summary>
        /// Returns every 4-neighbour of the shape that lies outside it, with duplicates removed by
        /// the set. The result is not recentred, so it lines up with this shape's own coordinates.
        /// </summary>
        public Shape GetAdjacenyShape()
        {
            HashSet<IntVector2> possibleHolder = new HashSet<IntVector2>();
            foreach (IntVector2 c in cells)
            {
                possibleHolder.UnionWith(c.adjacent4.Where((IntVector2 a2) => !cells.Contains(a2)));
            }
            return new Shape(possibleHolder.ToList());
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(encoding))
            {
                return "???";
            }

            // Printing turns rows into lines and shows 'O' as '_'.
            return encoding.Replace('/', '\n').Replace("O", "_");
        }
    }
}
