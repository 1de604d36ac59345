/*
 * Pairs a plan curve with its segment type, bend type and material text; the constructor stores
 * the arguments as given.
 */
using System;
using Rhino.Geometry;
using EvroNo.Kernel.Segments;

namespace EvroNo.Grasshopper
{
    public class FloorPanel
    {
        public FloorPanel(Curve curve, SegmentType type, string materialInSection, BendType bendType)
        {
            Curve = curve;
            Type = type;
            BendType = bendType;
            MaterialInSection = materialInSection;
        }

        public Curve Curve { get; set; }
        public SegmentType Type { get; set; }
        public BendType BendType { get; set; }
        public string MaterialInSection { get; set; }
    }
}
