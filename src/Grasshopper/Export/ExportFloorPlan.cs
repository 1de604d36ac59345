/*
 * Builds a 2D floor-plan drawing inside a copy of a 3dm template, writes it to a new file and
 * opens it. Export reads the template from the plugin package's Resources folder. For each floor
 * plan it turns each Panels-type projection into a thickened outline, a material hatch and
 * dimensions chosen by bend type, then places a 2D block for each vertical profile below height
 * 1200. The three private builders supply those dimensions. All geometry goes into the in-memory
 * File3dm, which is written only after the path from Utils.GetNewFilePathAsync has been awaited.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using EvroNo.Kernel.FloorPlans;
using EvroNo.Kernel.Panels;
using EvroNo.Profiles;

namespace EvroNo.Grasshopper.Export
{
    public class ExportFloorPlan
    {
        /// <summary>
        /// Returns false when the template is missing or the write fails, and true once the written
        /// file has been started.
        /// </summary>
        public static async Task<bool> Export(List<FloorPlan> floorPlans)
        {
            // The path request starts before the template work and runs alongside it; it is
            // awaited only just before writing.
            Task<string> filePathTask = Utils.GetNewFilePathAsync("DRADATOExportFloorPlan.3dm", true);

            //Загружаем шаблон .3dm
            var thisAssem = typeof(ExportFloorPlan).Assembly;
            var thisAssemName = thisAssem.GetName();
            var assemblyName = thisAssemName.Name;
            var ver = thisAssemName.Version;
            // The template is looked for under AppData\McNeel\Rhinoceros\packages\7.0\<assembly
            // name>\<assembly version>\Resources\Template.3dm, so its location follows the
            // installed package version.
            var resourcesfolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "McNeel",
            "Rhinoceros",
            "packages",
            "7.0",
            assemblyName,
            ver.ToString(),
            "Resources");

            var templatePath = Path.Combine(resourcesfolder, "Template.3dm");

            // Without the template nothing is built: a message goes to the command line and the
            // task returns false.
            if(!System.IO.File.Exists(templatePath))
            {
                RhinoApp.WriteLine("Файл-шаблон не найден!");
                return false;
            }

            using (File3dm file = File3dm.Read(templatePath))
            {
                var objects = file.Objects;

                File3dmObject lastGeometry = objects.Where(o => o.ComponentType == ModelComponentType.ModelGeometry).ToList().Last();


                // Layers are found by name and parent: Panels and Dimentions at the top level, and
                // Hatches under Panels. The names must match the template as spelled here.
                Layer panelsLayer = file.AllLayers.FindName("Panels", Guid.Empty);
                Layer pnlBoundariesLayer = file.AllLayers.FindName("Boundaries", panelsLayer.Id);
                Layer pnlMarksLayer = file.AllLayers.FindName("Marks", panelsLayer.Id);
                Layer pnlHatchesLayer = file.AllLayers.FindName("Hatches", panelsLayer.Id);

                Layer dimentionsLayer = file.AllLayers.FindName("Dimentions", Guid.Empty);
                // Dimension style that every linear and radial dimension in the export refers to.
                DimensionStyle dimStyle = file.AllDimStyles.FindName("WPSCElevation");

                // One attribute set is shared by all hatches, and its layer index is set before
                // each AddHatch. DisplayOrder -1 draws the hatches behind objects in the normal
                // draw order.
                ObjectAttributes pnlHatchesAttr = new ObjectAttributes() { ColorSource = ObjectColorSource.ColorFromLayer, DisplayOrder = -1 };
                ObjectAttributes dimentionsAttr = new ObjectAttributes() { LayerIndex = dimentionsLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };

                // Hatch pattern indices are looked up by name once. Material codes 401, 501, 601
                // and 507 use ANSI32, ANSI34, ANSI35 and AR-BRELM respectively.
                int hatchType401Index = Utils.GetHatchIndex(file, "ANSI32");
                int hatchType501Index = Utils.GetHatchIndex(file, "ANSI34");
                int hatchType601Index = Utils.GetHatchIndex(file, "ANSI35");
                int hatchType507Index = Utils.GetHatchIndex(file, "AR-BRELM");

                // Pattern used for the hatches inside vertical-profile blocks.
                int hatchProfileIndex = Utils.GetHatchIndex(file, "Hatch1");

                foreach (FloorPlan floorPlan in floorPlans)
                {
                    foreach (FloorPanel panel in floorPlan.PanelProjections)
                    {
                        // Each panel outline is offset by 16.6 units at the template's absolute
                        // tolerance. When the offset comes back null, the panel gets no boundary,
                        // hatch or dimensions.
                        double thickness = 16.6;
                        var curveWithThickness = Utils.OffsetCurve(panel.Curve, thickness, file.Settings.ModelAbsoluteTolerance);
                        if (curveWithThickness != null)
                        {
                            //Add Panel Boundaries

                            switch (panel.Type)
                            {
                                // Only Panels segments are drawn; wall marks, openings and unknown
                                // types add nothing.
                                case EvroNo.Kernel.Segments.SegmentType.Panels:
                                    file.Objects.AddCurve(curveWithThickness);
                                    //add hatch
                                    double curveAngle = 0;

                                    // Works on a duplicate so that reparameterising to [0,1]
                                    // leaves panel.Curve untouched. After that, t = 0.5 is the
                                    // parameter midpoint, not necessarily the midpoint by length.
                                    var tempCurve = panel.Curve.DuplicateCurve();
                                    tempCurve.Domain = new Interval(0, 1);


                                    var crvVector = tempCurve.TangentAt(0.5);
                                    // Angle from world X to the midpoint tangent, measured in
                                    // WorldXY. For example, a tangent along +Y gives π/2, so the
                                    // hatch rotation below becomes -3π/4 + π/2 = -π/4.
                                    var angle = Vector3d.VectorAngle(Vector3d.XAxis, crvVector, Plane.WorldXY);

                                    curveAngle = angle;

                                    Point3d origin = tempCurve.PointAt(0.5);
                                    Vector3d xVec = crvVector;
                                    Vector3d yVec = xVec;
                                    yVec.Rotate(Math.PI / 2, Vector3d.ZAxis);

                                    Plane hatchPlane = Plane.WorldXY;
                                    int type = 0;
                                    double rotate = 0;
                                    double scale = 0;

                                    // All four listed codes use rotation -3π/4 plus the curve
                                    // angle, with scale 3. Any other code keeps pattern index 0,
                                    // rotation 0 and scale 0.
                                    switch (panel.MaterialInSection)
                                    {
                                        case "401":
                                            type = hatchType401Index;
                                            rotate = -3 * Math.PI / 4 + curveAngle;
                                            scale = 3;
                                            break;
                                        case "501":
                                            type = hatchType501Index;
                                            rotate = -3 * Math.PI / 4 + curveAngle;
                                            scale = 3;
                                            break;
                                        case "601":
                                            type = hatchType601Index;
                                            rotate = -3 * Math.PI / 4 + curveAngle;
                                            scale = 3;
                                            break;
                                        case "507":
                                            type = hatchType507Index;
                                            rotate = -3 * Math.PI / 4 + curveAngle;
                                            scale = 3;
                                            break;
                                    }
                                    // The hatch fills the thickened outline on WorldXY and has no
                                    // inner loops.
                                    var hatch = Hatch.Create(hatchPlane, curveWithThickness, new List<Curve>(), type, rotate, scale);
                                    pnlHatchesAttr.LayerIndex = pnlHatchesLayer.Index;
                                    file.Objects.AddHatch(hatch, pnlHatchesAttr);

                                    // A straight panel gets one chord dimension offset by 150. A
                                    // round corner gets one radius dimension per arc segment, and
                                    // a U-type gets one overall linear dimension. Undefined bends
                                    // get none.
                                    switch (panel.BendType)
                                    {
                                        case EvroNo.Kernel.Segments.BendType.Straight:
                                            var line = new Line(panel.Curve.PointAtStart, panel.Curve.PointAtEnd);
                                            var dimL = BuilLinearDimension(line, 2, 150, dimStyle.Id);
                                            file.Objects.AddLinearDimension(dimL, dimentionsAttr);
                                            break;
                                        case EvroNo.Kernel.Segments.BendType.RoundCorner:
                                            var dimRs = BuilRoundCornerDimension(panel.Curve, 2, dimStyle);
                                            foreach (var dimR in dimRs)
                                            {
                                                file.Objects.AddRadialDimension(dimR, dimentionsAttr);
                                            }
                                            break;
                                        case EvroNo.Kernel.Segments.BendType.UType:
                                            var dims = BuilUTypeDimensions(panel.Curve, 2, 150, dimStyle.Id);
                                            foreach (var dim in dims)
                                            {
                                                file.Objects.AddLinearDimension(dim, dimentionsAttr);
                                            }
                                            break;
                                        case EvroNo.Kernel.Segments.BendType.Udefined:
                                            break;
                                        default:
                                            break;
                                    }

                                    break;
                                case EvroNo.Kernel.Segments.SegmentType.WallMark:
                                    break;
                                case EvroNo.Kernel.Segments.SegmentType.Opening:
                                    break;
                                case EvroNo.Kernel.Segments.SegmentType.Uknown:
                                    break;

                            }

                        }
                    }

                    // Profiles whose origin Z is 1200 or more are left out. The rest are flattened
                    // to Z = 0 and placed as instances of a block named 2DT_ plus the profile
                    // name.
                    foreach (var vertProf in floorPlan.VerticalProfiles)
                    {
                        var position = vertProf.Position3D;

                        // Plane is a struct, so setting Z on position2d leaves the profile's own
                        // plane as it was.
                        Plane position2d = position;
                        if (position.OriginZ >= 1200) continue;

                        position2d.OriginZ = 0;

                        var iDefName = "2DT_" + vertProf.Name;
                        // A block already present, whether from the template or created for an
                        // earlier profile with the same name, is reused by its index.
                        var iDef = file.AllInstanceDefinitions.FindName(iDefName);
                        int defIndex = 0;

                        // Maps block geometry drawn around the world origin onto the flattened
                        // profile plane.
                        var iDefTr = Transform.PlaneToPlane(Plane.WorldXY, position2d);
                        if (iDef != null)
                        {
                            defIndex = iDef.Index;
                        }
                        else
                        {
                            List<GeometryBase> baseGeometry = new List<GeometryBase>();
                            baseGeometry.AddRange(vertProf.Model2DT);
                            // Each base geometry is cast to Curve and hatched with Hatch1 at 45°
                            // and scale 10. The hatches go into the block alongside the curves.
                            var hatches = baseGeometry.Select(b => Hatch.Create(Plane.WorldXY, b as Curve, new List<Curve>(), hatchProfileIndex, 45 * Math.PI / 180, 10)).ToList();
                            baseGeometry.AddRange(hatches);
                            // Left empty, so the block holds only the profile curves and their
                            // hatches.
                            List <KeyValuePair<string, List<Transform>>> otherDefs = new List<KeyValuePair<string, List<Transform>>>();

                           

                            // The returned index is used for the instance below, and later
                            // profiles with the same name find this definition by name.
                            defIndex = ExportUtils.Create2DVProfIDef(file, "2DT_" + vertProf.Name, baseGeometry, otherDefs);
                        }
                        file.Objects.AddInstanceObject(defIndex, iDefTr);

                    }
                }

                // Awaiting only here lets path selection overlap with building the model.
                string filePath = await filePathTask;
                // Written as a version 7 file; a failed write is reported and nothing is opened.
                // Dispose here comes before the using block ends, so the file is disposed twice.
                if (!file.Write(filePath, 7)) { RhinoApp.WriteLine("Не удалось записать файл " + filePath); return false; }
                file.Dispose();
                
                // Opens the written file with the application the system associates with it.
                Process.Start(filePath);
                return true;
            }
        }

        /// <summary>
        /// Builds one linear dimension for a U-shaped curve. A plane at the curve's end point has
        /// its X axis pointing to the start point and its Y axis turned 90° about world Z. The
        /// curve's box in that plane gives two corners, at minimum and maximum X, on the maximum-Y
        /// side. Flattened to Z = 0, they span the curve's full extent along its chord, dimensioned
        /// with text height 2 and offset 150.
        /// </summary>
        private static List<LinearDimension> BuilUTypeDimensions(Curve curve, int textHeight, int offset, Guid id)
        {

            List<LinearDimension> dims = new List<LinearDimension>();
            Line line = new Line(curve.PointAtStart, curve.PointAtEnd);
            Vector3d v = line.From - line.To;
            Vector3d xVector = v;
            xVector.Rotate(Math.PI / 2, Vector3d.ZAxis);
            Plane planeL = new Plane(line.To, v, xVector);

            BoundingBox bbox = curve.GetBoundingBox(planeL, out Box boxL);
            Point3d p0 = boxL.PointAt(0, 1, 0);
            Point3d p1 = boxL.PointAt(1, 1, 0);

            p0.Z = 0;
            p1.Z = 0;

            var dim = BuilLinearDimension(new Line(p1, p0), 2, 150, id);
            dims.Add(dim);

            return dims;
        }

        private static List<Rhino.Geometry.RadialDimension> BuilRoundCornerDimension(Curve curve, double textHeight, DimensionStyle dimStyle)
        {
            // Only arc segments produce dimensions; lines and other segments of the curve are
            // skipped.
            var segs = curve.DuplicateSegments();
            List <Rhino.Geometry.RadialDimension> dims = new List<Rhino.Geometry.RadialDimension>();

            foreach (var seg in segs)
            {
                if (seg is ArcCurve arcCurve)
                {
                    var cp = arcCurve.Arc.Center;
                    var mp = arcCurve.Arc.MidPoint;

                    var vector = mp - cp;
                    vector.Unitize();

                    // Text point 150 units beyond the arc midpoint along the radius. For example,
                    // centre (0,0) and midpoint (100,0) give (250,0).
                    var dl = mp + vector * 150;

                    // Built on WorldXY with the given style, then its text height is overridden.
                    var dim = Rhino.Geometry.RadialDimension.Create(dimStyle, AnnotationType.Radius, Plane.WorldXY, cp, mp, dl);
                    dim.TextHeight = textHeight;

                    dims.Add(dim);
                }
            }

            return dims;
        }

        /// <summary>
        /// Places a linear dimension in a plane whose origin is at line.To, with the X axis toward
        /// line.From and the Y axis turned 90° about world Z. The ends sit at plane points (0,0)
        /// and (length,0), and the dimension line is offset along Y. For example, a line from
        /// (1000,0,0) to (0,0,0) gives X = +X and Y = +Y, producing a 1000-long dimension drawn 150
        /// above the segment.
        /// </summary>
        private static LinearDimension BuilLinearDimension(Line line, double textHigh, double offset, Guid dimStyleId)
        {
            Vector3d v = line.From - line.To;
            Vector3d xVector = v;
            xVector.Rotate(Math.PI / 2, Vector3d.ZAxis);
            Plane planeL = new Plane(line.To, v, xVector);

            var dimL = new LinearDimension(planeL, new Point2d(0, 0), new Point2d(v.Length, 0), new Point2d(0, offset));
            dimL.DimensionStyleId = dimStyleId;
            dimL.TextHeight = textHigh;

            return dimL;
        }
    }
}
