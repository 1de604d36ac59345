/*
 * Holds a name and a point in local 2D coordinates.
 */
using Rhino.Geometry;

namespace EvroNo
{
    public class Element2D
    {
        public Point2d LocalPoint { get; set; }

        public string Name { get; set; }
    }
}
