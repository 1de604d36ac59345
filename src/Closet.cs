/*
 * Builds a closet's outline as a vertical rectangle standing on the straight chord between the
 * curve's two end points; the curve's shape between its ends is ignored. The plane sits at the
 * chord midpoint, with X along the chord and Y along world Z.
 */
using Rhino.Geometry;
using System.CodeDom;
using System.Net.Http.Headers;

namespace EvroNo
{
    public class Closet
    {
        public Closet(Position position, Curve crv, double height)
        {
            Position = position;
            var centerLine = new Line(crv.PointAtStart, crv.PointAtEnd);
            double length = centerLine.Length;
            var vector = crv.PointAtEnd - crv.PointAtStart;
            var centerLinePoint = centerLine.PointAt(0.5);
            Plane plane = new Plane(centerLinePoint, vector, Vector3d.ZAxis);
            // The rectangle is centred on the midpoint, so a chord of length 2 spans -1 to 1 along
            // the plane's X axis and 0 to height upward.
            Interval intervalU = new Interval(-length / 2, length / 2);
            Interval intervalZ = new Interval(0, height);
            Boundary = new Rectangle3d(plane, intervalU, intervalZ);
        }

        public Rectangle3d Boundary { get; set; }
        public Position Position { get; set; }
    }
}
