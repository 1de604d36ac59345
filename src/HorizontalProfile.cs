/*
 * Holds a named 2D section polyline, the plane that places it in 3D, an extrusion length and a
 * thickness. The Mesh property extrudes the section along the plane through Utils; thickness is
 * stored but not used in the mesh.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace EvroNo
{
    public class HorizontalProfile
    {
        public HorizontalProfile(string name, Plane plane, List<Point2d> profile, double length, double thickness)
        {
            Name = name;
            Position3D = plane;
            Profile = profile;
            Length = length;
            Thickness = thickness;
        }

        public string Name { get; set; }
        public Plane Position3D { get; set; }
        public List<Point2d> Profile { get; set; }

        /// <summary>
        /// A new mesh is built on every read of this property, using the profile, plane and length
        /// current at that moment.
        /// </summary>
        public Mesh Mesh => Utils.ExtrudedMeshFromPolyline(Position3D, Profile, Length, 0.6); // needed precision

        public double Length { get; set; }
        public double Thickness { get; set; }
    }
}
