/*
 * Floor-plan data: panel projections, vertical profiles and bend type. PanelProjections starts
 * empty, and IsValid can be set only inside this assembly.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using EvroNo.Kernel.Segments;
using EvroNo.Profiles;

namespace EvroNo.Grasshopper
{
    public partial class FloorPlan
    {
        public List<FloorPanel> PanelProjections { get; set; } = new List<FloorPanel>();
        public List<VerticalProfile> VerticalProfiles { get; set; }
        public BendType BendType { get; set; }
        
        public bool IsValid { get; internal set; }
    }
}
