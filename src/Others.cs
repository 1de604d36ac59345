/*
 * Two plain data holders over Rhino geometry: a point with two direction vectors, and a name
 * paired with a placement plane, all stored exactly as passed in.
 */
using Rhino.Geometry;

namespace EvroNo
{
    public struct NodeAngle
    {
        public Point3d Origin;
        public Vector3d Vector1;
        public Vector3d Vector2;

        public NodeAngle(Point3d origin,Vector3d vector1,Vector3d vector2)
        {
            Origin = origin;
            Vector1 = vector1;
            Vector2 = vector2;
        }
    }

    public class PieceElement
    {
        public PieceElement(string name, Plane plane)
        {
            Name = name;
            Position3D = plane;
        }

        public string Name { get; set; }
        public Plane Position3D { get; set; }
    }
}
