using Rhino.Geometry;

namespace EvroNo.Hooks
{
    /// <summary>
    /// Defines pos, diameter and depth of the hole written here according to the deafult left principal plane of the hook defined in <see cref="SystemSettings"/> hook name.
    /// </summary>
    public struct HoleSettings
    {
        /// <summary>
        /// Position on 2d plane. If Z needed, add it here a the z position on the xy default hook plane defined in <see cref="SystemSettings"/>
        /// </summary>
        public Point2d Point { get; set; }
        /// <summary>
        /// Hole diameter.
        /// </summary>
        public double Diameter { get; set; }
        /// <summary>
        /// Hole depth.
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// The point is expressed for a left hook; a right hook negates X when its holes are built.
        /// </summary>
        public HoleSettings(Point2d point, double diameter, double depth)
        {
            Point = point;
            Diameter = diameter;
            Depth = depth;
        }
    }
}
