/*
 * Holds a floor plan as a list of panels plus optional vertical profiles and a bend type. Its box
 * is the union of the panel curves' boxes, and Duplicate gives a shallow copy for the Grasshopper
 * wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using EvroNo.Kernel.Segments;
using EvroNo.Profiles;

namespace EvroNo.GH
{
    public class FloorPlan
    {
        public List<FloorPanel> PanelProjections { get; set; } = new List<FloorPanel>();
        public List<VerticalProfile> VerticalProfiles { get; set; }

        public BendType BendType { get; set; }
        /// <summary>
        /// Can be set only within this assembly; Duplicate carries it over.
        /// </summary>
        public  bool IsValid { get; internal set; }

        /// <summary>
        /// Shallow copy, as Elevation.Duplicate: new lists of the same items.
        /// </summary>
        public FloorPlan Duplicate()
        {
            return new FloorPlan
            {
                PanelProjections = new List<FloorPanel>(PanelProjections),
                VerticalProfiles = VerticalProfiles == null ? null : new List<VerticalProfile>(VerticalProfiles),
                BendType = BendType,
                IsValid = IsValid
            };
        }

        /// <summary>
        /// Box of the panel outlines.
        /// </summary>
        public BoundingBox GetBoundingBox()
        {
            return GetBoundingBox(Transform.Identity);
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            // Panels with a null curve are skipped, and with no usable curves the box stays empty.
            // Each curve's box is computed in the transformed space before the union, so two
            // curves boxed at x 0..5 and 10..20 give x 0..20.
            var box = BoundingBox.Empty;
            foreach (var panel in PanelProjections.Where(p => p.Curve != null))
                box.Union(panel.Curve.GetBoundingBox(xform));
            return box;
        }
    }
}
