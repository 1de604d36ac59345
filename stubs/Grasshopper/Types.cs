// Stand-in for Grasshopper (the Grasshopper SDK), written for this project: goo types
// (Grasshopper.Kernel.Types) and the casting rules used when data moves between params and code.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
        object ScriptVariable();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    // Conversions between raw values (and the values goo wraps): numbers, booleans, text, Guid,
    // colours, text "x,y,z" to a point, an object id (text or Guid) to a copy of that object's
    // geometry in the active document (referenced geometry), and the geometry conversions
    // Grasshopper makes (Surface -> Brep, Line/Rectangle -> Curve).
    static class GH_Cast
    {
        internal static bool To<Q>(object v, out Q target)
        {
            target = default;
            if (v is IGH_Goo g && !(g is Q)) v = g.ScriptVariable();
            if (v == null) return false;
            if (v is Q q) { target = q; return true; }
            Type t = typeof(Q);
            object r = null;
            try
            {
                if (t == typeof(string)) r = v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
                else if (t == typeof(Guid)) r = Guid.Parse(v.ToString());
                else if (t == typeof(Color)) r = v is string s ? ParseColour(s) : v is int i ? Color.FromArgb(i) : (object)null;
                else if (t == typeof(bool) && v is string b)
                    r = new[] { "true", "yes", "1" }.Contains(b.Trim().ToLowerInvariant()) ? true
                      : new[] { "false", "no", "0" }.Contains(b.Trim().ToLowerInvariant()) ? false : (object)null;
                else if (t == typeof(Point3d) && v is string text) r = ParsePoint(text);
                else if (typeof(GeometryBase).IsAssignableFrom(t) && (v is Guid || v is string))
                    r = Rhino.RhinoDoc.ActiveDoc?.Objects.FindId(Guid.Parse(v.ToString()))?.Geometry is GeometryBase geometry && t.IsInstanceOfType(geometry) ? geometry.Duplicate() : null;
                else if (t.IsPrimitive && v is IConvertible) r = Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
                else if (v is Surface srf && t.IsAssignableFrom(typeof(Brep))) r = srf.ToBrep();
                else if (v is Line ln && t.IsAssignableFrom(typeof(LineCurve))) r = new LineCurve(ln);
                else if (v is Rectangle3d rc && t.IsAssignableFrom(typeof(PolylineCurve))) r = rc.ToPolyline().ToPolylineCurve();
            }
            catch (Exception) { return false; }
            if (r == null) return false;
            target = (Q)r;
            return true;
        }

        static object ParsePoint(string s)
        {
            var c = s.Split(',').Select(x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            return c.Length == 3 ? new Point3d(c[0], c[1], c[2]) : (object)null;
        }

        static Color ParseColour(string s)
        {
            var parts = s.Split(',');
            if (parts.Length == 3) return Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
            if (parts.Length == 4) return Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
            return ColorTranslator.FromHtml(s.Trim());
        }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }

        public virtual T Value { get => m_value; set => m_value = value; }
        public virtual bool IsValid => m_value != null;
        public virtual string IsValidWhyNot => IsValid ? string.Empty : "No valid " + TypeName;
        public virtual string TypeName => GetType().Name.Replace("GH_", "");
        public virtual string TypeDescription => TypeName;
        /// <summary>
        /// Grasshopper's GH_Goo&lt;T&gt; leaves Duplicate abstract. This default is a shallow
        /// MemberwiseClone, so a copy shares any reference-type value, such as the DisplayMaterial
        /// in a GH_Material. The geometric goo overrides it with DuplicateGeometry.
        /// </summary>
        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        public virtual object ScriptVariable() => m_value;
        public virtual bool CastFrom(object source)
        {
            if (!GH_Cast.To(source, out T v)) return false;
            Value = v;
            return true;
        }
        public virtual bool CastTo<Q>(out Q target) => GH_Cast.To(m_value, out target);
        public override string ToString() => m_value == null ? "Null" : GH_Cast.To(m_value, out string s) ? s : m_value.ToString();
    }

    // The geometric members work on the common value types: GeometryBase (Mesh, Curve, Brep ...),
    // Point3d, Line, Plane and Rectangle3d.
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

        public virtual BoundingBox Boundingbox
        {
            get
            {
                switch ((object)m_value)
                {
                    case GeometryBase g: return g.GetBoundingBox(true);
                    case Point3d p: return new BoundingBox(p, p);
                    case Plane pl: return new BoundingBox(pl.Origin, pl.Origin);
                    case Line l: return new BoundingBox(new[] { l.From, l.To });
                    case Rectangle3d r: return r.BoundingBox;
                    default: return BoundingBox.Empty;
                }
            }
        }
        public virtual BoundingBox GetBoundingBox(Transform xform) =>
            m_value is GeometryBase g ? g.GetBoundingBox(xform) : Transform(xform).Boundingbox;

        // A Brep is shared by the copy (no Brep duplication in the Rhino stand-in).
        public virtual IGH_GeometricGoo DuplicateGeometry()
        {
            var d = (GH_GeometricGoo<T>)MemberwiseClone();
            object v = m_value;
            if (v is Mesh m) d.m_value = (T)(object)m.DuplicateMesh();
            else if (v is Curve c) d.m_value = (T)(object)c.DuplicateCurve();
            return d;
        }
        public virtual IGH_GeometricGoo Transform(Transform xform)
        {
            var d = (GH_GeometricGoo<T>)DuplicateGeometry();
            object v = d.m_value;
            switch (v)
            {
                case GeometryBase g: g.Transform(xform); break;
                case Point3d p: p.Transform(xform); v = p; break;
                case Line l: l.Transform(xform); v = l; break;
                case Plane pl: pl.Transform(xform); v = pl; break;
                case Rectangle3d r: r.Transform(xform); v = r; break;
            }
            d.m_value = (T)v;
            return d;
        }
        public virtual IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var d = (GH_GeometricGoo<T>)DuplicateGeometry();
            if (d.m_value is GeometryBase g) xmorph.Morph(g);
            return d;
        }
        public override IGH_Goo Duplicate() => DuplicateGeometry();
    }

    public class GH_Boolean : GH_Goo<bool> { public GH_Boolean() { } public GH_Boolean(bool bool_value) : base(bool_value) { } }
    public class GH_Integer : GH_Goo<int> { public GH_Integer() { } public GH_Integer(int int_value) : base(int_value) { } }
    public class GH_Number : GH_Goo<double> { public GH_Number() { } public GH_Number(double number) : base(number) { } }
    public class GH_String : GH_Goo<string> { public GH_String() { } public GH_String(string text) : base(text) { } }
    public class GH_Colour : GH_Goo<Color> { public GH_Colour() { } public GH_Colour(Color colour) : base(colour) { } }
    public class GH_Material : GH_Goo<DisplayMaterial> { public GH_Material() { } public GH_Material(DisplayMaterial material) : base(material) { } }

    public class GH_Point : GH_GeometricGoo<Point3d>, IGH_PreviewData
    {
        public GH_Point() { }
        public GH_Point(Point3d point) : base(point) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
    public class GH_Line : GH_GeometricGoo<Line>, IGH_PreviewData
    {
        public GH_Line() { }
        public GH_Line(Line line) : base(line) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
    public class GH_Plane : GH_GeometricGoo<Plane>, IGH_PreviewData
    {
        public GH_Plane() { }
        public GH_Plane(Plane plane) : base(plane) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d>, IGH_PreviewData
    {
        public GH_Rectangle() { }
        public GH_Rectangle(Rectangle3d rectangle) : base(rectangle) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
    public class GH_Curve : GH_GeometricGoo<Curve>, IGH_PreviewData
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
    public class GH_Mesh : GH_GeometricGoo<Mesh>, IGH_PreviewData
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh mesh) : base(mesh) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) => GH_PreviewUtil.Meshes(m_value, args);
    }
    public class GH_Brep : GH_GeometricGoo<Brep>, IGH_PreviewData
    {
        public GH_Brep() { }
        public GH_Brep(Brep brep) : base(brep) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        /// <summary>
        /// Empty in this stub, so a Brep is previewed as wires only. Grasshopper's Brep goo draws
        /// the shaded Brep here.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
    public class GH_Surface : GH_GeometricGoo<Brep>, IGH_PreviewData
    {
        public GH_Surface() { }
        public GH_Surface(Brep brep) : base(brep) { }
        public GH_Surface(Surface surface) : base(surface?.ToBrep()) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => GH_PreviewUtil.Wires(m_value, args);
        /// <summary>
        /// Empty in this stub, so a surface is previewed as wires only. Grasshopper's surface goo
        /// draws the shaded surface here.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
}
