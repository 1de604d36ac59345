// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: surfaces (ruled between two
// curves, which covers extrusions), Brep made of such faces, offset solids, and SpaceMorph.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    // S(u, v) = (1 - s) A(t) + s B(t): t runs over A's domain, s over 0..1; B shares A's domain.
    // An extrusion keeps its direction so that iso-curves stay copies of the profile.
    public class Surface : GeometryBase
    {
        Curve a, b; Interval du, dv; bool swapped; Vector3d dir;
        [JsonConstructor] protected Surface() { }
        internal Surface(Curve a, Curve b, Interval vDomain, Vector3d direction)
        {
            this.a = a; this.b = b; du = a.Domain; dv = vDomain; dir = direction;
            b.Domain = a.Domain;
        }
        internal Surface(Surface other) { a = other.a.DuplicateCurve(); b = other.b.DuplicateCurve(); du = other.du; dv = other.dv; swapped = other.swapped; dir = other.dir; }
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            if (profile == null || direction.IsTiny()) return null;
            var top = profile.DuplicateCurve();
            top.Translate(direction);
            return new Surface(profile.DuplicateCurve(), top, new Interval(0, direction.Length), direction);
        }
        protected override void CopyInternals() { a = a.DuplicateCurve(); b = b.DuplicateCurve(); }
        public override bool IsValid => a != null && b != null && a.IsValid && b.IsValid;
        public Interval Domain(int direction) => (direction == 0) != swapped ? du : dv;
        public bool SetDomain(int direction, Interval domain)
        {
            if (!domain.IsIncreasing) return false;
            if ((direction == 0) != swapped) du = domain; else dv = domain;
            return true;
        }
        public Surface Transpose(bool inPlace)
        {
            var s = inPlace ? this : (Surface)Duplicate();
            s.swapped = !s.swapped;
            return s;
        }
        public Surface Transpose() => Transpose(false);
        void Map(double u, double v, out double t, out double s)
        {
            if (swapped) { var x = u; u = v; v = x; }
            t = a.Domain.ParameterAt(du.NormalizedParameterAt(u));
            s = dv.NormalizedParameterAt(v);
        }
        public Point3d PointAt(double u, double v)
        {
            Map(u, v, out double t, out double s);
            return a.PointAt(t) * (1 - s) + b.PointAt(t) * s;
        }
        Vector3d Partial(double u, double v, bool inU)
        {
            var d = Domain(inU ? 0 : 1);
            double x = inU ? u : v, h = 1e-6 * Math.Max(1, Math.Abs(d.Length));
            double x0 = Math.Max(d.Min, x - h), x1 = Math.Min(d.Max, x + h);
            return inU ? PointAt(x1, v) - PointAt(x0, v) : PointAt(u, x1) - PointAt(u, x0);
        }
        public Vector3d NormalAt(double u, double v)
        {
            var nv = Vector3d.CrossProduct(Partial(u, v, true), Partial(u, v, false));
            nv.Unitize();
            return nv;
        }
        public bool FrameAt(double u, double v, out Plane frame)
        {
            frame = new Plane(PointAt(u, v), Partial(u, v, true), Partial(u, v, false));
            return frame.IsValid;
        }
        // Curve along the profile (A-direction) at blend s.
        Curve ProfileAt(double s)
        {
            if (s <= 0) return a.DuplicateCurve();
            if (s >= 1) return b.DuplicateCurve();
            if (!dir.IsZero) { var c = a.DuplicateCurve(); c.Translate(dir * s); return c; }
            return NurbsCurve.Blend(a.ToNurbsCurve(), b.ToNurbsCurve(), s);
        }
        public Curve IsoCurve(int direction, double constantParameter)
        {
            // direction 0: the first parameter varies
            bool alongProfile = (direction == 0) != swapped;
            double t, s;
            if (alongProfile)
            {
                s = dv.NormalizedParameterAt(constantParameter);
                var c = ProfileAt(s); c.Domain = du; return c;
            }
            t = a.Domain.ParameterAt(du.NormalizedParameterAt(constantParameter));
            return new LineCurve(new Line(a.PointAt(t), b.PointAt(t)), dv.T0, dv.T1);
        }
        public Surface Trim(Interval u, Interval v)
        {
            if (swapped) { var x = u; u = v; v = x; }
            Interval nu = du.NormalizedIntervalAt(u), nv = dv.NormalizedIntervalAt(v);
            Curve a0 = ProfileAt(nv.T0), b0 = ProfileAt(nv.T1);
            var ad = a.Domain;
            var ta = new Interval(ad.ParameterAt(nu.T0), ad.ParameterAt(nu.T1));
            if (ta.T0 > ad.T0 || ta.T1 < ad.T1) { a0.Domain = ad; b0.Domain = ad; a0 = a0.Trim(ta); b0 = b0.Trim(ta); }
            if (a0 == null || b0 == null) return null;
            var r = new Surface(a0, b0, v, dir * (nv.T1 - nv.T0)) { du = u, swapped = swapped };
            return r;
        }
        // Boundary loop: profile at s=0, side at the end, profile at s=1 reversed, side at the start.
        internal List<Curve> Boundary()
        {
            var r = new List<Curve>();
            var bottom = ProfileAt(0); var top = ProfileAt(1); top.Reverse();
            Point3d a0 = a.PointAtStart, a1 = a.PointAtEnd, b0 = b.PointAtStart, b1 = b.PointAtEnd;
            r.Add(bottom);
            if (a1.DistanceTo(b1) > Curve.Tiny) r.Add(new LineCurve(a1, b1));
            r.Add(top);
            if (a0.DistanceTo(b0) > Curve.Tiny) r.Add(new LineCurve(b0, a0));
            return r;
        }
        internal Curve ProfileA => a;
        internal Curve ProfileB => b;
        internal Vector3d Direction => dir;
        internal bool Swapped => swapped;
        public Brep ToBrep() => Brep.CreateFromSurface(this);
        public override bool Transform(Transform xform)
        {
            dir = xform * dir;
            return a.Transform(xform) && b.Transform(xform);
        }
        internal override bool MorphPoints(Func<Point3d, Point3d> f) { dir = Vector3d.Zero; return a.MorphPoints(f) && b.MorphPoints(f); }
        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Union(a.GetBoundingBox(accurate), b.GetBoundingBox(accurate));
    }

    public class BrepFace : Surface
    {
        [JsonConstructor] BrepFace() { }
        internal BrepFace(Surface surface) : base(surface) { }
        public Surface UnderlyingSurface() => new Surface(this);
        public Brep DuplicateFace(bool duplicateMeshes) => Brep.CreateFromSurface(this);
    }

    public class Brep : GeometryBase
    {
        List<BrepFace> faces = new List<BrepFace>();
        public Brep() { }
        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null) return null;
            var b = new Brep();
            b.faces.Add(new BrepFace(surface));
            return b;
        }
        public BrepFaceList Faces => new BrepFaceList(faces);
        public override bool IsValid => faces.Count > 0 && faces.All(x => x.IsValid);
        /// <summary>
        /// A single face never counts as solid here, so a closed one-face Brep such as a sphere
        /// gives false, while RhinoCommon reports such a closed Brep as solid.
        /// </summary>
        public bool IsSolid => faces.Count > 1 && NakedEdges().Count == 0;
        protected override void CopyInternals() { faces = faces.Select(x => new BrepFace(x)).ToList(); }
        List<Curve> AllEdges() => faces.SelectMany(x => x.Boundary()).ToList();
        static bool SameEdge(Curve x, Curve y)
        {
            const double tol = 1e-6;
            Point3d xm = x.PointAtNormalizedLength(0.5), ym = y.PointAtNormalizedLength(0.5);
            bool ends = (x.PointAtStart.DistanceTo(y.PointAtStart) < tol && x.PointAtEnd.DistanceTo(y.PointAtEnd) < tol)
                     || (x.PointAtStart.DistanceTo(y.PointAtEnd) < tol && x.PointAtEnd.DistanceTo(y.PointAtStart) < tol);
            return ends && xm.DistanceTo(ym) < tol;
        }
        List<Curve> NakedEdges()
        {
            var all = AllEdges();
            return all.Where((e, i) => !all.Where((o, j) => j != i).Any(o => SameEdge(e, o))).ToList();
        }
        public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false);
        public Curve[] DuplicateEdgeCurves(bool nakedOnly)
        {
            if (nakedOnly) return NakedEdges().ToArray();
            var r = new List<Curve>();
            foreach (var e in AllEdges()) if (!r.Any(o => SameEdge(e, o))) r.Add(e);
            return r.ToArray();
        }
        /// <summary>
        /// The nakedInner argument is ignored: with nakedOuter false the result is always empty,
        /// whereas RhinoCommon still returns the naked edges of inner loops when nakedInner is
        /// true.
        /// </summary>
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner) => nakedOuter ? NakedEdges().ToArray() : new Curve[0];

        // Offsets an extruded face along its normal; a solid adds the caps and the end walls.
        public static Brep CreateFromOffsetFace(BrepFace face, double offsetDistance, double offsetTolerance, bool bothSides, bool createSolid)
        {
            // Only a face that still keeps an extrusion direction can be offset here, so any other
            // face, including one whose points were morphed, gives null, as does a profile whose
            // offset splits into more than one curve; RhinoCommon offsets general faces.
            if (face == null || face.Direction.IsZero) return null;
            var plane = new Plane(face.ProfileA.PointAtStart, face.Direction);
            double sign = face.Swapped ? -1 : 1;
            Func<double, Surface> offset = d =>
            {
                if (d == 0) return new Surface(face);
                var c = face.ProfileA.Offset(plane, d * sign, offsetTolerance, CurveOffsetCornerStyle.Sharp);
                if (c == null || c.Length != 1) return null;
                var top = c[0].DuplicateCurve(); top.Translate(face.Direction);
                var s = new Surface(c[0], top, face.Domain(face.Swapped ? 0 : 1), face.Direction);
                s.SetDomain(face.Swapped ? 1 : 0, face.Domain(face.Swapped ? 1 : 0));
                return face.Swapped ? s.Transpose(true) : s;
            };
            var s0 = offset(bothSides ? -offsetDistance : 0);
            var s1 = offset(offsetDistance);
            if (s0 == null || s1 == null) return null;
            var brep = new Brep();
            if (!createSolid) { brep.faces.Add(new BrepFace(s1)); if (bothSides) brep.faces.Add(new BrepFace(s0)); return brep; }
            brep.faces.Add(new BrepFace(s0));
            brep.faces.Add(new BrepFace(s1));
            Curve a0 = s0.ProfileA, a1 = s1.ProfileA, b0 = s0.ProfileB, b1 = s1.ProfileB;
            brep.faces.Add(new BrepFace(new Surface(a0.DuplicateCurve(), a1.DuplicateCurve(), new Interval(0, 1), Vector3d.Zero)));
            brep.faces.Add(new BrepFace(new Surface(b0.DuplicateCurve(), b1.DuplicateCurve(), new Interval(0, 1), Vector3d.Zero)));
            if (!a0.IsClosed)
            {
                brep.faces.Add(new BrepFace(new Surface(new LineCurve(a0.PointAtStart, b0.PointAtStart), new LineCurve(a1.PointAtStart, b1.PointAtStart), new Interval(0, 1), Vector3d.Zero)));
                brep.faces.Add(new BrepFace(new Surface(new LineCurve(a0.PointAtEnd, b0.PointAtEnd), new LineCurve(a1.PointAtEnd, b1.PointAtEnd), new Interval(0, 1), Vector3d.Zero)));
            }
            return brep;
        }
        public override bool Transform(Transform xform) => faces.All(x => x.Transform(xform));
        internal override bool MorphPoints(Func<Point3d, Point3d> f) => faces.All(x => x.MorphPoints(f));
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty;
            foreach (var x in faces) bb.Union(x.GetBoundingBox(accurate));
            return bb;
        }
    }

    // Settings for meshing surfaces (only passed around here).
    public class MeshingParameters
    {
        /// <summary>
        /// All three presets return the same settings object with nothing set, while in RhinoCommon
        /// they carry different meshing settings.
        /// </summary>
        public static MeshingParameters Default => new MeshingParameters();
        public static MeshingParameters FastRenderMesh => new MeshingParameters();
        public static MeshingParameters QualityRenderMesh => new MeshingParameters();
    }

    // Deforms geometry point by point.
    public abstract class SpaceMorph
    {
        public double Tolerance { get; set; }
        public bool QuickPreview { get; set; }
        public bool PreserveStructure { get; set; }
        public abstract Point3d MorphPoint(Point3d point);
        /// <summary>
        /// Tolerance, QuickPreview and PreserveStructure are never read: Morph only sends the
        /// stored points through MorphPoint, whereas RhinoCommon uses these settings to control how
        /// the geometry is deformed.
        /// </summary>
        public bool Morph(GeometryBase geometry) => geometry != null && geometry.MorphPoints(MorphPoint);
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        readonly List<BrepFace> faces;
        internal BrepFaceList(List<BrepFace> faces) { this.faces = faces; }
        public int Count => faces.Count;
        public BrepFace this[int index] => faces[index];
        public IEnumerator<BrepFace> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
