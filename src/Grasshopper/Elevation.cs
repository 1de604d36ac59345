/*
 * Data holder for a wall elevation: its overall Length and Height, grid cells, axes, named lists
 * of vertical profiles and x-interval dimensions. It also provides a shallow copy and a bounding
 * box taken from the Length by Height rectangle.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using EvroNo.Kernel;
using EvroNo.Profiles;

namespace EvroNo.Grasshopper
{
    public class Elevation
    {
        public double Length { get; set; }
        public double Height { get; set; }
        public List<UnrollGridCell> Cells { get; set; }
        public List<UnrollAxis> Axis { get; set; }
        public List<KeyValuePair<string, List<VerticalProfile>>> SSElements { get; set; }
        public List<Interval> XDimentions { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// The parameterless constructor starts every list empty; the other constructor stores the
        /// caller's lists directly. Both leave IsValid false.
        /// </summary>
        public Elevation()
        {
            this.Axis = new List<UnrollAxis>();
            this.Cells = new List<UnrollGridCell>();
            this.SSElements = new List<KeyValuePair<string, List<VerticalProfile>>>();
            this.XDimentions = new List<Interval>();
        }
        public Elevation(List<UnrollAxis> axis, List<UnrollGridCell> cells, List<KeyValuePair<string, List<VerticalProfile>>> ssElementsDict, List<Interval> xDimList, double length, double height)
        {
            this.Axis = axis;
            this.Cells = cells;
            this.SSElements = ssElementsDict;
            this.XDimentions = xDimList;
            this.Length = length;
            this.Height = height;
        }

        /// <summary>
        /// Copies the four lists into new lists holding the same element references. Adding or
        /// removing entries on the copy leaves the original intact, but the elements stay shared,
        /// and IsValid is not carried over.
        /// </summary>
        public Elevation Duplicate()
        {
            var axis = new List<UnrollAxis>(Axis);
            var cells = new List<UnrollGridCell>(Cells);
            var ssElementsDict = new List<KeyValuePair<string, List<VerticalProfile>>>(SSElements);
            var xDimList = new List<Interval>(XDimentions);
            var elevation = new Elevation(axis, cells, ssElementsDict, xDimList, Length, Height);
            return elevation;
        }

        /// <summary>
        /// Получает габаритный бокс развертки
        /// </summary>
        public BoundingBox GetBoundingBox()
        {
            // The rectangle is anchored at the world origin on the XY plane; for example, Length
            // 12000 and Height 3000 give a box from (0,0,0) to (12000,3000,0).
            var rect = new Rectangle3d(Plane.WorldXY, Length, Height);
            var bbox = new BoundingBox(rect.ToPolyline());
            return bbox;
        }

        /// <summary>
        /// Получает габаритный бокс развертки
        /// </summary>
        public BoundingBox GetBoundingBox(Transform xform)
        {
            // Same rectangle, but the box is taken around its corners after applying xform.
            var rect = new Rectangle3d(Plane.WorldXY, Length, Height);
            return new BoundingBox(rect.ToPolyline(), xform);
        }
        }
    }
