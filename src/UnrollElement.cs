/*
 * Pairs a name with a 2D position; the constructor sets both and both stay settable.
 */
using Rhino.Geometry;

namespace EvroNo
{
    public class UnrollElement
    {
        public UnrollElement(string name, Point2d position2D)
        {
            Name = name;
            Position = position2D;
        }

        public string Name { get; set; }

        public Point2d Position { get; set; }
    }
}
