/*
 * Wraps an Elevation as Grasshopper geometric data so it can pass through parameters, be previewed
 * and be cast. Validity, bounding boxes and casts defer to the wrapped Elevation, and a null value
 * or one without cells is treated as empty. The viewport preview draws each cell boundary as a
 * black wire.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace EvroNo.Grasshopper
{
    public class ElevationGoo : GH_GeometricGoo<Elevation>, IGH_PreviewData
    {
        public ElevationGoo()
        {
            Value = new Elevation();
        }
        /// <summary>
        /// A null argument is replaced by an empty Elevation, so Value is non-null after either
        /// constructor.
        /// </summary>
        public ElevationGoo(Elevation elevation)
        {
            if (elevation == null) elevation = new Elevation();
            Value = elevation;
        }
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicateElevation();
        }

        public ElevationGoo DuplicateElevation()
        {
            // Goes through Elevation.Duplicate, whose lists are new but whose elements are shared
            // with this instance.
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
                return "Null Elevation";

            // Length is divided by 1000 and shown with two decimals; for example, Length 12340
            // shows 12.34 followed by the unit text.
            return "Elevation " + (Value.Length / 1000.0).ToString("0.00 м.");
        }
        public override string TypeName
        {
            get { return (typeof(Elevation)).Name; }
        }
        public override string TypeDescription
        {
            get { return "Развертка стен WPSC Lorlenia"; }
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                // An elevation without cells reports an empty box even when Length and Height are
                // set, and ClippingBox follows this property.
                if (Value == null)
                {
                    return BoundingBox.Empty;
                }
                else if (Value.Cells.Count == 0)
                {
                    return BoundingBox.Empty;
                }
                else
                {
                    return Value.GetBoundingBox();
                }
            }
        }
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            // ref: https://discourse.mcneel.com/t/boundingbox-issue-in-custom-gh-component/107482/2
            if (Value == null)
            {
                return BoundingBox.Empty;
            }
            else if (Value.Cells.Count == 0)
            {
                return BoundingBox.Empty;
            }
            else
            {
                return Value.GetBoundingBox(xform);
            }
        }

        public override bool CastTo<Q>(out Q target)
        {
            // Any Q assignable from Elevation, object included, receives the wrapped instance
            // itself.
            if (typeof(Q).IsAssignableFrom(typeof(Elevation)))
            {
                if (Value == null) target = default(Q);
                else target = (Q)(object)Value;

                return true;
            }
            // Otherwise, a Q that accepts GH_Number gets the cell count; with no cells it gets
            // default, yet the method still returns true.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)))
            {
                if (Value == null) target = default(Q);
                else if (Value.Cells.Count == 0) target = default(Q);
                else target = (Q)(object)new GH_Number(Value.Cells.Count);

                return true;
            }
            target = default(Q);
            return false;
        }
        /// <summary>
        /// Accepts only Elevation instances or subclasses and stores that same reference; a null
        /// source or any other type fails.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null) { return false; }

            //Cast from Elevation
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

        public BoundingBox ClippingBox => Boundingbox;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value == null)
            {
                return;
            }
            else if (Value.Cells.Count > 0)
            {
                foreach (var cell in Value.Cells)
                {
                    // Each cell boundary becomes a polyline curve drawn black at thickness 1;
                    // nothing is drawn for an elevation without cells.
                    args.Pipeline.DrawCurve(cell.Boundary.ToPolyline().ToPolylineCurve(), Color.Black, 1);
                }
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
    }
}
