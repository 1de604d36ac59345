// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: RhinoMath, points, vectors,
// intervals, RhinoList<T>/Point3dList and small enums/structs of Rhino.Geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385000000e-8;
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// Has no members in this stub, unlike RhinoCommon, whose Intersection class offers static
    /// methods for intersecting curves, surfaces, meshes, lines and planes.
    /// </summary>
    public static class Intersection { }
}

namespace Rhino.Collections
{
    public class RhinoList<T> : IList<T>, IReadOnlyList<T>
    {
        protected List<T> items = new List<T>();
        public RhinoList() { }
        public RhinoList(IEnumerable<T> collection) { items.AddRange(collection); }
        public int Count => items.Count;
        public bool IsReadOnly => false;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T First => items.Count > 0 ? items[0] : default(T);
        public T Last => items.Count > 0 ? items[items.Count - 1] : default(T);
        public void Reverse() => items.Reverse();
        public void Add(T item) => items.Add(item);
        public void AddRange(IEnumerable<T> collection) => items.AddRange(collection);
        public void Insert(int index, T item) => items.Insert(index, item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public bool Remove(T item) => items.Remove(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public T[] ToArray() => items.ToArray();
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Point3dList : RhinoList<Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Point3d> points) : base(points) { }
        public BoundingBox BoundingBox => new BoundingBox(items);
        public void Transform(Transform xform) { for (int i = 0; i < items.Count; i++) items[i] = xform * items[i]; }
    }
}

namespace Rhino.Geometry
{
    [JsonObject(MemberSerialization.Fields)]
    public struct Point3d : IEquatable<Point3d>, IComparable<Point3d>
    {
        double x, y, z;
        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Point3d(Point3d point) : this(point.x, point.y, point.z) { }
        public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
        public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }
        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }
        public double Z { get => z; set => z = value; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(x) && RhinoMath.IsValidDouble(y) && RhinoMath.IsValidDouble(z);
        public double DistanceTo(Point3d other) => (this - other).Length;
        public double DistanceToSquared(Point3d other) => (this - other).SquareLength;
        public void Transform(Transform xform) { this = xform * this; }
        public bool EpsilonEquals(Point3d other, double epsilon) => Math.Abs(x - other.x) <= epsilon && Math.Abs(y - other.y) <= epsilon && Math.Abs(z - other.z) <= epsilon;
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.x + v.X, p.y + v.Y, p.z + v.Z);
        public static Point3d operator +(Vector3d v, Point3d p) => p + v;
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.x - v.X, p.y - v.Y, p.z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Point3d operator -(Point3d p) => new Point3d(-p.x, -p.y, -p.z);
        public static Point3d operator *(Point3d p, double t) => new Point3d(p.x * t, p.y * t, p.z * t);
        public static Point3d operator *(double t, Point3d p) => p * t;
        public static Point3d operator /(Point3d p, double t) => new Point3d(p.x / t, p.y / t, p.z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.x, p.y, p.z);
        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        public int CompareTo(Point3d o) => x != o.x ? x.CompareTo(o.x) : y != o.y ? y.CompareTo(o.y) : z.CompareTo(o.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z);
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Point3f : IEquatable<Point3f>
    {
        float x, y, z;
        public Point3f(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }
        public float Z { get => z; set => z = value; }
        public static Point3f Origin => new Point3f(0, 0, 0);
        public double DistanceTo(Point3f other) => ((Point3d)this).DistanceTo(other);
        public void Transform(Transform xform) { this = (Point3f)(xform * (Point3d)this); }
        public static explicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
        public static bool operator ==(Point3f a, Point3f b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Point3f a, Point3f b) => !(a == b);
        public bool Equals(Point3f other) => this == other;
        public override bool Equals(object obj) => obj is Point3f p && this == p;
        public override int GetHashCode() => ((Point3d)this).GetHashCode();
        public override string ToString() => ((Point3d)this).ToString();
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Point2d : IEquatable<Point2d>
    {
        double x, y;
        public Point2d(double x, double y) { this.x = x; this.y = y; }
        public Point2d(Point2d point) : this(point.x, point.y) { }
        public Point2d(Point3d point) : this(point.X, point.Y) { }
        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }
        public static Point2d Origin => new Point2d(0, 0);
        public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(x) && RhinoMath.IsValidDouble(y);
        public double DistanceTo(Point2d other) => Math.Sqrt((x - other.x) * (x - other.x) + (y - other.y) * (y - other.y));
        public void Transform(Transform xform) { var p = xform * new Point3d(x, y, 0); x = p.X; y = p.Y; }
        public static Point2d operator +(Point2d a, Point2d b) => new Point2d(a.x + b.x, a.y + b.y);
        public static Point2d operator -(Point2d a, Point2d b) => new Point2d(a.x - b.x, a.y - b.y);
        public static Point2d operator *(Point2d p, double t) => new Point2d(p.x * t, p.y * t);
        public static Point2d operator /(Point2d p, double t) => new Point2d(p.x / t, p.y / t);
        public static bool operator ==(Point2d a, Point2d b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public bool Equals(Point2d other) => this == other;
        public override bool Equals(object obj) => obj is Point2d p && this == p;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", x, y);
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Vector3d : IEquatable<Vector3d>
    {
        double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3d(Vector3d vector) : this(vector.x, vector.y, vector.z) { }
        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
        public Vector3d(Vector3f vector) : this(vector.X, vector.Y, vector.Z) { }
        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }
        public double Z { get => z; set => z = value; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Length => Math.Sqrt(x * x + y * y + z * z);
        public double SquareLength => x * x + y * y + z * z;
        public bool IsValid => RhinoMath.IsValidDouble(x) && RhinoMath.IsValidDouble(y) && RhinoMath.IsValidDouble(z);
        public bool IsZero => x == 0 && y == 0 && z == 0;
        public bool IsTiny(double tolerance = RhinoMath.ZeroTolerance) => Math.Abs(x) <= tolerance && Math.Abs(y) <= tolerance && Math.Abs(z) <= tolerance;
        public bool IsUnitVector => Math.Abs(Length - 1) <= RhinoMath.SqrtEpsilon;
        public bool Unitize()
        {
            double l = Length;
            if (l <= 0 || !IsValid) return false;
            x /= l; y /= l; z /= l;
            return true;
        }
        public bool Reverse() { x = -x; y = -y; z = -z; return true; }
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (rotationAxis.IsTiny()) return false;
            this = Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin) * this;
            return true;
        }
        public void Transform(Transform xform) { this = xform * this; }
        public bool PerpendicularTo(Vector3d other)
        {
            // a vector perpendicular to other, of the same length as other
            Vector3d a = Math.Abs(other.x) <= Math.Abs(other.y) && Math.Abs(other.x) <= Math.Abs(other.z) ? XAxis : Math.Abs(other.y) <= Math.Abs(other.z) ? YAxis : ZAxis;
            Vector3d p = CrossProduct(other, a);
            if (!p.Unitize()) return false;
            this = p * other.Length;
            return true;
        }
        public int IsParallelTo(Vector3d other, double angleTolerance = Math.PI / 180)
        {
            double la = Length, lb = other.Length;
            if (la <= 0 || lb <= 0) return 0;
            double c = (this * other) / (la * lb), ct = Math.Cos(angleTolerance);
            return c >= ct ? 1 : c <= -ct ? -1 : 0;
        }
        public bool IsPerpendicularTo(Vector3d other, double angleTolerance = Math.PI / 180)
        {
            double la = Length, lb = other.Length;
            return la > 0 && lb > 0 && Math.Abs((this * other) / (la * lb)) <= Math.Sin(angleTolerance);
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static double Multiply(Vector3d a, Vector3d b) => a * b;
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1, Math.Min(1, a * b)));
        }
        // Angle from a to b measured counter-clockwise about the normal, in 0..2pi.
        public static double VectorAngle(Vector3d a, Vector3d b, Vector3d normal)
        {
            if (!normal.Unitize()) return RhinoMath.UnsetValue;
            a -= normal * (a * normal);
            b -= normal * (b * normal);
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            double ang = Math.Atan2(CrossProduct(a, b) * normal, a * b);
            return ang < 0 ? ang + 2 * Math.PI : ang;
        }
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane) => VectorAngle(a, b, plane.ZAxis);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.x, -v.y, -v.z);
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.x * t, v.y * t, v.z * t);
        public static Vector3d operator *(double t, Vector3d v) => v * t;
        public static double operator *(Vector3d a, Vector3d b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.x / t, v.y / t, v.z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
        public bool Equals(Vector3d other) => this == other;
        public bool EpsilonEquals(Vector3d other, double epsilon) => Math.Abs(x - other.x) <= epsilon && Math.Abs(y - other.y) <= epsilon && Math.Abs(z - other.z) <= epsilon;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z);
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Vector3f
    {
        float x, y, z;
        public Vector3f(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }
        public float Z { get => z; set => z = value; }
        public static explicit operator Vector3f(Vector3d v) => new Vector3f((float)v.X, (float)v.Y, (float)v.Z);
        public override string ToString() => ((Vector3d)this).ToString();
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct Interval : IEquatable<Interval>
    {
        double t0, t1;
        public Interval(double t0, double t1) { this.t0 = t0; this.t1 = t1; }
        public Interval(Interval other) : this(other.t0, other.t1) { }
        public double T0 { get => t0; set => t0 = value; }
        public double T1 { get => t1; set => t1 = value; }
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Min => Math.Min(t0, t1);
        public double Max => Math.Max(t0, t1);
        public double Mid => (t0 + t1) / 2;
        public double Length => t1 - t0;
        public bool IsValid => RhinoMath.IsValidDouble(t0) && RhinoMath.IsValidDouble(t1);
        public bool IsIncreasing => t0 < t1;
        public bool IsDecreasing => t0 > t1;
        public bool IsSingleton => t0 == t1;
        public bool IncludesParameter(double t) => Min <= t && t <= Max;
        public bool IncludesParameter(double t, bool strict) => strict ? Min < t && t < Max : IncludesParameter(t);
        public double ParameterAt(double normalizedParameter) => t0 + normalizedParameter * (t1 - t0);
        public double NormalizedParameterAt(double t) => t1 == t0 ? 0 : (t - t0) / (t1 - t0);
        public Interval ParameterIntervalAt(Interval normalized) => new Interval(ParameterAt(normalized.t0), ParameterAt(normalized.t1));
        public Interval NormalizedIntervalAt(Interval t) => new Interval(NormalizedParameterAt(t.t0), NormalizedParameterAt(t.t1));
        public void Swap() { var t = t0; t0 = t1; t1 = t; }
        public void Reverse() { var t = t0; t0 = -t1; t1 = -t; }
        public void MakeIncreasing() { if (t0 > t1) Swap(); }
        public static bool operator ==(Interval a, Interval b) => a.t0 == b.t0 && a.t1 == b.t1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public static Interval operator +(Interval a, double t) => new Interval(a.t0 + t, a.t1 + t);
        public static Interval operator -(Interval a, double t) => new Interval(a.t0 - t, a.t1 - t);
        public bool Equals(Interval other) => this == other;
        public override bool Equals(object obj) => obj is Interval i && this == i;
        public override int GetHashCode() => t0.GetHashCode() ^ (t1.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", t0, t1);
    }

    [JsonObject(MemberSerialization.Fields)]
    public class UVInterval
    {
        Interval u, v;
        public UVInterval(Interval u, Interval v) { this.u = u; this.v = v; }
        public Interval U => u;
        public Interval V => v;
    }

    [JsonObject(MemberSerialization.Fields)]
    public struct ComponentIndex
    {
        ComponentIndexType type; int index;
        public ComponentIndex(ComponentIndexType type, int index) { this.type = type; this.index = index; }
        public ComponentIndexType ComponentIndexType => type;
        public int Index => index;
        public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);
        public bool IsUnset => index == -1;
    }

    public enum ComponentIndexType { InvalidType = 0, BrepVertex = 1, BrepEdge = 2, BrepFace = 3, BrepTrim = 4, BrepLoop = 5, MeshVertex = 11, MeshTopologyVertex = 12, MeshTopologyEdge = 13, MeshFace = 14, PolycurveSegment = 404, NoType = 0xFFFFFFF }
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }
    public enum CurveOrientation { Undefined = 0, Clockwise = -1, CounterClockwise = 1 }
    public enum AnnotationType { Unset = 0, Aligned = 1, Angular = 2, Diameter = 3, Radius = 4, Rotated = 5, Ordinate = 6, ArcLen = 7, CenterMark = 8, Text = 9, Leader = 10, Angular3pt = 11 }
    public enum TextJustification { None = 0, Left = 1, Center = 2, Right = 4, Bottom = 65536, Middle = 131072, Top = 262144, BottomLeft = 65537, BottomCenter = 65538, BottomRight = 65540, MiddleLeft = 131073, MiddleCenter = 131074, MiddleRight = 131076, TopLeft = 262145, TopCenter = 262146, TopRight = 262148 }
}
