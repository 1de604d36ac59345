/*
 * A placed element with the fixed name "CD-CONNECTOR" on a given plane; it also keeps its
 * orientation and the coordinate where it is placed.
 */
using Rhino.Geometry;

namespace EvroNo
{
    public class ConnectorCD : PieceElement
    {
        public ConnectorOrientation Orientation { get; set; }
        public double Position { get; set; } // Coordinate on which CD will be placed

        public ConnectorCD(Plane plane, double position, ConnectorOrientation orientation)
            : base("CD-CONNECTOR", plane)
        {
            Orientation = orientation;
            Position = position;
        }
    }
}
