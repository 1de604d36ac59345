using Rhino.Geometry;
using System.Linq;
using EvroNo.Hooks;

namespace EvroNo.Kernel.Segments
{
    /// <summary>
    /// Set of the following parameters: Seam trim, Edge trim, Hooks offset, Hook side, Plinth offset, Cornice offset.
    /// </summary>
    public struct EdgeSettings
    {
        /// <summary>
        /// Used to retrim polyline which defines segment profile to allow a perfect fit when seams occurs on module/panels.
        /// </summary>
        public float SeamTrim { get; set; }
        /// <summary>
        /// Used to retrim polyline which defines segment profile to allow a extend profile at a wanted distance.
        /// </summary>
        public double EdgeExtend { get; set; }
        /// <summary>
        /// Used to give an offset to where the hooks are inserted in panel.
        /// </summary>
        public double HooksAxisOffset { get; set; }
        /// <summary>
        /// <see cref="EdgeSettings.HookSide"/>. When manipulation, gap arrang/ and order and direction changes. Not used if allow multi hooks side and not <see cref="HookSide.Both"/> choosen
        /// </summary>
        public HookSide HookSide { get; set; }
        /// <summary>
        /// Used to give offsets to groove bottom of the plinth profile base on its grooves. Can be negative if plinth goes up from wall.
        /// </summary>
        public double PlinthOffset { get; set; }
        /// <summary>
        /// Used to give offsets to groove bottom of the cornice profile base on its grooves. Can be negative if cornice goes down from ceiling.
        /// </summary>
        public double CorniceOffset { get; set; }
        /// <summary>
        /// Initializes a new instance of type <see cref="EdgeSettings"/>
        /// </summary>
        public EdgeSettings(float seamTrim, double edgeTrim, double offset, HookSide hookSide, double plinth = 0, double cornice = 0)
        {
            // The edgeTrim argument is stored as EdgeExtend.
            SeamTrim = seamTrim;
            EdgeExtend = edgeTrim;
            HooksAxisOffset = offset;
            HookSide = hookSide;
            PlinthOffset = plinth;
            CorniceOffset = cornice;
        }


    }
}
