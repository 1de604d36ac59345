// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: hatches, dimensions, Text3d and
// instance references. They keep their defining data (curves, plane, points, text) so a run can read it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public class Hatch : GeometryBase
    {
        Plane plane; Curve outer; List<Curve> inner = new List<Curve>();
        int index; double rotation, scale = 1; Point3d basePoint;
        [JsonConstructor] protected Hatch() { }
        public int PatternIndex { get => index; set => index = value; }
        public double PatternRotation { get => rotation; set => rotation = value; }
        public double PatternScale { get => scale; set => scale = value; }
        public Point3d BasePoint { get => basePoint; set => basePoint = value; }
        public Plane Plane { get => plane; set => plane = value; }
        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            if (curve == null || !curve.IsClosed || !curve.TryGetPlane(out var pl, Math.Max(tolerance, 1e-6))) return new Hatch[0];
            if (pl.ZAxis.IsParallelTo(Vector3d.ZAxis, 1e-6) != 0) pl = new Plane(new Point3d(0, 0, pl.Origin.Z), Vector3d.XAxis, Vector3d.YAxis);
            return new[] { Create(pl, curve, null, hatchPatternIndex, rotationRadians, scale) };
        }
        public static Hatch Create(Plane hatchPlane, Curve outerLoop, IEnumerable<Curve> innerLoops, int hatchPatternIndex, double rotationRadians, double scale)
        {
            if (outerLoop == null) return null;
            return new Hatch
            {
                plane = hatchPlane, outer = outerLoop.DuplicateCurve(),
                inner = innerLoops?.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList() ?? new List<Curve>(),
                PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale, BasePoint = hatchPlane.Origin
            };
        }
        public Curve[] Get3dCurves(bool outer) => outer ? new[] { this.outer.DuplicateCurve() } : inner.Select(c => c.DuplicateCurve()).ToArray();
        protected override void CopyInternals() { outer = outer?.DuplicateCurve(); inner = inner.Select(c => c.DuplicateCurve()).ToList(); }
        public override bool Transform(Transform xform)
        {
            plane.Transform(xform); basePoint = xform * basePoint;
            return outer.Transform(xform) && inner.All(c => c.Transform(xform));
        }
        internal override bool MorphPoints(Func<Point3d, Point3d> f) => outer.MorphPoints(f) && inner.All(c => c.MorphPoints(f));
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = outer.GetBoundingBox(accurate);
            foreach (var c in inner) bb.Union(c.GetBoundingBox(accurate));
            return bb;
        }
    }

    public abstract class AnnotationBase : GeometryBase
    {
        Plane plane = Plane.WorldXY; Guid dimStyleId; double textHeight = 1; string text = ""; AnnotationType type;
        public Plane Plane { get => plane; set => plane = value; }
        public Guid DimensionStyleId { get => dimStyleId; set => dimStyleId = value; }
        public double TextHeight { get => textHeight; set => textHeight = value; }
        public virtual string PlainText { get => text; set => text = value; }
        public AnnotationType AnnotationType { get => type; protected set => type = value; }
        protected abstract IEnumerable<Point3d> Points3d();
        public override bool Transform(Transform xform) => plane.Transform(xform);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points3d());
    }

    public abstract class Dimension : AnnotationBase
    {
        public abstract double NumericValue { get; }
        // The measured value unless text was set.
        public override string PlainText { get => string.IsNullOrEmpty(base.PlainText) ? NumericValue.ToString("0.##", CultureInfo.InvariantCulture) : base.PlainText; set => base.PlainText = value; }
    }

    public class LinearDimension : Dimension
    {
        [JsonConstructor] protected LinearDimension() { }
        public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
        {
            Plane = dimensionPlane; ExtensionLine1End = extensionLine1End; ExtensionLine2End = extensionLine2End; DimensionLinePoint = pointOnDimensionLine;
            AnnotationType = AnnotationType.Aligned;
        }
        Point2d ext1, ext2, dimLine;
        public Point2d ExtensionLine1End { get => ext1; set => ext1 = value; }
        public Point2d ExtensionLine2End { get => ext2; set => ext2 = value; }
        public Point2d DimensionLinePoint { get => dimLine; set => dimLine = value; }
        public Point2d Arrowhead1End => new Point2d(ExtensionLine1End.X, DimensionLinePoint.Y);
        public Point2d Arrowhead2End => new Point2d(ExtensionLine2End.X, DimensionLinePoint.Y);
        public override double NumericValue => Math.Abs(ExtensionLine2End.X - ExtensionLine1End.X);
        Point3d P(Point2d p) => Plane.PointAt(p.X, p.Y);
        public bool Get3dPoints(out Point3d extensionLine1End, out Point3d extensionLine2End, out Point3d arrowhead1End, out Point3d arrowhead2End, out Point3d dimlinepoint, out Point3d textPoint)
        {
            extensionLine1End = P(ExtensionLine1End); extensionLine2End = P(ExtensionLine2End);
            arrowhead1End = P(Arrowhead1End); arrowhead2End = P(Arrowhead2End);
            dimlinepoint = P(DimensionLinePoint); textPoint = (arrowhead1End + arrowhead2End) * 0.5;
            return true;
        }
        protected override IEnumerable<Point3d> Points3d() => new[] { P(ExtensionLine1End), P(ExtensionLine2End), P(Arrowhead1End), P(Arrowhead2End) };
    }

    public class RadialDimension : Dimension
    {
        [JsonConstructor] protected RadialDimension() { }
        Point2d center, radius, dimLine;
        public Point2d CenterPoint { get => center; set => center = value; }
        public Point2d RadiusPoint { get => radius; set => radius = value; }
        public Point2d DimlinePoint { get => dimLine; set => dimLine = value; }
        public bool IsDiameterDimension => AnnotationType == AnnotationType.Diameter;
        public override double NumericValue => CenterPoint.DistanceTo(RadiusPoint) * (IsDiameterDimension ? 2 : 1);
        public static RadialDimension Create(DimensionStyle dimStyle, AnnotationType annotationType, Plane plane, Point3d centerPoint, Point3d radiusPoint, Point3d dimlinePoint)
        {
            if (annotationType != AnnotationType.Radius && annotationType != AnnotationType.Diameter) return null;
            Func<Point3d, Point2d> uv = p => { plane.ClosestParameter(p, out double s, out double t); return new Point2d(s, t); };
            var d = new RadialDimension { Plane = plane, CenterPoint = uv(centerPoint), RadiusPoint = uv(radiusPoint), DimlinePoint = uv(dimlinePoint) };
            d.AnnotationType = annotationType;
            if (dimStyle != null) { d.DimensionStyleId = dimStyle.Id; d.TextHeight = dimStyle.TextHeight; }
            return d;
        }
        public bool Get3dPoints(out Point3d centerPoint, out Point3d radiusPoint, out Point3d dimlinePoint, out Point3d kneePoint)
        {
            centerPoint = Plane.PointAt(CenterPoint.X, CenterPoint.Y); radiusPoint = Plane.PointAt(RadiusPoint.X, RadiusPoint.Y);
            // The knee point is simply the dimension line point in this stub, while RhinoCommon
            // computes a separate knee where the leader bends.
            dimlinePoint = Plane.PointAt(DimlinePoint.X, DimlinePoint.Y); kneePoint = dimlinePoint;
            return true;
        }
        protected override IEnumerable<Point3d> Points3d() => new[] { CenterPoint, RadiusPoint, DimlinePoint }.Select(p => Plane.PointAt(p.X, p.Y));
    }

    public class Text3d : IDisposable
    {
        public Text3d(string text) : this(text, Plane.WorldXY, 1) { }
        public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }
        public string Text { get; set; }
        public Plane TextPlane { get; set; }
        public double Height { get; set; }
        public string FontFace { get; set; } = "Arial";
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public TextHorizontalAlignment HorizontalAlignment { get; set; }
        public TextVerticalAlignment VerticalAlignment { get; set; }
        // Estimated extent: characters of 0.6 x height.
        public BoundingBox BoundingBox
        {
            get
            {
                // The font face, Bold, Italic and both alignments have no effect on this box in
                // the stub, whereas RhinoCommon measures the laid-out glyphs of the chosen font.
                double w = (Text ?? "").Length * Height * 0.6;
                var pl = TextPlane;
                return new BoundingBox(new[] { pl.Origin, pl.PointAt(w, 0), pl.PointAt(w, Height), pl.PointAt(0, Height) });
            }
        }
        /// <summary>
        /// Nothing is released here, unlike RhinoCommon, where disposing frees the native text
        /// object behind the wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public class InstanceReferenceGeometry : GeometryBase
    {
        Guid parent; Transform xform;
        [JsonConstructor] protected InstanceReferenceGeometry() { }
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform) { parent = instanceDefinitionId; xform = transform; }
        public Guid ParentIdefId => parent;
        public Transform Xform => xform;
        public override bool Transform(Transform xform) { this.xform = xform * this.xform; return true; }
        // The definition's geometry lives in the document; here only the insertion point is known.
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { xform * Point3d.Origin });
    }
}
