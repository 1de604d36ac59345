/*
 * Builds a floor plan from Grasshopper panel inputs. Only panels whose vertical interval contains
 * 1200 are used. Each line segment of a panel's base curve gets a linear dimension and each arc
 * segment gets a radial dimension. The base curve is offset by the panel thickness and that offset
 * is hatched. SolveInstance stores the results in the public lists, which ClippingBox and
 * DrawViewportWires read for preview. When Bake is true, the objects from the previous bake are
 * deleted from the "WPSCPlanGroup" group and the new geometry is added to a recreated group.
 */
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.GH;

namespace EvroNo
{
    public class ConstructFloorPlaneComponent : GH_Component
    {
        /// <summary>
        /// These lists hold the result of the last solve. The preview overrides and the bake step
        /// read them, so every exit from SolveInstance either clears them or replaces them.
        /// </summary>
        public List<Curve> Curves { get; set; } = new List<Curve>();
        public List<Hatch> Hatches { get; set; } = new List<Hatch>();
        public List<LinearDimension> LinearDimensions { get; set; } = new List<LinearDimension>();
        public List<RadialDimension> RadialDimensions { get; set; } = new List<RadialDimension>();

        /// <summary>
        /// The base arguments are the name, nickname, description, tab "EvroNo" and subcategory
        /// "Construct".
        /// </summary>
        public ConstructFloorPlaneComponent()
          : base("ConstructFloorPlane", "CFP", "Description", "EvroNo", "Construct") {}

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The Panel input uses the custom PanelParameter, so it receives Panel objects rather
            // than plain geometry.
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", GH_ParamAccess.list);
            // Bake defaults to false, so nothing is written to the document unless it is switched
            // on.
            pManager.AddBooleanParameter("Bake","b","",GH_ParamAccess.item, false);
        }

        /// <summary>
        /// There are no outputs, so results can only be seen in the preview or through baking.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager){ }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var panels = new List<Panel>();
            // Clearing the stored lists here stops the preview from showing stale geometry from an
            // earlier solve.
            if (!DA.GetDataList(0, panels))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Отсутствуют панели для построения план!");
                Curves.Clear(); Hatches.Clear(); LinearDimensions.Clear(); RadialDimensions.Clear();
                return;
            }
            // A single null item in the list rejects the whole input, just like an empty list.
            if (panels.Where(p => p == null).Any() || panels.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Отсутствуют панели для построения план!");
                Curves.Clear(); Hatches.Clear(); LinearDimensions.Clear(); RadialDimensions.Clear();
                return;
            }
            // The active Rhino document supplies the dimension styles, hatch patterns and
            // tolerance, and is the target for baking.
            var doc = Rhino.RhinoDoc.ActiveDoc;
            string stylename = "WPSC_FloorDimStyle";
            DimensionStyle dimStyle = doc.DimStyles.FindName(stylename);
            Guid dimStyleId = Guid.Empty;
            // Integer division sets the sizes: ArrowLength 80/2/5 = 8, TextHeight 100/2/5 = 10 and
            // FixedExtensionLength 100/2 = 50.
            DimensionStyle settings = new DimensionStyle()
            {
                Name = stylename,
                Id = dimStyleId,
                DimensionScale = 5,
                LengthResolution = 0,
                ArrowLength = 80 / 2 / 5,
                LeaderArrowLength = 80 / 2 / 5,
                TextGap = 5,
                TextHeight = 100 / 2 / 5,
                FixedExtensionOn = true,
                FixedExtensionLength = 100 / 2
            };
            // A missing style is added as a copy of the settings, and its Id is read back through
            // the returned index. An existing style is overwritten with the settings on every
            // solve while keeping its own Id.
            if (dimStyle == null)
            {
                dimStyle = settings.Duplicate();
                int index = doc.DimStyles.Add(dimStyle);
                dimStyleId = doc.DimStyles.FindIndex(index).Id;
            }
            else
            {
                doc.DimStyles.Modify(settings, dimStyle.Id, false);
                dimStyleId = dimStyle.Id;
            }

            List<Curve> curves = new List<Curve>();
            List<Curve> crvs = new List<Curve>();
            List<Hatch> hatches = new List<Hatch>();
            List<LinearDimension> linDimensions = new List<LinearDimension>();
            List<RadialDimension> radDimensions = new List<RadialDimension>();
            foreach (Panel panel in panels)
            {
                // Panels whose vertical interval does not include 1200 add nothing to the plan.
                if (panel.VerticalInterval.IncludesParameter(1200))
                {
                    Curve baseCurve = panel.BaseCurve;
                    var segments = baseCurve.DuplicateSegments();
                    foreach (var segment in segments)
                    {
                        // The check compares the runtime type name exactly, so only LineCurve and
                        // ArcCurve segments get dimensions. Other segment types, such as
                        // NurbsCurve, are skipped.
                        if (segment.GetType().Name == "LineCurve")
                        {
                            // The plane's X axis runs along the segment and its Y axis is X turned
                            // 90° about world Z. For a segment from (0,0,0) to (3000,0,0): X =
                            // (1,0,0), Y = (0,1,0), the dimension spans 0 to 3000, and the
                            // dimension line sits at local y = -50.
                            Vector3d xAxis = segment.PointAtEnd - segment.PointAtStart;
                            double distance = xAxis.Length;
                            xAxis.Unitize();
                            Vector3d yAxis = xAxis; yAxis.Rotate(Math.PI / 2, Vector3d.ZAxis);
                            Plane dimPlane = new Plane(segment.PointAtStart, xAxis, yAxis);
                            LinearDimension linDimension = new LinearDimension(dimPlane, new Point2d(0, 0), new Point2d(distance, 0), new Point2d( 0, -50));
                            linDimension.DimensionStyleId = dimStyleId;
                            linDimensions.Add(linDimension);
                        }
                        else if(segment.GetType().Name == "ArcCurve")
                        {
                            // The segment's domain is reparameterized to 0–1 before the arc is
                            // extracted.
                            segment.Domain = new Interval(0, 1);
                            if(segment.TryGetArc(out Arc arc))
                            {
                                Point3d center = arc.Center;
                                Point3d point = arc.MidPoint;
                                // The tangent is taken at arc parameter π/4. The plane is centred
                                // on the arc midpoint, and its Y axis is that tangent turned 90°
                                // about world Z.
                                Vector3d xAxis = arc.TangentAt(Math.PI / 4); xAxis.Unitize();
                                Vector3d yAxis = xAxis; yAxis.Rotate(Math.PI / 2, Vector3d.ZAxis);
                                Plane arcPlane = new Plane(point, xAxis, yAxis);
                                Plane dimPlane = arcPlane;
                                // Only the dimension plane is rotated by π/4 about world Z, around
                                // its origin. The text point below still uses the unrotated
                                // arcPlane, 75 units along its negative Y.
                                dimPlane.Rotate(Math.PI / 4, Vector3d.ZAxis);
                                Point3d center2D = arcPlane.PointAt(0, -75);
                                RadialDimension radDimension = RadialDimension.Create(dimStyle, AnnotationType.Radius, dimPlane, center, point, center2D);
                                radDimensions.Add(radDimension);
                            } 
                        }
                    }
                    crvs.Add(baseCurve);
                    // If the offset fails, the panel gets no thickness curve or hatch, but the
                    // dimensions already added for it remain.
                    Curve thicknessCurve = Utils.OffsetCurve(baseCurve, panel.Thickness, doc.ModelAbsoluteTolerance);
                    if (thicknessCurve == null) continue;
                    // The default Hatch1 pattern is looked up by name and added to the document
                    // only if it is absent. The index of either the found or the new pattern is
                    // used.
                    var ht = doc.HatchPatterns; var pattern = ht.FindName(HatchPattern.Defaults.Hatch1.Name);
                    int index = pattern==null ? ht.Add(HatchPattern.Defaults.Hatch1) : pattern.Index;
                    // The hatch uses a 45° angle, a pattern scale of 100 and a tolerance of 0.01.
                    // One boundary curve can produce several hatches, so all of them are kept.
                    Hatch[] hs = Hatch.Create(thicknessCurve, index, Math.PI / 4, 100, 0.01);
                    curves.Add(thicknessCurve);
                    foreach (Hatch h in hs)
                    {
                        hatches.Add(h);
                    }
                }
            }
            // The properties are swapped only after the loop, so the preview always reads a
            // complete result.
            Curves = curves;
            Hatches = hatches;
            LinearDimensions = linDimensions;
            RadialDimensions = radDimensions;
            bool toDoc = false;
            // The Bake input is read by its name rather than by its index.
            DA.GetData("Bake", ref toDoc);
            if (toDoc)
            {
                // A previous bake is replaced: every object in the named group is deleted, then
                // the group itself, before a fresh group with the same name is created.
                var group = doc.Groups.FindName("WPSCPlanGroup");
                if (group is not null)
                {
                    List<Guid> oldIds = doc.Objects.FindByGroup(group.Index).Select(x => x.Id).ToList(); 
                    oldIds.ForEach(o => doc.Objects.Delete(o, false));
                    doc.Groups.Delete(group.Index);
                }
                int groupIndex = doc.Groups.Add("WPSCPlanGroup");
                var plangroup = doc.Groups.FindName("WPSCPlanGroup");
                ObjectAttributes dimAttr = new ObjectAttributes();
                // Curves and hatches are added with default attributes, and dimensions with an
                // empty ObjectAttributes. All the new ids are collected so that every baked object
                // joins the group.
                var crvIds = Curves.Select(c => doc.Objects.AddCurve(c)).ToList();
                var hatchIds = Hatches.Select(h => doc.Objects.AddHatch(h)).ToList();
                var linDimIds = LinearDimensions.Select(d => doc.Objects.AddLinearDimension(d, dimAttr)).ToList();
                var radDimIds = RadialDimensions.Select(r => doc.Objects.AddRadialDimension(r, dimAttr)).ToList();
                var itemIds = new List<Guid>();
                itemIds.AddRange(crvIds); itemIds.AddRange(hatchIds); itemIds.AddRange(linDimIds); itemIds.AddRange(radDimIds);
                doc.Groups.AddToGroup(groupIndex, itemIds);
            }
        }

        /// <summary>
        /// The bounds come only from the offset curves, so dimensions are left out. When Curves is
        /// empty, the box stays Unset.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get
            {
                BoundingBox bbox = BoundingBox.Unset;
                foreach (Curve crv in Curves)
                {
                    bbox.Union(crv.GetBoundingBox(false));
                }
                return bbox;
            }
        }
        
        /// <summary>
        /// Each item is drawn inside its own try block, so one failed draw only adds an error
        /// message and the rest still draw. Hatches are not drawn in the preview.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (var crv in Curves)
            {
                try
                {
                    args.Display.DrawCurve(crv, System.Drawing.Color.Black, 2);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                }
            }
            foreach (var dim in LinearDimensions)
            {
                try
                {
                    args.Display.DrawAnnotation(dim, System.Drawing.Color.Black);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                }
            }
            foreach (var dim in RadialDimensions)
            {
                try
                {
                    args.Display.DrawAnnotation(dim, System.Drawing.Color.Black);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// This override draws nothing, so no shaded preview is shown.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Grasshopper identifies the component type in saved definitions by this Guid.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F8BDD19E-53CA-4779-98F7-65A93BBB8452");
    }
}
