/*
 * Wraps a FloorPlan as Grasshopper geometric data so it can pass through parameters, be cast, and
 * preview as wires. A null FloorPlan becomes an empty one, copies go through FloorPlan.Duplicate,
 * and validity is the plan's IsValid flag. The bounding box, the number cast and the preview all
 * key on PanelProjections: with no panels the box is empty and no number is produced.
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
    public class FloorPlanGoo : GH_GeometricGoo<FloorPlan>, IGH_PreviewData
    {
        public FloorPlanGoo()
            : base()
        {
            this.Value = new FloorPlan();
        }

        public FloorPlanGoo(FloorPlan floorPlan)
        {
            if (floorPlan == null)
            {
                floorPlan = new FloorPlan();
            }

            this.Value = floorPlan;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicateFloorPlan();
        }
        public FloorPlanGoo DuplicateFloorPlan()
        {
            // Covers Value being set to null after construction; the copy always wraps a real
            // FloorPlan.
            return new FloorPlanGoo(Value == null ? new FloorPlan() : Value.Duplicate());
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
                    return "No internal FloorPlan instance";
                }

                if (Value.IsValid)
                {
                    return string.Empty;
                }

                return "Invalid FloorPlan instance";
            }
        }

        public override string ToString()
        {
            if (Value == null)
            {
                return "Null FloorPlan";
            }
            return "FloorPlan";
        }

        public override string TypeName
        {
            get { return typeof(FloorPlan).Name; }
        }

        public override string TypeDescription
        {
            get
            {
                return "План этажа WPSC Lorlenia";
            }
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                if (Value == null)
                {
                    return BoundingBox.Empty;
                }

                // Empty for a plan with no panels. Otherwise it is the union of the panel curve
                // boxes, which is itself empty if every curve is null.
                if (Value.PanelProjections.Count == 0)
                {
                    return BoundingBox.Empty;
                }

                return Value.GetBoundingBox();
            }
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {

            if (Value == null)
            {
                return BoundingBox.Empty;
            }

            if (Value.PanelProjections.Count == 0)
            {
                return BoundingBox.Empty;
            }

            return Value.GetBoundingBox(xform);
        }

        /// <summary>
        /// FloorPlan or object targets receive the wrapped plan itself. A number target receives
        /// the panel count: three panels give 3. With a null Value or no panels, success is still
        /// reported with a default target.
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(FloorPlan)))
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
                else if (Value.PanelProjections.Count == 0)
                {
                    target = default;
                }
                else
                {
                    target = (Q)(object)new GH_Number(Value.PanelProjections.Count);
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

            // Accepts a FloorPlan or a subclass and stores that instance itself, not a copy.
            if (typeof(FloorPlan).IsAssignableFrom(source.GetType()))
            {
                Value = (FloorPlan)source;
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
        /// Same as Boundingbox, so a plan without panels gives the preview an empty clipping box.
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
            // Draws every panel's curve in black; the colour carried in args is not used.
            if (Value.PanelProjections.Count > 0)
            {
                foreach (FloorPanel panel in Value.PanelProjections)
                {
                    args.Pipeline.DrawCurve(panel.Curve, System.Drawing.Color.Black);
                }


            }



        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {

        }
    }
}
