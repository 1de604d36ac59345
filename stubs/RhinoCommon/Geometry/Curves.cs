// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: CommonObject, GeometryBase and
// the curve classes (LineCurve, ArcCurve, PolylineCurve, PolyCurve, NurbsCurve) with real evaluation,
// trimming, joining and sharp-corner planar offsets. Parameters follow Rhino: a LineCurve runs over
// [0, length], an ArcCurve over its angle domain (radians), a PolylineCurve has one parameter per
// vertex (0, 1, 2, ...), a PolyCurve chains its segments' domains.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    [JsonObject(MemberSerialization.Fields)]
    public abstract class CommonObject : IDisposable
    {
        /// <summary>
        /// The base default reports valid without any check, and the curve classes below override
        /// it only with point-count or domain tests, whereas RhinoCommon runs a full validity test
        /// on the object's data.
        /// </summary>
        public virtual bool IsValid => true;
        /// <summary>
        /// Fixed to false in this stub; in RhinoCommon, geometry obtained from a document object
        /// reports true and is read-only until duplicated.
        /// </summary>
        public bool IsDocumentControlled => false;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// This disposal hook is empty in the stub; in RhinoCommon it frees the native object that
        /// backs the managed wrapper.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    [JsonObject(MemberSerialization.Fields)]
    public abstract class GeometryBase : CommonObject
    {
        Dictionary<string, string> userStrings = new Dictionary<string, string>();
        // Geometry read from a model file is made without its initializers: no user strings there means none.
        [System.Runtime.Serialization.OnDeserialized] void OnRead(System.Runtime.Serialization.StreamingContext c) { if (userStrings == null) userStrings = new Dictionary<string, string>(); }
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var g = Duplicate();
            return g.Transform(xform) ? g.GetBoundingBox(true) : BoundingBox.Empty;
        }
        public BoundingBox GetBoundingBox(Plane plane) => GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
        public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
        {
            var bb = GetBoundingBox(plane);
            worldBox = bb.IsValid ? new Box(plane, new Interval(bb.Min.X, bb.Max.X), new Interval(bb.Min.Y, bb.Max.Y), new Interval(bb.Min.Z, bb.Max.Z)) : Box.Unset;
            return bb;
        }
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
        // Moves every defining point through f (SpaceMorph); false where no point-wise change applies.
        internal virtual bool MorphPoints(Func<Point3d, Point3d> f) => false;
        public virtual GeometryBase Duplicate()
        {
            var g = (GeometryBase)MemberwiseClone();
            g.userStrings = new Dictionary<string, string>(userStrings);
            g.CopyInternals();
            return g;
        }
        // Replaces shared mutable state (lists, nested geometry) with copies after MemberwiseClone.
        protected virtual void CopyInternals() { }
        public bool SetUserString(string key, string value)
        {
            if (key == null) return false;
            if (value == null) userStrings.Remove(key); else userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => key != null && userStrings.TryGetValue(key, out var v) ? v : null;
        public NameValueCollection GetUserStrings()
        {
            var c = new NameValueCollection();
            foreach (var kv in userStrings) c.Add(kv.Key, kv.Value);
            return c;
        }
        public bool DeleteUserString(string key) => userStrings.Remove(key);
        public void DeleteAllUserStrings() => userStrings.Clear();
        public int UserStringCount => userStrings.Count;
    }

    public abstract class Curve : GeometryBase
    {
        internal const double Tiny = 1e-9;
        public abstract Interval Domain { get; set; }
        public abstract Point3d PointAt(double t);
        // Unit tangent in the direction of increasing parameter.
        public abstract Vector3d TangentAt(double t);
        public abstract double GetLength();
        public abstract bool Reverse();
        public abstract NurbsCurve ToNurbsCurve();
        // Sub-curve over [t0, t1] (t0 < t1) whose domain is [t0, t1].
        protected abstract Curve TrimCore(double t0, double t1);
        protected abstract double ClosestParameter(Point3d p);
        // Parameter at the given arc length from the start.
        protected abstract double ParameterAtLength(double length);
        // Points that follow the curve closely enough for orientation, planarity and hatch planes.
        internal abstract List<Point3d> Samples();

        public Curve DuplicateCurve() => (Curve)Duplicate();
        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Vector3d TangentAtEnd => TangentAt(Domain.T1);
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= 1e-6 && GetLength() > 1e-5;
        public virtual int SpanCount => 1;

        public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
        public Curve Trim(double t0, double t1)
        {
            var d = Domain;
            t0 = Math.Max(d.T0, Math.Min(d.T1, t0)); t1 = Math.Max(d.T0, Math.Min(d.T1, t1));
            if (t1 - t0 > Tiny * Math.Max(1, Math.Abs(d.Length))) return TrimCore(t0, t1);
            if (t0 - t1 > Tiny && IsClosed)
            {
                // the piece that passes over the seam
                var j = JoinCurves(new[] { TrimCore(t0, d.T1), TrimCore(d.T0, t1) }, 1e-6);
                return j != null && j.Length == 1 ? j[0] : null;
            }
            return null;
        }
        public Curve[] Split(double t) => Split(new[] { t });
        public Curve[] Split(IEnumerable<double> t)
        {
            var d = Domain;
            var ts = t.Where(x => x > d.T0 + Tiny && x < d.T1 - Tiny).Distinct().OrderBy(x => x).ToList();
            if (ts.Count == 0) return new Curve[0];
            ts.Insert(0, d.T0); ts.Add(d.T1);
            var r = new List<Curve>();
            for (int i = 0; i + 1 < ts.Count; i++) r.Add(TrimCore(ts[i], ts[i + 1]));
            return r.ToArray();
        }
        public bool ClosestPoint(Point3d testPoint, out double t) { t = ClosestParameter(testPoint); return true; }
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            t = ClosestParameter(testPoint);
            return maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance;
        }
        public bool LengthParameter(double segmentLength, out double t)
        {
            double len = GetLength();
            t = Domain.T0;
            if (segmentLength < -Tiny || segmentLength > len + 1e-8 * Math.Max(1, len)) return false;
            t = ParameterAtLength(Math.Max(0, Math.Min(len, segmentLength)));
            return true;
        }
        public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);
        public Point3d PointAtLength(double length) => LengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;
        public Point3d PointAtNormalizedLength(double length) => PointAtLength(length * GetLength());

        public virtual Curve[] DuplicateSegments() => new[] { DuplicateCurve() };
        public virtual bool TryGetPolyline(out Polyline polyline) { polyline = null; return false; }
        /// <summary>
        /// The base version never finds an arc, so a NurbsCurve that traces an arc exactly still
        /// gives false here, while RhinoCommon tests any curve for being an arc within tolerance.
        /// </summary>
        public virtual bool TryGetArc(out Arc arc) { arc = Arc.Unset; return false; }
        /// <summary>
        /// Here only a curve that converts to a two-point polyline counts as linear, so a PolyCurve
        /// made of two collinear lines (three vertices) or a straight degree-3 NurbsCurve gives
        /// false, while RhinoCommon tests the shape geometrically and gives true for both.
        /// </summary>
        public bool IsLinear() => TryGetPolyline(out var p) && p.Count == 2;
        public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance * 1000);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance * 1000);
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset;
            var pts = Samples();
            if (pts.Count < 2) return false;
            var o = pts[0];
            // normal of the (possibly non-convex) polygon (Newell); a line lies in many planes
            var n = Vector3d.Zero;
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d a = pts[i], b = pts[(i + 1) % pts.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (n.Length <= 1e-12 * Math.Max(1, GetLength() * GetLength()))
            {
                // linear: any plane through the line
                var dir = PointAtEnd - PointAtStart;
                if (dir.IsTiny(1e-12)) dir = TangentAtStart;
                if (pts.Any(p => Vector3d.CrossProduct(p - o, dir).Length > tolerance * dir.Length)) return false;
                var perp = new Vector3d();
                if (!perp.PerpendicularTo(dir)) return false;
                plane = new Plane(o, dir, perp);
                return true;
            }
            plane = new Plane(o, n);
            var plc = plane;
            return pts.All(p => Math.Abs(plc.DistanceTo(p)) <= Math.Max(tolerance, 1e-9));
        }
        public CurveOrientation ClosedCurveOrientation() => ClosedCurveOrientation(Vector3d.ZAxis);
        public CurveOrientation ClosedCurveOrientation(Plane plane) => ClosedCurveOrientation(plane.ZAxis);
        public CurveOrientation ClosedCurveOrientation(Vector3d upDirection)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            var pts = Samples();
            var n = Vector3d.Zero;
            for (int i = 0; i < pts.Count; i++) n += Vector3d.CrossProduct((Vector3d)pts[i], (Vector3d)pts[(i + 1) % pts.Count]);
            double a = n * upDirection;
            return Math.Abs(a) < 1e-12 ? CurveOrientation.Undefined : a > 0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
        }

        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            var pts = new List<Point3d>();
            foreach (var seg in DuplicateSegments())
            {
                List<Point3d> sp;
                if (seg is ArcCurve ac)
                {
                    var arc = ac.Arc;
                    double ang = Math.Abs(arc.Angle);
                    int n = 1;
                    if (angleTolerance > 0) n = Math.Max(n, (int)Math.Ceiling(ang / angleTolerance - 1e-9));
                    if (tolerance > 0 && tolerance < arc.Radius) n = Math.Max(n, (int)Math.Ceiling(ang / (2 * Math.Acos(1 - tolerance / arc.Radius)) - 1e-9));
                    if (maximumLength > 0) n = Math.Max(n, (int)Math.Ceiling(arc.Length / maximumLength - 1e-9));
                    if (angleTolerance <= 0 && tolerance <= 0 && maximumLength <= 0) n = Math.Max(n, (int)Math.Ceiling(ang / (Math.PI / 24)));
                    var d = seg.Domain;
                    sp = Enumerable.Range(0, n + 1).Select(i => seg.PointAt(d.ParameterAt((double)i / n))).ToList();
                }
                else if (seg.TryGetPolyline(out var pl)) sp = pl.ToList();
                else sp = seg.Samples();
                if (maximumLength > 0 && !(seg is ArcCurve))
                {
                    var dense = new List<Point3d> { sp[0] };
                    for (int i = 1; i < sp.Count; i++)
                    {
                        int n = Math.Max(1, (int)Math.Ceiling(sp[i - 1].DistanceTo(sp[i]) / maximumLength - 1e-9));
                        for (int k = 1; k <= n; k++) dense.Add(sp[i - 1] + (sp[i] - sp[i - 1]) * ((double)k / n));
                    }
                    sp = dense;
                }
                foreach (var p in sp)
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > Math.Max(minimumLength, Tiny)) pts.Add(p);
            }
            if (IsClosed && pts.Count > 1) pts[pts.Count - 1] = pts[0];
            return new PolylineCurve(pts);
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            double tol = Math.Max(joinTolerance, 1e-6);
            var pool = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var used = new bool[pool.Count];
            var result = new List<Curve>();
            for (int i = 0; i < pool.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var chain = new List<Curve> { pool[i] };
                for (int side = 0; side < 2; side++)
                {
                    while (!(chain.Count == 1 ? chain[0].IsClosed : chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= tol))
                    {
                        var end = side == 0 ? chain[chain.Count - 1].PointAtEnd : chain[0].PointAtStart;
                        int best = -1; bool flip = false; double bd = tol;
                        for (int j = 0; j < pool.Count; j++)
                        {
                            if (used[j]) continue;
                            double ds = pool[j].PointAtStart.DistanceTo(end), de = pool[j].PointAtEnd.DistanceTo(end);
                            bool matchFlip = side == 0 ? de < ds : ds < de;
                            double dm = Math.Min(ds, de);
                            if (dm <= bd && (!matchFlip || !preserveDirection)) { bd = dm; best = j; flip = matchFlip; }
                        }
                        if (best < 0) break;
                        used[best] = true;
                        if (flip) pool[best].Reverse();
                        if (side == 0) chain.Add(pool[best]); else chain.Insert(0, pool[best]);
                    }
                }
                result.Add(Chain(chain));
            }
            return result.ToArray();
        }

        static bool IsPolylineLike(Curve c) => c is LineCurve || c is PolylineCurve || (c is NurbsCurve n && n.Degree == 1);

        // Builds one curve from pieces that follow each other end to start.
        internal static Curve Chain(List<Curve> chain)
        {
            if (chain.Count == 1) return chain[0];
            if (chain.All(IsPolylineLike))
            {
                var pts = new Polyline();
                foreach (var c in chain)
                {
                    c.TryGetPolyline(out var pl);
                    foreach (var p in pl) if (pts.Count == 0 || pts.Last.DistanceTo(p) > Tiny) pts.Add(p);
                }
                if (pts.Count > 2 && pts.First.DistanceTo(pts.Last) <= 1e-6) pts[pts.Count - 1] = pts.First;
                return new PolylineCurve(pts);
            }
            var pc = new PolyCurve();
            foreach (var c in chain) pc.Append(c);
            return pc;
        }

        /// <summary>
        /// This stub ignores both tolerance and cornerStyle and always builds sharp corners,
        /// whereas RhinoCommon honours the Round, Smooth and Chamfer styles. It gives null for any
        /// segment that is not a line, an arc or polyline-like (for example a degree-3 NurbsCurve),
        /// while RhinoCommon offsets general curves. It also never returns more than one curve,
        /// though RhinoCommon may return several.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // Each segment is offset on its own (positive distance to the right of the direction of
            // travel, seen from the plane normal); neighbours are then extended or cut to meet.
            var pieces = new List<Curve>();
            foreach (var s in DuplicateSegments())
            {
                if (s is LineCurve || s is ArcCurve) pieces.Add(s);
                else if (s.TryGetPolyline(out var pl)) pieces.AddRange(pl.GetSegments().Select(l => (Curve)new LineCurve(l)));
                else return null;
            }
            if (pieces.Count == 0) return null;
            var n = plane.ZAxis;
            var off = new List<OffsetPiece>();
            foreach (var c in pieces)
            {
                if (c is LineCurve lc)
                {
                    var side = Vector3d.CrossProduct(lc.Line.Direction, n);
                    if (!side.Unitize()) return null;
                    off.Add(new OffsetPiece { Start = lc.Line.From + side * distance, End = lc.Line.To + side * distance });
                }
                else
                {
                    var ac = (ArcCurve)c;
                    var arc = ac.Arc;
                    var side = Vector3d.CrossProduct(arc.TangentAt(arc.StartAngle), n);
                    double r = arc.Radius + ((side * (arc.Center - arc.StartPoint)) > 0 ? -distance : distance);
                    if (r <= Tiny) return null;
                    arc.Radius = r;
                    off.Add(new OffsetPiece { IsArc = true, Center = arc.Center, Radius = r, Normal = arc.Plane.ZAxis, Start = arc.StartPoint, End = arc.EndPoint });
                }
            }
            bool closed = IsClosed && off.Count > 1;
            for (int i = 0; i < off.Count - (closed ? 0 : 1); i++)
            {
                var a = off[i]; var b = off[(i + 1) % off.Count];
                var corner = a.End.DistanceTo(b.Start) <= 1e-9 ? a.End : Meet(plane, a, b);
                a.End = corner; b.Start = corner;
            }
            var result = new List<Curve>();
            for (int i = 0; i < off.Count; i++)
            {
                var o = off[i];
                Curve c;
                if (o.IsArc)
                {
                    var x = o.Start - o.Center;
                    var pl = new Plane(o.Center, x, Vector3d.CrossProduct(o.Normal, x));
                    var e = o.End - o.Center;
                    double sweep = Math.Atan2(e * pl.YAxis, e * pl.XAxis);
                    if (sweep <= 1e-12) sweep += 2 * Math.PI;
                    c = new ArcCurve(new Arc(pl, o.Radius, sweep));
                }
                else c = new LineCurve(new Line(o.Start, o.End));
                if (pieces[i].Domain.IsIncreasing) c.Domain = pieces[i].Domain;
                result.Add(c);
            }
            Curve joined;
            if (this is PolylineCurve && result.Count > 1)
            {
                // keep the vertex parameters of the input
                var pts = new List<Point3d> { result[0].PointAtStart };
                pts.AddRange(result.Select(c => c.PointAtEnd));
                if (closed) pts[pts.Count - 1] = pts[0];
                var ts = new List<double> { pieces[0].Domain.T0 };
                ts.AddRange(pieces.Select(c => c.Domain.T1));
                joined = new PolylineCurve(pts, ts);
            }
            else
            {
                joined = Chain(result);
                if (Domain.IsIncreasing) joined.Domain = Domain;
            }
            return new[] { joined };
        }

        class OffsetPiece
        {
            public bool IsArc; public Point3d Start, End, Center; public double Radius; public Vector3d Normal;
        }

        // Corner where two offset pieces (lines or circles) meet, found in plane coordinates.
        static Point3d Meet(Plane plane, OffsetPiece a, OffsetPiece b)
        {
            var refPt = (a.End + b.Start) * 0.5;
            double h = plane.DistanceTo(refPt);
            Func<Point3d, Vector3d> P2 = p => { plane.ClosestParameter(p, out double s, out double t); return new Vector3d(s, t, 0); };
            Func<Vector3d, Point3d> P3 = v => plane.PointAt(v.X, v.Y, h);
            var r = P2(refPt);
            var cand = new List<Vector3d>();
            if (!a.IsArc && !b.IsArc)
            {
                Vector3d p = P2(a.Start), d1 = P2(a.End) - p, q = P2(b.Start), d2 = P2(b.End) - q;
                double den = d1.X * d2.Y - d1.Y * d2.X;
                if (Math.Abs(den) > 1e-12 * d1.Length * d2.Length)
                {
                    double u = ((q.X - p.X) * d2.Y - (q.Y - p.Y) * d2.X) / den;
                    cand.Add(p + d1 * u);
                }
            }
            else if (a.IsArc && b.IsArc)
            {
                Vector3d c1 = P2(a.Center), c2 = P2(b.Center);
                double d = (c2 - c1).Length;
                if (d > 1e-12)
                {
                    double x = (d * d + a.Radius * a.Radius - b.Radius * b.Radius) / (2 * d), y2 = a.Radius * a.Radius - x * x;
                    if (y2 >= 0)
                    {
                        var ex = (c2 - c1) / d; var ey = new Vector3d(-ex.Y, ex.X, 0); double y = Math.Sqrt(y2);
                        cand.Add(c1 + ex * x + ey * y); cand.Add(c1 + ex * x - ey * y);
                    }
                }
            }
            else
            {
                var ln = a.IsArc ? b : a; var ci = a.IsArc ? a : b;
                Vector3d p = P2(ln.Start), d = P2(ln.End) - p, c = P2(ci.Center);
                double A = d * d, B = 2 * (d * (p - c)), C = (p - c) * (p - c) - ci.Radius * ci.Radius, disc = B * B - 4 * A * C;
                if (A > 0 && disc >= 0)
                {
                    double sq = Math.Sqrt(disc);
                    cand.Add(p + d * ((-B + sq) / (2 * A))); cand.Add(p + d * ((-B - sq) / (2 * A)));
                }
            }
            if (cand.Count == 0) return refPt;
            return P3(cand.OrderBy(v => (v - r).Length).First());
        }

        // Uniform parameter samples, used by the numeric defaults.
        internal List<Point3d> UniformSamples(int count)
        {
            var d = Domain;
            return Enumerable.Range(0, count + 1).Select(i => PointAt(d.ParameterAt((double)i / count))).ToList();
        }
    }

    public class LineCurve : Curve
    {
        Line line; Interval dom;
        [JsonConstructor] protected LineCurve() { }
        public LineCurve(Line line) { this.line = line; dom = new Interval(0, line.Length); }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(Line line, double t0, double t1) { this.line = line; dom = new Interval(t0, t1); }
        public Line Line { get => line; set => line = value; }
        public override bool IsValid => line.IsValid && dom.IsIncreasing;
        public override Interval Domain { get => dom; set { if (value.IsIncreasing) dom = value; } }
        public override bool IsClosed => false;
        public override Point3d PointAt(double t) => line.PointAt(dom.NormalizedParameterAt(t));
        public override Vector3d TangentAt(double t) => line.UnitTangent;
        public override double GetLength() => line.Length;
        protected override Curve TrimCore(double t0, double t1) => new LineCurve(new Line(PointAt(t0), PointAt(t1)), t0, t1);
        protected override double ClosestParameter(Point3d p) => dom.ParameterAt(Math.Max(0, Math.Min(1, line.ClosestParameter(p))));
        protected override double ParameterAtLength(double length) => dom.ParameterAt(line.Length > 0 ? length / line.Length : 0);
        internal override List<Point3d> Samples() => new List<Point3d> { line.From, line.To };
        public override bool Reverse() { line.Flip(); dom.Reverse(); return true; }
        public override bool Transform(Transform xform) => line.Transform(xform);
        internal override bool MorphPoints(Func<Point3d, Point3d> f) { line = new Line(f(line.From), f(line.To)); return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => line.BoundingBox;
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(new[] { line.From, line.To }); return true; }
        public override NurbsCurve ToNurbsCurve() => new NurbsCurve(1, new[] { line.From, line.To }, null, new[] { dom.T0, dom.T1 });
    }

    public class ArcCurve : Curve
    {
        Arc arc; Interval dom;
        [JsonConstructor] protected ArcCurve() { }
        public ArcCurve(Arc arc) { this.arc = arc; dom = arc.AngleDomain; }
        public ArcCurve(Arc arc, double t0, double t1) { this.arc = arc; dom = new Interval(t0, t1); }
        public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI)) { }
        public ArcCurve(ArcCurve other) { arc = other.arc; dom = other.dom; }
        public Arc Arc => arc;
        public double Radius => arc.Radius;
        public double AngleRadians => arc.Angle;
        public double AngleDegrees => arc.AngleDegrees;
        public bool IsCompleteCircle => arc.IsCircle;
        public override bool IsValid => arc.IsValid && dom.IsIncreasing;
        public override Interval Domain { get => dom; set { if (value.IsIncreasing) dom = value; } }
        double Angle(double t) => arc.AngleDomain.ParameterAt(dom.NormalizedParameterAt(t));
        public override Point3d PointAt(double t) => arc.PointAt(Angle(t));
        public override Vector3d TangentAt(double t) => arc.TangentAt(Angle(t));
        public override double GetLength() => arc.Length;
        protected override Curve TrimCore(double t0, double t1)
        {
            var a = arc; a.AngleDomain = new Interval(Angle(t0), Angle(t1));
            return new ArcCurve(a, t0, t1);
        }
        protected override double ClosestParameter(Point3d p) => dom.ParameterAt(arc.AngleDomain.NormalizedParameterAt(arc.ClosestParameter(p)));
        protected override double ParameterAtLength(double length) => dom.ParameterAt(arc.Length > 0 ? length / arc.Length : 0);
        internal override List<Point3d> Samples() => UniformSamples(Math.Max(8, (int)Math.Ceiling(arc.AngleDegrees / 5)));
        public override bool Reverse() { arc.Reverse(); dom.Reverse(); return true; }
        public override bool Transform(Transform xform) => arc.Transform(xform);
        internal override bool MorphPoints(Func<Point3d, Point3d> f)
        {
            var a = arc.IsCircle
                ? new Arc(f(arc.PointAt(arc.StartAngle)), f(arc.PointAt(arc.StartAngle + 2 * Math.PI / 3)), f(arc.PointAt(arc.StartAngle + 4 * Math.PI / 3)))
                : new Arc(f(arc.StartPoint), f(arc.MidPoint), f(arc.EndPoint));
            if (!a.IsValid) return false;
            if (arc.IsCircle) a.AngleDomain = new Interval(0, 2 * Math.PI);
            arc = a;
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) => arc.BoundingBox();
        public override bool TryGetArc(out Arc arc) { arc = this.arc; return true; }
        public override NurbsCurve ToNurbsCurve()
        {
            // rational quadratic pieces of at most 90 degrees
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(arc.Angle) / (Math.PI / 2) - 1e-9));
            double da = arc.Angle / n, w = Math.Cos(da / 2);
            var pts = new List<Point3d>(); var ws = new List<double>(); var knots = new List<double>();
            for (int i = 0; i <= n; i++)
            {
                double a = arc.StartAngle + i * da;
                if (i > 0)
                {
                    var m = a - da / 2;
                    pts.Add(arc.Center + (arc.Plane.XAxis * Math.Cos(m) + arc.Plane.YAxis * Math.Sin(m)) * (arc.Radius / w));
                    ws.Add(w);
                }
                pts.Add(arc.PointAt(a)); ws.Add(1);
                double k = dom.ParameterAt((double)i / n);
                knots.Add(k); knots.Add(k);
            }
            return new NurbsCurve(2, pts, ws, knots);
        }
    }

    public class PolylineCurve : Curve
    {
        Polyline pl = new Polyline(); List<double> tv = new List<double>();
        public PolylineCurve() { }
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            pl = new Polyline(points);
            tv = Enumerable.Range(0, pl.Count).Select(i => (double)i).ToList();
        }
        public PolylineCurve(Polyline polyline) : this((IEnumerable<Point3d>)polyline) { }
        internal PolylineCurve(List<Point3d> points, List<double> parameters) { pl = new Polyline(points); tv = parameters; }
        public int PointCount => pl.Count;
        public Point3d Point(int index) => pl[index];
        public void SetPoint(int index, Point3d point) => pl[index] = point;
        public double Parameter(int index) => tv[index];
        public Polyline ToPolyline() => new Polyline(pl);
        public override bool IsValid => pl.Count >= 2;
        public override int SpanCount => Math.Max(0, pl.Count - 1);
        public override Interval Domain
        {
            get => tv.Count == 0 ? new Interval(0, 0) : new Interval(tv[0], tv[tv.Count - 1]);
            set
            {
                var d = Domain;
                if (!value.IsIncreasing || !d.IsIncreasing) return;
                tv = tv.Select(t => value.ParameterAt(d.NormalizedParameterAt(t))).ToList();
                tv[0] = value.T0; tv[tv.Count - 1] = value.T1;
            }
        }
        int Span(double t)
        {
            int i = 0;
            while (i < tv.Count - 2 && t >= tv[i + 1]) i++;
            return i;
        }
        public override Point3d PointAt(double t)
        {
            if (pl.Count == 1) return pl[0];
            int i = Span(t);
            return new Line(pl[i], pl[i + 1]).PointAt((t - tv[i]) / (tv[i + 1] - tv[i]));
        }
        public override Vector3d TangentAt(double t)
        {
            if (pl.Count < 2) return Vector3d.Zero;
            int i = Span(t);
            return new Line(pl[i], pl[i + 1]).UnitTangent;
        }
        public override double GetLength() => pl.Length;
        public override bool IsClosed => pl.Count >= 4 && pl.First.DistanceTo(pl.Last) <= 1e-6;
        protected override Curve TrimCore(double t0, double t1)
        {
            var pts = new List<Point3d> { PointAt(t0) }; var ts = new List<double> { t0 };
            for (int i = 0; i < tv.Count; i++)
                if (tv[i] > t0 + Tiny && tv[i] < t1 - Tiny) { pts.Add(pl[i]); ts.Add(tv[i]); }
            pts.Add(PointAt(t1)); ts.Add(t1);
            return new PolylineCurve(pts, ts);
        }
        protected override double ClosestParameter(Point3d p)
        {
            double u = pl.ClosestParameter(p);
            int i = Math.Min((int)Math.Floor(u), tv.Count - 2);
            return tv[i] + (u - i) * (tv[i + 1] - tv[i]);
        }
        protected override double ParameterAtLength(double length)
        {
            for (int i = 0; i + 1 < pl.Count; i++)
            {
                double l = pl[i].DistanceTo(pl[i + 1]);
                if (length <= l || i == pl.Count - 2) return tv[i] + (l > 0 ? Math.Min(1, length / l) : 0) * (tv[i + 1] - tv[i]);
                length -= l;
            }
            return tv[0];
        }
        internal override List<Point3d> Samples() => pl.ToList();
        public override bool Reverse()
        {
            pl.Reverse();
            tv = tv.Select(t => -t).Reverse().ToList();
            return true;
        }
        public override bool Transform(Transform xform) { pl.Transform(xform); return true; }
        internal override bool MorphPoints(Func<Point3d, Point3d> f) { for (int i = 0; i < pl.Count; i++) pl[i] = f(pl[i]); return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(pl);
        public override Curve[] DuplicateSegments() => Enumerable.Range(0, Math.Max(0, pl.Count - 1)).Select(i => (Curve)new LineCurve(new Line(pl[i], pl[i + 1]), tv[i], tv[i + 1])).ToArray();
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(pl); return true; }
        public override NurbsCurve ToNurbsCurve() => new NurbsCurve(1, pl, null, tv);
        protected override void CopyInternals() { pl = new Polyline(pl); tv = new List<double>(tv); }
    }

    public class PolyCurve : Curve
    {
        List<Curve> segs = new List<Curve>();
        List<double> spans = new List<double>();
        double t0;
        public PolyCurve() { }
        public int SegmentCount => segs.Count;
        public Curve SegmentCurve(int index) => index >= 0 && index < segs.Count ? segs[index] : null;
        public Curve[] Explode() => segs.Select(s => s.DuplicateCurve()).ToArray();
        /// <summary>
        /// Both members are fixed to false because Append below flattens a PolyCurve into its
        /// segments, whereas in RhinoCommon appended polycurves can stay nested and RemoveNesting
        /// reports true when it flattens them.
        /// </summary>
        public bool IsNested => false;
        public bool RemoveNesting() => false;
        public override bool IsValid => segs.Count > 0 && segs.All(s => s.IsValid);
        public override int SpanCount => segs.Sum(s => s.SpanCount);
        public bool Append(Line line) => Append(new LineCurve(line));
        public bool Append(Arc arc) => Append(new ArcCurve(arc));
        public bool Append(Curve curve)
        {
            if (curve == null) return false;
            if (curve is PolyCurve pc)
            {
                for (int i = 0; i < pc.segs.Count; i++) AddSegment(pc.segs[i].DuplicateCurve(), pc.spans[i]);
                return true;
            }
            AddSegment(curve.DuplicateCurve(), curve.Domain.Length);
            return true;
        }
        void AddSegment(Curve c, double span)
        {
            if (segs.Count == 0) t0 = c.Domain.T0;
            segs.Add(c); spans.Add(span);
        }
        public Interval SegmentDomain(int index)
        {
            double a = t0 + spans.Take(index).Sum();
            return new Interval(a, a + spans[index]);
        }
        public override Interval Domain
        {
            get => new Interval(t0, t0 + spans.Sum());
            set
            {
                double total = spans.Sum();
                if (!value.IsIncreasing || total <= 0) return;
                t0 = value.T0;
                spans = spans.Select(s => s * value.Length / total).ToList();
            }
        }
        // Segment index and the segment's own parameter for a polycurve parameter.
        void Locate(double t, out int index, out double segT)
        {
            double a = t0;
            index = 0;
            while (index < segs.Count - 1 && t >= a + spans[index]) { a += spans[index]; index++; }
            segT = segs[index].Domain.ParameterAt(spans[index] > 0 ? (t - a) / spans[index] : 0);
        }
        double Global(int index, double segT)
        {
            double a = t0 + spans.Take(index).Sum();
            return a + segs[index].Domain.NormalizedParameterAt(segT) * spans[index];
        }
        public override Point3d PointAt(double t) { Locate(t, out int i, out double s); return segs[i].PointAt(s); }
        public override Vector3d TangentAt(double t) { Locate(t, out int i, out double s); return segs[i].TangentAt(s); }
        public override double GetLength() => segs.Sum(s => s.GetLength());
        protected override Curve TrimCore(double ta, double tb)
        {
            var r = new PolyCurve();
            double a = t0;
            for (int i = 0; i < segs.Count; i++)
            {
                double b = a + spans[i], lo = Math.Max(a, ta), hi = Math.Min(b, tb);
                if (hi - lo > Tiny * Math.Max(1, spans[i]))
                {
                    var d = segs[i].Domain;
                    double s0 = d.ParameterAt((lo - a) / spans[i]), s1 = d.ParameterAt((hi - a) / spans[i]);
                    var piece = lo <= a && hi >= b ? segs[i].DuplicateCurve() : segs[i].Trim(s0, s1);
                    if (piece != null) { if (r.segs.Count == 0) r.t0 = lo; r.segs.Add(piece); r.spans.Add(hi - lo); }
                }
                a = b;
            }
            return r.segs.Count == 0 ? null : r;
        }
        protected override double ClosestParameter(Point3d p)
        {
            double best = double.MaxValue, bt = t0;
            for (int i = 0; i < segs.Count; i++)
            {
                segs[i].ClosestPoint(p, out double s);
                double d = segs[i].PointAt(s).DistanceTo(p);
                if (d < best) { best = d; bt = Global(i, s); }
            }
            return bt;
        }
        protected override double ParameterAtLength(double length)
        {
            for (int i = 0; i < segs.Count; i++)
            {
                double l = segs[i].GetLength();
                if (length <= l || i == segs.Count - 1)
                {
                    segs[i].LengthParameter(Math.Min(length, l), out double s);
                    return Global(i, s);
                }
                length -= l;
            }
            return t0;
        }
        internal override List<Point3d> Samples()
        {
            var r = new List<Point3d>();
            foreach (var s in segs) r.AddRange(r.Count == 0 ? s.Samples() : s.Samples().Skip(1));
            return r;
        }
        public override bool Reverse()
        {
            var d = Domain;
            segs.Reverse(); spans.Reverse();
            foreach (var s in segs) s.Reverse();
            t0 = -d.T1;
            return true;
        }
        public override bool Transform(Transform xform) => segs.All(s => s.Transform(xform));
        internal override bool MorphPoints(Func<Point3d, Point3d> f) => segs.All(s => s.MorphPoints(f));
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty;
            foreach (var s in segs) bb.Union(s.GetBoundingBox(accurate));
            return bb;
        }
        public override Curve[] DuplicateSegments() => segs.SelectMany(s => s.DuplicateSegments()).ToArray();
        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            var pts = new Polyline();
            foreach (var s in segs)
            {
                if (!s.TryGetPolyline(out var p)) return false;
                foreach (var q in p) if (pts.Count == 0 || pts.Last.DistanceTo(q) > Tiny) pts.Add(q);
            }
            polyline = pts;
            return true;
        }
        public override bool TryGetArc(out Arc arc)
        {
            arc = Arc.Unset;
            return segs.Count == 1 && segs[0].TryGetArc(out arc);
        }
        public override NurbsCurve ToNurbsCurve()
        {
            var parts = new List<NurbsCurve>();
            for (int i = 0; i < segs.Count; i++)
            {
                var n = segs[i].ToNurbsCurve();
                n.Domain = SegmentDomain(i);
                parts.Add(n);
            }
            return NurbsCurve.JoinSameDomain(parts);
        }
        protected override void CopyInternals() { segs = segs.Select(s => s.DuplicateCurve()).ToList(); spans = new List<double>(spans); }
    }

    // Non-uniform rational B-spline; knots follow Rhino's convention (point count + degree - 1 values).
    public class NurbsCurve : Curve
    {
        int degree;
        List<Point3d> pts = new List<Point3d>();
        List<double> weights = new List<double>();
        List<double> knots = new List<double>();
        [JsonConstructor] protected NurbsCurve() { }
        public NurbsCurve(int degree, int pointCount)
        {
            this.degree = degree;
            pts = Enumerable.Repeat(Point3d.Origin, pointCount).ToList();
            weights = Enumerable.Repeat(1.0, pointCount).ToList();
            knots = Enumerable.Range(0, pointCount + degree - 1).Select(i => (double)Math.Max(0, Math.Min(pointCount - degree, i - degree + 1))).ToList();
        }
        internal NurbsCurve(int degree, IEnumerable<Point3d> points, IEnumerable<double> weights, IEnumerable<double> knots)
        {
            this.degree = degree;
            pts = points.ToList();
            this.weights = weights?.ToList() ?? Enumerable.Repeat(1.0, pts.Count).ToList();
            this.knots = knots.ToList();
        }
        /// <summary>
        /// The periodic flag is ignored, so the result is always the clamped curve from the
        /// (degree, pointCount) constructor with its knots spaced by 1, whereas RhinoCommon builds
        /// a closed periodic curve when the flag is true.
        /// </summary>
        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            var p = points.ToList();
            if (p.Count <= degree) return null;
            var c = new NurbsCurve(degree, p.Count);
            c.pts = p;
            return c;
        }
        public int Degree => degree;
        public int Order => degree + 1;
        public bool IsRational => weights.Any(w => Math.Abs(w - 1) > 1e-12);
        public NurbsCurveKnotList Knots => new NurbsCurveKnotList(this);
        internal List<double> KnotValues => knots;
        public IReadOnlyList<Point3d> ControlPoints => pts;
        /// <summary>
        /// Only the point and knot counts are checked here, while RhinoCommon also requires
        /// non-decreasing knots, positive weights and nonzero spans.
        /// </summary>
        public override bool IsValid => pts.Count > degree && knots.Count == pts.Count + degree - 1;
        public override int SpanCount => knots.Skip(degree - 1).Take(pts.Count - degree + 1).Distinct().Count() - 1;
        public override Interval Domain
        {
            get => new Interval(knots[degree - 1], knots[pts.Count - 1]);
            set
            {
                var d = Domain;
                if (!value.IsIncreasing || !d.IsIncreasing) return;
                knots = knots.Select(k => value.ParameterAt(d.NormalizedParameterAt(k))).ToList();
            }
        }
        // full (clamped) knot vector
        double U(int i) => knots[Math.Max(0, Math.Min(knots.Count - 1, i - 1))];
        int SpanIndex(double t)
        {
            // index k (in full-knot numbering) with U(k) <= t < U(k+1), degree <= k <= n-1
            int n = pts.Count, k = degree;
            while (k < n - 1 && t >= U(k + 1)) k++;
            return k;
        }
        public override Point3d PointAt(double t)
        {
            int k = SpanIndex(t), p = degree;
            var d = new double[p + 1, 4];
            for (int j = 0; j <= p; j++)
            {
                var q = pts[k - p + j]; double w = weights[k - p + j];
                d[j, 0] = q.X * w; d[j, 1] = q.Y * w; d[j, 2] = q.Z * w; d[j, 3] = w;
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    int i = k - p + j;
                    double den = U(i + p - r + 1) - U(i), a = den == 0 ? 0 : (t - U(i)) / den;
                    for (int c = 0; c < 4; c++) d[j, c] = (1 - a) * d[j - 1, c] + a * d[j, c];
                }
            return new Point3d(d[p, 0] / d[p, 3], d[p, 1] / d[p, 3], d[p, 2] / d[p, 3]);
        }
        public override Vector3d TangentAt(double t)
        {
            var dom = Domain;
            double h = 1e-7 * Math.Max(1, dom.Length);
            var v = t + h <= dom.T1 ? PointAt(t + h) - PointAt(t) : PointAt(t) - PointAt(t - h);
            v.Unitize();
            return v;
        }
        List<double> Breaks() => knots.Skip(degree - 1).Take(pts.Count - degree + 1).Distinct().ToList();
        // chord-length table over the curve, refined by Richardson extrapolation per span
        List<KeyValuePair<double, double>> LengthTable(int perSpan)
        {
            var table = new List<KeyValuePair<double, double>>();
            var br = Breaks();
            double acc = 0;
            table.Add(new KeyValuePair<double, double>(br[0], 0));
            for (int s = 0; s + 1 < br.Count; s++)
            {
                int m = degree == 1 ? 1 : perSpan;
                for (int i = 1; i <= m; i++)
                {
                    double ta = br[s] + (br[s + 1] - br[s]) * (i - 1) / m, tb = br[s] + (br[s + 1] - br[s]) * i / m, tm = (ta + tb) / 2;
                    Point3d a = PointAt(ta), b = PointAt(tb), c = PointAt(tm);
                    double l1 = a.DistanceTo(b), l2 = a.DistanceTo(c) + c.DistanceTo(b);
                    acc += degree == 1 ? l1 : (4 * l2 - l1) / 3;
                    table.Add(new KeyValuePair<double, double>(tb, acc));
                }
            }
            return table;
        }
        public override double GetLength() => LengthTable(32).Last().Value;
        protected override double ParameterAtLength(double length)
        {
            var tb = LengthTable(64);
            for (int i = 1; i < tb.Count; i++)
                if (length <= tb[i].Value || i == tb.Count - 1)
                {
                    double l = tb[i].Value - tb[i - 1].Value, f = l > 0 ? Math.Min(1, (length - tb[i - 1].Value) / l) : 0;
                    return tb[i - 1].Key + f * (tb[i].Key - tb[i - 1].Key);
                }
            return Domain.T0;
        }
        protected override double ClosestParameter(Point3d p)
        {
            var br = Breaks();
            double best = double.MaxValue, bt = br[0], step = 0;
            if (degree == 1 && !IsRational)
            {
                // a polyline: the nearest point of every span (a vertex gives its knot exactly)
                for (int s = 0; s + 1 < br.Count; s++)
                {
                    double u = Math.Max(0, Math.Min(1, new Line(PointAt(br[s]), PointAt(br[s + 1])).ClosestParameter(p)));
                    double t = u >= 1 ? br[s + 1] : br[s] + (br[s + 1] - br[s]) * u, d = PointAt(t).DistanceTo(p);
                    if (d < best) { best = d; bt = t; }
                }
                return bt;
            }
            for (int s = 0; s + 1 < br.Count; s++)
            {
                int m = degree == 1 ? 1 : 64;
                for (int i = 0; i <= m; i++)
                {
                    double t = br[s] + (br[s + 1] - br[s]) * i / m, d = PointAt(t).DistanceTo(p);
                    if (d < best) { best = d; bt = t; step = (br[s + 1] - br[s]) / m; }
                }
            }
            // golden-section refinement around the best sample (or along the whole line span for degree 1)
            var dom = Domain;
            double lo = Math.Max(dom.T0, bt - step), hi = Math.Min(dom.T1, bt + step);
            if (degree == 1) { int k = SpanIndex(bt); lo = Math.Max(dom.T0, U(k - 1)); hi = Math.Min(dom.T1, U(k + 1)); }
            for (int it = 0; it < 100 && hi - lo > 1e-14 * Math.Max(1, dom.Length); it++)
            {
                double m1 = lo + (hi - lo) * 0.381966, m2 = hi - (hi - lo) * 0.381966;
                if (PointAt(m1).DistanceTo(p) < PointAt(m2).DistanceTo(p)) hi = m2; else lo = m1;
            }
            double tr = (lo + hi) / 2;
            return PointAt(tr).DistanceTo(p) < best ? tr : bt;
        }
        internal override List<Point3d> Samples()
        {
            if (degree == 1) return pts.ToList();
            var br = Breaks(); var r = new List<Point3d> { PointAt(br[0]) };
            for (int s = 0; s + 1 < br.Count; s++)
                for (int i = 1; i <= 16; i++) r.Add(PointAt(br[s] + (br[s + 1] - br[s]) * i / 16));
            return r;
        }
        // Boehm knot insertion in homogeneous coordinates.
        internal bool InsertKnotCore(double t, int times)
        {
            var dom = Domain;
            if (t <= dom.T0 || t >= dom.T1) return false;
            for (int m = 0; m < times; m++)
            {
                if (knots.Count(k => k == t) >= degree) break;
                int k = SpanIndex(t), p = degree;
                var np = new List<Point3d>(); var nw = new List<double>();
                for (int i = 0; i <= pts.Count; i++)
                {
                    if (i <= k - p) { np.Add(pts[i]); nw.Add(weights[i]); }
                    else if (i > k) { np.Add(pts[i - 1]); nw.Add(weights[i - 1]); }
                    else
                    {
                        double a = (t - U(i)) / (U(i + p) - U(i));
                        double w = (1 - a) * weights[i - 1] + a * weights[i];
                        var h = ((Vector3d)pts[i - 1] * weights[i - 1] * (1 - a) + (Vector3d)pts[i] * weights[i] * a) / w;
                        np.Add((Point3d)h); nw.Add(w);
                    }
                }
                pts = np; weights = nw;
                knots.Insert(k, t);
            }
            return true;
        }
        protected override Curve TrimCore(double t0, double t1)
        {
            var c = (NurbsCurve)Duplicate();
            var dom = Domain;
            if (t0 > dom.T0) c.InsertKnotCore(t0, degree);
            if (t1 < dom.T1) c.InsertKnotCore(t1, degree);
            int a = c.knots.IndexOf(t0), b = c.knots.IndexOf(t1);
            if (t0 <= dom.T0) a = 0;
            if (t1 >= dom.T1) b = c.pts.Count - 1;
            var r = new NurbsCurve(degree, c.pts.Skip(a).Take(b - a + 1), c.weights.Skip(a).Take(b - a + 1), c.knots.Skip(a).Take(b - a + degree));
            return r;
        }
        public override bool Reverse()
        {
            pts.Reverse(); weights.Reverse();
            knots = knots.Select(k => -k).Reverse().ToList();
            return true;
        }
        public override bool Transform(Transform xform) { for (int i = 0; i < pts.Count; i++) pts[i] = xform * pts[i]; return true; }
        internal override bool MorphPoints(Func<Point3d, Point3d> f) { for (int i = 0; i < pts.Count; i++) pts[i] = f(pts[i]); return true; }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            if (degree == 1 || !accurate) return new BoundingBox(pts);
            var br = Breaks(); var bb = BoundingBox.Empty;
            for (int s = 0; s + 1 < br.Count; s++)
                for (int i = 0; i <= 128; i++) bb.Union(PointAt(br[s] + (br[s + 1] - br[s]) * i / 128));
            return bb;
        }
        public override Curve[] DuplicateSegments()
        {
            if (degree != 1) return new[] { DuplicateCurve() };
            return Enumerable.Range(0, pts.Count - 1).Where(i => pts[i].DistanceTo(pts[i + 1]) > Tiny)
                .Select(i => (Curve)new LineCurve(new Line(pts[i], pts[i + 1]), knots[i], knots[i + 1])).ToArray();
        }
        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            if (degree != 1) return false;
            polyline = new Polyline();
            foreach (var p in pts) if (polyline.Count == 0 || polyline.Last.DistanceTo(p) > Tiny) polyline.Add(p);
            return true;
        }
        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)Duplicate();
        protected override void CopyInternals() { pts = new List<Point3d>(pts); weights = new List<double>(weights); knots = new List<double>(knots); }
        NurbsCurve ElevatedTo2()
        {
            if (degree != 1) return this;
            var np = new List<Point3d>(); var nk = new List<double>();
            for (int i = 0; i < pts.Count; i++)
            {
                if (i > 0) np.Add(pts[i - 1] + (pts[i] - pts[i - 1]) * 0.5);
                np.Add(pts[i]); nk.Add(knots[i]); nk.Add(knots[i]);
            }
            return new NurbsCurve(2, np, null, nk);
        }
        // Curve between x (s = 0) and y (s = 1); exact when both share degree, knots and point count.
        internal static Curve Blend(NurbsCurve x, NurbsCurve y, double s)
        {
            if (x.degree == y.degree && x.pts.Count == y.pts.Count && x.knots.SequenceEqual(y.knots))
                return new NurbsCurve(x.degree, x.pts.Select((p, i) => p * (1 - s) + y.pts[i] * s), x.weights.Select((w, i) => w * (1 - s) + y.weights[i] * s), x.knots);
            Interval dx = x.Domain, dy = y.Domain;
            var r = new PolylineCurve(Enumerable.Range(0, 129).Select(i => x.PointAt(dx.ParameterAt(i / 128.0)) * (1 - s) + y.PointAt(dy.ParameterAt(i / 128.0)) * s));
            r.Domain = dx;
            return r;
        }
        // Joins pieces whose domains follow each other (each piece starts where the previous ends).
        internal static NurbsCurve JoinSameDomain(List<NurbsCurve> parts)
        {
            int deg = parts.Max(p => p.degree);
            if (deg > 2 && parts.Any(p => p.degree != deg)) return null;
            var ps = parts.Select(p => deg == 2 ? p.ElevatedTo2() : p).ToList();
            var r = new NurbsCurve(deg, ps[0].pts, ps[0].weights, ps[0].knots);
            foreach (var p in ps.Skip(1))
            {
                r.pts.AddRange(p.pts.Skip(1)); r.weights.AddRange(p.weights.Skip(1)); r.knots.AddRange(p.knots.Skip(deg));
            }
            return r;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class NurbsCurveKnotList : IEnumerable<double>
    {
        readonly NurbsCurve curve;
        internal NurbsCurveKnotList(NurbsCurve curve) { this.curve = curve; }
        public int Count => curve.KnotValues.Count;
        public double this[int index] => curve.KnotValues[index];
        /// <summary>
        /// Both overloads go to InsertKnotCore, which returns false only for a value outside the
        /// open domain and otherwise reports true even when the multiplicity already equals the
        /// degree and nothing is inserted.
        /// </summary>
        public bool InsertKnot(double value) => curve.InsertKnotCore(value, 1);
        public bool InsertKnot(double value, int multiplicity) => curve.InsertKnotCore(value, multiplicity);
        public IEnumerator<double> GetEnumerator() => curve.KnotValues.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
