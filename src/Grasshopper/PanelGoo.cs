/*
 * Wraps a Panel so Grasshopper can pass it through wires, preview it and convert it to standard
 * geometry types. The constructors never store null, and the other members still test Value for
 * null before use. Bounding boxes come from the panel mesh, while conversions, transforms and
 * morphs start from the panel surface. Preview shades the mesh in white and draws unwelded edges,
 * an ID and material label, and hole points over it.
 */
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace EvroNo.Grasshopper
{
    public class PanelGoo : GH_GeometricGoo<Panel>, IGH_PreviewData
    {
        public PanelGoo()
        {
            this.Value = new Panel();
        }
        /// <summary>
        /// A null panel is replaced by a new empty Panel, so Value starts out non-null.
        /// </summary>
        public PanelGoo(Panel panel)
        {
            if (panel == null)
                panel = new Panel();

            this.Value = panel;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicatePanel();
        }

        /// <summary>
        /// DuplicateGeometry returns this, so geometry duplication in Grasshopper gives a PanelGoo
        /// rather than a plain brep.
        /// </summary>
        public PanelGoo DuplicatePanel()
        {
            return new PanelGoo(this.Value == null ? new Panel() : this.Value.Duplicate());
        }

        public override bool IsValid
        {
            get
            {
                if (this.Value == null)
                {
                    return false;
                }
                return this.Value.IsValid;
            }
        }
        public override string IsValidWhyNot
        {
            get
            {
                if (this.Value == null)
                {
                    return "No internal Panel instance";
                }
                if (this.Value.IsValid)
                {
                    return string.Empty;
                }
                return "Invalid Panel instance";
            }
        }

        public override string ToString()
        {
            if (this.Value == null) return "Null Panel";
            // Material and Position must be set, because their members are read here without
            // checks.
            return "Panel " + Value.ID + " (" + Value.Material.Name + ") " + Value.Position.System.ToString();
        }

        public override string TypeName
        {
            get { return typeof(Panel).Name; }
        }

        public override string TypeDescription
        {
            get
            {
                return "Панель Lorlenia";
            }
        }

        /// <summary>
        /// Only the mesh counts: a panel that has a surface but no mesh reports an empty box, and
        /// ClippingBox returns the same value.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                if (this.Value == null)
                {
                    return BoundingBox.Empty;
                }
                if (this.Value.Mesh == null)
                {
                    return BoundingBox.Empty;
                }
                return this.Value.Mesh.GetBoundingBox(accurate: true);
            }
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (this.Value == null)
            {
                return BoundingBox.Empty;
            }
            if (this.Value.Mesh == null)
            {
                return BoundingBox.Empty;
            }
            return this.Value.Mesh.GetBoundingBox(xform);
        }

        /// <summary>
        /// Targets are tested in a fixed order and the first match wins. The test asks whether Q
        /// can hold the source type, so a request for object, or for any base type of Panel, gets
        /// the Panel itself.
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(Panel)))
            {
                if (this.Value == null)
                    target = default(Q);
                else
                    target = (Q)(object)this.Value;
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Surface)))
            {
                if (this.Value == null)
                    target = default(Q);
                else if (this.Value.Surface == null)
                    target = default(Q);
                else
                    target = (Q)(object)new GH_Surface(this.Value.Surface);
                return true;
            }
            // The brep is built by Utils.PanelBrepFromSurface from the surface's first brep face
            // and the panel Thickness.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Brep)))
            {
                if (this.Value == null)
                    target = default(Q);
                else if (this.Value.Surface == null)
                    target = default(Q);
                else
                    target = (Q)(object)new GH_Brep(Utils.PanelBrepFromSurface(this.Value.Surface.ToBrep().Faces[0], this.Value.Thickness));
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Mesh)))
            {
                if (this.Value == null)
                    target = default(Q);
                else if (this.Value.Surface == null)
                    target = default(Q);
                else
                    target = (Q)(object)new GH_Mesh(this.Value.Mesh);
                return true;
            }
            // Only the first of the outer naked edge curves is returned; the false argument
            // excludes inner boundaries.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Curve)))
            {
                if (this.Value == null)
                    target = default(Q);
                else if (this.Value.Surface == null)
                    target = default(Q);
                else
                    target = (Q)(object)new GH_Curve(this.Value.Surface.ToBrep().DuplicateNakedEdgeCurves(true, false)[0]);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)))
            {
                if (this.Value == null)
                    target = default(Q);
                else if (this.Value.Surface == null)
                    target = default(Q);
                else
                    target = (Q)(object)new GH_Number(this.Value.CalculateSquare());
                return true;
            }
            // Any other target type leaves target at its default and reports failure.
            target = default(Q);
            return false;
        }

        /// <summary>
        /// Accepts only Panel instances, including subclasses, and stores the given object itself
        /// rather than a duplicate. Null and all other types are refused.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }
            if (typeof(Panel).IsAssignableFrom(source.GetType()))
            {
                this.Value = (Panel)source;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a GH_Brep of the transformed surface, not a PanelGoo, so ID, material, thickness
        /// and mesh are not carried over. Value stays unchanged because ToBrep produces a new Brep.
        /// A panel with no surface gives null.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (this.Value == null)
            {
                return null;
            }
            if (this.Value.Surface == null)
            {
                return null;
            }
            Brep brep = this.Value.Surface.ToBrep();
            brep.Transform(xform);
            return new GH_Brep(brep);
        }

        /// <summary>
        /// Works like Transform, but applies the space morph to the new brep and again returns a
        /// plain GH_Brep.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            if (this.Value == null)
            {
                return null;
            }
            if (this.Value.Surface == null)
            {
                return null;
            }
            Brep brep = this.Value.Surface.ToBrep();
            xmorph.Morph(brep);
            return new GH_Brep(brep);
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return Boundingbox;
            }
        }

        /// <summary>
        /// A panel without a mesh draws nothing here, including its label and hole points.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value == null) return;

            if (Value.Mesh != null)
            {
                // unwelded edges wires
                var edges = Utils.GetUnweldedEdges(Value.Mesh);
                foreach (var e in edges)
                {
                    args.Pipeline.DrawLine(e, System.Drawing.Color.Black, 1);
                }

                // text
                var color = System.Drawing.Color.Black;
                // When isSmall is set, the ID and material name share one line. Otherwise the
                // material name goes on a second line in parentheses.
                var planeTextArea = Value.GetSurfaceCenterPlane(out bool isSmall);
                string text = string.Empty;
                if (isSmall)
                {
                    text = Value.ID + " (" + Value.Material.Name + ")";
                }
                else
                {
                    text = Value.ID + "\n" + "(" + Value.Material.Name + ")";
                }
                // The label is drawn in black Arial at height 20, centred both ways on the plane
                // above. After it, the origin of each key from GetAllHoles is drawn as a black
                // round point.
                args.Pipeline.Draw3dText(text, color, planeTextArea, 20, "Arial", false, false, Rhino.DocObjects.TextHorizontalAlignment.Center, Rhino.DocObjects.TextVerticalAlignment.Middle);


                // holes points
                args.Pipeline.DrawPoints(Value.GetAllHoles().Select(kvp => kvp.Key.Origin),
                                         PointStyle.RoundSimple, 1,
                                         System.Drawing.Color.Black);
            }
        }

        /// <summary>
        /// The mesh is shaded with a plain white display material; edges and the label come from
        /// DrawViewportWires.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (Value == null || Value.Mesh == null) return;

            var color = System.Drawing.Color.White;

            var mat = new Rhino.Display.DisplayMaterial(color);

            args.Pipeline.DrawMeshShaded(Value.Mesh, mat);

        }
    }
}
