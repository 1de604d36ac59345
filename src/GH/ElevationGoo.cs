/*
 * Wraps an Elevation as Grasshopper geometric data so it can flow through parameters, be cast, and
 * draw a preview. A null Elevation passed to the constructor becomes an empty one, duplication
 * delegates to Elevation.Duplicate, and validity is read from the Elevation's IsValid flag. The
 * bounding box and the preview both depend on Cells: with no cells the box is empty and nothing is
 * drawn.
 */
using Rhino.Geometry;
using System;
using System.Linq;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using EvroNo.Kernel.Segments;
using EvroNo.Profiles;


namespace EvroNo.GH
{
    public class ElevationGoo : GH_GeometricGoo<Elevation>, IGH_PreviewData
    {
        public ElevationGoo()
            : base()
        {
            this.Value = new Elevation();
        }

        public ElevationGoo(Elevation elevation)
        {
            if (elevation == null)
            {
                elevation = new Elevation();
            }

            this.Value = elevation;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicateElevation();
        }
        public ElevationGoo DuplicateElevation()
        {
            // Covers Value being set to null after construction; the copy always wraps a real
            // Elevation.
            return new ElevationGoo(Value == null ? new Elevation() : Value.Duplicate());
        }

        public override bool IsValid
        {
            get
            {
                if (Value == null)
                {
                    return false;
                }

                return Value.IsValid;
            }
        }

        public override string IsValidWhyNot
        {
            get
            {
                if (Value == null)
                {
                    return "No internal Elevation instance";
                }

                if (Value.IsValid)
                {
                    return string.Empty;
                }

                return "Invalid Elevation instance";
            }
        }

        public override string ToString()
        {
            if (Value == null)
            {
                return "Null Elevation";
            }
            // Shows Length divided by 1000 with two decimals: Length 2500 shows 2.50 followed by
            // the unit text. The decimal separator follows the current culture.
            return "Elevation " + (Value.Length / 1000).ToString("0.00 м.");
        }

        public override string TypeName
        {
            get { return typeof(Elevation).Name; }
        }

        public override string TypeDescription
        {
            get
            {
                return "Развертка стен WPSC Lorlenia";
            }
        }

        /// <summary>
        /// Empty whenever there are no cells, even if Length and Height are set. Otherwise it is
        /// the Length by Height rectangle, not the extent of the cells themselves.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                if (Value == null)
                {
                    return BoundingBox.Empty;
                }

                if (Value.Cells == null || Value.Cells.Count == 0)
                {
                    return BoundingBox.Empty;
                }
                
                return Value.GetBoundingBox();
            }
        }

        public override  BoundingBox GetBoundingBox(Transform xform)
        {

            if (Value == null)
            {
                return BoundingBox.Empty;
            }

            if (Value.Cells == null || Value.Cells.Count == 0)
            {
                return BoundingBox.Empty;
            }

            return Value.GetBoundingBox(xform);
        }

        /// <summary>
        /// Q matches when it is Elevation or a base of it, such as object, so a cast to object
        /// yields the wrapped Elevation. A number target gets the cell count: four cells give 4.
        /// With a null Value or no cells the cast still reports success, but the target is default.
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(Elevation)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else
                {
                    target = (Q)(object)Value;
                }
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)))
            {
                if (Value == null)
                {
                    target = default;
                }
                else if (Value.Cells == null || Value.Cells.Count==0)
                {
                    target = default;
                }
                else
                {
                    target = (Q)(object)new GH_Number(Value.Cells.Count);
                }
                return true;
            }
            target = default;
            return false;
        }

        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }

            // Accepts an Elevation or a subclass and stores that same instance, so later changes
            // to it show through this goo.
            if (typeof(Elevation).IsAssignableFrom(source.GetType()))
            {
                Value = (Elevation)source;
                return true;
            }

            return false;
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            return null;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            return null;
        }

        /// <summary>
        /// Same as Boundingbox, so an elevation without cells gives the preview an empty clipping
        /// box.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get { return Boundingbox; }
        }

        /// <summary>
        /// Выводим в CAD
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value == null) { return; }
            // Each cell's Boundary is turned into a polyline curve and drawn in black; the colour
            // carried in args is not used.
            if (Value.Cells != null && Value.Cells.Count > 0)
            {
                foreach (UnrollGridCell cell in Value.Cells)
                {
                    args.Pipeline.DrawCurve(cell.Boundary.ToPolyline().ToPolylineCurve(), System.Drawing.Color.Black);
                }


            }



        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {

        }
    }
}
