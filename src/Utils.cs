/*
 * Helpers for a Rhino/Grasshopper panel plugin that turn drawn system curves into panel data,
 * geometry and exports. GetSystemPolyline reads a curve from the active document, moves it onto a
 * marker layer and resolves its PolyProps, either from a JSON "Properties" user string or from
 * separate user strings parsed by SetParams, ExplodeString, TryParseVSizes and
 * ParseMatsStringToDict. For geometry, PanelMeshFromCurve samples a curve into 2D points in a
 * local plane and passes them to ExtrudedMeshFromPolyline, which builds floor, ceiling and wall
 * quads through GetFloorFaces and welds them into one mesh. CreateCSV writes one row per panel,
 * with hole columns filled by GetHooksCoordinates. Several helpers read RhinoDoc.ActiveDoc for
 * object lookup or tolerance, so they need an open document.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using EvroNo.Hooks;
using EvroNo.Kernel.Panels;
using static Google.Apis.Sheets.v4.Data.ConditionValue;
using GH = Grasshopper;
using DocObj = Rhino.DocObjects;
using RH = Rhino;
using Google.Apis.Sheets.v4.Data;
using Rhino;
using Rhino.Geometry.Intersect;
using RhinoObject = Rhino.DocObjects.RhinoObject;
using Newtonsoft.Json;
using System.Windows.Forms;
using Rhino.Geometry.Collections;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using System.IO;
using Color = System.Drawing.Color;
using Rhino.FileIO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace EvroNo
{
    /// <summary>
    /// Stateless static helpers; no member keeps data between calls.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Returns true only when the GUID parses, the object exists and its geometry is a valid
        /// curve convertible to a polyline. On false both outs are null, even if properties were
        /// already read. The object is recoloured by layer as a side effect before the geometry is
        /// checked.
        /// </summary>
        public static bool GetSystemPolyline(string guidAsText, ProjectSettings projectSettings, out Polyline polyline, out PolyProps polyProps)
        {
            Guid guid;
            if (Guid.TryParse(guidAsText, out guid))
            {
                // FindId yields null for an unknown id, which falls through to the false result.
                RhinoObject ob = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                if (ob != null)
                {
                    // set layer red
                    RhinoDoc doc = RhinoDoc.ActiveDoc;
                    // The layer is looked up by name and created in red only when missing, so
                    // repeated calls reuse one layer.
                    string layerName = "WPSCRedLines";
                    Rhino.DocObjects.Layer layer = doc.Layers.FindName(layerName);
                    int layerIndex = 0;
                    if (layer != null)
                    {
                        layerIndex = layer.Index;
                    }
                    else
                    {
                        layer = new Rhino.DocObjects.Layer { Name = layerName, Color = Color.Red };
                        layerIndex = doc.Layers.Add(layer);
                    }
                    ob.Attributes.LayerIndex = layerIndex;
                    // CommitChanges writes the layer change back to the document object.
                    ob.CommitChanges();

                    // A stored JSON "Properties" string takes priority over the separate per-field
                    // user strings below.
                    string jsonPolyProps = ob.Attributes.GetUserString("Properties");
                    if (jsonPolyProps != null)
                    {
                        polyProps = JsonConvert.DeserializeObject<PolyProps>(jsonPolyProps);
                    }
                    else
                    {

                        string usSegmTypes = ob.Attributes.GetUserString("SegmentsTypes");
                        string usNodeTypes = ob.Attributes.GetUserString("NodeTypes");
                        string usNodeSides = ob.Attributes.GetUserString("NodeSides");
                        string usMaterials = ob.Attributes.GetUserString("MaterialsTypes");
                        string usHeight = ob.Attributes.GetUserString("Height");
                        string usVSizes = ob.Attributes.GetUserString("VSizes");

                        // Builds properties from the separate user strings, with project settings
                        // filling any missing or unparsable field, then caches them as JSON under
                        // "Properties" so later calls take the faster branch.
                        polyProps = SetParams(guid.ToString(), usHeight, usVSizes, usSegmTypes, usNodeTypes, usNodeSides, usMaterials, projectSettings);
                        jsonPolyProps = JsonConvert.SerializeObject(polyProps);
                        ob.Attributes.SetUserString("Properties", jsonPolyProps);
                    }
                    
                    Curve curveGeometry = ob.Geometry as Curve;
                    

                    if (curveGeometry != null && curveGeometry.IsValid)
                    {
                        // Попытка преобразования в полилинию
                        Polyline tempPolyline;
                        if (curveGeometry.TryGetPolyline(out tempPolyline))
                        {

                            // Any vertex off Z = 0 triggers a flatten: every vertex keeps X and Y
                            // and gets Z = 0, e.g. (10, 5, 3) becomes (10, 5, 0).
                            if (tempPolyline.Where(p => p.Z != 0).Any())
                            {
                                polyline = new Polyline(tempPolyline.Select(p => new Point3d(p.X, p.Y, 0)));
                                RhinoApp.WriteLine($"Пилилния {guid} лежит не в плоскости XY и будет перемещена.");
                            }
                            else
                            {
                                polyline = new Polyline(tempPolyline);
                            }
                            return true;
                        }
                    }
                }
            }
            polyline = null;
            polyProps = null;
            return false;
        }

        /// <summary>
        /// Starts from project defaults and overrides each field only when its user string is
        /// present and parses. Seam, Plinth, Cornice, Thickness and the round-corner parameters
        /// always come from project settings.
        /// </summary>
        private static PolyProps SetParams(string guid, string usHeight, string usVSizes, string usSegmTypes, string usNodeTypes, string usNodeSides, string usMaterials, ProjectSettings projectSettings)
        {
            double height = projectSettings.Height;
            List<double> vSizes = projectSettings.VSizes;
            Dictionary<int, string> segmTypes = new Dictionary<int, string>();
            Dictionary<int, string> nodeTypes = new Dictionary<int, string>();
            Dictionary<int, string> nodeSides = new Dictionary<int, string>();
            Dictionary<int, Dictionary<int, string>> materials = new Dictionary<int, Dictionary<int, string>>();
            RCornerParam rCornerParam = new RCornerParam(projectSettings.RoundCornerRadius, projectSettings.RoundCornerTail);
            if (!string.IsNullOrEmpty(usHeight))//если есть информация о User String
            {
                // Uses current-culture parsing; e.g. "2700" sets height to 2700, while "abc" keeps
                // the project height.
                if (double.TryParse(usHeight, out double curveHeight))
                {
                    height = curveHeight;
                }
            }

            if (!string.IsNullOrEmpty(usVSizes))
            {
                // A failed parse keeps the project VSizes entirely, even if some values were read
                // before the failure.
                if (TryParseVSizes(usVSizes, out List<double> resultVSizes))
                {
                    vSizes = resultVSizes;
                }
            }

            if (!string.IsNullOrEmpty(usSegmTypes))//если есть информация о User String для выступов
            {
                segmTypes = ExplodeString(usSegmTypes);
            }

            if (!string.IsNullOrEmpty(usNodeTypes))//если есть информация о User String для узлов
            {
                nodeTypes = ExplodeString(usNodeTypes);
            }
            if (!string.IsNullOrEmpty(usNodeSides))//если есть информация о User String для узлов
            {
                nodeSides = ExplodeString(usNodeSides);
            }
            if (!string.IsNullOrEmpty(usMaterials))//если есть информация о User String для узлов
            {
                materials = ParseMatsStringToDict(usMaterials);
            }
            return new PolyProps(guid, height, vSizes, segmTypes, nodeTypes, nodeSides, materials)
            {
                Seam = projectSettings.Seam,
                Plinth = projectSettings.Plinth,
                Cornice = projectSettings.Cornice,
                Thickness = projectSettings.Thickness,
                RCornerParam = rCornerParam
            };
        }

        /// <summary>
        /// Parses entries of the form "a,b-name" separated by ';' into a two-level map keyed first
        /// by a, then by b. Returns null for null or empty input. A piece without a comma, a dash
        /// or integer indices makes int.Parse or the array indexing throw.
        /// </summary>
        public static Dictionary<int, Dictionary<int, string>> ParseMatsStringToDict(string materialsString)
        {
            if (!String.IsNullOrEmpty(materialsString))
            {
                Dictionary<int, Dictionary<int, string>> matsTypes = new Dictionary<int, Dictionary<int, string>>();

                // Разделяем строку на пары
                string[] pairs = materialsString.Split(';');

                if (pairs.Length != 0)
                {
                    // Обрабатываем каждую пару
                    foreach (var pair in pairs)
                    {
                        // Разделяем пару на индекс и значение
                        string[] indexAndValue = pair.Split('-');

                        // Разделяем индекс на совокупность
                        string[] indexParts = indexAndValue[0].Split(',');

                        // E.g. "2,3-501;2,4-507" gives {2: {3: "501", 4: "507"}}.
                        int firstValue = int.Parse(indexParts[0]);
                        int secondValue = int.Parse(indexParts[1]);
                        // Only the text between the first and second dash is kept as the name.
                        string typeName = indexAndValue[1];

                        if (matsTypes.ContainsKey(firstValue))
                        {
                            Dictionary<int, string> rowTypes = matsTypes[firstValue];
                            if (rowTypes.ContainsKey(secondValue))
                            {
                                // A repeated a,b pair overwrites the earlier name, so the last
                                // occurrence wins.
                                rowTypes[secondValue] = typeName;
                            }
                            else
                            {
                                rowTypes.Add(secondValue, typeName);
                            }
                            matsTypes[firstValue] = rowTypes;
                        }
                        else
                        {
                            matsTypes.Add(firstValue, new Dictionary<int, string> { { secondValue, typeName } });
                        }
                    }
                    return matsTypes;
                }
            }
            return null;
        }
        /// <summary>
        /// Splits on ';' and parses each piece with the current culture; e.g. "1200;0;600" gives
        /// [1200, 600] because zeros are dropped. Any unparsable piece returns false immediately
        /// with the list holding only the values read so far. Null or whitespace input returns
        /// false with an empty list.
        /// </summary>
        public static bool TryParseVSizes(string vSizesString, out List<double> vSizes)
        {
            vSizes = new List<double>();
            if (!string.IsNullOrWhiteSpace(vSizesString))
            {
                string[] vSizeSplit = vSizesString.Split(';');
                foreach (string s in vSizeSplit.ToList())
                {
                    if (double.TryParse(s, out double d))
                    {
                        if (d != 0)
                        {
                            vSizes.Add(d);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a comma-separated table with one header row and one row per panel, numbered from
        /// 1 in list order. Fields are joined without quoting, and several columns are filled with
        /// fixed placeholder text.
        /// </summary>
        public static string CreateCSV(List<Panel> panelList)
        {

            StringBuilder csvBuilder = new StringBuilder();

            // Заголовки
            List<string> headers = new List<string>
            {
                "No", "ID", "Description", "Type", "Column", "Row", "Material", "Quantity Piece",
                "Width", "Height", "Structure", "Thickness", "Square meter", "Covering front",
                "Edge material", "Per liniar meter edge", "Production drawing", "Assembly plan",
                "Miter", "Miter side", "Miter angle left", "Miter angle right", "Deep shadow groove left",
                "Depth shadow groove right","VL","VR"
            };

            // Fifteen hook names, each expanded to three hole slots by the header loop below.
            List<string> hooksColumns = new List<string>()
            {
                "AS", "AT", "AU",
                "BS", "BT", "BU",
                "CS", "CT", "CU",
                "DS", "DT", "DU",
                "ES", "ET", "EU"
            };

            // 15 names × 3 = 45 iterations, each adding X, Y, D and Z, so 180 hole headers sit
            // between "VR" and "Orientation".
            for (int i = 0; i < hooksColumns.Count*3; i+=1)
            {
                headers.AddRange(["X","Y","D","Z"]);
            }

            headers.Add("Orientation");

            csvBuilder.AppendLine(string.Join(",", headers));


            // Заполнение данных
            for (int i = 0; i < panelList.Count; i++)
            {
                Panel data = panelList[i];
                int No = i+1;
                string ID = data.ID; //Артикул
                string Description = "Какой-то текст описания";
                // Type is the fourth dash-separated part of the ID; an ID with fewer than four
                // parts throws IndexOutOfRangeException.
                string Type = data.ID.Split('-')[3];
                // Position indices are zero-based, so they are shifted by one for the sheet.
                string Column = (data.Position.Column + 1).ToString();
                string Row = (data.Position.Row + 1).ToString();
                Material Material = data.Material;
                int Quantity_Piece = 1;
                // When the panel is turned for fabrication, width and height swap, so Width shows
                // Height and the reverse.
                string Width =
                    data.TurnToFabrication ? data.Height.ToString("0.0", CultureInfo.InvariantCulture) : data.Length.ToString("0.0", CultureInfo.InvariantCulture);
                string Height = 
                    data.TurnToFabrication ? data.Length.ToString("0.0", CultureInfo.InvariantCulture) : data.Height.ToString("0.0", CultureInfo.InvariantCulture);
                string Structure = "?";
                string Thickness = data.Thickness.ToString("0.0", CultureInfo.InvariantCulture); //Толщина, мм
                string Square_meter =
                    data.CalculateSquare().ToString("0.0", CultureInfo.InvariantCulture);
                string Covering_front = "?";
                string Edge_material = "?";
                // Perimeter in metres, 2 × (Length + Height) / 1000, rounded up to hundredths and
                // then formatted to one decimal; e.g. 1200 × 600 gives 3.6.
                string Per_liniar_meter_edge =
                    (Math.Ceiling((data.Length + data.Height)/1000*2*100)/100).ToString("0.0", CultureInfo.InvariantCulture);
                string Production_drawing = "?";
                string Assembly_plan = "?";
                string Miter = "?";
                string miterSide = "?";
                string Miter_angle_left = "?";
                string Miter_angle_right = "?";
                string Deep_shadow_groove_left = "?";
                string Deep_shadow_groove_right = "?";
                string vl = data.VL.ToString("0.0", CultureInfo.InvariantCulture);
                string vr = data.VR.ToString("0.0", CultureInfo.InvariantCulture);
                // Заполнение отверстий
                var usedHooks = GetHooksCoordinates(data.Hooks, hooksColumns, CultureInfo.InvariantCulture);

                // Each hook slot contributes four values, so empty slots still fill their columns
                // with blank cells.
                string holes = string.Join(",",usedHooks.Select(x => string.Join(",", x.Value)).ToList());


                // Orientation text follows the same TurnToFabrication flag that swapped Width and
                // Height.
                string Orientation = data.TurnToFabrication ? "вертикально" : "горизонтально";



                string row = $"{No},{ID},{Description},{Type},{Column},{Row},{Material},{Quantity_Piece},{Width},{Height},{Structure},{Thickness},{Square_meter},{Covering_front},{Edge_material},{Per_liniar_meter_edge},{Production_drawing},{Assembly_plan},{Miter},{miterSide},{Miter_angle_left},{Miter_angle_right},{Deep_shadow_groove_left},{Deep_shadow_groove_right},{vl},{vr},{holes},{Orientation}";

                csvBuilder.AppendLine(row);
            }

            // Возвращаем CSV строку
            return csvBuilder.ToString();
        }

        // Numbers are formatted with provider; null keeps the current culture, which SpecSender
        // parses back. The CSV passes the invariant culture so no value carries a comma.
        public static Dictionary<string, List<string>> GetHooksCoordinates(List<HookInProfile> hooks, List<string> allPosibleHooksNames, IFormatProvider provider = null)
        {
            // For each name in the given list, takes the first hook with that name. It adds one
            // entry per hole, keyed name plus hole index, e.g. "AS0" and "AS1", holding X, Y,
            // diameter and Z depth formatted "0.0". A name with no hook gets three entries of four
            // empty strings. A repeated name in the list makes Dictionary.Add throw.
            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
            foreach (string hookName in allPosibleHooksNames)
            {
                HookInProfile h = hooks.FirstOrDefault(h => h.Name == hookName);
                if(h != null)
                {
                    for ( int i = 0; i < h.Holes.Count; i++ )
                    {
                        Hole hole = h.Holes[i];
                        List<string> coords = new List<string>()
                        {
                            hole.CNCPosition.X.ToString("0.0", provider),
                            hole.CNCPosition.Y.ToString("0.0", provider),
                            hole.Diameter.ToString("0.0", provider),
                            hole.ZDepth.ToString("0.0", provider)
                        };
                        dict.Add(hookName+i.ToString(), coords);
                    }
                }
                else
                {
                    for(int i=0; i<3; i++)
                    {
                        List<string> emptyCoords = new List<string>() { string.Empty, string.Empty, string.Empty , string.Empty};
                        dict.Add(hookName + i.ToString(), emptyCoords);
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Maps the 2D points onto the plane and offsets that polyline by thickness to get an inner
        /// outline. It then builds floor faces, ceiling faces raised by height along the plane's Z
        /// axis, and vertical walls around the closed band between the two outlines. Returns null
        /// when the offset fails or is not a polyline.
        /// </summary>
        public static Mesh ExtrudedMeshFromPolyline(Plane plane, List<Point2d> points2d, double height, double thickness)
        {
            Polyline polyline = new Polyline(points2d.Select(
                p => plane.PointAt(p.X, p.Y)));

            Transform tr = Transform.Translation(plane.ZAxis * height);

            List<Mesh> meshes = new List<Mesh>();

            List<Line> segments =
                        polyline.GetSegments().ToList();
            PolylineCurve polylineCurve = new PolylineCurve(polyline);
            polylineCurve.IsPlanar();

            List<Curve> floorOffsets = new List<Curve>();

            // Offset returns null on failure; the empty-list fallback turns that into the null
            // return below. The side of the negative offset depends on the polyline's direction in
            // the plane.
            List<Curve> offsets = polylineCurve.Offset(plane, -thickness, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, CurveOffsetCornerStyle.Sharp)?.ToList() ?? new List<Curve>();
            Curve floorOffset = offsets.FirstOrDefault();
            if (floorOffset == null)
            {
                return null;
            }

            Polyline floorPoly = null;
            if (!floorOffset.TryGetPolyline(out floorPoly))
            {
                return null;
            }

            // Floor quads use the zero transform as a "do not move" marker and reversed winding,
            // so they face opposite to the ceiling quads.
            meshes.AddRange(
                GetFloorFaces(segments, floorPoly.GetSegments().ToList(), false, Transform.ZeroTransformation));

            // GetFloorFaces pairs segments by index and throws if the offset produced a different
            // segment count than the original.
            meshes.AddRange(
                GetFloorFaces(segments, floorPoly.GetSegments().ToList(), true, tr));

            // Reversing the offset lets the original segments, a connector, the offset segments
            // and a closing connector form one loop around the band, so every wall quad continues
            // from the previous one.
            floorPoly.Reverse();
            segments.Add(new Line(polyline.Last, floorPoly.First));
            segments.AddRange(floorPoly.GetSegments());
            segments.Add(new Line(floorPoly.Last, polyline.First));
            foreach (Line item in segments)
            {

                // Each segment becomes a quad from its ends at the base to the same ends raised by
                // height.
                Mesh m = new Mesh();
                Point3d p0 = item.From;
                Point3d p1 = item.To;
                Point3d p2 = p1;
                Point3d p3 = p0;

                p2.Transform(tr);
                p3.Transform(tr);

                m.Vertices.Add(p0);
                m.Vertices.Add(p1);
                m.Vertices.Add(p2);
                m.Vertices.Add(p3);
                m.Faces.AddFace(0, 1, 2, 3);
                meshes.Add(m);
            }
            Mesh extMeshes = new Mesh();
            extMeshes.Append(meshes);
            extMeshes.Normals.ComputeNormals();
            // Welding at π/3 (60°) shares vertices across gentle bends but keeps sharper corners
            // as separate creases. Compact then drops unused vertices.
            extMeshes.Weld(Math.PI / 3);
            extMeshes.Compact();

            return extMeshes;
        }

        /// <summary>
        /// Segment i of each list bounds quad i with corners l1.From, l1.To, l2.To and l2.From. The
        /// flip flag only chooses the winding and so the face normal. Mismatched list lengths are
        /// logged and raise a plain Exception.
        /// </summary>
        public static List<Mesh> GetFloorFaces(List<Line> list1, List<Line> list2, bool flip, Transform tr)
        {
            // Проверяем, что списки имеют одинаковую длину
            if (list1.Count != list2.Count)
            {
                RhinoApp.WriteLine("Ошибка в GetFloorFaces!");
                throw new Exception();
            }

            List<Mesh> meshes = new List<Mesh>();

            // Проходим по всем парам отрезков
            for (int i = 0; i < list1.Count; i++)
            {
                Line l1 = list1[i];  // Первый отрезок из первого списка
                Line l2 = list2[i];  // Второй отрезок из второго списка

                // Применяем трансформацию к каждой паре отрезков
                if (tr != Transform.ZeroTransformation)
                {
                    l1.Transform(tr);
                    l2.Transform(tr);
                }


                // Создаём новый меш
                Mesh m = new Mesh();

                // Извлекаем начальные и конечные точки отрезков
                Point3d p0 = l1.From;  // Начало первого отрезка
                Point3d p1 = l1.To;    // Конец первого отрезка
                Point3d p2 = l2.To;    // Конец второго отрезка
                Point3d p3 = l2.From;  // Начало второго отрезка

                m.Vertices.Add(p0);
                m.Vertices.Add(p1);
                m.Vertices.Add(p2);
                m.Vertices.Add(p3);

                // Добавляем четырёхугольную грань меша с нужной ориентацией
                if (flip)
                {
                    m.Faces.AddFace(0, 1, 2, 3);
                }
                else
                {
                    // Reversed vertex order (1, 0, 3, 2) flips the face normal relative to (0, 1,
                    // 2, 3).
                    m.Faces.AddFace(1, 0, 3, 2);
                }

                // Добавляем меш в список
                meshes.Add(m);
            }

            return meshes;
        }

        /// <summary>
        /// Samples the curve's segments into points, builds a local plane from the first two points
        /// and converts the points to 2D coordinates in that plane before extruding. Needs at least
        /// two distinct points, or the indexing at approxPoints[1] throws.
        /// </summary>
        public static Mesh PanelMeshFromCurve(Curve curve, Vector3d direction, double height, double thickness)
        {
            Curve[] cs = curve.DuplicateSegments();

            HashSet<Point3d> points = new HashSet<Point3d>();
            for (int a = 0; a < cs.Length; a++)
            {
                Curve c = cs[a];
                // Dispatch is by exact runtime type name, so segment types other than the three
                // named here add no points.
                switch (c.GetType().Name)
                {
                    case "LineCurve":
                        LineCurve lc = c as LineCurve;
                        if (lc == null) 
                            continue;
                        // Only the first segment adds its start point; later segments start where
                        // the previous one ended, so adding it again would duplicate the vertex.
                        if(a == 0)
                        {
                            points.Add(lc.PointAtStart);
                        }
                        points.Add(lc.PointAtEnd);
                        break;

                    case "ArcCurve":
                        ArcCurve ac = c as ArcCurve;
                        if (ac == null)
                            continue;
                        // Arcs are approximated with at most π/24 (7.5°) turning between samples.
                        // The first sample of a non-first arc is skipped because it equals the
                        // previous segment's end.
                        List<Point3d> polyLinePts = ac.ToPolyline(0, Math.PI / 24, 0, 0).ToPolyline().ToList();
                        for (int i =0; i<polyLinePts.Count; i++)
                        {
                            if (a == 0)
                            {
                                points.Add(polyLinePts[i]);
                            }
                            else if (i != 0)
                            {
                                points.Add(polyLinePts[i]);
                            }
                        }
                        break;
                    case "NurbsCurve":
                        NurbsCurve nc = c.ToNurbsCurve();
                        if (nc == null)
                            continue;
                        List<Point3d> nurbsPts = nc.ToPolyline(0, Math.PI / 24, 0, 0).ToPolyline().ToList();
                        for (int i = 0; i < nurbsPts.Count; i++)
                        {
                            if (a == 0)
                            {
                                points.Add(nurbsPts[i]);
                            }
                            else if (i != 0)
                            {
                                points.Add(nurbsPts[i]);
                            }
                        }

                        break;

                    default:
                        break;
                }

            }

            // The HashSet also drops any exactly repeated point, so a closed curve does not repeat
            // its start vertex.
            List<Point3d> approxPoints = points.ToList();
            Polyline pl = new Polyline(approxPoints);

            // The plane's X axis runs along the first sampled step, and its Y axis is that
            // direction turned 90° about world Z, so the plane stays vertical for a horizontal
            // start.
            Vector3d baseLineDir = approxPoints[1] - approxPoints[0];
            baseLineDir.Unitize();

            Vector3d vt1 = baseLineDir;
            vt1.Rotate(Math.PI / 2, Vector3d.ZAxis);


            Plane plane = new Plane(approxPoints[0], baseLineDir, vt1);

            approxPoints.ForEach(p => Transform.PlanarProjection(plane));

            Transform trInPlane = Transform.ChangeBasis(Plane.WorldXY, plane);

            List<Point2d> points2d = new List<Point2d>();

            foreach (Point3d p in approxPoints)
            {
                p.Transform(trInPlane);
                Point2d p2d = new Point2d(p.X, p.Y);
                points2d.Add(p2d);
            }

            return ExtrudedMeshFromPolyline(plane, points2d, height, thickness);
        }

        /// <summary>
        /// Rotates the cell's plane 90° about its normal for short cells, e.g. length 400 gives
        /// vertical text while 500 or more keeps it horizontal.
        /// </summary>
        public static Plane GetTextPlane(UnrollGridCell cell)
        {
            Rectangle3d rect = cell.Boundary;
            Plane textPlane = rect.Plane;
            if(cell.Length < 500)
            {
                textPlane.Rotate(Math.PI / 2, textPlane.ZAxis);
            }
            return textPlane;
        }

        /// <summary>
        /// ColorTranslator.FromHtml accepts "#RRGGBB" or named colours; each channel is scaled to
        /// 0–1 for the Sheets API, e.g. "#FF8000" gives red 1, green ≈0.502, blue 0. Brightness is
        /// the HSL lightness in 0–1, and alpha is left unset.
        /// </summary>
        public static Google.Apis.Sheets.v4.Data.Color ConvertColorFromHex(string hex, out float brightness)
        {
            Color c = System.Drawing.ColorTranslator.FromHtml(hex);
            brightness = c.GetBrightness();
            return new Google.Apis.Sheets.v4.Data.Color
            {
                Red = c.R / 255f,
                Green = c.G / 255f,
                Blue = c.B / 255f
            };
        }

        /// <summary>
        /// Looks up the material name stored for the cell's column and row and falls back to the
        /// first project material when none is stored. A stored name with no match in
        /// PanelMaterials returns null, and an empty material list throws at index 0.
        /// </summary>
        public static Material GetPanelCellMat(Cell cell, PolyProps polyProps, ProjectSettings projectSettings)
        {
            int currentColumn = cell.Position.Column;
            int currentRow = cell.Position.Row;

            string matName = polyProps.GetMatByPanelPosition(currentColumn, currentRow);

            var defaultMat = projectSettings.PanelMaterials[0];
            Material material = defaultMat;
            if(!string.IsNullOrEmpty(matName))
            {
                material = projectSettings.PanelMaterials.FirstOrDefault(m => m.Name == matName);
            }
            else
            {
                material = defaultMat;
            }
            return material;
        }

        /// <summary>
        /// Serializes four hard-coded materials to YAML with underscored member names, writing to a
        /// fixed local file path.
        /// </summary>
        private static void PanelMatsTypesYamlWriter()
        {
            List<Material> mats = new List<Material>()
            {
                new Material("501",  "Сульфат кальция NORIT GFT 30", "0,8 мм кромка ABS Egger W1000 ST9 premium white", "Egger W1000ST9 (белый HPL 0,8мм)", 8),

                new Material("507", "Сульфат кальция NORIT GFT 30", "0,8 мм кромка ABS Egger W1000 ST9 premium white", "Homapal 8207- белый матовый (проекционный)", 8),

                new Material("401",  "Сульфат кальция NORIT GFT 30", "0,8 мм кромка ABS Egger H3012 ST22 coco bolo", "Egger H3012ST22 (Coco bolo HPL 0,8 мм)", 8),

                new Material("601",  "МДФ 16мм с перфорацией", "Ткань Egida Kardif 002", "Ткань Egida Kardif 002", 4),
            };

            using (var writer = new StreamWriter("C:\\Users\\Quarira Zalnovia\\Downloads\\yourFile.yaml"))
            {
                var serializer = new SerializerBuilder()
                    .WithNamingConvention(UnderscoredNamingConvention.Instance) // используем конвенцию имен
                    .Build();

                // сериализуем объект и записываем его в файл
                serializer.Serialize(writer, mats);
            }
        }

        /// <summary>
        /// Returns one line per topology edge whose adjacent faces do not share vertices there,
        /// such as creases kept by Weld.
        /// </summary>
        public static List<Line> GetUnweldedEdges(Mesh mesh)
        {
            MeshTopologyEdgeList edgeList = mesh.TopologyEdges;
            List<Line> uwedges = new List<Line>();
            

            for (int i = 0; i < edgeList.Count; i++)
            {
                if (edgeList.IsEdgeUnwelded(i))
                {
                    uwedges.Add(edgeList.EdgeLine(i));
                }
            }

            return uwedges;
        }

        /// <summary>
        /// Offsets the surface's single face by thickness into a solid (one side only, createSolid
        /// true). The result is whatever CreateFromOffsetFace returns, including null on failure.
        /// </summary>
        public static Brep PanelBrepFromSurface(Surface surface, double thickness)
        {
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            Brep halfpart = Brep.CreateFromOffsetFace(surface.ToBrep().Faces[0],
                -thickness,
                tolerance,
                false, true);
            return halfpart;
        }

        /// <summary>
        /// With unit axes, p1 = (0, len) and p2 = (len, 0) in the plane; starting at p1 heading
        /// along −Y gives a quarter circle of radius len centred at (len, len). Tails extend
        /// straight from p1 along +Y and from p2 along +X. E.g. len 100 with both tails 50 runs
        /// from (0, 150) to (0, 100), arcs to (100, 0), then goes to (150, 0). Returns null unless
        /// joining yields exactly one curve.
        /// </summary>
        public static Curve GetCornerCurve(Plane plane, double len, double leftTail, double rightTail)
        {
            Point3d o = plane.Origin;
            Vector3d xx = plane.XAxis;
            Vector3d yy = plane.YAxis;
            xx.Unitize(); 
            yy.Unitize();

            Point3d p1 = o + yy*len;
            Point3d p2 = o + xx* len;

            Vector3d oc = yy;
            oc.Reverse();

            List<Curve> curvesToJoin = new List<Curve>
            {
                new ArcCurve(new Arc(p1, oc, p2))
            };

            if(leftTail > 0) 
            {
                curvesToJoin.Add(new LineCurve(new Line(p1 + yy * leftTail, p1)));
            }
            if (rightTail > 0)
            {
                curvesToJoin.Add(new LineCurve(new Line(p2, p2 + xx*rightTail)));
            }

            List<Curve> joint = Curve.JoinCurves(curvesToJoin.ToArray()).ToList();

            return joint.Count == 1 ? joint[0] : null;
        }

        /// <summary>
        /// Moves From toward To by start and To toward From by end; e.g. (0,0)–(10,0) with start 2
        /// and end 3 gives (2,0)–(7,0). Negative values lengthen the line instead.
        /// </summary>
        public static Line TrimLine(Line line, double start, double end)
        {
            Vector3d direction = line.To - line.From;
            direction.Unitize();

            Vector3d directionRev = line.From - line.To;
            directionRev.Unitize();

            return new Line(line.From + directionRev * -start,
                line.To + direction * -end);
        }

        public static string ParseUrl(string spreadsheetUrl)
        {
            // Captures the id segment that follows "spreadsheets/d/" in a Google Sheets address.
            // Input without that pattern is returned unchanged, so a bare id passes through.
            Match spreadsheetIdMatch = Regex.Match(spreadsheetUrl, @"(?<=docs\.google\.com\/spreadsheets\/d\/)[\w-]+");
            if (!spreadsheetIdMatch.Success)
            {
                return spreadsheetUrl;
            }

            return spreadsheetIdMatch.Value;
        }

        /// <summary>
        /// Inverse of ExplodeString that skips default values; e.g. {0: "A", 1: "Def", 2: "B"} with
        /// default "Def" gives "0-A,2-B", and all-default input gives an empty string.
        /// </summary>
        public static string GetUnionString(Dictionary<int, string> dict, string defaultValue)
        {
            List<string> list = new List<string>();

            foreach (var item in dict)
            {
                if (item.Value != defaultValue)
                {
                    string s = $"{item.Key}-{item.Value}";
                    list.Add(s);
                }
            }

            return string.Join(",", list);
        }

        /// <summary>
        /// Parses "id-name" pieces separated by commas; the key is the text before the first dash
        /// and the value the text after the last dash. Each piece must start with an integer or
        /// int.Parse throws, and a repeated id makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<int, string> ExplodeString(string segsTypesString) 
        {
            Dictionary<int, string> types = new Dictionary<int, string>();
            if (!string.IsNullOrEmpty(segsTypesString))
            {
                List<string> usSplit = segsTypesString.Split(',').ToList(); // 0-Covering,1-UGLU,2-LAYER,3-THERMOFOLD,4-BEVEL,5-WOOD,

                if (usSplit.Count != 0)
                {
                    foreach (string str in usSplit)
                    {
                        int id = int.Parse(str.Split('-').First());
                        string nodeType = str.Split('-').Last();
                        types.Add(id, nodeType);
                    }
                }
            }
            return types;
        }


        /// <summary>
        /// Completes synchronously, since nothing is awaited. With temp set it uses the system temp
        /// folder. Otherwise it shows a folder dialog, which needs a UI thread, and returns null if
        /// the user cancels or picks nothing.
        /// </summary>
        public static async Task<string> GetNewFilePathAsync(string fileName, bool temp)
        {
            string directoryPath = string.Empty;

            if (temp)
            {
                directoryPath = Path.GetTempPath();
            }
            else
            {
                using (var folderBrowser = new FolderBrowserDialog())
                {
                    if (folderBrowser.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowser.SelectedPath))
                    {
                        directoryPath = folderBrowser.SelectedPath;
                    }
                }
            }
            

            if (!string.IsNullOrEmpty(directoryPath))
            {
                return Path.Combine(directoryPath, fileName);
            }

            return null; // Если пользователь не выбрал папку
        }



        /// <summary>
        /// Offsets the curve in world XY by thickness and, if that yields one piece, joins the
        /// original, the offset and two end connectors into one outline. For an open curve this is
        /// the boundary of a band of that width. Returns null whenever either join gives other than
        /// one curve.
        /// </summary>
        public static Curve OffsetCurve(Curve crv, double thickness, double tolerance)
        {
            Curve[] offsetted = Curve.JoinCurves(crv.Offset(Plane.WorldXY, -thickness, tolerance, CurveOffsetCornerStyle.Sharp) ?? new Curve[0]);
            if(offsetted.Length != 1)
            {
                return null;
            }

            Line line1 = new Line(crv.PointAtStart, offsetted.First().PointAtStart);
            Line line2 = new Line(crv.PointAtEnd, offsetted.First().PointAtEnd);

            Curve[] closedCurve = Curve.JoinCurves(new List<Curve> { crv, offsetted.First(), new LineCurve(line1), new LineCurve(line2) });
            if (closedCurve.Length != 1)
            {
                return null;
            }

            return closedCurve.First();
        }

        /// <summary>
        /// Returns the pattern's index in the file's hatch table, or -1 when no pattern has that
        /// name.
        /// </summary>
        public static int GetHatchIndex(File3dm file, string name)
        {
            int index = -1;
            DocObj.HatchPattern hatch = file.AllHatchPatterns.FindName(name);

            if (hatch != null)
            {
                index = hatch.Index;
            }

            return index;
        }


        /// <summary>
        /// Changes a duplicate of the attributes and submits it through the document, so the change
        /// goes through ModifyAttributes with quiet set to true. Returns false for a null object,
        /// an object not in a document, or when either step fails.
        /// </summary>
        public static bool SetObjectAttributeUserString(
    DocObj.RhinoObject obj, 
    string key, 
    string value)
        {
            bool rc = false;
            if (obj != null && obj.Document != null)
            {
                // make a copy of the object's attributes and add the
                // user string to the attributes copy
                DocObj.ObjectAttributes attributes = obj.Attributes.Duplicate();
                if (attributes.SetUserString(key, value))
                {
                    // ask the doc to modify this object
                    rc = obj.Document.Objects.ModifyAttributes(obj.Id, attributes, true);
                }
            }
            return rc;
        }

        public static Dictionary<int, string> UStoDict(string usString, int elCount, string defaultValue)
        {
            // Pre-fills ids 0 to elCount − 1 with the default, so the result is dense even for an
            // empty user string.
            Dictionary<int, string> returnDict = Enumerable
                .Range(0, elCount)
                .Select(i => new { Id = i, Type = defaultValue })
                .ToDictionary(el => el.Id, el => el.Type);
            if (!string.IsNullOrEmpty(usString))
            {   
                // Pieces are "id-type" split on commas; ids outside the pre-filled range are
                // ignored. E.g. elCount 3, default "X", "1-A,5-B" gives {0: X, 1: A, 2: X}. A
                // repeated id makes ToDictionary throw, and a non-integer id makes int.Parse
                // throw.
                var ustDict = usString
                        .Split(',').ToList()
                        .Select(u => u.Split('-'))
                        .Select(g => new { Id = int.Parse(g.First()), Type = g.Last() })
                        .ToDictionary(el => el.Id, el => el.Type);
                foreach (var kvp in ustDict)
                {
                    if(returnDict.ContainsKey(kvp.Key))
                    {
                        returnDict[kvp.Key] = kvp.Value;
                    }
                }
            }

            return returnDict;
        }

        /// <summary>
        /// Scales radius + tail by sin(π/4) / sin(angle), where angle = π − half the angle between
        /// the vectors. For perpendicular vectors angle is 3π/4, whose sine equals sin(π/4), so
        /// radius 100 and tail 20 give 120.
        /// </summary>
        public static double GetRoundCShelf(Vector3d vec1, Vector3d vec2, double radius, double tail)
        {
            vec1.Unitize();
            vec2.Unitize();

            double phi = Math.PI / 4;
            double angle = Math.PI - Vector3d.VectorAngle(vec1, vec2) / 2;
            double xt = radius + tail; // Длина OA, заданная через радиус и хвост

            double xw = xt * Math.Sin(phi) / Math.Sin(angle);
            return xw;

        }

        /// <summary>
        /// Opens the file with its associated program through the shell; Start returns once the
        /// process is launched, without waiting for it.
        /// </summary>
        public static void OpenFileAsync(string filePath)
        {
            Process p = new Process()
            {
                StartInfo = new ProcessStartInfo(filePath)
                {
                    UseShellExecute = true
                }
            };
            p.Start();
        }

    }
}
