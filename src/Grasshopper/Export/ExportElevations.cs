/*
 * Builds a 2D elevation drawing file from a list of elevations: it opens a template 3dm file from
 * the plug-in's package Resources folder, resolves its layers, dimension style and hatch patterns,
 * draws every elevation into that in-memory file, and writes the result to a new path before
 * opening it. Elevations are stacked upward, each offset by the previous one's height plus 1000.
 * For each one, profile blocks go along the axes, then come floor and ceiling strips with
 * hatching, X and Y dimension chains, axis numbers, and the grid cells with their labels and
 * material hatches. Profile block definitions are looked up by name in the file and built only
 * when missing, from fastener and detail placements derived from the profile name.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvroNo.GSheets;
using EvroNo.Kernel.Panels;
using EvroNo.Profiles;


namespace EvroNo.Grasshopper.Export
{
    /// <summary>
    /// Stateless container of static helpers; every method works on the File3dm or geometry passed
    /// to it.
    /// </summary>
    public class ExportElevations
    {
        /// <summary>
        /// Returns false when the template is missing or the output file cannot be written, and
        /// true after the file is written and handed to the OS to open. The elevations are drawn in
        /// list order, and each one's vertical offset depends on the heights of all earlier ones.
        /// </summary>
        public static async Task<bool> Export(List<Elevation> elevations)
        {
            string quality = "HP";
            // The output path is requested up front but awaited only after all geometry has been
            // built, so choosing the path can overlap with the drawing work.
            var filePathTask = Utils.GetNewFilePathAsync("DRADATOExportDWGTest.3dm", true);
            Assembly thisAssem = typeof(ExportElevations).Assembly;
            AssemblyName thisAssemName = thisAssem.GetName();
            var assemblyName = thisAssemName.Name;
            System.Version ver = thisAssemName.Version;
            string resourcesfolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "7.0", $"{assemblyName}", ver.ToString(), "Resources");
            string templatePath = System.IO.Path.Combine(resourcesfolder, "Template.3dm");

            // Nothing is written or opened when the template is absent; the user only sees a
            // console message.
            if (!System.IO.File.Exists(templatePath)) { RhinoApp.WriteLine("Файл-шаблон не найден!"); return false; }
            string filePath;
            // The template is read into memory and used as the output document, so all its layers,
            // styles and blocks carry over into the exported file.
            using (var file = File3dm.Read(templatePath))
            {
                // Top-level layers are searched with an empty parent id and sub-layers under their
                // parent's id, so the repeated name "Boundaries" resolves to different layers
                // under Panels, Floor and Ceiling. The template must contain this whole tree,
                // because each result is dereferenced right away.
                Layer panelsLayer = file.AllLayers.FindName("Panels", Guid.Empty);
                Layer pnlBoundariesLayer = file.AllLayers.FindName("Boundaries", panelsLayer.Id);
                Layer pnlMarksLayer = file.AllLayers.FindName("Marks", panelsLayer.Id);
                Layer pnlHatchesLayer = file.AllLayers.FindName("Hatches", panelsLayer.Id);
                Layer pnlHtsType401Layer = file.AllLayers.FindName("HatchType401", pnlHatchesLayer.Id);
                Layer pnlHtsType501Layer = file.AllLayers.FindName("HatchType501", pnlHatchesLayer.Id);
                Layer pnlHtsType601Layer = file.AllLayers.FindName("HatchType601", pnlHatchesLayer.Id);
                Layer pnlHtsType507Layer = file.AllLayers.FindName("HatchType507", pnlHatchesLayer.Id);
                Layer pnlMarksIDLayer = file.AllLayers.FindName("ID", pnlMarksLayer.Id);
                Layer pnlMarksMatLayer = file.AllLayers.FindName("Material", pnlMarksLayer.Id);
                Layer doorsLayer = file.AllLayers.FindName("Doors", Guid.Empty);
                Layer closetsLayer = file.AllLayers.FindName("Closets", Guid.Empty);
                Layer glassLayer = file.AllLayers.FindName("Glass", Guid.Empty);
                Layer floorLayer = file.AllLayers.FindName("Floor", Guid.Empty);
                // Floor and ceiling sub-layers depend on their parents being found first, for the
                // same reason as the panel sub-layers above.
                Layer flrBoundariesLayer = file.AllLayers.FindName("Boundaries", floorLayer.Id);
                Layer flrHatchesLayer = file.AllLayers.FindName("Hatches", floorLayer.Id);
                Layer ceilingLayer = file.AllLayers.FindName("Ceiling", Guid.Empty);
                Layer clgBoundariesLayer = file.AllLayers.FindName("Boundaries", ceilingLayer.Id);
                Layer clgHatchesLayer = file.AllLayers.FindName("Hatches", ceilingLayer.Id);
                
                Layer dimentionsLayer = file.AllLayers.FindName("Dimentions", Guid.Empty);
                
                // Every X and Y dimension made below takes its style id from this named style.
                DimensionStyle dimStyle = file.AllDimStyles.FindName("WPSCElevation");

                // Each attribute set pins its objects to one template layer and takes colour from
                // that layer, so the template controls the look of the output.
                ObjectAttributes pnlBoundariesAttr = new ObjectAttributes
                {
                    LayerIndex = pnlBoundariesLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                ObjectAttributes pnlMarksIDAttr = new ObjectAttributes
                {
                    LayerIndex = pnlMarksIDLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                ObjectAttributes pnlMarksMatAttr = new ObjectAttributes
                {
                    LayerIndex = pnlMarksMatLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                // No layer is fixed here: the material switch below assigns the layer just before
                // each hatch is added. The display order below the default of 0 keeps hatches
                // drawn behind boundaries and text.
                ObjectAttributes pnlHatchesAttr = new ObjectAttributes
                {
                    ColorSource = ObjectColorSource.ColorFromLayer,
                    DisplayOrder = -1
                };

                ObjectAttributes drBoundariesAttr = new ObjectAttributes
                {
                    LayerIndex = doorsLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                ObjectAttributes clsBoundariesAttr = new ObjectAttributes
                {
                    LayerIndex = closetsLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                ObjectAttributes glsBoundariesAttr = new ObjectAttributes
                {
                    LayerIndex = glassLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };

                ObjectAttributes flrBoundariesAttr = new ObjectAttributes
                {
                    LayerIndex = flrBoundariesLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                ObjectAttributes flrHatchesAttr = new ObjectAttributes
                {
                    LayerIndex = flrHatchesLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer,
                    DisplayOrder = -1
                };

                ObjectAttributes clgBoundariesAttr = new ObjectAttributes
                {
                    LayerIndex = clgBoundariesLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };
                ObjectAttributes clgHatchesAttr = new ObjectAttributes
                {
                    LayerIndex = clgHatchesLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer,
                    DisplayOrder = -1
                };

                ObjectAttributes dimentionsAttr = new ObjectAttributes
                {
                    LayerIndex = dimentionsLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromLayer
                };

                HatchPattern hatchType1 = file.AllHatchPatterns.FindName("Hatch1");
                // This pattern fills both the floor and the ceiling strips.
                HatchPattern hatchType2 = file.AllHatchPatterns.FindName("ANSI33");

                // Panel hatch pattern indices, one per material code handled in the cell loop
                // below.
                int hatchType401Index = Utils.GetHatchIndex(file, "AR-RROOF");
                int hatchType501Index = Utils.GetHatchIndex(file, "AR-CONC");
                int hatchType601Index = Utils.GetHatchIndex(file, "ANSI31");
                int hatchType507Index = Utils.GetHatchIndex(file, "CROSS");

                // Running vertical offset for the current elevation; it starts at 0 and grows
                // after each elevation.
                double upShift = 0;
                HashSet<string> errorList = new HashSet<string>();
                foreach (Elevation elevation in elevations)
                {
                    double length = elevation.Length;
                    double height = elevation.Height;

                    // One translation serves both the base plane and the axis and text planes, so
                    // every object of this elevation sits at the same vertical offset.
                    Transform tf = Transform.Translation(Vector3d.YAxis * upShift);
                    Plane basePlane = Plane.WorldXY;
                    basePlane.Transform(tf);

                    //ПРОФИЛИ
                    for (int iAxis = 0; iAxis < elevation.SSElements.Count; iAxis++)
                    {
                        // Axes are paired with SSElements by position, so the i-th axis must
                        // belong to the i-th entry of SSElements, and Axis needs at least as many
                        // entries.
                        UnrollAxis axis = elevation.Axis.ElementAt(iAxis);
                        Plane axisPlane = axis.Plane;
                        axisPlane.Transform(tf);
                        string axisID = axis.ID;
                        List<VerticalProfile> elsOnAxis = elevation.SSElements.ElementAt(iAxis).Value;

                        foreach (VerticalProfile elOnAxis in elsOnAxis)
                        {
                            string iDefName = "2DF_" + elOnAxis.Name;
                            // The profile's 2D position is read in the shifted axis plane, and the
                            // world point it gives becomes the block's translation from the world
                            // origin.
                            Transform iDefTr = Transform.Translation(axisPlane.PointAt(elOnAxis.Position2D.X, elOnAxis.Position2D.Y) - Plane.WorldXY.Origin);

                            InstanceDefinitionGeometry iDef = file.AllInstanceDefinitions.FindName(iDefName);

                            // An existing definition named "2DF_" plus the profile name is reused.
                            // Otherwise Create2DBlock builds one in this file and its returned
                            // index is used for the instance.
                            int index = (iDef != null) ? iDef.Index : Create2DBlock(file, elOnAxis, quality);

                            file.Objects.AddInstanceObject(index, iDefTr);
                        }
                    }

                    //ПОЛ
                    double floorEmptyOffset = 50.0;
                    // The floor strip lies below the base line with a 50 gap and is 200 thick, so
                    // it spans Y from -250 to -50 relative to the elevation, across the full
                    // length.
                    double floorThickness = 200.0;
                    var floorVertDom = new Interval(-(floorEmptyOffset + floorThickness), -floorEmptyOffset);
                    Rectangle3d floor = new Rectangle3d(basePlane, new Interval(0.0, length), floorVertDom);
                    var floorCRV = floor.ToPolyline().ToPolylineCurve();
                    file.Objects.AddCurve(floorCRV, flrBoundariesAttr);
                    
                    //ПОТОЛОК
                    double ceilingEmptyOffset = 200.0;
                    // The ceiling strip starts 200 above the elevation height and is 200 thick:
                    // with height 2700 it spans 2900 to 3100.
                    double ceilingThickness = 200.0;
                    var ceilingVertDom = new Interval(elevation.Height + ceilingEmptyOffset, elevation.Height + ceilingThickness + ceilingEmptyOffset);
                    Rectangle3d ceiling = new Rectangle3d(basePlane, new Interval(0.0, length), ceilingVertDom);
                    var ceilingCRV = ceiling.ToPolyline().ToPolylineCurve();
                    file.Objects.AddCurve(ceilingCRV, clgBoundariesAttr);

                    //ХАТЧИНГ ПОЛА
                    List<Hatch> floorHatches = new List<Hatch>();
                    // Hatch.Create takes curve, pattern index, rotation in radians, scale and
                    // tolerance here, and may return several hatches, so each one is added.
                    floorHatches.AddRange(Hatch.Create(floorCRV, hatchType2.Index, Math.PI / -4, 20, 0.01).ToList());
                    foreach (var fHatch in floorHatches)
                    {
                        file.Objects.AddHatch(fHatch, flrHatchesAttr);
                    }

                    //ХАТЧИНГ ПОТОЛКА
                    List<Hatch> ceilingHatches = new List<Hatch>();
                    ceilingHatches.AddRange(Hatch.Create(ceilingCRV, hatchType2.Index, Math.PI / -4, 20, 0.01).ToList());
                    foreach (var cHatch in ceilingHatches)
                    {
                        file.Objects.AddHatch(cHatch, clgHatchesAttr);
                    }

                    //ВЫСОТНЫЕ РАЗМЕРЫ
                    double maxHeight = elevation.Cells.Max(c => c.Plane.OriginY + c.Boundary.Y.Max);

                    // Plane is a value type, so these assignments make independent copies of the
                    // shifted base plane.
                    Plane xDimLinePlane = basePlane;
                    // The Y plane is copied before the X plane is raised, so it stays at the
                    // elevation's base.
                    Plane yDimLinePlane = xDimLinePlane;
                    // Turning 90° about Z around the plane's own origin points its X axis along
                    // world +Y and its Y axis along world -X. The Y dimensions therefore run
                    // vertically, and their positive offset moves them to the left of the drawing.
                    yDimLinePlane.Rotate(Math.PI / 2, Vector3d.ZAxis);
                    // The X dimension chain sits at the top of the highest cell: the maximum of
                    // each cell's plane origin Y plus its boundary's Y maximum. This needs at
                    // least one cell, since Max throws on an empty sequence.
                    xDimLinePlane.Transform(Transform.Translation(Vector3d.YAxis * maxHeight));

                    // Cells are grouped by the fifth dash-separated part of their ID, and only the
                    // first group is used. Each of its cells adds its bottom (corner 0) and top
                    // (corner 3) Y, so every cell ID needs at least five parts.
                    List<double> yDimTs =
                        elevation.Cells.GroupBy(c => c.ID.Split('-')[4]).First().SelectMany(h => new List<double>
                        {
                            h.Boundary.Corner(0).Y,
                            h.Boundary.Corner(3).Y
                        }).ToList();
                    // The chain is closed with 0 at the floor and the elevation height at the top.
                    // For example, one cell from 900 to 2100 with height 2700 gives 0, 900, 2100,
                    // 2700.
                    yDimTs.Insert(0, 0);
                    yDimTs.Add(elevation.Height);
                    // Values are shifted into this elevation's place in the stack; the lambda
                    // returns d plus upShift.
                    yDimTs = yDimTs.Select(d => d += upShift).ToList();

                    //ДОБАВЛЕНИЕ РАЗМЕРНЫХ ЛИНИЙ
                    List<LinearDimension> xLinearDim = GetXDims(xDimLinePlane, elevation.XDimentions, dimStyle.Id);

                    // The X chain is built from the elevation's own intervals on the raised plane.
                    xLinearDim.ForEach(d => file.Objects.AddLinearDimension(d, dimentionsAttr));

                    // A list of n values yields n−1 consecutive vertical dimensions.
                    List<LinearDimension> yLinearDim = GetYDims(yDimLinePlane, yDimTs, elevation.Height, dimStyle.Id);

                    yLinearDim.ForEach(d => file.Objects.AddLinearDimension(d, dimentionsAttr));

                    //ДОБАВЛЕНИЕ ОСЕЙ
                    List<UnrollAxis> uniqueAxis = elevation.Axis
                        .Select((axis, index) => new { Item1 = axis, Item2 = index })
                        .GroupBy(x => x.Item1.ID.Split(';').First())
                        .Select(g => g.OrderBy(x => x.Item1.Plane.OriginX).First().Item1).ToList();

                    // Gap between the top edge of the ceiling strip and the axis numbers.
                    double axisIdTextOffset = 30;
                    foreach (var axis in uniqueAxis)
                    {
                        // Axes are grouped by the part of the ID before the first ';', and each
                        // group keeps only its axis with the smallest X origin, so one number is
                        // placed per axis key. That key must parse as an integer and is shown one
                        // higher, so "0" is labelled 1.
                        int axisID = int.Parse(axis.ID.Split(';').First()) + 1;

                        Plane axisPlane = basePlane;
                        // The label goes at the axis's X, 30 above the top of the ceiling strip:
                        // with height 2700 that is 2700 + 200 + 200 + 30 = 3130 above the base.
                        axisPlane.Origin = axisPlane.PointAt(axis.Plane.Origin.X, elevation.Height + ceilingEmptyOffset + ceilingThickness + axisIdTextOffset);

                        // Default attributes are used, so the label is not placed on any of the
                        // template layers resolved above.
                        ObjectAttributes axisAttr = new ObjectAttributes();
                        file.Objects.AddText(axisID.ToString(), axisPlane, 3.5, "Arial", false, false, TextJustification.BottomCenter, axisAttr);
                    }

                    //РАЗМЕЩЕНИЕ ЕДИНИЦ В МОДЕЛИ
                    foreach (UnrollGridCell cell in elevation.Cells)
                    {
                        // Rectangle3d is a struct, so shifting this copy leaves the cell's stored
                        // boundary unchanged.
                        Rectangle3d boundary = cell.Boundary;
                        boundary.Transform(Transform.Translation(Vector3d.YAxis * upShift));
                        PolylineCurve crv = boundary.ToPolyline().ToPolylineCurve();
                        // Each cell type gets its own boundary layer. ID text goes on the shared
                        // marks ID layer, with a fixed multi-line prefix for doors, closets and
                        // glass. Any other type is skipped.
                        switch (cell.Type)
                        {
                            case CellType.Panel:
                                //Граница
                                file.Objects.AddCurve(crv, pnlBoundariesAttr);
                                //ID
                                Plane textIdPlane = cell.GetTextIdPlane();
                                // The text plane from the cell is in unshifted coordinates, so it
                                // gets the same elevation translation as everything else.
                                textIdPlane.Transform(tf);
                                file.Objects.AddText(cell.ID, textIdPlane, 2, "Arial", false, false, TextJustification.MiddleCenter, pnlMarksIDAttr);

                                //Маркеры материала
                                if (cell.Material != null)
                                {
                                    string matName = cell.Material.Name;
                                    Plane textMatPlane = boundary.Plane;
                                    // The material mark sits 40 right and 40 up from the
                                    // boundary's corner 0 (its minimum-X, minimum-Y corner),
                                    // measured along the boundary plane's axes.
                                    textMatPlane.Origin = boundary.Corner(0) + boundary.Plane.XAxis * 40 + boundary.Plane.YAxis * 40;
                                    file.Objects.AddText(cell.Material.Name, textMatPlane, 2, "Arial", false, false, TextJustification.BottomLeft, pnlMarksMatAttr);
                                }

                                //Хатчинг
                                switch (cell.Material?.Name)
                                {
                                    // A null material, or a name other than these four codes,
                                    // gives no hatch. Each code has its own pattern, rotation,
                                    // scale and sub-layer.
                                    case "401":
                                        var hatches401 = Hatch.Create(crv, hatchType401Index, 0, 5.0, 0.01);
                                        for (int i = 0; i < hatches401.Length; i++)
                                        {
                                            Hatch hatch = hatches401[i];
                                            // The shared attribute object is given this material's
                                            // layer before every add, so each case must set the
                                            // layer before adding its hatches.
                                            pnlHatchesAttr.LayerIndex = pnlHtsType401Layer.Index;
                                            file.Objects.AddHatch(hatch, pnlHatchesAttr);
                                        }
                                        break;

                                    case "501":
                                        // Same pattern as the 401 case, with scale 1 and no
                                        // rotation.
                                        var hatches501 = Hatch.Create(crv, hatchType501Index, 0, 1.0, 0.01);
                                        for (int i = 0; i < hatches501.Length; i++)
                                        {
                                            Hatch hatch = hatches501[i];
                                            pnlHatchesAttr.LayerIndex = pnlHtsType501Layer.Index;
                                            file.Objects.AddHatch(hatch, pnlHatchesAttr);
                                        }
                                        break;

                                    case "601":
                                        // This is the only panel hatch that is rotated, by 3π/4
                                        // radians (135°), at scale 25.
                                        var hatches601 = Hatch.Create(crv, hatchType601Index, Math.PI * 3 / 4, 25, 0.01);
                                        for (int i = 0; i < hatches601.Length; i++)
                                        {
                                            Hatch hatch = hatches601[i];
                                            pnlHatchesAttr.LayerIndex = pnlHtsType601Layer.Index;
                                            file.Objects.AddHatch(hatch, pnlHatchesAttr);
                                        }
                                        break;

                                    case "507":
                                        // Same pattern as the 401 case, with scale 15 and no
                                        // rotation.
                                        var hatches507 = Hatch.Create(crv, hatchType507Index, 0, 15.0, 0.01);
                                        for (int i = 0; i < hatches507.Length; i++)
                                        {
                                            Hatch hatch = hatches507[i];
                                            pnlHatchesAttr.LayerIndex = pnlHtsType507Layer.Index;
                                            file.Objects.AddHatch(hatch, pnlHatchesAttr);
                                        }
                                        break;

                                    default:
                                        break;
                                }
                                break;
                            // Door, closet and glass cells get a boundary and a centred label
                            // only, with no material mark or hatch.
                            case CellType.Door:
                                file.Objects.AddCurve(crv, drBoundariesAttr);
                                Plane textIdDrPlane = cell.GetTextIdPlane();
                                textIdDrPlane.Transform(tf);
                                file.Objects.AddText("Дверь\n" + cell.ID, textIdDrPlane, 2, "Arial", false, false, TextJustification.MiddleCenter, pnlMarksIDAttr);
                                break;
                            case CellType.Closet:
                                file.Objects.AddCurve(crv, clsBoundariesAttr);
                                Plane textIdClsPlane = cell.GetTextIdPlane();
                                textIdClsPlane.Transform(tf);
                                file.Objects.AddText("Встроенная\nсистема\nхранения\n" + cell.ID, textIdClsPlane, 2, "Arial", false, false, TextJustification.MiddleCenter, pnlMarksIDAttr);
                                break;
                            case CellType.Glass:
                                file.Objects.AddCurve(crv, glsBoundariesAttr);
                                Plane textIdGlsPlane = cell.GetTextIdPlane();
                                textIdGlsPlane.Transform(tf);
                                file.Objects.AddText("Стеклянная\nперегородка\n" + cell.ID, textIdGlsPlane, 2, "Arial", false, false, TextJustification.MiddleCenter, pnlMarksIDAttr);
                                break;
                            default:
                                break;
                        }

                    }
                    // The next elevation starts 1000 above the top of this one. With heights 2700
                    // and 3000, the offsets are 0, 3700 and then 7700.
                    upShift += elevation.Height + 1000;
                }
                errorList.ToList().ForEach(idn => { RhinoApp.WriteLine("Внимание! В файле-шаблоне не найден блок с именем " + idn); });
                // Everything from here on runs after the path is known; geometry is complete in
                // memory before anything is written.
                filePath = await filePathTask;
                // The file is written in version 7 format to match the package folder the template
                // is read from; a failed write is reported and nothing is opened.
                if (!file.Write(filePath, 7)) { RhinoApp.WriteLine("Не удалось записать файл " + filePath); return false; }
                file.Dispose();
            }
            // Starts a process on the written file path so the OS opens it; this runs only after a
            // successful write.
            System.Diagnostics.Process.Start(filePath);
            return true;
        }

        /// <summary>
        /// Gathers the profile's own 2D geometry and the named block placements for its fasteners
        /// and details, then hands them to ExportUtils.Create2DVProfIDef. That call creates a
        /// definition named "2DF_" plus the profile name, and the index it returns is used for the
        /// instance.
        /// </summary>
        private static int Create2DBlock(File3dm file, VerticalProfile profile, string quality)
        {
            List<string> profileIDs = profile.Name.Split('-').ToList();
            string idPart = string.Join("-", profileIDs.Take(profileIDs.Count - 1));

            List<GeometryBase> parts = new List<GeometryBase>();
            parts.AddRange(profile.Model2DF);

            // The fastener entry always comes first, followed by whatever details match the
            // profile name; that list can be empty.
            List<KeyValuePair<string, List<Transform>>> parts2DF = new List<KeyValuePair<string, List<Transform>>>() {
                GetFastData(profile)};

            parts2DF.AddRange(GetOtherDetails(profile));


            return ExportUtils.Create2DVProfIDef(file, "2DF_" + profile.Name, parts, parts2DF);
        }

        /// <summary>
        /// Builds one transform per fastening level and offset pair, keyed by "2DF_" plus the wall
        /// fastening type. Levels form the outer loop and offsets the inner one. An unlisted
        /// profile name has no offsets and so yields an empty list.
        /// </summary>
        private static KeyValuePair<string, List<Transform>> GetFastData(VerticalProfile profile)
        {
            string pID = profile.Parameters.WallFasteningType;
            List<double> levels = profile.GetFastLvlsByProfLength();
            List<Transform> trs = new List<Transform>();

            // Offsets come from the profile-name table; for VP-IN-L they are -25 and 36, so two
            // levels yield four transforms.
            List<double> offsets = GetFastOffsets(profile.Name);

            foreach (double lvl in levels)
            {
                double z = lvl;
                foreach (double x in offsets)
                {
                    // X is the horizontal offset from the profile line and Y is the fastening
                    // level along the profile height.
                    var moveVector = Vector3d.XAxis * x + Vector3d.YAxis * z;
                    var moveTr = Transform.Translation(moveVector);

                    // The sign of the offset sets which way the fastener faces: negative turns
                    // +90°, positive turns -90°, and zero keeps its orientation.
                    double rotAngle = 0;
                    if (x < 0) rotAngle = Math.PI / 2;
                    if (x > 0) rotAngle = Math.PI / -2;

                    var rotTr = Transform.Rotation(rotAngle, new Point3d(0, 0, 0));

                    // The product is move times rotate, so the rotation about the origin in XY is
                    // applied first and then the move. The fastener turns in place before being
                    // shifted to (x, level).
                    var fullTr = Transform.Multiply(moveTr, rotTr);

                    trs.Add(fullTr);
                }
            }
            return new KeyValuePair<string, List<Transform>>("2DF_" + pID, trs);
        }

        /// <summary>
        /// Adds DETAIL placements only for four profile-name prefixes. Outer-corner profiles get
        /// DETAIL-1 at the fastening levels and DETAIL-2 at two fixed heights, inner-corner
        /// profiles get DETAIL-3 at those fixed heights, and any other name gets none.
        /// </summary>
        private static List<KeyValuePair<string, List<Transform>>> GetOtherDetails(VerticalProfile profile)
        {
            List<KeyValuePair<string, List<Transform>>> kvDetails = new List<KeyValuePair<string, List<Transform>>>();
            string d1 = "DETAIL-1";
            string d2 = "DETAIL-2";
            string d3 = "DETAIL-3";

            var d1Levels = profile.GetFastLvlsByProfLength();
            // Fixed heights shared by DETAIL-2 and DETAIL-3, independent of the profile's length.
            var d23Levels = new List<double>() { 916, 2146 };

            // The prefix is every dash-separated part except the last, e.g. "VP-IN-L-2700" gives
            // "VP-IN-L".
            List<string> profileIDs = profile.Name.Split('-').ToList();
            string idPart = string.Join("-", profileIDs.Take(profileIDs.Count - 1));

            double xShift;
            // The left and right variants mirror each other: the X shift changes sign and the side
            // string swaps.
            switch (idPart)
            {
                case "VP-OU-CON-090-L":
                    xShift = 55.0;
                    kvDetails.Add(CreateDetail(d1, d1Levels, xShift, "left"));
                    kvDetails.Add(CreateDetail(d2, d23Levels, xShift, "left"));
                    break;

                case "VP-OU-CON-090-R":
                    xShift = -55.0;
                    kvDetails.Add(CreateDetail(d1, d1Levels, xShift, "right"));
                    kvDetails.Add(CreateDetail(d2, d23Levels, xShift, "right"));
                    break;

                case "VP-IN-L":
                    xShift = 25.5;
                    kvDetails.Add(CreateDetail(d3, d23Levels, xShift, "right"));
                    break;

                case "VP-IN-R":
                    xShift = -25.5;
                    kvDetails.Add(CreateDetail(d3, d23Levels, xShift, "left"));
                    break;

                default:
                    break;
            }
            return kvDetails;
        }

        /// <summary>
        /// Places one copy of the named detail at each level, moved offset along X and turned by
        /// the side: "left" turns +90°, "right" turns -90°, and any other string keeps 0°.
        /// </summary>
        private static KeyValuePair<string, List<Transform>> CreateDetail(
            string type,
            List<double> levels,
            double offset,
            string side)
        {
            List<Transform> trs = new List<Transform>();
            foreach (double lvl in levels)
            {
                var moveVector = Vector3d.XAxis * offset + Vector3d.YAxis * lvl;
                var moveTr = Transform.Translation(moveVector);

                double rotAngle = 0;
                switch (side)
                {
                    case "left":
                        rotAngle = Math.PI / 2;
                        break;

                    case "right":
                        rotAngle = Math.PI / -2;
                        break;
                }

                var rotTr = Transform.Rotation(rotAngle, new Point3d(0, 0, 0));

                // The move is applied after the rotation, as in GetFastData, so the detail turns
                // about the origin before being placed.
                var fullTr = Transform.Multiply(moveTr, rotTr);

                trs.Add(fullTr);
            }
            return new KeyValuePair<string, List<Transform>>("2DF_" + type, trs);
        }

        /// <summary>
        /// Maps the profile-name prefix to horizontal fastener offsets from the profile line.
        /// Mirrored variants negate and swap their values, and any unlisted prefix returns an empty
        /// list.
        /// </summary>
        private static List<double> GetFastOffsets(string name)
        {
            var ofsts = new List<double>();

            // The last dash-separated part is dropped before matching. A name with no dash gives
            // an empty prefix, which lands in the default case.
            List<string> profileIDs = name.Split('-').ToList();
            string idPart = string.Join("-", profileIDs.Take(profileIDs.Count - 1));
            switch (idPart)
            {
                case "VP-CO-032-23-U":
                    ofsts.Add(0);
                    break;

                case "VP-CO-104-23-U":
                    ofsts.Add(0);
                    break;

                case "VP-OU-CON-090-L":
                    ofsts.Add(-16);
                    break;

                case "VP-OU-CON-090-R":
                    ofsts.Add(16);
                    break;

                case "VP-IN-L":
                    ofsts.Add(-25);
                    ofsts.Add(36);
                    break;

                case "VP-IN-R":
                    ofsts.Add(-36);
                    ofsts.Add(25);
                    break;

                default:
                    break;
            }
            return ofsts;
        }

        /// <summary>
        /// Makes vertical dimensions between consecutive values in yDimTs, with each value taken as
        /// a world Y at X = 0 on the rotated plane.
        /// </summary>
        private static List<LinearDimension> GetYDims(Plane yDimLinePlane, List<double> yDimTs, double height, Guid dimStyle)
        {
            List<LinearDimension> dims = new List<LinearDimension>();
            //по определению
            double offset = 135;
            // With the values 0, 900, 2100, 2700 this makes three dimensions, of length 900, 1200
            // and 600.
            for (int i = 0; i < yDimTs.Count - 1; i++)
            {
                double y = yDimTs[i];
                // The copied plane keeps the rotated axes but moves its origin to (0, y, 0), so
                // each dimension starts at its own Y value.
                Plane local = new Plane(yDimLinePlane) { Origin = new Point3d(0, y, 0) };
                LinearDimension linearDimension =
                    new LinearDimension
                    (local, new Point2d(0, 0), new Point2d(yDimTs[i + 1] - yDimTs[i], 0), new Point2d(0, offset))
                    { DimensionStyleId = dimStyle, TextHeight = 2 };
                dims.Add(linearDimension);
            }
            return dims;
        }

        public static List<LinearDimension> GetXDims(Plane xDimLinePlane, List<Interval> xDimDomains, Guid dimStyle)
        {
            List<LinearDimension> xLinearDim = new List<LinearDimension>();
            //по определению
            double dimOffset = 70.0;

            foreach (Interval xDimDomain in xDimDomains)
            {
                // Interval ends are used as plane coordinates, so they are measured from the plane
                // origin, which the caller puts at the left end of the elevation.
                LinearDimension dim = new LinearDimension(xDimLinePlane, new Point2d(xDimDomain.T0, 0), new Point2d(xDimDomain.T1, 0), new Point2d(0, dimOffset));
                dim.DimensionStyleId = dimStyle;
                dim.TextHeight = 2;
                xLinearDim.Add(dim);
            }

            return xLinearDim;
        }

        /// <summary>
        /// Inserts the value 10 between each pair of neighbouring entries, in place: 3, 5, 7
        /// becomes 3, 10, 5, 10, 7. A list of zero or one entries is left unchanged.
        /// </summary>
        public static void InsertGaps(List<double> allSegmSizes, double v)
        {
            // Walking from the end backwards keeps the indices of entries not yet visited valid
            // while items are inserted.
            for (int i = allSegmSizes.Count - 1; i > 0; i--)
            {
                allSegmSizes.Insert(i, 10);
            }
        }

        /// <summary>
        /// Builds a dimension from start to end in a plane whose X runs toward the end point. Its Y
        /// is that direction turned 90° about world Z, so the two points must differ.
        /// </summary>
        private static LinearDimension CreateDim(Point3d dimSPoint, Point3d dimEPoint, double offset)
        {
            Vector3d dimXDirection = dimEPoint - dimSPoint;
            dimXDirection.Unitize();
            // Vector3d is a struct, so the Y direction is a separate copy that can be rotated
            // without changing X.
            Vector3d dimYDirection = dimXDirection;
            dimYDirection.Rotate(Math.PI / 2, Vector3d.ZAxis);

            Plane dimPlane = new Plane(dimSPoint, dimXDirection, dimYDirection);

            double dist = dimSPoint.DistanceTo(dimEPoint);

            // The negative Y places the dimension line on the clockwise side of the start-to-end
            // direction, at the given offset distance.
            LinearDimension linearDimension = new LinearDimension(dimPlane, new Point2d(0, 0), new Point2d(dist, 0), new Point2d(0, -offset));
            return linearDimension;
        }
    }
}
