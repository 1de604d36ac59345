// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Plane, Transform, BoundingBox,
// Box, Line, Arc, Circle, Rectangle3d, Polyline and MeshFace value types with their maths.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Value types for planes, 4x4 affine transforms, boxes, lines, arcs, circles, rectangles,
    /// polylines and mesh faces, with the structs marked so that Newtonsoft.Json writes their
    /// private fields directly. Frames are built by unitizing one axis and crossing it with
    /// another. Most shapes store a plane plus intervals or a radius, and move by pushing sample
    /// points or their plane through a Transform.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public struct Plane : IEquatable<Plane>
    {
        Point3d origin; Vector3d xaxis, yaxis, zaxis;
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            this.origin = origin;
            xaxis = xDirection; xaxis.Unitize();
            zaxis = Vector3d.CrossProduct(xaxis, yDirection); zaxis.Unitize();
            yaxis = Vector3d.CrossProduct(zaxis, xaxis);
        }
        public Plane(Point3d origin, Vector3d normal)
        {
            this.origin = origin;
            zaxis = normal; zaxis.Unitize();
            xaxis = Math.Abs(zaxis.Z) > 0.99 ? new Vector3d(1, 0, 0) : Vector3d.CrossProduct(Vector3d.ZAxis, zaxis);
            xaxis -= zaxis * (xaxis * zaxis); xaxis.Unitize();
            yaxis = Vector3d.CrossProduct(zaxis, xaxis);
        }
        public Plane(Plane other) { this = other; }
        public Point3d Origin { get => origin; set => origin = value; }
        public double OriginX { get => origin.X; set => origin.X = value; }
        public double OriginY { get => origin.Y; set => origin.Y = value; }
        public double OriginZ { get => origin.Z; set => origin.Z = value; }
        public Vector3d XAxis { get => xaxis; set => xaxis = value; }
        public Vector3d YAxis { get => yaxis; set => yaxis = value; }
        public Vector3d ZAxis { get => zaxis; set => zaxis = value; }
        public Vector3d Normal => zaxis;
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);
        public static Plane Unset => new Plane { origin = Point3d.Unset, xaxis = Vector3d.Unset, yaxis = Vector3d.Unset, zaxis = Vector3d.Unset };
        public bool IsValid => origin.IsValid && xaxis.IsValid && Math.Abs(xaxis.Length - 1) < 1e-6 && Math.Abs(yaxis.Length - 1) < 1e-6 && Math.Abs(xaxis * yaxis) < 1e-6;
        public Point3d PointAt(double u, double v) => origin + xaxis * u + yaxis * v;
        public Point3d PointAt(double u, double v, double w) => origin + xaxis * u + yaxis * v + zaxis * w;
        public bool ClosestParameter(Point3d p, out double s, out double t) { var d = p - origin; s = d * xaxis; t = d * yaxis; return true; }
        public Point3d ClosestPoint(Point3d p) { ClosestParameter(p, out double s, out double t); return PointAt(s, t); }
        public double DistanceTo(Point3d p) => (p - origin) * zaxis;
        public bool RemapToPlaneSpace(Point3d p, out Point3d mapped) { var d = p - origin; mapped = new Point3d(d * xaxis, d * yaxis, d * zaxis); return true; }
        public bool Flip() { var t = xaxis; xaxis = yaxis; yaxis = t; zaxis = -zaxis; return true; }
        public bool Rotate(double angle, Vector3d axis) => Transform(Geometry.Transform.Rotation(angle, axis, origin));
        public bool Rotate(double angle, Vector3d axis, Point3d center) => Transform(Geometry.Transform.Rotation(angle, axis, center));
        public bool Translate(Vector3d delta) { origin += delta; return true; }
        public bool Transform(Transform xform)
        {
            var o = xform * origin;
            var x = xform * xaxis; var y = xform * yaxis;
            if (!x.Unitize()) return false;
            var z = Vector3d.CrossProduct(x, y);
            if (!z.Unitize()) return false;
            origin = o; xaxis = x; zaxis = z; yaxis = Vector3d.CrossProduct(z, x);
            return true;
        }
        public static bool operator ==(Plane a, Plane b) => a.origin == b.origin && a.xaxis == b.xaxis && a.yaxis == b.yaxis && a.zaxis == b.zaxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => origin.GetHashCode() ^ xaxis.GetHashCode() ^ zaxis.GetHashCode();
        public override string ToString() => $"Origin={origin} XAxis={xaxis}, YAxis={yaxis}, ZAxis={zaxis}";
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Transform : IEquatable<Transform>
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
        public Transform(double diagonalValue) : this()
        {
            M00 = M11 = M22 = diagonalValue; M33 = 1;
        }
        public double this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; case 15: return M33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; case 15: M33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
        public static Transform Identity => new Transform(1);
        public static Transform ZeroTransformation => new Transform(0);
        public static Transform Unset { get { var t = new Transform(); for (int i = 0; i < 16; i++) t[i / 4, i % 4] = RhinoMath.UnsetValue; return t; } }
        public bool IsValid { get { for (int i = 0; i < 16; i++) if (!RhinoMath.IsValidDouble(this[i / 4, i % 4])) return false; return true; } }
        public bool IsIdentity => this == Identity;
        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
        public static Transform Translation(double dx, double dy, double dz) { var t = Identity; t.M03 = dx; t.M13 = dy; t.M23 = dz; return t; }
        public static Transform Rotation(double angleRadians, Point3d rotationCenter) => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = rotationAxis; a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            var r = Identity;
            r.M00 = c + a.X * a.X * k; r.M01 = a.X * a.Y * k - a.Z * s; r.M02 = a.X * a.Z * k + a.Y * s;
            r.M10 = a.Y * a.X * k + a.Z * s; r.M11 = c + a.Y * a.Y * k; r.M12 = a.Y * a.Z * k - a.X * s;
            r.M20 = a.Z * a.X * k - a.Y * s; r.M21 = a.Z * a.Y * k + a.X * s; r.M22 = c + a.Z * a.Z * k;
            var p = (Vector3d)rotationCenter;
            return Translation(p) * r * Translation(-p);
        }
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            var axis = Vector3d.CrossProduct(startDirection, endDirection);
            double angle = Vector3d.VectorAngle(startDirection, endDirection);
            if (axis.IsTiny(1e-12)) { if (angle < 1) return Identity; axis.PerpendicularTo(startDirection); }
            return Rotation(angle, axis, rotationCenter);
        }
        // Maps world coordinates to coordinates in the plane (x along XAxis, ...).
        static Transform ToLocal(Plane p)
        {
            var t = Identity;
            Vector3d x = p.XAxis, y = p.YAxis, z = p.ZAxis; var o = (Vector3d)p.Origin;
            t.M00 = x.X; t.M01 = x.Y; t.M02 = x.Z; t.M03 = -(x * o);
            t.M10 = y.X; t.M11 = y.Y; t.M12 = y.Z; t.M13 = -(y * o);
            t.M20 = z.X; t.M21 = z.Y; t.M22 = z.Z; t.M23 = -(z * o);
            return t;
        }
        static Transform FromLocal(Plane p)
        {
            var t = Identity;
            Vector3d x = p.XAxis, y = p.YAxis, z = p.ZAxis; var o = p.Origin;
            t.M00 = x.X; t.M01 = y.X; t.M02 = z.X; t.M03 = o.X;
            t.M10 = x.Y; t.M11 = y.Y; t.M12 = z.Y; t.M13 = o.Y;
            t.M20 = x.Z; t.M21 = y.Z; t.M22 = z.Z; t.M23 = o.Z;
            return t;
        }
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => FromLocal(plane1) * ToLocal(plane0);
        // Coordinates relative to plane0 -> coordinates relative to plane1.
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => ToLocal(plane1) * FromLocal(plane0);
        public static Transform Mirror(Plane mirrorPlane) => Mirror(mirrorPlane.Origin, mirrorPlane.ZAxis);
        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            var n = normalToMirrorPlane; n.Unitize();
            var t = Identity;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    t[i, j] = (i == j ? 1 : 0) - 2 * Comp(n, i) * Comp(n, j);
            double d = 2 * (n * (Vector3d)pointOnMirrorPlane);
            t.M03 = d * n.X; t.M13 = d * n.Y; t.M23 = d * n.Z;
            return t;
        }
        static double Comp(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;
        public static Transform PlanarProjection(Plane plane)
        {
            var n = plane.ZAxis;
            var t = Identity;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    t[i, j] = (i == j ? 1 : 0) - Comp(n, i) * Comp(n, j);
            double d = n * (Vector3d)plane.Origin;
            t.M03 = d * n.X; t.M13 = d * n.Y; t.M23 = d * n.Z;
            return t;
        }
        public static Transform Scale(Point3d anchor, double scaleFactor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), scaleFactor, scaleFactor, scaleFactor);
        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            var s = Identity; s.M00 = xScaleFactor; s.M11 = yScaleFactor; s.M22 = zScaleFactor;
            return FromLocal(plane) * s * ToLocal(plane);
        }
        public static Transform Multiply(Transform a, Transform b) => a * b;
        public bool TryGetInverse(out Transform inverse)
        {
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, i + 4] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-14) { inverse = ZeroTransformation; return false; }
                for (int j = 0; j < 8; j++) { var tmp = a[c, j]; a[c, j] = a[p, j]; a[p, j] = tmp; }
                double d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                    if (r != c) { double f = a[r, c]; for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j]; }
            }
            inverse = new Transform();
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inverse[i, j] = a[i, j + 4];
            return true;
        }
        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }
        public static Point3d operator *(Transform m, Point3d p)
        {
            double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
            double y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
            double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }
        public static Vector3d operator *(Transform m, Vector3d v) =>
            new Vector3d(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z, m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z, m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);
        public static bool operator ==(Transform a, Transform b) { for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false; return true; }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode() { int h = 0; for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4].GetHashCode(); return h; }
        public override string ToString() { var m = this; return string.Join(",", Enumerable.Range(0, 16).Select(i => m[i / 4, i % 4].ToString(System.Globalization.CultureInfo.InvariantCulture))); }
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct BoundingBox
    {
        Point3d min, max;
        public BoundingBox(Point3d min, Point3d max) { this.min = min; this.max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ) : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }
        public BoundingBox(IEnumerable<Point3d> points) : this(points, Geometry.Transform.Identity) { }
        public BoundingBox(IEnumerable<Point3d> points, Transform xform)
        {
            this = Empty;
            foreach (var p in points) Union(xform * p);
        }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public Point3d Min { get => min; set => min = value; }
        public Point3d Max { get => max; set => max = value; }
        public bool IsValid => min.IsValid && max.IsValid && min.X <= max.X && min.Y <= max.Y && min.Z <= max.Z;
        public Point3d Center => (min + max) * 0.5;
        public Vector3d Diagonal => max - min;
        public double Volume { get { var d = Diagonal; return IsValid ? d.X * d.Y * d.Z : 0; } }
        public double Area { get { var d = Diagonal; return IsValid ? 2 * (d.X * d.Y + d.Y * d.Z + d.Z * d.X) : 0; } }
        public Point3d PointAt(double tx, double ty, double tz) => new Point3d(min.X + tx * (max.X - min.X), min.Y + ty * (max.Y - min.Y), min.Z + tz * (max.Z - min.Z));
        public Point3d Corner(bool minX, bool minY, bool minZ) => new Point3d(minX ? min.X : max.X, minY ? min.Y : max.Y, minZ ? min.Z : max.Z);
        /// <summary>
        /// Corner order here follows the bits of the index with X changing fastest, so corner 2 is
        /// (min.X, max.Y, min.Z) and corner 3 is (max.X, max.Y, min.Z), and likewise 6 and 7 at
        /// max.Z. RhinoCommon instead lists each face's four corners in turn around it, as
        /// Box.GetCorners below does, so indices 2/3 and 6/7 are swapped compared with it. Both
        /// return null for an invalid box.
        /// </summary>
        public Point3d[] GetCorners() { var b = this; return IsValid ? Enumerable.Range(0, 8).Select(i => b.Corner((i & 1) == 0, (i & 2) == 0, (i & 4) == 0)).ToArray() : null; }
        public bool Contains(Point3d p) => Contains(p, false);
        public bool Contains(Point3d p, bool strict) => strict
            ? min.X < p.X && p.X < max.X && min.Y < p.Y && p.Y < max.Y && min.Z < p.Z && p.Z < max.Z
            : min.X <= p.X && p.X <= max.X && min.Y <= p.Y && p.Y <= max.Y && min.Z <= p.Z && p.Z <= max.Z;
        public void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!IsValid) { min = max = p; return; }
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.min); Union(other.max);
        }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
        public void Inflate(double amount) { if (IsValid) { var v = new Vector3d(amount, amount, amount); min -= v; max += v; } }
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            this = new BoundingBox(GetCorners(), xform);
            return true;
        }
        public Point3d ClosestPoint(Point3d p) => new Point3d(Math.Max(min.X, Math.Min(max.X, p.X)), Math.Max(min.Y, Math.Min(max.Y, p.Y)), Math.Max(min.Z, Math.Min(max.Z, p.Z)));
        public override string ToString() => $"{min} - {max}";
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Box
    {
        Plane plane; Interval x, y, z;
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { plane = basePlane; x = xSize; y = ySize; z = zSize; }
        public Box(BoundingBox bbox) : this(Plane.WorldXY, new Interval(bbox.Min.X, bbox.Max.X), new Interval(bbox.Min.Y, bbox.Max.Y), new Interval(bbox.Min.Z, bbox.Max.Z)) { }
        public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);
        public Plane Plane { get => plane; set => plane = value; }
        public Interval X { get => x; set => x = value; }
        public Interval Y { get => y; set => y = value; }
        public Interval Z { get => z; set => z = value; }
        public bool IsValid => plane.IsValid && x.IsValid && y.IsValid && z.IsValid;
        public Point3d Center => plane.PointAt(x.Mid, y.Mid, z.Mid);
        public double Volume => Math.Abs(x.Length * y.Length * z.Length);
        public Point3d PointAt(double x, double y, double z) => plane.PointAt(this.x.ParameterAt(x), this.y.ParameterAt(y), this.z.ParameterAt(z));
        public Point3d[] GetCorners() => new[] { PointAt(0, 0, 0), PointAt(1, 0, 0), PointAt(1, 1, 0), PointAt(0, 1, 0), PointAt(0, 0, 1), PointAt(1, 0, 1), PointAt(1, 1, 1), PointAt(0, 1, 1) };
        public BoundingBox BoundingBox => new BoundingBox(GetCorners());
        public bool Transform(Transform xform)
        {
            var c = GetCorners(); for (int i = 0; i < c.Length; i++) c[i] = xform * c[i];
            var pl = new Plane(c[0], c[1] - c[0], c[3] - c[0]);
            if (!pl.IsValid) return false;
            plane = pl;
            x = new Interval(0, c[0].DistanceTo(c[1])); y = new Interval(0, c[0].DistanceTo(c[3]));
            z = new Interval(0, (c[4] - c[0]) * pl.ZAxis);
            return true;
        }
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Line : IEquatable<Line>
    {
        Point3d from, to;
        public Line(Point3d from, Point3d to) { this.from = from; this.to = to; }
        public Line(Point3d start, Vector3d span) : this(start, start + span) { }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
        public Point3d From { get => from; set => from = value; }
        public Point3d To { get => to; set => to = value; }
        public bool IsValid => from.IsValid && to.IsValid && from != to;
        public double Length => from.DistanceTo(to);
        public Vector3d Direction => to - from;
        public Vector3d UnitTangent { get { var v = Direction; v.Unitize(); return v; } }
        public BoundingBox BoundingBox => new BoundingBox(new[] { from, to });
        public Point3d PointAt(double t) => from + (to - from) * t;
        public double ClosestParameter(Point3d p) { var d = Direction; double l2 = d.SquareLength; return l2 > 0 ? ((p - from) * d) / l2 : 0; }
        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(p);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }
        public double DistanceTo(Point3d p, bool limitToFiniteSegment) => p.DistanceTo(ClosestPoint(p, limitToFiniteSegment));
        public bool Transform(Transform xform) { from = xform * from; to = xform * to; return true; }
        public void Flip() { var t = from; from = to; to = t; }
        public bool Extend(double startLength, double endLength)
        {
            var u = UnitTangent; from -= u * startLength; to += u * endLength; return true;
        }
        public NurbsCurve ToNurbsCurve() => new LineCurve(this).ToNurbsCurve();
        public static bool operator ==(Line a, Line b) => a.from == b.from && a.to == b.to;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => from.GetHashCode() ^ (to.GetHashCode() * 397);
        public override string ToString() => $"{from},{to}";
    }

    // An arc: plane origin is the centre, angles are measured from the plane's X axis towards its Y axis.
    [JsonObject(MemberSerialization.Fields)]
    public struct Arc : IEquatable<Arc>
    {
        Plane plane; double radius; Interval angle;
        public Arc(Plane plane, double radius, double angleRadians) { this.plane = plane; this.radius = radius; angle = new Interval(0, angleRadians); }
        public Arc(Plane plane, Point3d center, double radius, double angleRadians) : this(plane, radius, angleRadians) { this.plane.Origin = center; }
        public Arc(Circle circle, double angleRadians) : this(circle.Plane, circle.Radius, angleRadians) { }
        public Arc(Circle circle, Interval angleIntervalRadians) : this(circle.Plane, circle.Radius, 0) { angle = angleIntervalRadians; }
        public Arc(Point3d startPoint, Vector3d tangentAtStart, Point3d endPoint)
        {
            this = Unset;
            var z = Vector3d.CrossProduct(tangentAtStart, endPoint - startPoint);
            var y = tangentAtStart;
            if (!z.Unitize() || !y.Unitize()) return;
            var x = Vector3d.CrossProduct(y, z);
            var d = endPoint - startPoint;
            double r = -d.SquareLength / (2 * (d * x));
            var c = startPoint - x * r;
            plane = new Plane(c, x, y); radius = r;
            angle = new Interval(0, Sweep(plane, endPoint));
        }
        public Arc(Point3d pointA, Point3d pointB, Point3d pointC)
        {
            this = Unset;
            Vector3d u = pointB - pointA, v = pointC - pointA, w = Vector3d.CrossProduct(u, v);
            if (w.SquareLength < 1e-24) return;
            var c = pointA + Vector3d.CrossProduct(u.SquareLength * v - v.SquareLength * u, w) / (2 * w.SquareLength);
            var x = pointA - c;
            plane = new Plane(c, x, Vector3d.CrossProduct(w, x)); radius = x.Length;
            angle = new Interval(0, Sweep(plane, pointC));
        }
        static double Sweep(Plane pl, Point3d end)
        {
            var e = end - pl.Origin;
            double a = Math.Atan2(e * pl.YAxis, e * pl.XAxis);
            return a <= 1e-12 ? a + 2 * Math.PI : a;
        }
        public static Arc Unset => new Arc(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => plane.IsValid && radius > 0 && angle.Length > 0 && angle.Length <= 2 * Math.PI + 1e-12;
        public bool IsCircle => Math.Abs(Math.Abs(angle.Length) - 2 * Math.PI) < 1e-12;
        public Plane Plane { get => plane; set => plane = value; }
        public Point3d Center { get => plane.Origin; set => plane.Origin = value; }
        public double Radius { get => radius; set => radius = value; }
        public double Diameter { get => 2 * radius; set => radius = value / 2; }
        public Interval AngleDomain { get => angle; set => angle = value; }
        public double StartAngle { get => angle.T0; set => angle.T0 = value; }
        public double EndAngle { get => angle.T1; set => angle.T1 = value; }
        public double Angle { get => angle.Length; set => angle.T1 = angle.T0 + value; }
        public double AngleDegrees { get => RhinoMath.ToDegrees(angle.Length); set => Angle = RhinoMath.ToRadians(value); }
        public double Length => Math.Abs(angle.Length * radius);
        public double Circumference => 2 * Math.PI * radius;
        public Point3d StartPoint => PointAt(angle.T0);
        public Point3d MidPoint => PointAt(angle.Mid);
        public Point3d EndPoint => PointAt(angle.T1);
        public Point3d PointAt(double t) => plane.Origin + plane.XAxis * (radius * Math.Cos(t)) + plane.YAxis * (radius * Math.Sin(t));
        public Vector3d TangentAt(double t) => plane.YAxis * Math.Cos(t) - plane.XAxis * Math.Sin(t);
        public double ClosestParameter(Point3d p)
        {
            var e = p - plane.Origin;
            double a = Math.Atan2(e * plane.YAxis, e * plane.XAxis);
            while (a < angle.T0) a += 2 * Math.PI;
            while (a > angle.T0 + 2 * Math.PI) a -= 2 * Math.PI;
            if (a <= angle.T1) return a;
            // outside the arc: nearest end
            return PointAt(angle.T0).DistanceTo(p) <= PointAt(angle.T1).DistanceTo(p) ? angle.T0 : angle.T1;
        }
        public Point3d ClosestPoint(Point3d p) => PointAt(ClosestParameter(p));
        public BoundingBox BoundingBox()
        {
            var bb = new BoundingBox(new[] { StartPoint, EndPoint });
            for (int i = 0; i < 3; i++)
            {
                var e = i == 0 ? Vector3d.XAxis : i == 1 ? Vector3d.YAxis : Vector3d.ZAxis;
                double a0 = Math.Atan2(plane.YAxis * e, plane.XAxis * e);
                for (int k = -4; k <= 4; k++)
                {
                    double a = a0 + k * Math.PI;
                    if (a > angle.T0 && a < angle.T1) bb.Union(PointAt(a));
                }
            }
            return bb;
        }
        public bool Transform(Transform xform)
        {
            var c = xform * plane.Origin;
            double r = (xform * (plane.Origin + plane.XAxis * radius)).DistanceTo(c);
            if (!plane.Transform(xform)) return false;
            radius = r;
            return true;
        }
        public bool Reverse()
        {
            plane.YAxis = -plane.YAxis; plane.ZAxis = -plane.ZAxis;
            angle = new Interval(-angle.T1, -angle.T0);
            return true;
        }
        public NurbsCurve ToNurbsCurve() => new ArcCurve(this).ToNurbsCurve();
        public static bool operator ==(Arc a, Arc b) => a.plane == b.plane && a.radius == b.radius && a.angle == b.angle;
        public static bool operator !=(Arc a, Arc b) => !(a == b);
        public bool Equals(Arc other) => this == other;
        public override bool Equals(object obj) => obj is Arc a && this == a;
        public override int GetHashCode() => plane.GetHashCode() ^ radius.GetHashCode() ^ angle.GetHashCode();
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Circle
    {
        Plane plane; double radius;
        public Circle(Plane plane, double radius) { this.plane = plane; this.radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
        public Circle(Plane plane, Point3d center, double radius) : this(plane, radius) { this.plane.Origin = center; }
        public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);
        public Plane Plane { get => plane; set => plane = value; }
        public Point3d Center { get => plane.Origin; set => plane.Origin = value; }
        public Vector3d Normal => plane.ZAxis;
        public double Radius { get => radius; set => radius = value; }
        public double Diameter { get => 2 * radius; set => radius = value / 2; }
        public double Circumference => 2 * Math.PI * radius;
        public bool IsValid => plane.IsValid && radius > 0;
        public Point3d PointAt(double t) => new Arc(plane, radius, 2 * Math.PI).PointAt(t);
        public Vector3d TangentAt(double t) => new Arc(plane, radius, 2 * Math.PI).TangentAt(t);
        public bool ClosestParameter(Point3d p, out double t) { t = new Arc(plane, radius, 2 * Math.PI).ClosestParameter(p); return true; }
        public Point3d ClosestPoint(Point3d p) => new Arc(plane, radius, 2 * Math.PI).ClosestPoint(p);
        public BoundingBox BoundingBox => new Arc(plane, radius, 2 * Math.PI).BoundingBox();
        public bool Transform(Transform xform) { var a = new Arc(plane, radius, 2 * Math.PI); if (!a.Transform(xform)) return false; plane = a.Plane; radius = a.Radius; return true; }
        public NurbsCurve ToNurbsCurve() => new ArcCurve(this).ToNurbsCurve();
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Rectangle3d
    {
        Plane plane; Interval x, y;
        public Rectangle3d(Plane plane, Interval width, Interval height) { this.plane = plane; x = width; y = height; }
        public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }
        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            this.plane = plane;
            plane.ClosestParameter(cornerA, out double s0, out double t0);
            plane.ClosestParameter(cornerB, out double s1, out double t1);
            x = new Interval(s0, s1); y = new Interval(t0, t1);
        }
        public static Rectangle3d Unset => new Rectangle3d(Plane.Unset, Interval.Unset, Interval.Unset);
        public Plane Plane { get => plane; set => plane = value; }
        public Interval X { get => x; set => x = value; }
        public Interval Y { get => y; set => y = value; }
        public double Width => Math.Abs(x.Length);
        public double Height => Math.Abs(y.Length);
        public double Area => Width * Height;
        public double Circumference => 2 * (Width + Height);
        public bool IsValid => plane.IsValid && x.IsValid && y.IsValid;
        public Point3d Center => plane.PointAt(x.Mid, y.Mid);
        public Point3d Corner(int index)
        {
            switch (index)
            {
                case 0: return plane.PointAt(x.T0, y.T0);
                case 1: return plane.PointAt(x.T1, y.T0);
                case 2: return plane.PointAt(x.T1, y.T1);
                case 3: return plane.PointAt(x.T0, y.T1);
                default: return Point3d.Unset;
            }
        }
        public Point3d PointAt(double u, double v) => plane.PointAt(u, v);
        public BoundingBox BoundingBox => new BoundingBox(new[] { Corner(0), Corner(1), Corner(2), Corner(3) });
        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
        public NurbsCurve ToNurbsCurve() => ToPolyline().ToNurbsCurve();
        public bool Transform(Transform xform)
        {
            Point3d a = xform * Corner(0), b = xform * Corner(2);
            if (!plane.Transform(xform)) return false;
            plane.ClosestParameter(a, out double s0, out double t0);
            plane.ClosestParameter(b, out double s1, out double t1);
            x = new Interval(s0, s1); y = new Interval(t0, t1);
            return true;
        }
    }

    public class Polyline : Point3dList
    {
        public Polyline() { }
        /// <summary>
        /// The capacity argument is ignored in this stub, whereas RhinoCommon reserves that much
        /// room. The list starts empty in both.
        /// </summary>
        public Polyline(int initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
        /// <summary>
        /// This stub only checks for at least two points. RhinoCommon also rejects polylines that
        /// contain invalid points or zero-length segments, so a polyline with repeated points is
        /// valid here but not there.
        /// </summary>
        public bool IsValid => Count >= 2;
        public bool IsClosed => Count >= 4 && First.EpsilonEquals(Last, RhinoMath.ZeroTolerance);
        public int SegmentCount => Math.Max(0, Count - 1);
        public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; } }
        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
        public Line[] GetSegments() => Count < 2 ? null : Enumerable.Range(0, Count - 1).Select(SegmentAt).ToArray();
        public Point3d PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(Count - 2, (int)Math.Floor(t)));
            return SegmentAt(i).PointAt(t - i);
        }
        public double ClosestParameter(Point3d p)
        {
            double best = double.MaxValue, bt = 0;
            for (int i = 0; i + 1 < Count; i++)
            {
                var s = SegmentAt(i);
                double t = Math.Max(0, Math.Min(1, s.ClosestParameter(p))), d = s.PointAt(t).DistanceTo(p);
                if (d < best) { best = d; bt = i + t; }
            }
            return bt;
        }
        public Point3d ClosestPoint(Point3d p) => PointAt(ClosestParameter(p));
        /// <summary>
        /// This stub takes the plain average of the vertices, so a repeated point counts twice.
        /// RhinoCommon weights each segment's midpoint by the segment's length. The two results
        /// differ whenever the segments have unequal lengths or the polyline is closed, because the
        /// closing point repeats the first.
        /// </summary>
        public Point3d CenterPoint() => Count == 0 ? Point3d.Unset : this.Aggregate(Point3d.Origin, (a, b) => a + b) / Count;
        public Polyline Duplicate() => new Polyline(this);
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        public NurbsCurve ToNurbsCurve() => ToPolylineCurve().ToNurbsCurve();
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct MeshFace : IEquatable<MeshFace>
    {
        int a, b, c, d;
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { this.a = a; this.b = b; this.c = c; this.d = d; }
        public int A { get => a; set => a = value; }
        public int B { get => b; set => b = value; }
        public int C { get => c; set => c = value; }
        public int D { get => d; set => d = value; }
        public bool IsTriangle => c == d;
        public bool IsQuad => c != d;
        public int this[int index]
        {
            get => index == 0 ? a : index == 1 ? b : index == 2 ? c : index == 3 ? d : throw new IndexOutOfRangeException();
            set { if (index == 0) a = value; else if (index == 1) b = value; else if (index == 2) c = value; else if (index == 3) d = value; else throw new IndexOutOfRangeException(); }
        }
        public bool IsValid() => a >= 0 && b >= 0 && c >= 0 && d >= 0 && a != b && b != c && c != a && (IsTriangle || (d != a && d != b));
        public MeshFace Flip() => IsTriangle ? new MeshFace(a, c, b) : new MeshFace(a, d, c, b);
        public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);
        public bool Equals(MeshFace o) => a == o.a && b == o.b && c == o.c && d == o.d;
        public override bool Equals(object obj) => obj is MeshFace f && Equals(f);
        public override int GetHashCode() => a ^ (b << 8) ^ (c << 16) ^ (d << 24);
        public override string ToString() => IsTriangle ? $"T({a}, {b}, {c})" : $"Q({a}, {b}, {c}, {d})";
    }
}
