/*
 * Plain record for one floor panel: its plan curve, segment type, bend type and section material
 * name, all set by the constructor and freely replaceable.
 */
using Newtonsoft.Json;
using Rhino.Geometry;
using System;
using EvroNo.Kernel.Segments;
using YamlDotNet.Serialization;
namespace EvroNo.GH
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
