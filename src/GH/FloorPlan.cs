using System.Collections.Generic;
using EvroNo.Kernel.Segments;
using EvroNo.Profiles;

namespace EvroNo.GH
{
    /// <summary>
    /// Floor plan data: panel outline projections, vertical profiles and one bend type.
    /// </summary>
    public class FloorPlan
    {
        public List<FloorPanel> PanelProjections { get; set; } = new List<FloorPanel>();
        /// <summary>
        /// Not initialized, so it is null unless assigned.
        /// </summary>
        public List<VerticalProfile> VerticalProfiles { get; set; }

        public BendType BendType { get; set; }
        public  bool IsValid { get; internal set; }
    }
}
