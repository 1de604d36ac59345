/*
 * Builds a glass partition's outline as a vertical rectangle over the chord between the curve's
 * end points, like Door and Closet. The difference is that the rectangle is pushed sideways off
 * the chord by the corner radius, tail and seam taken from the polyline properties.
 */
using Rhino.Geometry;
using System.CodeDom;
using System.Net.Http.Headers;

namespace EvroNo
{
    public class Glass
    {
        public Glass(Position position, Curve crv, double height, PolyProps polyProps)
        {
            var seam = polyProps.Seam;
            var rad = polyProps.RCornerParam.Radius;
            var tail = polyProps.RCornerParam.Tail;

            Position = position;
            var centerLine = new Line(crv.PointAtStart, crv.PointAtEnd);
            double length = centerLine.Length;
            var vector = crv.PointAtEnd - crv.PointAtStart;
            var centerLinePoint = centerLine.PointAt(0.5);
            Plane plane = new Plane(centerLinePoint, vector, Vector3d.ZAxis);

            // The plane's Z axis is the chord direction crossed with world Z, so moving by -offset
            // shifts the rectangle horizontally to the left of the curve's direction as seen from
            // above. Example: radius 10, tail 5 and seam 2 move it 17 units.
            var offset = rad + tail + seam;
            plane.Transform(Transform.Translation(plane.ZAxis * -offset));
            Interval intervalU = new Interval(-length / 2, length / 2);
            Interval intervalZ = new Interval(0, height);
            Boundary = new Rectangle3d(plane, intervalU, intervalZ);
        }

        public Rectangle3d Boundary { get; set; }
        public Position Position { get; set; }
    }
}
