/*
 * Builds the parts list and geometry of a support system from support groups, hooks, and plinth
 * and ceiling edge lines, then places it as block instances in the active Rhino document. The
 * constructor fills the five public collections: profiles, piece elements, fastener counts and
 * tape lengths. It adds CD profiles between neighbouring support groups, plinth and ceiling
 * profiles with their joint connectors, and derived screw, rivet and edge-tape totals. Counts and
 * lengths are summed by name into the shared dictionaries. As its last step the constructor calls
 * BakeInstances, which finds or imports each block definition from a library file, importing
 * layers and materials as needed, and inserts one grouped instance per element.
 */
using Grasshopper;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.Profiles;

namespace EvroNo
{
    /// <summary>
    /// The collections are only filled by the parameterised constructor; the parameterless one
    /// leaves them empty.
    /// </summary>
    public class SupportSystem
    {
        // Основные свойства, которые являются независимыми друг от друга
        public List<VerticalProfile> VerticalProfiles { get; set; } = new List<VerticalProfile>();
        public List<PieceElement> PieceElements { get; set; } = new List<PieceElement>();
        public List<HorizontalProfile> HorizontalProfiles { get; set; } = new List<HorizontalProfile>();
        /// <summary>
        /// Fasteners maps an item name to a count and Tapes maps a name to a total length; both are
        /// only ever added to, never overwritten.
        /// </summary>
        public Dictionary<string, int> Fasteners { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, double> Tapes { get; set; } = new Dictionary<string, double>();

        public SupportSystem() { }

        public SupportSystem(List<SupportGroup> supportGroups, int supObjGroupId,
                            List<List<Line>> plinthGroups, List<List<Line>> carniceGroups, List<Hooks.HookInProfile> hooks, (int, int) pnsRatio,
                            PolyProps polyProps, ProjectSettings projectSettings)
        {

            var assemblyName = typeof(SupportSystem).Assembly.GetName();
            // The Resources folder sits under the Rhino 8 package folder in roaming AppData, named
            // by this assembly's name and version, so the JSON files below must exist for that
            // exact version or ReadAllText throws.
            var resourcesPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "8.0", assemblyName.Name, assemblyName.Version.ToString(), "Resources");
            var plProfilePath = System.IO.Path.Combine(resourcesPath, @"Profiles");
            var cdPointsPath = System.IO.Path.Combine(plProfilePath, "CDProfilePoints.json");
            var plinthPointsPath = System.IO.Path.Combine(plProfilePath, "PlinthProfilePoints.json");
            var carnicePointsPath = System.IO.Path.Combine(plProfilePath, "CarniceProfilePoints.json");

            // Each file holds a list of 2D points, the profile cross-section, passed unchanged to
            // every HorizontalProfile of that kind.
            List<Point2d> cdProfilePoints = JsonConvert.DeserializeObject<List<Point2d>>(System.IO.File.ReadAllText(cdPointsPath));
            List<Point2d> plinthProfilePoints = JsonConvert.DeserializeObject<List<Point2d>>(System.IO.File.ReadAllText(plinthPointsPath));
            List<Point2d> carniceProfilePoints = JsonConvert.DeserializeObject<List<Point2d>>(System.IO.File.ReadAllText(carnicePointsPath));


            var leftConnectors = new List<PieceElement>();
            var rightConnectors = new List<PieceElement>();

            double polyHeight = polyProps.Height;
            double polyThickness = polyProps.Thickness;
            var lPoints = new List<double>();
            double finalLength = 0;
            //Обработка принадлежностей группы опор
            foreach (var spGroup in supportGroups)
            {
                // One red-line position per group, in group order; the span loop below pairs
                // consecutive entries.
                lPoints.Add(spGroup.PositionOnRedLine);


                VerticalProfiles.AddRange(spGroup.VerticalProfiles);
                PieceElements.AddRange(spGroup.PieceElements);
                // Connectors oriented Right are collected as the left ends of spans and those
                // oriented Left as the right ends; both are matched later by their Position along
                // the red line.
                leftConnectors.AddRange(spGroup.PieceElements.Where(g => g is ConnectorCD && (g as ConnectorCD).Orientation == ConnectorOrientation.Right));
                rightConnectors.AddRange(spGroup.PieceElements.Where(g => g is ConnectorCD && (g as ConnectorCD).Orientation == ConnectorOrientation.Left));
                ImplementFasteners(spGroup.Fasteners);
                ImplementTapes(spGroup.Tapes);
                // finalLength gathers every edge length; it is later split between the two edge
                // tapes.
                finalLength += spGroup.EdgesTotalLength;
            }
            var elTypes = projectSettings.SupportElTypes;
            foreach (var hook in hooks)
            {
                Plane hPl = hook.Plane;
                // The hook piece is shifted by the panel thickness along the hook plane's own Z
                // axis.
                hPl.Origin = hPl.PointAt(0, 0, polyThickness);
                if (hook.Side == Hooks.HookSide.Left)
                {
                    PieceElements.Add(new PieceElement("HIC-L", hPl));
                }
                else
                {
                    PieceElements.Add(new PieceElement("HIC-R", hPl));
                }
                // Two SCREW-EURO per hook, whichever side it is on.
                AddFasteners("SCREW-EURO", 2);
            }
            //Создание добавочных блоков и профилей
            var secondaryHPs = new List<HorizontalProfile>();
            for (int i = 0; i < lPoints.Count; ++i)
            {
                double leftPos = lPoints[i];
                // The index wraps, so the last group pairs with the first and n groups give n
                // spans; a single group pairs with itself.
                double rightPos = lPoints[(i + 1) % lPoints.Count];
                //определение соединителей принадлежащих данному месту
                List<PieceElement> leftPlacePE = leftConnectors.Where(lp => (lp as ConnectorCD).Position == leftPos).ToList();
                List<PieceElement> rightPlacePE = rightConnectors.Where(lp => (lp as ConnectorCD).Position == rightPos).ToList();
                // A span gets profiles only when both ends have connectors and in equal numbers;
                // they are then paired by list order, the j-th left with the j-th right.
                if (leftPlacePE.Count != 0 && rightPlacePE.Count != 0 && leftPlacePE.Count == rightPlacePE.Count)
                {
                    //Расстановка плашек и тяг
                    for (int j = 0; j < leftPlacePE.Count; j++)
                    {
                        Plane leftPl = leftPlacePE[j].Position3D;
                        Plane offLp = leftPl;
                        Vector3d tranVec = leftPl.YAxis;
                        // The profile plane is moved 24 units against the left connector plane's Y
                        // axis before the profile is placed.
                        double tranScal = -24d;
                        offLp.Transform(Transform.Translation(tranVec * tranScal));
                        // Span length is measured between the unshifted connector origins.
                        Line line = new Line(leftPlacePE[j].Position3D.Origin, rightPlacePE[j].Position3D.Origin);
                        var secHP = new HorizontalProfile("HP-CD-3000", offLp, cdProfilePoints, line.Length, 0.6d);

                        // CD spans also count toward the edge-tape total.
                        finalLength += line.Length;
                        AddCdFixingPlate("FASTENING-CD", offLp, line);
                        AddTapes("D-SIDED-ADH-TAPE", line.Length);
                        secondaryHPs.Add(secHP);
                    }
                }
            }
            HorizontalProfiles.AddRange(secondaryHPs);
            //Плинтуса и карнизы

            double plinthXOffset = polyThickness + 0.5d;
            foreach (var lGroup in plinthGroups)
            {
                for (int i = 0; i < lGroup.Count; i++)
                {
                    Line plinth = lGroup[i];
                    HorizontalProfile hz = GetPlinths(plinth, plinthProfilePoints, plinthXOffset, 0, out Plane connPlane);
                    HorizontalProfiles.Add(hz);

                    // One CONNECTOR-FL-CE sits at the end of each line except the last, so a group
                    // of n consecutive lines gets n-1 joint connectors.
                    if (i < lGroup.Count - 1)
                    {
                        PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", connPlane));
                    }
                }
            }

            double carnicexOffset = polyThickness + 0.5d;
            // Ceiling profiles use the panel height as their vertical offset, where plinths use 0.
            double carniceyOffset = polyHeight;
            foreach (var lGroup in carniceGroups)
            {
                for (int i = 0; i < lGroup.Count; i++)
                {
                    Line carnice = lGroup[i];
                    HorizontalProfile hz = GetCarnice(carnice, carniceProfilePoints, carnicexOffset, carniceyOffset, out Plane connPlane);
                    HorizontalProfiles.Add(hz);

                    if (i < lGroup.Count - 1)
                    {
                        PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", connPlane));
                    }
                }
            }

            // The gasket strip equals the summed length of all ceiling lines.
            AddTapes("STRIP-GASKED", carniceGroups.SelectMany(c => c).Sum(p => p.Length));

            // Counts every CONNECTOR-FL-CE in PieceElements, including any brought in by support
            // groups, at two rivets each.
            int connectorsCount = PieceElements.Where(p => p.Name == "CONNECTOR-FL-CE").Count();
            ImplementFasteners(new Dictionary<string, int>() { { "RIVET-3-6", connectorsCount * 2 } });
            var jb090Count = PieceElements.Where(pe => pe.Name == "JOINT-BACKING-090").Count();
            var jb180Count = PieceElements.Where(pe => pe.Name == "JOINT-BACKING-180").Count();
            var jbOCount = PieceElements.Where(pe => pe.Name == "JOINT-BACKING-OC").Count();
            // Each joint backing adds a fixed edge length by type.
            finalLength += jb090Count * 64.50d;
            finalLength += jb180Count * 86.50d;
            finalLength += jbOCount * 77.80d;
            // The edge length is split by the ratio: for example pnsRatio (3, 1) with finalLength
            // 2000 gives 1500 to U727 and 500 to W1000.
            var U727Length = finalLength * pnsRatio.Item1 / (pnsRatio.Item1 + pnsRatio.Item2);
            var W1000Length = finalLength * pnsRatio.Item2 / (pnsRatio.Item1 + pnsRatio.Item2);

            AddTapes("EDGE-U727-ST9", U727Length);
            AddTapes("EDGE-W1000-ST9", W1000Length);
            //Baking
            BakeInstances(supObjGroupId, "HP");

        }

        private void AddCdFixingPlate(string name, Plane pPlane, Line line)
        {
            // The plate plane takes the profile plane's Z axis as its X and the reversed profile X
            // as its Y.
            Plane fixPlane = new Plane(
                                   pPlane.Origin,
                                   pPlane.ZAxis,
                                   -pPlane.XAxis);

            // Plates divide the span evenly: length 1600 gives number 2 and parameters 0, 1/3,
            // 2/3, 1; length under 750 gives only 0 and 1, so no plates.
            int number = (int)Math.Floor(line.Length / 750);
            List<double> lineParams = Enumerable.Range(0, number + 2).Select(t => t / ((double)number + 1)).ToList();
            // Both endpoint parameters are dropped; the last one is exactly 1.0 because it is
            // (number+1)/(number+1).
            lineParams.Remove(0);
            lineParams.Remove(1);
            foreach (var t in lineParams)
            {
                Plane plate = fixPlane;
                plate.Origin = line.PointAt(t);
                // Each plate is pushed 9 units against its own normal.
                plate.Origin = plate.PointAt(0, 0, -9.0d);
                PieceElements.Add(new PieceElement(name, plate));

                // Two hex screws per plate.
                AddFasteners("SCREW-HEX-HEAD", 2);
            }
        }

        /// <summary>
        /// Merges a group's fastener counts into Fasteners, summing on a duplicate name;
        /// ImplementTapes does the same for lengths.
        /// </summary>
        private void ImplementFasteners(Dictionary<string, int> fasteners)
        {
            foreach (var f in fasteners)
            {

                string fKey = f.Key;
                if (Fasteners.ContainsKey(fKey))
                {
                    Fasteners[fKey] += f.Value;
                }
                else
                {
                    Fasteners.Add(fKey, f.Value);
                }
            }
        }

        private void ImplementTapes(Dictionary<string, double> tapes)
        {
            foreach (var f in tapes)
            {

                string fKey = f.Key;
                if (Tapes.ContainsKey(fKey))
                {
                    Tapes[fKey] += f.Value;
                }
                else
                {
                    Tapes.Add(fKey, f.Value);
                }
            }
        }

        /// <summary>
        /// Builds a floor profile along the line, adds its screws, and returns through conPlane
        /// where a joint connector would sit at the line's end.
        /// </summary>
        private HorizontalProfile GetPlinths(Line plinth, List<Point2d> plinthProfilePoints, double xOffset, double yOffset, out Plane conPlane)
        {
            Plane profilePlane = GetLineProfilePlane(plinth, xOffset, yOffset);

            double pLength = plinth.Length;
            var hz = new HorizontalProfile("HP-FLOOR-3000", profilePlane, plinthProfilePoints, pLength, 1);
            AddPlinthFasteners("SCREW-CALC-SUL-FL", plinth.Length);
            // The connector plane sits at the line's end point, with X as the reversed profile
            // normal and Y as the reversed profile X, then moves by the offsets plus 1.
            conPlane = new Plane(plinth.To, -profilePlane.ZAxis, -profilePlane.XAxis);
            conPlane.Origin = conPlane.PointAt(0, -(xOffset + 1d), yOffset + 1d);

            return hz;
        }

        private HorizontalProfile GetCarnice(Line carnice, List<Point2d> carniceProfilePoints, double xOffset, double yOffset, out Plane conPlane)
        {
            Plane profilePlane = GetLineProfilePlane(carnice, xOffset, yOffset);

            double pLength = carnice.Length;
            var hz = new HorizontalProfile("HP-CEILING-3000", profilePlane, carniceProfilePoints, pLength, 1);
            AddPlinthFasteners("SCREW-CALC-SUL-FL", carnice.Length);
            // Unlike the plinth, the connector's X keeps the profile normal's direction and the
            // origin moves down by yOffset - 1, toward the ceiling profile.
            conPlane = new Plane(carnice.To, profilePlane.ZAxis, -profilePlane.XAxis);
            conPlane.Origin = conPlane.PointAt(0, -(xOffset + 1d), -(yOffset - 1d));

            return hz;
        }

        private void AddPlinthFasteners(string name, double length)
        {
            // 100 is held back at each end; the rest decides the count.
            double angFixLen = 100;
            var prductLen = length - (angFixLen * 2);
            // Length 250 leaves 50, under 100, so one screw; length 1200 leaves 1000, so 2 +
            // floor(1000/500) = 4 screws.
            if (prductLen < angFixLen)
            {
                AddFasteners(name, 1);
            }
            else if (prductLen >= angFixLen)
            {
                int fCount = 2;
                fCount += (int)Math.Floor(prductLen / 500);
                AddFasteners(name, fCount);
            }
        }

        private void AddFasteners(string name, int count)
        {
            // A missing key leaves curAmo at 0, so the first add creates the entry.
            Fasteners.TryGetValue(name, out int curAmo);
            Fasteners[name] = curAmo + count;
        }

        private void AddTapes(string name, double length)
        {
            Tapes.TryGetValue(name, out double curAmo);
            Tapes[name] = curAmo + length;
        }

        /// <summary>
        /// The profile plane's X axis is the line direction turned a quarter turn about world Z,
        /// and its Y comes from world Z; the origin starts at the line's start, moved xOffset along
        /// X and yOffset along Y.
        /// </summary>
        public static Plane GetLineProfilePlane(Line plinth, double xOffset, double yOffset)
        {
            Vector3d vec = plinth.To - plinth.From;
            vec.Unitize();
            Vector3d profileDir = vec;
            profileDir.Rotate(Math.PI / 2, Vector3d.ZAxis);
            Plane profilePlane = new Plane(plinth.From, profileDir, Vector3d.ZAxis);
            profilePlane.Origin = profilePlane.PointAt(xOffset, yOffset);
            return profilePlane;
        }

        /// <summary>
        /// Inserts every element as a block instance named Name_quality into the active document
        /// and adds it to group groupIndex. Failures are gathered and reported to the command line,
        /// grouped by name with their counts.
        /// </summary>
        public void BakeInstances(int groupIndex, string quality)
        {

            var doc = Rhino.RhinoDoc.ActiveDoc;
            var assemblyName = typeof(SupportSystem).Assembly.GetName();
            // The block library is read from Blocks/BlocksLib.3dm under the same versioned
            // Resources folder and disposed after all placements.
            var path = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "8.0", assemblyName.Name, assemblyName.Version.ToString(), "Resources"), "Blocks", "BlocksLib.3dm");
            using (File3dm docWidthBlocks = File3dm.Read(path))
            {
                var badBlocks = new List<string>();

                var badPlacement = new List<string>();

                //Поиск существующего определения или добавление такового в файл
                foreach (var profile in VerticalProfiles)
                {
                    string name = profile.Name + "_" + quality;
                    // Lookup by name means a definition created earlier in the loop is reused by
                    // later elements with that name, so each block is built or imported at most
                    // once.
                    var iDef = doc.InstanceDefinitions.Find(name);
                    int iDefIndex = -1;
                    if (iDef != null)
                    {
                        iDefIndex = iDef.Index;
                    }
                    else
                    {
                        // Vertical profiles are built from their own Model3D geometry, not taken
                        // from the library.
                        iDefIndex = Create3DBlock(doc, docWidthBlocks, profile, quality, badBlocks);
                    }

                    if (iDefIndex >= 0)
                    {
                        //Oриентация
                        PlaceObject(doc, iDefIndex, name, profile.Position3D, 1, badPlacement, groupIndex);
                    }
                    else
                    {
                        // Each place whose block can't be made or imported is listed once here; the
                        // import's own list of missing names is not kept.
                        badBlocks.Add(name);
                    }

                }

                foreach (var profile in HorizontalProfiles)
                {
                    string name = profile.Name + "_" + quality;
                    var iDef = doc.InstanceDefinitions.Find(name);
                    int iDefIndex = -1;
                    if (iDef != null)
                    {
                        iDefIndex = iDef.Index;
                    }
                    else
                    {
                        iDefIndex = ImportBlock(doc, docWidthBlocks, name, new List<string>());
                    }

                    if (iDefIndex >= 0)
                    {
                        //Oриентация
                        PlaceObject(doc, iDefIndex, name, profile.Position3D, (profile.Length / 3000), badPlacement, groupIndex);
                    }
                    else
                    {
                        badBlocks.Add(name);
                    }

                }

                foreach (var profile in PieceElements)
                {
                    string name = profile.Name + "_" + quality;
                    var iDef = doc.InstanceDefinitions.Find(name);
                    int iDefIndex = -1;
                    if (iDef != null)
                    {
                        iDefIndex = iDef.Index;
                    }
                    else
                    {
                        iDefIndex = ImportBlock(doc, docWidthBlocks, name, new List<string>());
                    }

                    if (iDefIndex >= 0)
                    {
                        //Oриентация
                        PlaceObject(doc, iDefIndex, name, profile.Position3D, 1, badPlacement, groupIndex);
                    }
                    else
                    {
                        badBlocks.Add(name);
                    }

                }

                //Сообщение об ошибках при отсутсвии блоков на месте
                (badBlocks).GroupBy(n => n).ToList().ForEach(g => Rhino.RhinoApp.WriteLine($"Не удалось найти блок {g.Key} для {g.Count()} мест(а)"));
                //Сообщение об ошибках при неправильном размещении
                (badPlacement).GroupBy(n => n).ToList().ForEach(g => Rhino.RhinoApp.WriteLine($"Не удалось разместить блок {g.Key} ({g.Count()} штук)"));
            }
        }

        /// <summary>
        /// Creates a block definition from the profile's model on the VerticalProfiles layer,
        /// taking that layer from the library when the document lacks it, and returns the Add
        /// result as its index.
        /// </summary>
        public int Create3DBlock(RhinoDoc doc, File3dm docWidthBlocks, Profiles.VerticalProfile profile, string quality, List<string> listOfMissingBlocks)
        {
            string name = profile.Name + "_" + quality;
            string layerName = "VerticalProfiles";
            int layerId = -1;
            var existLayer = doc.Layers.FindName(layerName);
            if (existLayer != null)
            {
                layerId = existLayer.Index;
            }
            else
            {
                layerId = ImportLayerByName(docWidthBlocks, doc, layerName);
            }
            var geom = new List<GeometryBase>() { profile.Model3D };
            var attr = new ObjectAttributes { Name = name, LayerIndex = layerId, MaterialSource = ObjectMaterialSource.MaterialFromLayer };
            var att = new List<ObjectAttributes>() { attr };

            // The base point is the world origin, matching PlaceObject, which maps WorldXY onto
            // the element plane.
            int iDefIndex = doc.InstanceDefinitions.Add(name, "", new Point3d(0, 0, 0), geom, att);

            return iDefIndex;

        }

        /// <summary>
        /// Copies a named definition from the library into the document with its geometry and
        /// attributes, moving each object onto an imported document layer with material from that
        /// layer. Returns -1 and records the name when the library has no such definition.
        /// </summary>
        public static int ImportBlock(RhinoDoc doc, File3dm docWidthBlocks, string name, List<string> listOfMissingBlocks)
        {
            File3dmObjectTable allObjs = docWidthBlocks.Objects;
            File3dmInstanceDefinitionTable allInsDefs = docWidthBlocks.AllInstanceDefinitions;
            File3dmLayerTable allLayers = docWidthBlocks.AllLayers;
            File3dmMaterialTable allMaterials = docWidthBlocks.AllMaterials;

            int iDefIndex = -1;
            InstanceDefinitionGeometry blockIDef = allInsDefs.FindName(name);
            if (blockIDef != null)
            {
                // Each member object is looked up by id in the library's object table.
                var objs = blockIDef.GetObjectIds().Select(o => allObjs.FindId(o)).ToList();
                var geom = objs.Select(o => o.Geometry).ToList();
                var attr = objs.Select(o => o.Attributes).ToList();

                for (int i = 0; i < attr.Count; i++)
                {
                    int layerIndex = attr[i].LayerIndex;
                    // Layer indices in the library differ from those in the document, so each
                    // object's layer is re-imported and remapped.
                    Guid blockLayerId = EvroNo.SupportSystem.ImportLayer(docWidthBlocks, doc, layerIndex);
                    var blLayersM = doc.Layers.FindId(blockLayerId);
                    attr[i].LayerIndex = blLayersM.Index;
                    attr[i].MaterialSource = ObjectMaterialSource.MaterialFromLayer;
                }
                iDefIndex = doc.InstanceDefinitions.Add(blockIDef.Name, blockIDef.Description, new Point3d(0, 0, 0), geom, attr);
            }
            else
            {
                listOfMissingBlocks.Add(name);


            }
            return iDefIndex;
        }

        /// <summary>
        /// Imports the first library layer with this name and returns its document index, or -1
        /// when it is absent from the library or cannot be found after import.
        /// </summary>
        public int ImportLayerByName(File3dm docWidthBlocks, RhinoDoc doc, string name)
        {
            int newLayerIndex = -1;

            File3dmLayerTable allLayers = docWidthBlocks.AllLayers;
            File3dmMaterialTable allMaterials = docWidthBlocks.AllMaterials;
            var blLayer = allLayers.Where(l => l.Name == name).FirstOrDefault();
            if (blLayer != null)
            {
                Guid blockLayerId = EvroNo.SupportSystem.ImportLayer(docWidthBlocks, doc, blLayer.Index);
                var blLayersM = doc.Layers.FindId(blockLayerId);
                if (blLayersM != null)
                {
                    newLayerIndex = blLayersM.Index;
                }
            }
            else
            {
                RhinoApp.WriteLine("В библиотеке не найден необходимый слой!");
            }
            return newLayerIndex;
        }

        //Рекурсивная функция для импортирования слоев из библиотеки блоков в проект
        public static Guid ImportLayer(File3dm docWidthBlocks, RhinoDoc doc, int extBlLayerIndex)
        {
            // Returns the document id of a layer matching the library layer at this index,
            // creating it and its parents as needed, or Guid.Empty when the index or a parent is
            // missing from the library.
            File3dmLayerTable allLayers = docWidthBlocks.AllLayers;
            File3dmMaterialTable allMaterials = docWidthBlocks.AllMaterials;
            Guid newLayerId = Guid.Empty;
            var referenceLayer = allLayers.FindIndex(extBlLayerIndex);
            if (referenceLayer == null)
            {
                return newLayerId;
            }
            var rLayerName = referenceLayer.Name;
            // Layers are matched by name only, so an existing document layer of that name is
            // reused as it is.
            var existLayer = doc.Layers.FindName(rLayerName);
            if (existLayer != null)
            {
                newLayerId = existLayer.Id;
            }
            else
            {
                Layer newLayer = new Layer { Name = referenceLayer.Name, Color = referenceLayer.Color };
                //Присваеваем родительский родительский слой если есть
                if (referenceLayer.ParentLayerId != Guid.Empty)
                {
                    var extParentLayer = allLayers.FindId(referenceLayer.ParentLayerId);
                    if (extParentLayer == null)
                    {
                        return newLayerId;
                    }
                    // The parent is imported first so its id exists before the child is added;
                    // recursion stops at a layer already in the document or at a root layer.
                    Guid newParentId = ImportLayer(docWidthBlocks, doc, extParentLayer.Index);
                    newLayer.ParentLayerId = newParentId;
                }
                //Добавляем слой
                int newLayerIndex = doc.Layers.Add(newLayer);
                //Задаем материал
                var renderMaterialIndex = referenceLayer.RenderMaterialIndex;
                // A layer with a material gets a new basic render material built from the library
                // material's name and diffuse colour.
                if (renderMaterialIndex >= 0)
                {
                    var extMaterial = allMaterials.FindIndex(renderMaterialIndex);
                    Material newMaterial = new Material { Name = extMaterial.Name, DiffuseColor = extMaterial.DiffuseColor };
                    RenderMaterial rm = RenderMaterial.CreateBasicMaterial(newMaterial, doc);
                    doc.RenderMaterials.Add(rm);
                    doc.Layers[newLayerIndex].RenderMaterial = rm;
                }
                else
                {
                    // With no library material the layer is left with none.
                    doc.Layers[newLayerIndex].RenderMaterial = null;
                    doc.Layers[newLayerIndex].RenderMaterialIndex = -1;
                }
                newLayerId = doc.Layers.FindIndex(newLayerIndex).Id;
            }
            return newLayerId;
        }



        /// <summary>
        /// Inserts one instance and adds it to the group on success; on failure, where the returned
        /// id is Guid.Empty, the name is recorded.
        /// </summary>
        private static Guid PlaceObject(RhinoDoc doc, int iDefIndex, string name, Plane plane, double scale, List<string> badPlacementList, int groupIndex)
        {
            Transform placement = Transform.PlaneToPlane(Plane.WorldXY, plane);
            if (scale != 1)
            {
                // The scale is multiplied after the placement, so it acts about the target plane
                // and stretches along that plane's Z, which is the block's own Z.
                placement = Transform.Multiply(Transform.Scale(plane, 1, 1, scale), placement);
            }

            Guid instanced = Rhino.RhinoDoc.ActiveDoc.Objects.AddInstanceObject(iDefIndex, placement);

            if (instanced != Guid.Empty)
            {
                doc.Groups.AddToGroup(groupIndex, instanced);
            }
            else
            {
                badPlacementList.Add(name);
            }
            return instanced;
        }
    }
}
