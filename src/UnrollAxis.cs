/*
 * Pairs a string ID with a Rhino Plane; both can be set after construction.
 */
using Rhino.Geometry;

namespace EvroNo
{
    public class UnrollAxis
    {
        public UnrollAxis(string id, Plane plane)
        {
            ID = id;
            Plane = plane;
        }
        public string ID { get; set; }
        public Plane Plane { get; set; }
    }
}
