using Rhino.Geometry;

namespace EvroNo.Hooks
{
    /// <summary>
    /// Set of a 3dpoint, a position, 2dpoint-, diameter, z-depth. See <see cref="PointPos"/>. A <see cref="Hole"/>'s given position is the place on the element's profile depending on hook's position and settings in CNC system. See <see cref="CNCPositon"/>
    /// </summary>
    public class Hole
    {
        /// <summary>
        /// Name of <see cref="Hole"/>
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Position in order of the hook's holes, starting at 1.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Position of the hole.
        /// </summary>
        public Point2d Position { get; set; }
        /// <summary>
        /// Given position of the hole depending of the CNC system. 0 X is on <see cref="Axis.Name.NodeId"/>.
        /// </summary>
        public Point2d CNCPosition { get; set; }
        /// <summary>
        /// Diameter of the hole.
        /// </summary>
        public double Diameter { get; set; }
        /// <summary>
        /// Depth of the hole.
        /// </summary>
        public double ZDepth { get; set; }


        /// <summary>
        /// The hole name is the hook name followed by its number, for example hook name "TopOuter"
        /// with number 2 gives "TopOuter2".
        /// </summary>
        public Hole(string hookName, int number, Point2d position, double diameter, double zDepth)
        {
            Number = number;
            Name = hookName + number;
            Position = position;
            Diameter = diameter;
            ZDepth = zDepth;
        }
    }
}
