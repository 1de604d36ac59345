/*
 * Holds an unrolled wall elevation: its axes, grid cells, grouped vertical profiles keyed by
 * string, x-direction intervals, and overall length and height. Its bounding box comes only from
 * Length and Height, as a rectangle on the world XY plane starting at the origin. Duplicate makes
 * the shallow copy used when Grasshopper duplicates the wrapper.
 */
using Rhino.Geometry;
using Rhino.UI;
using System.Collections.Generic;
using EvroNo.Profiles;

namespace EvroNo.GH
{
    public class Elevation
    {
        public Elevation() { }
        public Elevation(List<UnrollAxis> axis, List<UnrollGridCell> cells, List<KeyValuePair<string, List<VerticalProfile>>> ssElementsDict, List<Interval> xDimList, double length, double height)
        {
            Axis = axis;
            Cells = cells;
            SSElements = ssElementsDict;
            XDimentions = xDimList;
            Length = length;
            Height = height;
        }

        public double Length { get; set; }
        public double Height { get; set; }

        public List<UnrollGridCell> Cells { get; set; }
        public List<UnrollAxis> Axis { get; set; }
        public List<KeyValuePair<string, List<VerticalProfile>>> SSElements { get; set; }
        public List<Interval> XDimentions { get; set; }

        /// <summary>
        /// Plain flag set by callers; nothing here computes it, and both constructors leave it
        /// false.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Shallow copy: new lists (a null list stays null), but the same item objects, and each
        /// profile list inside SSElements is shared with the source.
        /// </summary>
        public Elevation Duplicate()
        {
            var axis = Axis == null ? null : new List<UnrollAxis>(Axis);
            var cells = Cells == null ? null : new List<UnrollGridCell>(Cells);
            var ssElements = SSElements == null ? null : new List<KeyValuePair<string, List<VerticalProfile>>>(SSElements);
            var dims = XDimentions == null ? null : new List<Interval>(XDimentions);
            var elevation = new Elevation(axis, cells, ssElements, dims, this.Length, this.Height);
            return elevation;
        }
        public BoundingBox GetBoundingBox()
        {

            // For Length 6000 and Height 3000 the box spans (0,0,0) to (6000,3000,0), whatever the
            // cells contain.
            Rectangle3d rect = new Rectangle3d(Plane.WorldXY, Length, Height);
            return new BoundingBox(rect.ToPolyline());
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            Rectangle3d rect = new Rectangle3d(Plane.WorldXY, Length, Height);
            // The rectangle's corners are transformed first and then boxed, so a rotation yields
            // the box around the rotated outline.
            return new BoundingBox(rect.ToPolyline(), xform);
        }
    }
}
