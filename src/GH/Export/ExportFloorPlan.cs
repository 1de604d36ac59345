/*
 * Writes floor plans into an in-memory copy of a template 3dm, saves it to a chosen path and opens
 * it. Each panel projection becomes an offset outline with a material hatch and, depending on its
 * bend type, linear or radial dimensions. Vertical profiles below a height limit become block
 * instances laid flat at Z 0, using a template block or one built with
 * ExportUtils.Create2DVProfIDef. The path request starts first and is awaited only after all
 * objects are added.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvroNo.Kernel.Segments;

namespace EvroNo.GH.Export
{
    public class ExportFloorPlan
    {
        public async static Task<bool> Export(List<FloorPlan> floorPlans)
        {
            // The path request is started here and not awaited until every object has been added
            // to the file.
            Task<string> location = Utils.GetNewFilePathAsync("DRADATOExportFloorPlan.3dm", true);
            AssemblyName name = typeof(ExportFloorPlan).Assembly.GetName();
            string productName = name.Name;
            Version version = name.Version;

            // The template sits under Resources in the Rhino package folder named after this
            // assembly's name and version; without it the export stops with a message and returns
            // false.
            string templatePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "McNeel", "Rhinoceros", "packages", "8.0", productName,
                version.ToString(), "Resources"), "Template.3dm");

            if (!System.IO.File.Exists(templatePath))
            {
                RhinoApp.WriteLine("Файл-шаблон не найден!");
                return false;
            }

            // Objects are added to this in-memory copy, which is later written to the chosen path.
            using (File3dm file3dm = File3dm.Read(templatePath))
            {
                File3dmObject objectDimStyle = file3dm.Objects.Where(o => o.ComponentType == ModelComponentType.ModelGeometry).ToList().Last();

                // The template is expected to contain the Panels layer with its Hatches child, the
                // top-level Dimentions layer and the WPSCElevation dimension style, because their
                // members are read directly.
                Layer layerPanel = file3dm.AllLayers.FindName("Panels", Guid.Empty);
                Layer layerBoundary = file3dm.AllLayers.FindName("Boundaries", layerPanel.Id);
                Layer layerMarks = file3dm.AllLayers.FindName("Marks", layerPanel.Id);
                Layer layerHatches = file3dm.AllLayers.FindName("Hatches", layerPanel.Id);

                Layer layerDim = file3dm.AllLayers.FindName("Dimentions", Guid.Empty);
                DimensionStyle styleDim = file3dm.AllDimStyles.FindName("WPSCElevation");

                // One attributes object is reused for every hatch, with its layer set to Hatches
                // before each add.
                ObjectAttributes objectAttributesPanel = new ObjectAttributes()
                {
                    ColorSource = ObjectColorSource.ColorFromLayer,
                    DisplayOrder = -1
                };

                ObjectAttributes objectAttributesDim = new ObjectAttributes()
                {
                    LayerIndex = layerDim.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };

                // Pattern indices are resolved once per export; the first four serve panel
                // material codes, and Hatch1 serves new profile blocks.
                int hatchMetall1Index = Utils.GetHatchIndex(file3dm, "ANSI32");
                int hatchMetall2Index = Utils.GetHatchIndex(file3dm, "ANSI34");
                int hatchMetall3Index = Utils.GetHatchIndex(file3dm, "ANSI35");
                int hatchMetall4Index = Utils.GetHatchIndex(file3dm, "AR-BRELM");
                int hatchProfileIndex = Utils.GetHatchIndex(file3dm, "Hatch1");

                foreach (FloorPlan floorPlan in floorPlans)
                {
                    foreach (var floorPanel in floorPlan.PanelProjections)
                    {
                        //Boundary
                        double offsetValue2D = 16.6;
                        // Each panel curve is offset by 16.6 at model tolerance; a null offset, or
                        // a segment type other than Panels, adds nothing for that projection.
                        var offsetCurve = Utils.OffsetCurve(floorPanel.Curve, offsetValue2D, file3dm.Settings.ModelAbsoluteTolerance);
                        if (offsetCurve != null && floorPanel.Type == EvroNo.Kernel.Segments.SegmentType.Panels)
                        {
                            // The outline is added with default attributes, unlike the hatch and
                            // the dimensions.
                            file3dm.Objects.AddCurve(offsetCurve);

                            double angle = 0.0;
                            var curveTemp = floorPanel.Curve.DuplicateCurve();
                            // Reparametrising to 0..1 makes 0.5 the parameter midpoint of any
                            // curve, which need not be its length midpoint.
                            curveTemp.Domain = new Interval(0, 1);
                            var tangent = curveTemp.TangentAt(0.5);

                            // This is the signed angle of the midpoint tangent from world X in the
                            // XY plane; a tangent along +Y gives π/2, so the hatch turns with the
                            // panel.
                            angle = Vector3d.VectorAngle(Vector3d.XAxis, tangent, Plane.WorldXY);


                            Point3d pointMid = curveTemp.PointAt(0.5);
                            Vector3d vectorDirection = tangent;
                            vectorDirection.Rotate(Math.PI / 2, Vector3d.ZAxis);

                            Plane plane = Plane.WorldXY;
                            int hatchIndex = 0;
                            double hatchAngle = 0;
                            double scale = 0;
                            // Codes 401, 501, 601 and 507 each pick one of the four patterns at
                            // scale 3, with the same fixed offset added to the panel angle; any
                            // other code leaves index, angle and scale at 0.
                            switch (floorPanel.MaterialInSection)
                            {
                                case "401":
                                    hatchIndex = hatchMetall1Index;
                                    hatchAngle = -2.356194490192345 + angle;
                                    scale = 3;
                                    break;
                                case "501":
                                    hatchIndex = hatchMetall2Index;
                                    hatchAngle = -2.356194490192345 + angle;
                                    scale = 3;
                                    break;
                                case "601":
                                    hatchIndex = hatchMetall3Index;
                                    hatchAngle = -2.356194490192345 + angle;
                                    scale = 3;
                                    break;
                                case "507":
                                    hatchIndex = hatchMetall4Index;
                                    hatchAngle = -2.356194490192345 + angle;
                                    scale = 3;
                                    break;
                            }

                            // The hatch fills the offset outline in world XY, with no inner
                            // boundaries.
                            Hatch hatch = Hatch.Create(plane, offsetCurve, new List<Curve>(), hatchIndex, hatchAngle, scale);
                            objectAttributesPanel.LayerIndex = layerHatches.Index;
                            file3dm.Objects.AddHatch(hatch, objectAttributesPanel);

                            // Dimensions
                            switch (floorPanel.BendType)
                            {
                                // Undefined bends get no dimension; straight panels get one
                                // dimension along the chord from start to end point, with text
                                // height 2 and offset 150.
                                case BendType.Udefined:
                                    break;
                                case BendType.Straight:
                                    LinearDimension dim = BuilLinearDimension(new Line(floorPanel.Curve.PointAtStart, floorPanel.Curve.PointAtEnd), 2, 150, styleDim.Id);
                                    file3dm.Objects.AddLinearDimension(dim, objectAttributesDim);
                                    break;
                                case BendType.RoundCorner:
                                    // Round-corner panels get one radius dimension per arc
                                    // segment, and U-type panels get one overall linear dimension.
                                    foreach (var radiusDimension in BuilRoundCornerDimension(floorPanel.Curve, 2, styleDim))
                                    {
                                        file3dm.Objects.AddRadialDimension(radiusDimension, objectAttributesDim);
                                    }
                                    break;
                                case BendType.UType:
                                    foreach (var uTypeDimension in BuilUTypeDimensions(floorPanel.Curve, 2, 150, styleDim.Id))
                                    {
                                        file3dm.Objects.AddLinearDimension(uTypeDimension, objectAttributesDim);
                                    }
                                    break;
                            }
                        }
                    }

                    foreach (var verticalProfile in floorPlan.VerticalProfiles)
                    {
                        Plane plg = verticalProfile.Position3D;
                        Plane plLocal = plg;
                        // Profiles whose plane origin is at Z 1200 or higher are skipped; the rest
                        // are moved to Z 0 and keep their orientation.
                        if (plg.OriginZ >= 1200)
                        {
                            continue;
                        }
                        plLocal.OriginZ = 0;

                        string instanceName = "2DT_" + verticalProfile.Name;
                        // A block named "2DT_" plus the profile name is reused when the file
                        // already has it. Otherwise its 2D geometry, plus one Hatch1 hatch per
                        // item at 45 degrees and scale 10, forms a new definition.
                        InstanceDefinitionGeometry instanceDefinition = file3dm.AllInstanceDefinitions.FindName(instanceName);

                        int instanceDefInd = 0;
                        var xForm = Transform.PlaneToPlane(Plane.WorldXY, plLocal);

                        if (instanceDefinition != null) // Instance OK
                        {
                            instanceDefInd = instanceDefinition.Index;
                        }
                        else // Instance was not found in local file 
                        {
                            List<GeometryBase> baseGeoms = new List<GeometryBase>();
                            baseGeoms.AddRange(verticalProfile.Model2DT);

                            List<Hatch> hatches = baseGeoms.Select(b => Hatch.Create(Plane.WorldXY, b as Curve,
                                new List<Curve>(), hatchProfileIndex, Math.PI / 4, 10)).ToList<Hatch>();

                            baseGeoms.AddRange(hatches);

                            List<KeyValuePair<string, List<Transform>>> listOtherInstancesDef =
                                new List<KeyValuePair<string, List<Transform>>>();

                            // The list of other blocks is empty, so the new definition holds only
                            // the profile geometry and its hatches.
                            instanceDefInd = ExportUtils.Create2DVProfIDef(file3dm, "2DT_" + verticalProfile.Name, baseGeoms, listOtherInstancesDef);
                        }
                        // Mapping world XY onto the flattened plane moves block geometry drawn
                        // around the origin to the profile's position.
                        file3dm.Objects.AddInstanceObject(instanceDefInd, xForm);
                    }
                }

                string filePath = await location;
                // Written as a version 7 file; with no path nothing is written, and a failed write
                // is reported; in both cases nothing is opened.
                if (string.IsNullOrEmpty(filePath)) return false;
                if (!file3dm.Write(filePath, 7)) { RhinoApp.WriteLine("Не удалось записать файл " + filePath); return false; }
                file3dm.Dispose();

                Utils.OpenFileAsync(filePath);
                return true;
            }
        }

        /// <summary>
        /// Measures the curve's full extent along its chord. The box is taken in a plane at the end
        /// point with X toward the start, and its normalized corners (0,1,0) and (1,1,0), flattened
        /// to Z 0, span that extent on the far-Y side.
        /// </summary>
        private static List<LinearDimension> BuilUTypeDimensions(Curve curve, int v1, int v2, Guid id)
        {
            List<LinearDimension> result = new List<LinearDimension>();

            Line line = new Line(curve.PointAtStart, curve.PointAtEnd);
            Vector3d v = line.From - line.To;
            Vector3d w = v;
            w.Rotate(Math.PI / 2, Vector3d.ZAxis);
            Plane plane = new Plane(line.To, v, w);
            Box box1;
            curve.GetBoundingBox(plane, out box1);
            Point3d point1 = box1.PointAt(0, 1, 0);
            Point3d point2 = box1.PointAt(1, 1, 0);
            point1.Z = 0;
            point2.Z = 0;
            LinearDimension dim = BuilLinearDimension(new Line(point2, point1), 2, 150, id);
            result.Add(dim);
            return result;
        }
        /// <summary>
        /// Returns one radius dimension for each segment that is an ArcCurve. The text point lies
        /// 150 beyond the arc midpoint, away from the centre: centre (0,0) with midpoint (0,50)
        /// puts it at (0,200).
        /// </summary>
        private static List<RadialDimension> BuilRoundCornerDimension(Curve curve, double textHeight, DimensionStyle dimStyle)
        {
            var curves = curve.DuplicateSegments();
            List<RadialDimension> result = new List<RadialDimension>() { };
            foreach (var segment in curves)
            {
                if (segment is ArcCurve arc)
                {
                    Point3d centerPt = arc.Arc.Center;
                    Point3d sidePt = arc.Arc.MidPoint;
                    Vector3d dir = sidePt - centerPt;
                    dir.Unitize();
                    Point3d textPt = sidePt + dir * 150;
                    RadialDimension dimension = RadialDimension.Create(
                      dimStyle, AnnotationType.Radius, Plane.WorldXY,
                      centerPt, sidePt, textPt);

                    dimension.TextHeight = textHeight;
                    result.Add(dimension);
                }
            }
            return result;
        }
        private static LinearDimension BuilLinearDimension(Line line, double textHigh, double offset, Guid dimStyleId)
        {
            Vector3d v = line.From - line.To;
            Vector3d w = v;
            w.Rotate(Math.PI / 2, Vector3d.ZAxis);
            LinearDimension dim = new LinearDimension(new Plane(line.To, v, w), new Point2d(0.0, 0.0), new Point2d(v.Length, 0.0), new Point2d(0.0, offset));
            dim.DimensionStyleId = dimStyleId;
            dim.TextHeight = textHigh;
            return dim;
        }
    }
}
