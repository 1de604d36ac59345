/*
 * Wraps a FloorPlan as Grasshopper geometric data for parameters, preview and casting. A null plan
 * or one with no panel projections is treated as empty for bounding boxes and casts. Otherwise,
 * boxes and duplication go to the plan's own GetBoundingBox and Duplicate members. The preview
 * draws each panel curve as a black wire.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace EvroNo.Grasshopper
{
    public class FloorPlanGoo : GH_GeometricGoo<FloorPlan>, IGH_PreviewData
    {
        public FloorPlanGoo()
        {
            Value = new FloorPlan();
        }
        /// <summary>
        /// Null becomes a new FloorPlan, so Value is non-null after either constructor.
        /// </summary>
        public FloorPlanGoo(FloorPlan floorPlan)
        {
            if (floorPlan == null) floorPlan = new FloorPlan();
            Value = floorPlan;
        }
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicateFloorPlan();
        }

        public FloorPlanGoo DuplicateFloorPlan()
        {
            // The copy comes from FloorPlan.Duplicate; a null Value yields a fresh empty plan.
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

                // A freshly built FloorPlan reports false until code in its assembly sets IsValid.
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
                return "Null FloorPlan";

            return $"FloorPlan";
        }
        public override string TypeName
        {
            get { return (typeof(FloorPlan)).Name; }
        }
        public override string TypeDescription
        {
            get { return "План этажа WPSC Lorlenia"; }
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                // With no panel projections the box is empty whatever the plan's other data, and
                // ClippingBox follows this property.
                if (Value == null)
                {
                    return BoundingBox.Empty;
                }
                else if (Value.PanelProjections.Count == 0)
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
            else if (Value.PanelProjections.Count == 0)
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
            // Any Q assignable from FloorPlan, object included, receives the wrapped plan itself.
            if (typeof(Q).IsAssignableFrom(typeof(FloorPlan)))
            {
                if (Value == null) target = default(Q);
                else target = (Q)(object)Value;

                return true;
            }
            // Otherwise, a Q that accepts GH_Number gets the panel count; for example, three
            // projections give 3. An empty plan gives default, yet the method still returns true.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)))
            {
                if (Value == null) target = default(Q);
                else if (Value.PanelProjections.Count == 0) target = default(Q);
                else target = (Q)(object)new GH_Number(Value.PanelProjections.Count);

                return true;
            }
            target = default(Q);
            return false;
        }
        /// <summary>
        /// Only FloorPlan instances or subclasses are accepted and stored by reference; null and
        /// any other type return false.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null) { return false; }

            //Cast from FloorPlan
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

        public BoundingBox ClippingBox => Boundingbox;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value == null)
            {
                return;
            }
            else if (Value.PanelProjections.Count > 0)
            {
                foreach (var panel in Value.PanelProjections)
                {
                    // Each panel's Curve is drawn as is, black at thickness 1.
                    args.Pipeline.DrawCurve(panel.Curve, Color.Black, 1);
                }
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
    }
}
