/*
 * Builds a Rhino 3dm drawing of wall elevations, starting from a template model stored in the
 * plug-in's package Resources folder. Each elevation is drawn above the previous one using a
 * running vertical shift. Each elevation gets profile block inserts, floor and ceiling bands with
 * hatches, X and Y dimensions, axis numbers, and cells outlined, labelled and hatched by type and
 * material. A block definition is created the first time a profile name is met, together with its
 * fastener and detail placements, and is reused after that. The output path task is started first
 * but awaited only after drawing; the model is then written as version 7 and opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace EvroNo.GH.Export
{
    public class ExportElevations
    {
        public static async Task<bool> Export(List<Elevation> elevations)
        {
            // Passed unchanged to Create2DBlock for every block definition created in this export.
            string quality = "HP";

            // The path task is started here but awaited only after every elevation has been drawn,
            // so resolving the path runs alongside the geometry work.
            var file3dmPath = Utils.GetNewFilePathAsync("DRADATOExportDWGTest.3dm", true);

            // Путь к шаблону Grasshopper
            string yourAssemblyName = typeof(ExportElevations).Assembly.GetName().Name;
            string yourAssemblyVersion = typeof(ExportElevations).Assembly.GetName().Version.ToString();

            // Resolves to the Rhino 8 package folder under the user's application data, then the
            // assembly name and its version, then Resources/Template.3dm, so the template must
            // ship with the installed package version.
            string templatePath = Path.Combine(
                Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "8.0",
                yourAssemblyName, yourAssemblyVersion, "Resources"), "Template.3dm");

            // Without the template nothing is drawn or written and the caller gets false.
            if (!File.Exists(templatePath))
            {
                RhinoApp.WriteLine("Файл-шаблон не найден!");
                return false;
            }

            string filePath;

            // Открытие файла-шаблона

            using (File3dm file = File3dm.Read(templatePath))
            {
                // Layers
                var panelsLayer = file.AllLayers.FindName("Panels", Guid.Empty);
                // Sub-layers are found by name under their parent's Id, so the template must
                // contain this exact hierarchy; each parent result is dereferenced without a null
                // check before its children are looked up.
                var panelsBoundariesLayer = file.AllLayers.FindName("Boundaries", panelsLayer.Id);
                var panelsMarksLayer = file.AllLayers.FindName("Marks", panelsLayer.Id);
                var panelsHatchesLayer = file.AllLayers.FindName("Hatches", panelsLayer.Id);
                var hatchesLayer1 = file.AllLayers.FindName("HatchType401", panelsHatchesLayer.Id);
                var hatchesLayer2 = file.AllLayers.FindName("HatchType501", panelsHatchesLayer.Id);
                var hatchesLayer3 = file.AllLayers.FindName("HatchType601", panelsHatchesLayer.Id);
                var hatchesLayer4 = file.AllLayers.FindName("HatchType507", panelsHatchesLayer.Id);
                var panelsIDLayer = file.AllLayers.FindName("ID", panelsMarksLayer.Id);
                var panelsMaterialLayer = file.AllLayers.FindName("Material", panelsMarksLayer.Id);

                var doorsLayer = file.AllLayers.FindName("Doors", Guid.Empty);
                var closetsLayer = file.AllLayers.FindName("Closets", Guid.Empty);
                var glassLayer = file.AllLayers.FindName("Glass", Guid.Empty);

                var floorLayer = file.AllLayers.FindName("Floor", Guid.Empty);
                var flDomainLayer = file.AllLayers.FindName("Boundaries", floorLayer.Id);
                var flHatchLayer = file.AllLayers.FindName("Hatches", floorLayer.Id);

                var ceilingLayer = file.AllLayers.FindName("Ceiling", Guid.Empty);
                var cLDomainLayer = file.AllLayers.FindName("Boundaries", ceilingLayer.Id);
                var cLHatchLayer = file.AllLayers.FindName("Hatches", ceilingLayer.Id);

                var shopDrawingLayer = file.AllLayers.FindName("Dimentions", Guid.Empty);

                // The Id of this dimension style is assigned to every X and Y dimension created
                // below.
                var elevationDimStyle = file.AllDimStyles.FindName("WPSCElevation");

                // attributes
                var panelAttr = new ObjectAttributes { LayerIndex = panelsBoundariesLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                // Every attribute set takes its colour from its layer, so recolouring a template
                // layer recolours the export.
                var panelIDAttr = new ObjectAttributes { LayerIndex = panelsIDLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                var panelMaterialAttr = new ObjectAttributes { LayerIndex = panelsMaterialLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                // This one attribute object has no layer of its own; the material switch sets its
                // LayerIndex right before each AddHatch, so that assignment must stay ahead of the
                // add. DisplayOrder -1 draws these hatches behind the outlines.
                var hatchAttr = new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromLayer, DisplayOrder = -1 };
                var doorAttr = new ObjectAttributes { LayerIndex = doorsLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                var closetAttr = new ObjectAttributes { LayerIndex = closetsLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                var glassAttr = new ObjectAttributes { LayerIndex = glassLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                var floorAttr = new ObjectAttributes { LayerIndex = flDomainLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                var flSelfHatchAtrr = new ObjectAttributes { LayerIndex = flHatchLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer, DisplayOrder = -1 };
                var clAttr = new ObjectAttributes { LayerIndex = cLDomainLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };
                var clSelfHatchAtrr = new ObjectAttributes { LayerIndex = cLHatchLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer, DisplayOrder = -1 };
                
                var dimentionsAttr = new ObjectAttributes { LayerIndex = shopDrawingLayer.Index, ColorSource = ObjectColorSource.ColorFromLayer };

                // hatches
                var uniHatchPattern = file.AllHatchPatterns.FindName("Hatch1");
                // Used for both the floor and the ceiling band hatches.
                var custHatchPattern = file.AllHatchPatterns.FindName("ANSI33");

                // Pattern indices are resolved once from the template and reused for every panel
                // hatch of the matching material.
                int hatchType401 = Utils.GetHatchIndex(file, "AR-RROOF");
                int hatchType501 = Utils.GetHatchIndex(file, "AR-CONC");
                int hatchType601 = Utils.GetHatchIndex(file, "ANSI31");
                int hatchType507 = Utils.GetHatchIndex(file, "CROSS");


                // Running vertical offset of the current elevation. It grows by Height + 1000
                // after each one; for heights 2800 and 3000, the elevations start at Y 0, 3800 and
                // 7800.
                double upShift = 0;

                // this is for warning in RhinoApp
                HashSet<string> idnNamesToWarn = new HashSet<string>();

                foreach (var elevation in elevations)
                {
                    var elevLength = elevation.Length;
                    var elevHeigth = elevation.Height; // this elevation height includes celling, floor, etc

                    // Создание трансформационной матрицы для обеих групп линий
                    var transform = Transform.Translation(0, upShift, 0);

                    //for basis plane for 2D ProfileBlocks
                    Plane basisPlane = Plane.WorldXY;
                    // Plane is a value type, so this shifts only the local copy of WorldXY.
                    basisPlane.Transform(transform);   

                    // The i-th entry of SSElements is paired with the i-th axis, so Axis must have
                    // at least as many entries as SSElements.
                    for (int eSSegmInd = 0; eSSegmInd < elevation.SSElements.Count; eSSegmInd++)
                    {
                        // UNROLL AXIS

                        var segmAxis = elevation.Axis.ElementAt(eSSegmInd);
                        // Copy of the axis plane; transforming it leaves segmAxis.Plane as it was.
                        var transformedSegmAxisPlane = segmAxis.Plane;
                        transformedSegmAxisPlane.Transform(transform);

                        var segmAxisID = segmAxis.ID;

                        // PROFILES 

                        var profilesAndPoints = elevation.SSElements.ElementAt(eSSegmInd);
                        foreach (var profile in profilesAndPoints.Value)
                        {
                            // This name must match the name Create2DBlock registers; later
                            // profiles with the same name then reuse that definition instead of
                            // creating another.
                            string idnString = "2DF_" + profile.Name;
                            // Position2D is read in the shifted axis plane's own coordinates. The
                            // block is only translated from the world origin to that point, never
                            // rotated to the axis plane.
                            var insertionPoint = transformedSegmAxisPlane.PointAt(profile.Position2D.X, profile.Position2D.Y);
                            Transform bBoxTranslation = Transform.Translation(insertionPoint - Plane.WorldXY.Origin);

                            InstanceDefinitionGeometry currentPBIDef = file.AllInstanceDefinitions.FindName(idnString);
                            
                            int idDefIndex;

                            // Reuses a definition already in the template or created earlier in
                            // this export; otherwise one is built now and its index is used.
                            if (currentPBIDef != null)
                            {
                                idDefIndex = currentPBIDef.Index;
                            }
                            else
                            {
                                idDefIndex = Create2DBlock(file, profile, quality);
                            }                           
                            file.Objects.AddInstanceObject(idDefIndex, bBoxTranslation);
                            
                        }
                    }


                    double addTopBoundaryLength = 50;
                    double addBotBoundaryLength = 200;
                    double planesGap = 200;

                    // The floor band lies below the basis line: from -(50 + 200) = -250 up to -50,
                    // a 200-high strip with a 50 gap under the elevation.
                    var domainTBLength = new Interval(-(addTopBoundaryLength + addBotBoundaryLength), -addTopBoundaryLength);

                    // Both bands span the full elevation length, from X 0 to Length, on the
                    // shifted basis plane.
                    var pTBRectangle = new Rectangle3d(basisPlane, new Interval(0, elevLength), domainTBLength);
                    var pTBPolyline = pTBRectangle.ToPolyline().ToPolylineCurve();

                    file.Objects.AddCurve(pTBPolyline, floorAttr);

                    // The ceiling band starts 200 above the full height and is 200 tall; for
                    // Height 2800 it spans Y 3000 to 3200 above the basis line.
                    var domainTPLength = new Interval(elevation.Height + planesGap, elevation.Height + addBotBoundaryLength + planesGap); // this height includes celling, floor, etc

                    var pTPRectangle = new Rectangle3d(basisPlane, new Interval(0, elevLength), domainTPLength);

                    var pTPPolyline = pTPRectangle.ToPolyline().ToPolylineCurve();

                    file.Objects.AddCurve(pTPPolyline, clAttr);

                    var floorHatches = new List<Hatch>();
                    // Hatch.Create returns an array, which may hold several hatches for one
                    // boundary; each one is added on the floor hatch layer.
                    floorHatches.AddRange(
                        Hatch.Create(pTBPolyline, custHatchPattern.Index, -Math.PI / 4, 20, 0.01).ToList()
                        );
                    foreach (var hatch in floorHatches)
                    {
                        file.Objects.AddHatch(hatch, flSelfHatchAtrr);
                    }
                    var ceilingHatches = new List<Hatch>();
                    // Same pattern, angle -π/4 and scale 20 as the floor, added on the ceiling
                    // hatch layer.
                    ceilingHatches.AddRange(
                        Hatch.Create(pTPPolyline, custHatchPattern.Index, -Math.PI / 4, 20, 0.01).ToList()
                        );
                    foreach (var hatch in ceilingHatches)
                    {
                        file.Objects.AddHatch(hatch, clSelfHatchAtrr);
                    }

                    // Highest cell top, taken as the plane origin Y plus the boundary's Y maximum.
                    // Max throws if the elevation has no cells.
                    var cellsTopY = elevation.Cells.Max(c => c.Plane.OriginY + c.Boundary.Y.Max);
                    Plane dimLinePlane = basisPlane;
                    // Taken before the translation below, so the Y dimension plane stays at the
                    // basis origin. Its rotation of 90° about Z, around its own origin, turns its
                    // X axis to world +Y and its Y axis to world -X.
                    Plane yDimLinePlane = dimLinePlane;
                    yDimLinePlane.Rotate(Math.PI / 2, Vector3d.ZAxis);
                    // Moves the X dimension plane up to the cells' top edge, above the already
                    // shifted basis.
                    dimLinePlane.Transform(Transform.Translation(Vector3d.YAxis * cellsTopY));

                    // X DIMENTIONS

                    var xDimSegments = elevation.Cells
                        .GroupBy(c => c.ID.Split('-')[4])
                        .First()
                        .SelectMany(h => new List<double> { h.Boundary.Corner(0).Y, h.Boundary.Corner(3).Y })
                        .ToList();
                    // Framing the cell edges with 0 and the full height means the Y chain runs
                    // from floor to top. Example: cells spanning 100–1200 and 1210–2700 with
                    // Height 2800 give [0, 100, 1200, 1210, 2700, 2800].
                    xDimSegments.Insert(0, 0);
                    xDimSegments.Add(elevation.Height);
                    // The stations are lifted by upShift because GetYDims ignores the plane origin
                    // and builds its own from these values.
                    xDimSegments = xDimSegments.Select(d => d+ upShift).ToList();

                    var xDimentions = GetXDims(dimLinePlane, elevation.XDimentions, elevationDimStyle.Id);
                    // Each dimension is added on the dimensions layer.
                    xDimentions.ForEach(d => file.Objects.AddLinearDimension(d, dimentionsAttr));

                    // n stations give n - 1 consecutive dimensions; in the example above that
                    // makes five.
                    var yDimentions = GetYDims(yDimLinePlane, xDimSegments, elevation.Height, elevationDimStyle.Id);                        
                    yDimentions.ForEach(d => file.Objects.AddLinearDimension(d, dimentionsAttr));

                    // Axes are grouped by the first ';'-separated field of their ID. In each group
                    // only the axis with the smallest plane origin X is kept, so each group gets
                    // one number, placed at its leftmost axis.
                    var plansAx = elevation.Axis
                        .Select((axis, index) => new { axis, index })
                        .GroupBy(x => x.axis.ID.Split(';').First())
                        .Select(g => g.OrderBy(x => x.axis.Plane.OriginX).First().axis)
                        .ToList();

                    double xDimTextOffset = 30;
                    foreach (var ax in plansAx)
                    {
                        // The group key must parse as an integer, otherwise int.Parse throws; the
                        // label is one more than the key, so "0" is shown as 1.
                        int num = int.Parse(ax.ID.Split(';').First()) + 1;
                        Plane textPlane = basisPlane;
                        // The label sits 30 above the ceiling band's top: Height + 200 + 200 + 30,
                        // so 3230 for Height 2800, and it is placed at the axis origin's X.
                        textPlane.Origin = textPlane.PointAt(ax.Plane.Origin.X, elevation.Height + planesGap + addBotBoundaryLength + xDimTextOffset);
                        var attr = new ObjectAttributes();
                        file.Objects.AddText(num.ToString(), textPlane, 3.5, "Arial", false, false, TextJustification.BottomCenter, attr);
                    }

                    foreach (var cell in elevation.Cells)
                    {
                        var cellRect = cell.Boundary;
                        // Rectangle3d is a value type, so shifting cellRect leaves cell.Boundary
                        // unchanged.
                        cellRect.Transform(Transform.Translation(Vector3d.YAxis * upShift));
                        // The shifted copy is used for the outline and for all hatches of this
                        // cell.
                        var cellBoundary3d = cellRect.ToPolyline().ToPolylineCurve();

                        switch (cell.Type)
                        {
                            case CellType.Panel:
                                {
                                    //panels
                                    file.Objects.AddCurve(cellBoundary3d, panelAttr);

                                    // The ID text plane comes from the cell and is lifted with the
                                    // same elevation shift as the other geometry.
                                    var idPlaneP = cell.GetTextIdPlane();
                                    idPlaneP.Transform(transform);

                                    file.Objects.AddText(cell.ID, idPlaneP, 2, "Arial", false, false, TextJustification.MiddleCenter, panelIDAttr);

                                    //material
                                    var cellMat = cell.Material;
                                    // The material name is written 40 units right of and 40 units
                                    // above the shifted boundary's corner 0, and is justified
                                    // bottom-left.
                                    if (cellMat != null)
                                    {
                                        string materialName = cellMat.Name;

                                        Plane matNamePlane = cellRect.Plane;
                                        matNamePlane.Origin = cellRect.Corner(0) + cellRect.Plane.XAxis * 40 + cellRect.Plane.YAxis * 40;

                                        file.Objects.AddText(cell.Material.Name, matNamePlane, 2, "Arial", false, false, TextJustification.BottomLeft, panelMaterialAttr);
                                    }

                                    //hatches
                                    var currentMaterialName = cellMat?.Name;
                                    // A null material matches no case, and so does any name other
                                    // than the four below; such panels get an outline and text but
                                    // no hatch. Each material has its own pattern, scale and hatch
                                    // layer.
                                    switch (currentMaterialName)
                                    {                                               
                                        case "401":
                                            Hatch[] hatchsettype401 = Hatch.Create(cellBoundary3d, hatchType401, 0, 5, 0.01);
                                            for (int h = 0; h < hatchsettype401.Length; h++)
                                            {
                                                var hatch = hatchsettype401[h];
                                                hatchAttr.LayerIndex = hatchesLayer1.Index;
                                                file.Objects.AddHatch(hatch, hatchAttr);
                                            }
                                            break;
                                        case "501":
                                            Hatch[] hatchsettype501 = Hatch.Create(cellBoundary3d, hatchType501, 0, 1, 0.01);
                                            for (int h = 0; h < hatchsettype501.Length; h++)
                                            {
                                                var hatch = hatchsettype501[h];
                                                hatchAttr.LayerIndex = hatchesLayer2.Index;
                                                file.Objects.AddHatch(hatch, hatchAttr);
                                            }
                                            break;
                                        case "601":
                                            // The rotation here is 3π/4 radians (135°); the other
                                            // materials use 0.
                                            Hatch[] hatchsettype601 = Hatch.Create(cellBoundary3d, hatchType601, 2.356194490192345, 25, 0.01);
                                            for (int h = 0; h < hatchsettype601.Length; h++)
                                            {
                                                var hatch = hatchsettype601[h];
                                                hatchAttr.LayerIndex = hatchesLayer3.Index;
                                                file.Objects.AddHatch(hatch, hatchAttr);
                                            }
                                            break;
                                        case "507":
                                            Hatch[] hatchsettype507 = Hatch.Create(cellBoundary3d, hatchType507, 0, 15, 0.01);
                                            for (int h = 0; h < hatchsettype507.Length; h++)
                                            {
                                                var hatch = hatchsettype507[h];
                                                hatchAttr.LayerIndex = hatchesLayer4.Index;
                                                file.Objects.AddHatch(hatch, hatchAttr);
                                            }
                                            break;
                                    }
                                    break;
                                }
                            // Doors, closets and glass get an outline on their own layer and a
                            // fixed multi-line Russian label followed by the ID, all written on
                            // the panel ID layer.
                            case CellType.Door:
                                {
                                    file.Objects.AddCurve(cellBoundary3d, doorAttr);

                                    var idPlaneP = cell.GetTextIdPlane();
                                    idPlaneP.Transform(transform);

                                    file.Objects.AddText("Дверь\n" + cell.ID, idPlaneP, 2, "Arial", false, false, TextJustification.MiddleCenter, panelIDAttr);

                                    break;
                                }
                            case CellType.Closet:
                                {
                                    file.Objects.AddCurve(cellBoundary3d, closetAttr);

                                    var idPlaneP = cell.GetTextIdPlane();
                                    idPlaneP.Transform(transform);

                                    file.Objects.AddText("Встроенная\nсистема\nхранения\n" + cell.ID, idPlaneP, 2, "Arial", false, false, TextJustification.MiddleCenter, panelIDAttr);

                                    break;
                                }
                            case CellType.Glass:
                                {
                                    file.Objects.AddCurve(cellBoundary3d, glassAttr);

                                    var idPlaneP = cell.GetTextIdPlane();
                                    idPlaneP.Transform(transform);

                                    file.Objects.AddText("Стеклянная\nперегородка\n" + cell.ID, idPlaneP, 2, "Arial", false, false, TextJustification.MiddleCenter, panelIDAttr);

                                    break;
                                }
                            // Undefined cells are skipped entirely: nothing is drawn for them.
                            case CellType.Undefined:
                                {
                                    break;
                                }
                        }                           
                    }
                    // The extra 1000 leaves a gap before the next elevation, which also has to fit
                    // this elevation's ceiling band and the axis numbers above it.
                    upShift += (elevation.Height + 1000);
                }



                // Printed only after the whole model is drawn, once per distinct name.
                idnNamesToWarn.ToList().ForEach(idn =>
                {
                    RhinoApp.WriteLine("Внимание! В файле-шаблоне не найден блок с именем " + idn);
                });




                // Сохранение модифицированного файла
                filePath = await file3dmPath;
                // The model is written in 3dm format version 7; with no path nothing is written,
                // and a failed write is reported; in both cases nothing is opened.
                if (string.IsNullOrEmpty(filePath)) return false;
                if (!file.Write(filePath, 7)) { RhinoApp.WriteLine("Не удалось записать файл " + filePath); return false; }

                file.Dispose();
            }
            // The open is started without awaiting it, so true means the file was written, not
            // that it was opened.
            Utils.OpenFileAsync(filePath);
            return true;   
        }



        /// <summary>
        /// Packs the profile's 2D geometry, its fastener placements and any extra detail
        /// placements, each paired with a "2DF_"-prefixed block name, into a new definition named
        /// "2DF_" + profile name. Export uses that same name when it looks up the definition, which
        /// is what lets definitions be reused.
        /// </summary>
        private static int Create2DBlock(File3dm file, Profiles.VerticalProfile profile, string quality)
        {
            var profileNames = profile.Name.Split('-').ToList();
            string profileTrimmedName = string.Join("-", profileNames.Take(profileNames.Count - 1));

            var srcGeoms = new List<GeometryBase>();
            srcGeoms.AddRange(profile.Model2DF);

            // The fastener entry always comes first, followed by whatever details the profile type
            // adds, possibly none.
            var fastData = new List<KeyValuePair<string, List<Transform>>>
            {
                GetFastData(profile)
            };
            fastData.AddRange(GetOtherDetails(profile));

            int idDefIndex = ExportUtils.Create2DVProfIDef(file, "2DF_" + profile.Name, srcGeoms, fastData);
                                                           
            return idDefIndex;
        }

        /// <summary>
        /// Builds one transform per fastener level and offset, level by level. For "VP-IN-L",
        /// offsets -25 and 36 at two levels give four transforms. A profile type with no offsets
        /// gives an empty list.
        /// </summary>
        private static KeyValuePair<string, List<Transform>> GetFastData(Profiles.VerticalProfile profile)
        {
            var fastType = profile.Parameters.WallFasteningType;
            var levels = profile.GetFastLvlsByProfLength();

            var fastenerTransforms = new List<Transform>();

            var fastOffsets = GetFastOffsets(profile.Name);
            foreach (var level in levels)
            {
                foreach (var fastOffset in fastOffsets)
                {
                    // Fastener position: the offset along X and the level height along Y.
                    var translation = Transform.Translation(Vector3d.XAxis * fastOffset + Vector3d.YAxis * level);

                    double rotationAngle = 0.0;
                    // The fastener is rotated +90° for an offset on the negative side, -90° for
                    // the positive side, and not at all for offset 0.
                    if (fastOffset < 0)
                        rotationAngle = Math.PI / 2;
                    if (fastOffset > 0)
                        rotationAngle = -Math.PI / 2;

                    var rotation = Transform.Rotation(rotationAngle, new Point3d(0, 0, 0));


                    // Multiply(translation, rotation) rotates about the origin first and then
                    // translates, so the fastener turns in place before being moved.
                    var transform = Transform.Multiply(translation, rotation);
                    fastenerTransforms.Add(transform);
                }
            }

            // The key names the fastener block after the profile's wall fastening type, with the
            // same "2DF_" prefix as other 2D blocks.
            return new KeyValuePair<string, List<Transform>>("2DF_" + fastType, fastenerTransforms);
        }

        /// <summary>
        /// Adds detail block placements that depend on the profile type, which is the name with its
        /// last '-' part removed. Connector profiles get door and window details, while "VP-IN"
        /// profiles get a glass detail. The "VP-CO" types and any unlisted type get none.
        /// </summary>
        private static List<KeyValuePair<string, List<Transform>>> GetOtherDetails(Profiles.VerticalProfile profile)
        {
            var details = new List<KeyValuePair<string, List<Transform>>>();

            string idDoor = "DETAIL-1";
            string idWindow = "DETAIL-2";
            string idGlass = "DETAIL-3";

            var levels = profile.GetFastLvlsByProfLength();
            // Window and glass details use these two fixed levels instead of the profile's
            // fastener levels.
            var c2ndLevels = new List<double> { 916, 2146 };

            var profileNames = profile.Name.Split('-').ToList();
            string profileTrimmedName = string.Join("-", profileNames.Take(profileNames.Count - 1));
            double step;

            switch (profileTrimmedName)
            {
                case "VP-OU-CON-090-L":
                    step = 55;
                    details.Add(CreateDetail(idDoor, levels, step, "left"));
                    details.Add(CreateDetail(idWindow, c2ndLevels, step, "left"));
                    break;
                case "VP-OU-CON-090-R":
                    // Right-hand connectors mirror the left-hand ones: the X step is negated and
                    // the side is flipped.
                    step = -55;
                    details.Add(CreateDetail(idDoor, levels, step, "right"));
                    details.Add(CreateDetail(idWindow, c2ndLevels, step, "right"));
                    break;
                // The "IN" profiles place the detail at ±25.5, with the side opposite to the sign
                // the connectors use.
                case "VP-IN-L":
                    step = 25.5;
                    details.Add(CreateDetail(idGlass, c2ndLevels, step, "right"));
                    break;
                case "VP-IN-R":
                    step = -25.5;
                    details.Add(CreateDetail(idGlass, c2ndLevels, step, "left"));
                    break;
                case "VP-CO-032-23-U":
                    break;
                case "VP-CO-104-23-U":
                    break;
            }

            return details;
        }

        /// <summary>
        /// Same translate-after-rotate pattern as the fasteners. The side string chooses +90° for
        /// "left" and -90° for "right"; any other string leaves the detail unrotated.
        /// </summary>
        private static KeyValuePair<string, List<Transform>> CreateDetail(string type, List<double> levels, double offset, string side)
        {
            var transforms = new List<Transform>();

            foreach (var level in levels)
            {
                var translation = Transform.Translation(Vector3d.XAxis * offset + Vector3d.YAxis * level);

                double rotationAngle = 0.0;
                switch (side)
                {
                    case "left":
                        rotationAngle = Math.PI / 2;
                        break;
                    case "right":
                        rotationAngle = -Math.PI / 2;
                        break;
                }
                var rotation = Transform.Rotation(rotationAngle, new Point3d(0, 0, 0));
                var transform = Transform.Multiply(translation, rotation);

                transforms.Add(transform);
            }

            // One transform is produced per level, all under a single "2DF_" key.
            return new KeyValuePair<string, List<Transform>>("2DF_" + type, transforms);
        }


        /// <summary>
        /// Maps the profile type, which is the name with its last '-' part removed, to fastener X
        /// offsets. An unmatched type returns an empty list, so no fasteners are placed.
        /// </summary>
        private static List<double> GetFastOffsets(string name)
        {
            var fastOffsets = new List<double>();
            var profileNames = name.Split('-').ToList();
            string profileTrimmedName = string.Join("-", profileNames.Take(profileNames.Count - 1));

            switch (profileTrimmedName)
            {
                case "VP-CO-032-23-U":
                    fastOffsets.Add(0);
                    break;

                case "VP-CO-104-23-U":
                    fastOffsets.Add(0);
                    break;

                case "VP-OU-CON-090-L":
                    fastOffsets.Add(-16);
                    break;

                case "VP-OU-CON-090-R":
                    fastOffsets.Add(16);
                    break;

                // Inner profiles have fasteners on both sides, so they get two offsets and twice
                // as many fastener transforms per level.
                case "VP-IN-L":
                    fastOffsets.Add(-25);
                    fastOffsets.Add(36);
                    break;

                case "VP-IN-R":
                    fastOffsets.Add(-36);
                    fastOffsets.Add(25);
                    break;
            }

            return fastOffsets;
        }

        /// <summary>
        /// Creates one dimension for each consecutive pair of stations, so a list with fewer than
        /// two entries gives none. Only the plane's axes are used; its origin is replaced by (0, t,
        /// 0).
        /// </summary>
        private static List<LinearDimension> GetYDims(Plane yDimLinePlane, List<double> yDimTs, double height, Guid dimStyle)
        {
            var dims = new List<LinearDimension>();
            double offset = 135;
            for (int i = 0; i < yDimTs.Count - 1; i++)
            {
                double t = yDimTs[i];
                // Along the rotated plane, X runs up world Y and Y points to world -X. The
                // dimension therefore measures the gap from t upward and is drawn 135 to the left
                // of X 0. Example: 1200 to 1210 gives a dimension 10 long.
                var curDim = new LinearDimension(
                    new Plane(yDimLinePlane) { Origin = new Point3d(0, t, 0) },
                    new Point2d(0, 0),
                    new Point2d((yDimTs[i+1]-yDimTs[i]), 0),
                    new Point2d(0, offset));
                curDim.DimensionStyleId = dimStyle;
                curDim.TextHeight = 2;
                 
                dims.Add(curDim);

            }
            return dims;
        }
        /// <summary>
        /// Each interval becomes one dimension from T0 to T1 along the plane's X axis, drawn 70
        /// above the plane origin, which is the top of the cells when called from Export.
        /// </summary>
        public static List<LinearDimension> GetXDims(Plane xDimLinePlane, List<Interval> xDimDomains, Guid dimStyle)
        {
            var dims = new List<LinearDimension>();
            double offset = 70;
            foreach (var domain in xDimDomains)
            {
                var curDim = new LinearDimension(
                    xDimLinePlane,
                    new Point2d(domain.T0, 0),
                    new Point2d(domain.T1, 0),
                    new Point2d(0, offset));
                curDim.DimensionStyleId = dimStyle;
                curDim.TextHeight = 2;

                dims.Add(curDim);

            }
            return dims;
        }

        /// <summary>
        /// This walks backwards so that inserts do not shift the indices still to be visited. [a,
        /// b, c] becomes [a, v, b, v, c].
        /// </summary>
        public static void InsertGaps(List<double> allSegmSizes, double v)
        {
            // Stopping at t > 0 puts values only between existing ones; an empty list or a
            // single-item list is left unchanged.
            for (int t = allSegmSizes.Count - 1;  t > 0; t--) 
            {
                allSegmSizes.Insert(t, v);
            }
        }
        /// <summary>
        /// Builds a dimension from dimSPoint to dimEPoint in a plane whose X axis points toward the
        /// end point and whose Y axis is that direction turned 90° counter-clockwise about Z. The
        /// two points must differ, because a zero direction cannot be unitized.
        /// </summary>
        private static LinearDimension CreateDim(Point3d dimSPoint, Point3d dimEPoint, double offset)
        {
            Vector3d dimDirection = dimEPoint - dimSPoint;
            dimDirection.Unitize();

            Vector3d perpendicularDirection = dimDirection;
            perpendicularDirection.Rotate(Math.PI / 2, Vector3d.ZAxis);

            var dimLinePlane = new Plane(dimSPoint, dimDirection, perpendicularDirection);
            var farmostDim = dimSPoint.DistanceTo(dimEPoint);
            // The negative offset draws the dimension line on the clockwise side of the direction:
            // for a run along +X, the line is offset distance below it.
            return new LinearDimension(dimLinePlane, new Point2d(0,0), new Point2d(farmostDim, 0), new Point2d(0, -offset));

        }
    }
}
