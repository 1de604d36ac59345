/*
 * Models one cell of an unrolled grid as a rectangle centred on a plane, with a type, ID, size and
 * optional material. The constructor builds Boundary once, and the bounding box, label plane and
 * colour helpers all read from it; setting Plane later does not move Boundary.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;


using Rhino.Geometry;

using System;
using System.Drawing;
using EvroNo.Kernel.Panels;

namespace EvroNo
{
    public class UnrollGridCell
    {
        public UnrollGridCell(CellType type, Plane plane, string iD, double length, double height, Material material)
        {
            this.Type = type;
            this.Plane = plane;
            this.ID = iD;
            this.Length = length;
            this.Height = height;

            // The intervals are symmetric about zero, so the plane origin is the rectangle's
            // centre; a length of 1000 spans -500 to 500 along the plane's X axis.
            var xInterval = new Interval(-length / 2.0, length / 2.0);
            var yInterval = new Interval(-height / 2.0, height / 2.0);

            this.Boundary = new Rectangle3d(plane, xInterval, yInterval);
            // Material is assigned only when one is given and otherwise stays null.
            if (material != null)
                this.Material = material;
        }

        public BoundingBox GetBoundingBox()
        {
            return Boundary.BoundingBox;
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            // Transforms the outline's corner points before boxing them, so the box fits the
            // transformed outline.
            return new BoundingBox(this.Boundary.ToPolyline(), xform);
        }

        public Plane GetTextIdPlane()
        {
            Plane plane = this.Boundary.Plane;
            plane.Origin = this.Boundary.Center;
            // Cells shorter than 500 get their label turned a quarter turn about the plane normal,
            // so the text runs along the plane's Y direction.
            if (this.Length < 500)
            {
                plane.Rotate(Math.PI / 2.0, plane.ZAxis);
            }
            return plane;
        }

        public Color GetCellColor()
        {
            switch (this.Type)
            {
                case CellType.Undefined:
                    return Color.Black;
                case CellType.Panel:
                    // Panel shades go from near-white to mid-grey by material name; unlisted names
                    // fall back to black.
                    switch (this.Material.Name)
                    {
                        case "401":
                            return Color.FromArgb(250, 250, 250);
                        case "501":
                            return Color.FromArgb(230, 230, 230);
                        case "507":
                            return Color.FromArgb(210, 210, 210);
                        case "601":
                            return Color.FromArgb(190, 190, 190);
                        default:
                            return Color.Black;
                    }
                case CellType.Door:
                    return Color.FromArgb(255, 171, 97);
                case CellType.Closet:
                    return Color.FromArgb(99, 143, 113);
                case CellType.Glass:
                    return Color.FromArgb(99, 127, 143);
                default:
                    return Color.Black;
            }
        }

        public Rectangle3d Boundary { get; set; }

        public double Length { get; }

        public double Height { get; }

        public Material Material { get; }

        public string ID { get; set; }

        public CellType Type { get; set; }

        public Plane Plane { get; set; }
    }
}
