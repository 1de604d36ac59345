/*
 * Builds one wall run from a polyline (the red line) and its property sets, producing panels,
 * doors, closets, glass units, a support system, a flat elevation unroll and a floor plan. The
 * constructor first calls DefineSegments to turn the polyline into nodes and straight segments.
 * Each segment is then trimmed, split into parts and built, and round corners are inserted after
 * glass-adjacent nodes; plinth and cornice lines are collected along the way. Those lines are
 * merged by UnionParts and cut into pieces of at most 3000 before the support system is built, and
 * BuildElevation runs last because it reads that support system. Static helpers turn several
 * systems' support elements into material tables, parse material strings and classify polyline
 * corners.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Security.Principal;
using EvroNo.GH;
using EvroNo.Hooks;
using EvroNo.Kernel;
using EvroNo.Kernel.Panels;
using EvroNo.Kernel.Segments;
using EvroNo.Profiles;

namespace EvroNo
{
    /// <summary>
    /// Every collection and model here is filled by the constructor or by BuildElevation, which the
    /// constructor calls; nothing is built lazily.
    /// </summary>
    public class WallSystem
    {
        /// <summary>
        /// Holds the flat panels of every valid segment part plus the corner panels of every
        /// inserted round corner, in build order.
        /// </summary>
        public List<Panel> Panels { get; set; } = new List<Panel>();

        public List<Door> Doors { get; set; } = new List<Door>();

        public List<Closet> Closets { get; set; } = new List<Closet>();

        public List<Glass> Glasses { get; set; } = new List<Glass>();

        /// <summary>
        /// Assigned near the end of the constructor; BuildElevation copies and reads its vertical
        /// profiles, so it must be set before that call.
        /// </summary>
        public SupportSystem Support { get; set; }

        /// <summary>
        /// Elevation and FloorPlan are both set only by BuildElevation.
        /// </summary>
        public Elevation Elevation { get; set; }

        public FloorPlan FloorPlan { get; set; }

        /// <summary>
        /// sysIndex goes into every cell position, colIndex is the caller's running column counter
        /// and is advanced once per built segment part and per round corner, so numbering can
        /// continue across several wall systems, and supObjGroupId is only passed on to the support
        /// system.
        /// </summary>
        public WallSystem(Polyline redPolyline, PolyProps polyProps, ProjectSettings projectSettings, int sysIndex, ref int colIndex, int supObjGroupId)
        {
            bool isClosed = redPolyline.IsClosed;
            var segments = new List<Segment>();
            var supportGroups = new List<SupportGroup>();
            var cornices = new List<Line>();
            var plinths = new List<Line>();
            var corners = new List<KeyValuePair<string, Plane>>();
            var nodes = new List<Node>();
            // Returns one segment per polyline side and, through nodes, one node per vertex: for a
            // closed polyline the counts are equal, for an open one there is one extra end node.
            var defSegments = WallSystem.DefineSegments(sysIndex, redPolyline, out nodes, polyProps, projectSettings);
            nodes.ForEach(n => n.SetParameters(polyProps));
            // Only nodes with a non-null support group key start a support group, placed at that
            // node's axis and red-line position.
            supportGroups.AddRange(nodes.Where(n => n.SupportGroupId.Key != null).Select(n => new SupportGroup(n.SupportGroupId, n.Axis, n.PositionOnRedLine, polyProps, projectSettings)));

            for (int i = 0; i < defSegments.Count; i++)
            {
                var listSupportGroups = new List<SupportGroup>();
                var defSegment = defSegments[i];
                var iPrev = i;
                // Segment i runs from node i to node i+1; with a closed polyline the last segment
                // wraps back to node 0, while with an open one nodes has one more entry and no
                // wrap occurs.
                var iNext = (i + 1) % nodes.Count;
                var prevNode = nodes[iPrev];
                var nextNode = nodes[iNext];
                defSegment.SetEdgeParameters(prevNode, nextNode);

                // U-type segments contribute neither cornice nor plinth lines.
                if (defSegment.BendType != BendType.UType)
                {
                    var cornice = new Line(defSegment.SegmentLine.PointAtStart, defSegment.SegmentLine.PointAtEnd);
                    // A cornice is taken only when the top cell is a panel and a plinth only when
                    // the bottom cell is a panel; a door segment whose door cell sits at the
                    // bottom with panels above gets a cornice but no plinth, and single-cell
                    // closet or glass segments get neither.
                    if (defSegment.Cells.Last().Type == CellType.Panel)
                    {
                        var firstOffset = defSegment.LeftEdgeSettings.CorniceOffset;
                        var lastOffset = defSegment.RightEdgeSettings.CorniceOffset;
                        // Trimming by each edge's cornice offset can leave an invalid line on
                        // short segments, which is then skipped.
                        var trimmedCornice = Utils.TrimLine(cornice, firstOffset, lastOffset);
                        if (trimmedCornice.IsValid)
                            cornices.Add(trimmedCornice);
                    }
                    if (defSegment.Cells.First().Type == CellType.Panel)
                    {
                        var firstOffset = defSegment.LeftEdgeSettings.PlinthOffset;
                        var lastOffset = defSegment.RightEdgeSettings.PlinthOffset;
                        // The plinth is cut from the same untrimmed line, only with the edges'
                        // plinth offsets.
                        var trimmedCornice = Utils.TrimLine(cornice, firstOffset, lastOffset);
                        if (trimmedCornice.IsValid)
                            plinths.Add(trimmedCornice);
                    }
                }

                // Only segments still valid after this trim produce any parts.
                defSegment.TrimPolylinePart(false);
                if (defSegment.IsValid)
                {
                    var partSegments = new List<Segment>();
                    // Ordinary panel runs are divided into several parts and may bring their own
                    // support groups; every other segment, including U-type panels, becomes a
                    // single part that takes the next column index.
                    if (defSegment.Type == SegmentType.Panels && defSegment.BendType != BendType.UType)
                    {
                        // DividingPartIntoSegments advances colIndex itself through the ref
                        // argument.
                        partSegments.AddRange(defSegment.DividingPartIntoSegments(ref colIndex, polyProps, projectSettings, out listSupportGroups));
                        if (listSupportGroups.Count > 0)
                            supportGroups.AddRange(listSupportGroups);
                    }
                    else
                    {
                        defSegment.Index = colIndex;
                        partSegments.Add(defSegment);
                        colIndex++;
                    }
                    foreach (var defSegm in partSegments)
                    {
                        if (defSegm.IsValid)
                        {
                            // Flat panels are requested for every part type; door, closet and
                            // glass parts additionally yield their own element below.
                            Panels.AddRange(defSegm.BuildPanels(PanelType.Flat, polyProps, projectSettings));
                            switch (defSegm.Type)
                            {
                                case SegmentType.Door:
                                    Doors.Add(defSegm.BuildDoor(polyProps));
                                    break;
                                case SegmentType.Closet:
                                    Closets.Add(defSegm.BuildCloset(polyProps));
                                    break;
                                case SegmentType.Glass:
                                    Glasses.Add(defSegm.BuildGlasses(polyProps));
                                    break;
                            }
                            // Midpoint of the part's red-line interval, e.g. an interval of 0.2 to
                            // 0.4 gives 0.3.
                            var segmPositionOnRedLine = defSegm.PositionInterval.ParameterAt(0.5);
                            if (defSegm.SupportGroupId.Key != null)
                            {
                                // The support axis is the first middle axis for a round corner,
                                // the second middle axis for a U-type part, and a duplicate of the
                                // left axis otherwise; each gets PanelMiddleID 1.
                                Axis segmAxis;
                                if (defSegm.BendType == BendType.RoundCorner)
                                {
                                    segmAxis = defSegm.Axis.MiddleAxis[0];
                                    segmAxis.Name.PanelMiddleID = 1;
                                }
                                else if (defSegm.BendType == BendType.UType)
                                {
                                    segmAxis = defSegm.Axis.MiddleAxis[1];
                                    segmAxis.Name.PanelMiddleID = 1;
                                }
                                else
                                {
                                    segmAxis = defSegm.Axis.LeftAxis.Duplicate();
                                    segmAxis.Name.PanelMiddleID = 1;
                                }
                                supportGroups.Add(new SupportGroup(defSegm.SupportGroupId, segmAxis, segmPositionOnRedLine, polyProps, projectSettings));
                            }
                            segments.Add(defSegm);
                        }
                    }
                }
                var nextSegment = defSegments[(i + 1) % defSegments.Count];
                // A glass segment marks both end nodes as possibly rounded unless they are inner
                // right corners, so a round corner is inserted after the segment ending at such a
                // node, once on each side of the glass, unless either neighbouring segment is
                // U-type.
                if (nextNode.PossiblyRounded && nextNode.RightUType != BendType.UType && nextNode.LeftUType != BendType.UType)
                {
                    // The corner belongs to the walls on both sides of the node, i and i + 1.
                    var wallIndices = new List<int>() { i, i + 1 };
                    var axis1 = nextNode.Axis.Duplicate();
                    var axis2 = nextNode.Axis.Duplicate();
                    var axis = new PanelAxis() { LeftAxis = axis1, RightAxis = axis2 };
                    var isOutOrIn = true;
                    // False for the corner that follows a glass segment and true for the one
                    // before it; GetPlane uses this to choose which node vector to rotate on a
                    // coaxial node.
                    if (defSegment.Type == SegmentType.Glass)
                        isOutOrIn = false;
                    // colIndex is passed by value here, so the counter is advanced after the call.
                    var corner = WallSystem.ConstructCorner(sysIndex, axis, wallIndices, colIndex, polyProps, projectSettings, nextNode, isOutOrIn);
                    segments.Add(corner);
                    var cornerPanels = corner.BuildPanels(PanelType.Corner, polyProps, projectSettings);
                    Panels.AddRange(cornerPanels);
                    colIndex++;
                }
            }
            // Both lists come out as chains of lines, each already cut into pieces of at most
            // 3000.
            var plinthFragments = UnionParts(plinths);
            var corniceFragments = UnionParts(cornices);
            // Support groups from nodes, divided parts and individual parts are merged and ordered
            // by red-line position before the support system is built.
            var sortedSupportGroups = supportGroups.OrderBy(s => s.PositionOnRedLine).ToList();
            var hooksInPanels = Panels.SelectMany(p => p.Hooks).ToList();
            var pnlsRatio = GetPnlsRatio();
            // Support must exist before BuildElevation below, which reads
            // Support.VerticalProfiles.
            Support = new SupportSystem(sortedSupportGroups, supObjGroupId, plinthFragments, corniceFragments, hooksInPanels, pnlsRatio, polyProps, projectSettings);
            List<string> reportLines = new List<string>();
            for (int i = 0; i < segments.Count; i++)
            {
                var segment = segments[i];
                reportLines.Add(i.ToString());
                if (segment.Axis.LeftAxis != null)
                {
                    var name = segment.Axis.LeftAxis.Name.ID;
                    reportLines.Add(name);
                }
                var axNames = segment.Axis.MiddleAxis.Select(s => s.Name.ID).ToList();
                reportLines.AddRange(axNames);
                if (segment.Axis.RightAxis != null)
                {
                    var name = segment.Axis.RightAxis.Name.ID;
                    reportLines.Add(name);
                }
                reportLines.Add("\n");
            }

            // Passes the final segment list, including inserted corners, in the order they were
            // added.
            BuildElevation(segments, polyProps, isClosed, projectSettings);
        }

        /// <summary>
        /// Посчитывает сколько панелей с материалами ГВЛ 401 и УЛУЧ 501 находится в системе
        /// </summary>
        /// <returns></returns>
        private (int count401, int count501) GetPnlsRatio()
        {
            // Matching is on the exact material name; panels with any other name are in neither
            // count.
            int count401 = Panels.Where(p => p.Material.Name == "401").Count();
            int count501 = Panels.Where(p => p.Material.Name == "501").Count();
            return (count401, count501);
        }

        /// <summary>
        /// Merges the support elements of all given systems into five tables (vertical profiles,
        /// horizontal profiles, piece elements, fasteners and tapes), one row per element name,
        /// enriched from supportElTypes when the name is found there.
        /// </summary>
        public static List<DataTable> GetAllElements(List<SupportSystem> supportSystems, Dictionary<string, SupportElType> supportElTypes)
        {
            var dataPropertyGroups = new Dictionary<string, List<KeyValuePair<string, double>>>();

            // Vertical profiles and piece elements are counted as pieces per name and ordered by
            // name.
            var vProfilesGrouping = supportSystems.SelectMany(s => s.VerticalProfiles).GroupBy(vp => vp.Name).OrderBy(x => x.Key);
            var vProfilesCount = vProfilesGrouping
                .Select(group => new KeyValuePair<string, double>(group.Key, group.Count())).ToList();
            dataPropertyGroups.Add("Vertical Profiles", vProfilesCount);

            var hProfilesGrouping = supportSystems.SelectMany(s => s.HorizontalProfiles).GroupBy(vp => vp.Name).OrderBy(x => x.Key);
            var hProfilesCount = hProfilesGrouping
                .Select(group => new KeyValuePair<string, double>(group.Key, group.Sum(e => e.Length) / 1000)).ToList();
            dataPropertyGroups.Add("Horizontal Profiles", hProfilesCount);

            var pElementsGrouping = supportSystems.SelectMany(s => s.PieceElements).GroupBy(vp => vp.Name).OrderBy(x => x.Key);
            var pElementsCount = pElementsGrouping
                .Select(group => new KeyValuePair<string, double>(group.Key, group.Count())).ToList();
            dataPropertyGroups.Add("Piece Elements", pElementsCount);

            // Fasteners and tapes already come as name–value pairs; values with the same key are
            // summed, tapes are also divided by 1000, and neither list is sorted.
            var fastenersGrouping = supportSystems.SelectMany(s => s.Fasteners.ToList()).GroupBy(vp => vp.Key);
            var fastenersCount = fastenersGrouping
                .Select(group => new KeyValuePair<string, double>(group.Key, group.Select(g => g.Value).Sum())).ToList();
            dataPropertyGroups.Add("Fasteners", fastenersCount);

            var tapesGrouping = supportSystems.SelectMany(s => s.Tapes.ToList()).GroupBy(vp => vp.Key);
            var tapesCount = tapesGrouping
                .Select(group => new KeyValuePair<string, double>(group.Key, group.Select(g => g.Value).Sum() / 1000)).ToList();
            dataPropertyGroups.Add("Tapes", tapesCount);

            var allTables = new List<DataTable>();
            foreach (var group in dataPropertyGroups)
            {
                var name = group.Key;
                var values = group.Value;
                var table = new DataTable();
                // Every table gets the same nine columns; rows fill only the ones they have data
                // for.
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.Int32"), ColumnName = "No" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.String"), ColumnName = "ID" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.String"), ColumnName = "Article" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.String"), ColumnName = "Name" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.String"), ColumnName = "FullName" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.Double"), ColumnName = "Value" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.String"), ColumnName = "Units" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.Int32"), ColumnName = "PackValue" });
                table.Columns.Add(new DataColumn() { DataType = Type.GetType("System.String"), ColumnName = "PackUnits" });
                for (int i = 0; i < values.Count; i++)
                {
                    var row = table.NewRow();
                    var property = values[i].Key;
                    var value = values[i].Value;
                    // Row numbers start at 0 within each table.
                    row["No"] = i;
                    row["Name"] = property;
                    row["Value"] = value;
                    // Without a dictionary entry the row keeps only its number, name and raw
                    // value, and a message is written to the Rhino command line.
                    if (supportElTypes.ContainsKey(property))
                    {
                        var supportElType = supportElTypes[property];
                        row["ID"] = supportElType.InstructionID;
                        row["Article"] = supportElType.Article;
                        row["FullName"] = supportElType.Description;
                        if (!string.IsNullOrEmpty(supportElType.Units))
                        {
                            var format = "0"; //by default the format is expected to be a piece
                            // The piece unit gets whole numbers and every other unit two decimals;
                            // a missing unit also falls back to two decimals.
                            switch (supportElType.Units)
                            {
                                case "шт.":
                                    format = "0";
                                    break;
                                case "пог.м.":
                                    format = "0.00";
                                    break;
                                default:
                                    format = "0.00";
                                    break;
                            }
                            row["Value"] = value.ToString(format);
                            row["Units"] = supportElType.Units;
                        }
                        else
                        {
                            row["Value"] = value.ToString("0.00");
                        }
                        // Packages are rounded up, e.g. a value of 25 with 10 per package gives a
                        // PackValue of 3.
                        if (supportElType.NumberPerPackage > 1)
                        {
                            //all elements in Sheets converting to double, so it is gonna be a double here. double.ToString("0") not 0.00 for instance
                            int packValue = (int)Math.Ceiling(value / supportElType.NumberPerPackage); 
                            row["PackValue"] = packValue;
                            row["PackUnits"] = $"Упак. блок {supportElType.NumberPerPackage} {supportElType.Units} / упак.";
                        }
                    }
                    else
                    {
                        Rhino.RhinoApp.WriteLine("Информация об элементе подсистемы " + property + " не найдена в Словаре");
                    }
                    
                    table.Rows.Add(row);
                }
                table.TableName = name;
                allTables.Add(table);
            }
            return allTables;
        }

        /// <summary>
        /// Упаковка линий из списка PartList в замкнутые полилинии
        /// </summary>
        /// <param name="partList"></param>
        /// <returns></returns>
        private List<List<Line>> UnionParts(List<Line> partList)
        {
            // Consecutive lines, including the last with the first, are examined as pairs: a
            // shared end within 0.01 becomes a single joint point unless the lines are nearly
            // collinear (angle up to 0.01), in which case no joint is kept and the lines merge; a
            // gap becomes a two-point joint.
            var joints = new List<List<Point3d>>();
            // An empty input yields no chains.
            if (partList.Count == 0) return new List<List<Line>>();
            for (int i = 0; i < partList.Count; i++)
            {
                var crr = partList[i];
                var next = partList[(i + 1) % partList.Count];
                var dir1 = crr.To - crr.From;
                dir1.Unitize();
                var dir2 = next.To - next.From;
                dir2.Unitize();
                var angle = Vector3d.VectorAngle(dir1, dir2);

                if (crr.To.DistanceTo(next.From) < 0.01)
                {
                    // Коллинеарные или почти коллинеарные линии объединяем в одну точку
                    if (angle > 0.01)
                        joints.Add(new List<Point3d> { crr.To });
                }
                else
                {
                    // Разрываем точку на две
                    joints.Add(new List<Point3d> { crr.To, next.From });
                }
            }
            var chains = new List<List<Point3d>>();
            var crrLst = new List<Point3d>();
            // Walks the joints to build point chains: a two-point joint closes the current chain
            // with the first point and starts a new one with the second, and a one-point joint
            // extends the current chain.
            for (int i = 0; i < joints.Count; i++)
            {
                var list = joints[i];
                if (list.Count == 2)
                {
                    crrLst.Add(new Point3d(list.First()));
                    chains.Add(crrLst);
                    if (i == joints.Count - 1)
                    {
                        // When the last joint is a gap, its second point is the start of the first
                        // line, so it is put in front of the first chain.
                        chains[0].Insert(0, list.Last());
                    }
                    else
                    {
                        crrLst = new List<Point3d>();
                        crrLst.Add(new Point3d(list.Last()));
                    }
                }
                else if (list.Count == 1)
                {
                    // When the last joint is a corner, the point goes at both ends of the current
                    // chain; for a fully connected loop this closes the polyline.
                    if (i == joints.Count - 1)
                    {
                        crrLst.Add(new Point3d(list.First()));
                        crrLst.Insert(0, new Point3d(list.First()));
                        chains.Add(crrLst);
                    }
                    else
                    {
                        crrLst.Add(new Point3d(list.First()));
                    }
                }
            }
            // Each chain becomes a polyline whose segments are each split into pieces of at most
            // 3000.
            return chains.SelectMany(pl => new Polyline(pl).GetSegments().ToList()).Select(p => WallSystem.DividePlinthCarnicPathes(p, 3000)).ToList();
        }

        /// <summary>
        /// Splits a line into pieces no longer than maxPartLength, placing the shorter leftover so
        /// that no tiny end piece appears; the pieces run in order from the line's start to its
        /// end.
        /// </summary>
        public static List<Line> DividePlinthCarnicPathes(Line line, double maxPartLength)
        {
            double lineLength = line.Length;
            List<Line> resLines = new List<Line>();
            List<double> splitValues = new List<double>();
            // For example, with a limit of 3000 a 6000 line gives two full pieces and no
            // remainder.
            int fullCount = (int)Math.Floor(lineLength / maxPartLength);
            double remainder = lineLength % maxPartLength;
            if (fullCount > 0)
            {
                if (remainder == 0)
                {
                    splitValues.AddRange(Enumerable.Repeat(maxPartLength, fullCount));
                }
                else
                {
                    // A small remainder is merged with one full piece and shared equally between
                    // both ends: 7000 becomes 2000, 3000, 2000, and 3500 becomes 1750, 1750.
                    if (remainder < maxPartLength / 2)
                    {
                        splitValues.Add((maxPartLength + remainder) / 2);
                        splitValues.AddRange(Enumerable.Repeat(maxPartLength, fullCount - 1));
                        splitValues.Add((maxPartLength + remainder) / 2);
                    }
                    else
                    {
                        // A remainder of at least half the limit stays as one piece in the middle:
                        // 8000 becomes 3000, 2000, 3000.
                        splitValues.AddRange(Enumerable.Repeat(maxPartLength, fullCount));
                        int halfIndex = (int)Math.Ceiling(fullCount / 2.0);
                        splitValues.Insert(halfIndex, remainder);
                    }
                }
            }
            else
            {
                // A line shorter than the limit stays in one piece.
                splitValues.Add(remainder);
            }
            if (splitValues.Count == 0) return new List<Line>();
            double sum = 0;
            // Accumulated lengths become split positions, which are divided by the full length to
            // get normalized points on the line.
            var splitParams = new List<double> { 0 };
            for (int i = 0; i < splitValues.Count; i++)
            {
                sum += splitValues[i];
                splitParams.Add(sum);
            }
            for (int i = 0; i < splitParams.Count-1; i++)
            {
                resLines.Add(new Line(line.PointAt(splitParams[i] / lineLength), line.PointAt(splitParams[i + 1] / lineLength)));
            }
            return resLines;
        }

        /// <summary>
        /// Reads entries of the form "a,b-name" separated by semicolons, e.g. "1,2-401;3,0-501"
        /// gives position (0,1,2) with "401" and (0,3,0) with "501"; null or empty input gives an
        /// empty list, and a part not in this form throws.
        /// </summary>
        public static List<KeyValuePair<Position, string>> ParseMatsString(string materialsString)
        {
            if (!string.IsNullOrEmpty(materialsString))
            {
                var matDict = new List<KeyValuePair<Position, string>>();
                var parts = materialsString.Split(';');
                foreach (var part in parts)
                {
                    var subParts = part.Split('-');
                    var index = subParts[0].Split(',');
                    matDict.Add(new KeyValuePair<Position, string>(new Position(0, int.Parse(index[0]), int.Parse(index[1])), subParts[1]));
                }
                return matDict;
            }
            return new List<KeyValuePair<Position, string>>();
        }

        /// <summary>
        /// Builds a single round-corner segment at rightNode: a corner curve on the plane from
        /// GetPlane with a stack of panel cells of the "c" type, spanning the two walls that meet
        /// at the node.
        /// </summary>
        private static Segment ConstructCorner(int sysIndex, PanelAxis panelAxis, List<int> wallIndices, int colIndex, PolyProps polyProps, ProjectSettings projectSettings, Node rightNode, bool isOutOrIn)
        {
            var seam = polyProps.Seam;
            var radius = polyProps.RCornerParam.Radius;
            var tail = polyProps.RCornerParam.Tail;
            // The curve is extended by the tail plus half a seam at each end.
            var extension = tail + seam / 2;
            var plinthHeight = polyProps.Plinth;
            var vSizes = polyProps.VSizes;
            var bottomOffset = extension;
            var topOffset = extension;

            var pl = WallSystem.GetPlane(rightNode, isOutOrIn, radius, tail);
            var curve = Utils.GetCornerCurve(pl, radius, bottomOffset, topOffset);
            // A null corner curve stops the whole build with an exception naming the column index.
            if (curve == null)
                throw new Exception($"Радиальный элемент на колонне {colIndex} не построился.");
            var cells = new List<Cell>();
            // Cells stack upward from the plinth height with one seam between them, e.g. plinth
            // 100, sizes 1200 and 1200, seam 10 give intervals 100–1300 and 1310–2510.
            var prevParam = plinthHeight;
            for (int i = 0; i < vSizes.Count; i++)
            {
                var currParam = prevParam + vSizes[i];
                var vInterval = new Interval(prevParam, currParam);
                var pos = new Position(sysIndex, colIndex, i);
                cells.Add(new Cell(pos, CellType.Panel, "c", vInterval, projectSettings));
                prevParam = currParam + seam;
            }
            var leftEdgeSettings = new EdgeSettings(0.5f, 0, 19, HookSide.Left, 0, 0);
            var rightEdgeSettings = new EdgeSettings(0.5f, 0, 19, HookSide.Right, 0, 0);
            // The red-line interval has zero length at the node position, so a support group
            // placed at its midpoint sits exactly on the node.
            var segment = new Segment(curve, panelAxis, cells, leftEdgeSettings, rightEdgeSettings)
            {
                Index = colIndex,
                Type = SegmentType.Panels,
                BendType = BendType.RoundCorner,
                PositionInterval = new Interval(rightNode.PositionOnRedLine, rightNode.PositionOnRedLine)
            };
            // Gap position 0.5 puts the single gap in the middle of the corner.
            segment.BelongToWall = new BelongToWall() { WallsIndices = new List<int>(wallIndices), GapsPositions = new List<double> { 0.5 } };
            segment.IsValid = true;
            return segment;
        }

        /// <summary>
        /// Returns the plane the round corner curve is drawn on: its origin is the node origin
        /// shifted along the reversed bisector of the two node vectors, and its axes are the
        /// bisector rotated by -45° and +45°.
        /// </summary>
        private static Plane GetPlane(Node node, bool IsOutOrIn, double radius, double tail)
        {
            var leftVec = node.NodeAngle.Vector2;
            var rightVec = node.NodeAngle.Vector1;
            leftVec.Unitize();
            rightVec.Unitize();
            // Signed angle around Z, used only to rotate one vector on a coaxial node.
            var pi2Angle = Vector3d.VectorAngle(leftVec, rightVec, Vector3d.ZAxis);

            // On a coaxial node the two vectors are nearly opposite and would average to almost
            // zero, so one of them is first rotated by half the angle, which leaves them roughly
            // perpendicular; IsOutOrIn chooses which vector turns and in which direction.
            if (node.Type == NodeType.Coaxial)
            {
                if (IsOutOrIn)
                {
                    leftVec.Rotate(pi2Angle / 2, Vector3d.ZAxis);
                }
                else
                {
                    rightVec.Rotate(-pi2Angle / 2, Vector3d.ZAxis);
                }
            }
            var vectorToCenter = (leftVec + rightVec) / 2;
            vectorToCenter.Unitize();
            var gamma = Math.PI / 4;
            // alpha is π minus half the unsigned angle between the vectors; for a right angle
            // alpha is 3π/4, sin(alpha + π/4) is 0 and the origin stays on the node, while for
            // 120° the shift is about 0.3 of radius plus tail.
            var alpha = Math.PI - Vector3d.VectorAngle(leftVec, rightVec) / 2;
            var length = (radius + tail) * Math.Sin(alpha + gamma) / Math.Sin(alpha);
            var centerOrigin = node.NodeAngle.Origin;
            centerOrigin.Transform(Transform.Translation(-vectorToCenter * length));
            var yVector = vectorToCenter;
            var xVector = vectorToCenter;
            // Rotating the bisector by +45° and -45° gives two perpendicular axes.
            yVector.Rotate(Math.PI / 4, Vector3d.ZAxis);
            xVector.Rotate(-Math.PI / 4, Vector3d.ZAxis);

            return new Plane(centerOrigin, xVector, yVector);
        }

        // Функция, которая делит полилинию на Segment
        public static List<Segment> DefineSegments(
            int sysIndex,
            Polyline redPolyline,
            out List<Node> nodes,
            PolyProps polyProps,
            ProjectSettings projectSettings)
        {
            // Vertex parameters are taken on the curve with its domain set to 0–1, so every node's
            // PositionOnRedLine lies in that range.
            bool isClosed = redPolyline.IsClosed;
            PolylineCurve redCurve = new PolylineCurve(redPolyline);
            redCurve.Domain = new Interval(0, 1);

            List<double> parameters = new List<double>();

            for (int i = 0; i < redCurve.PointCount; i++)
            {
                parameters.Add(redCurve.Parameter(i));
            }

            var redLines = redPolyline.GetSegments().ToList();
            var nodeList = new List<Node>();

            // breakID is the same for all nodes between two real corners and grows by one at each
            // corner.
            int breakID = 0;
            var nodeAxName = new AxisName()
            {
                NodeID = 0,
                BreakID = breakID,
            };

            //Defining Start node and Segments on first Fragment if polyline is not closed. If polyline is closed, defining other nodes
            if (isClosed)
            {
                //corner of the first fragment, defined like for the rest corners
                var pi2Last = redLines.Last().From - redLines.Last().To;
                // On a closed polyline the first vertex is a corner between the last and first
                // sides and is classified like every other vertex.
                var pi2First = redLines.First().To - redLines.First().From;
                // Node types are matched within 3 degrees.
                var nodeTypeFirst = DefineNodeType(pi2Last, pi2First, RhinoMath.ToRadians(3));
                var nodeIsUType = false;
                var innerCornerIsUtype = true;
                // A node property of type "s" stops an outer right corner from being treated as
                // U-type.
                if (polyProps.Nodes.ContainsKey(0) && polyProps.Nodes[0].Type == "s")
                    innerCornerIsUtype = false;
                if (nodeTypeFirst == NodeType.OuterRightCorner & innerCornerIsUtype)
                    nodeIsUType = true;
                var corntentDirection = NodeDirection.Undefined;
                if (nodeTypeFirst == NodeType.OuterRightCorner || nodeTypeFirst == NodeType.InnerRightCorner || nodeTypeFirst == NodeType.InnerAcuteCorner || nodeTypeFirst == NodeType.InnerObtuseCorner || nodeTypeFirst == NodeType.OuterAcuteCorner || nodeTypeFirst == NodeType.OuterObtuseCorner)
                {
                    // A side given in the node properties wins: "L" means left and any other
                    // non-empty value right; without it the longer adjacent side decides.
                    if (polyProps.Nodes.ContainsKey(0) && !string.IsNullOrEmpty(polyProps.Nodes[0].Side))
                    {
                        if (polyProps.Nodes[0].Side == "L")
                            corntentDirection = NodeDirection.Left;
                        else corntentDirection = NodeDirection.Right;
                    }
                    else
                    {
                        if (redLines.Last().Length > redLines.First().Length)
                            corntentDirection = NodeDirection.Left;
                        else corntentDirection = NodeDirection.Right;
                    }
                }
                var nodeAngleFirst = new NodeAngle(redLines.First().From, pi2Last, pi2First);
                var nodeFirst = new Node(nodeAxName, nodeTypeFirst, nodeAngleFirst, corntentDirection, parameters[0], nodeIsUType);
                nodeList.Add(nodeFirst);
            }
            else
            {
                //for open polyline calc corner of fragment as for others, except vector3d values
                var pi2Last = Vector3d.Unset;
                // An open polyline starts with an end node that has only an outgoing vector and no
                // direction.
                var pi2First = redLines.First().To - redLines.First().From;
                var nodeAngleFirst = new NodeAngle(redLines.First().From, pi2Last, pi2First);
                var nodeFirst = new Node(nodeAxName, NodeType.End, nodeAngleFirst, NodeDirection.Undefined, parameters[0], false);
                nodeList.Add(nodeFirst);
            }
            // Classifies each interior vertex from the backward vector of the incoming side and
            // the forward vector of the outgoing side.
            for (int i = 0; i < redLines.Count - 1; i++)
            {
                var vertex = redLines[i].To;
                var vec1 = redLines[i].From - redLines[i].To;
                var vec2 = redLines[i + 1].To - redLines[i + 1].From;
                var nodeType = DefineNodeType(vec1, vec2, RhinoMath.ToRadians(3));
                if (nodeType == NodeType.OuterRightCorner || nodeType == NodeType.InnerRightCorner || nodeType == NodeType.InnerAcuteCorner || nodeType == NodeType.InnerObtuseCorner || nodeType == NodeType.OuterAcuteCorner || nodeType == NodeType.OuterObtuseCorner)
                {
                    // Coaxial and undefined nodes keep the current break group.
                    breakID++;
                }

                NodeDirection nodeDirection;
                // By default the direction points to the longer adjacent side, left when the
                // incoming side is longer, and a side from the node properties (keyed by vertex
                // index) overrides it.
                if (redLines[i].Length > redLines[i + 1].Length)
                {
                    nodeDirection = NodeDirection.Left;
                }
                else
                {
                    nodeDirection = NodeDirection.Right;
                }
                if (polyProps.Nodes.ContainsKey(i + 1))
                {
                    var side = polyProps.Nodes[i + 1].Side;
                    if (!string.IsNullOrEmpty(side))
                    {
                        if (side == "L")
                            nodeDirection = NodeDirection.Left;
                        else nodeDirection = NodeDirection.Right;
                    }
                }

                var innerCornerIsUtype = true;
                if (polyProps.Nodes.ContainsKey(i + 1) && polyProps.Nodes[i + 1].Type == "s")
                    innerCornerIsUtype = false;
                var nodeIsUType = false;
                if (nodeType == NodeType.OuterRightCorner & innerCornerIsUtype)
                    nodeIsUType = true;

                var nodeName = new AxisName()
                {
                    NodeID = i + 1,
                    BreakID = breakID,
                };
                var nodeAngle = new NodeAngle(vertex, vec1, vec2);
                nodeList.Add(new Node(nodeName, nodeType, nodeAngle, nodeDirection, parameters[i + 1], nodeIsUType));
            }
            if (!isClosed)
            {
                // The end node of an open polyline gets its own break group, one above the last
                // one used.
                var vec1 = redLines.Last().From - redLines.Last().To;
                var vec2 = Vector3d.Unset;
                var nodeName = new AxisName()
                {
                    NodeID = redLines.Count,
                    BreakID = breakID + 1
                };
                var nodeAngle = new NodeAngle(redLines.Last().To, vec1, vec2);
                nodeList.Add(new Node(nodeName, NodeType.End, nodeAngle, NodeDirection.Undefined, parameters.Last(), false));
            }
            nodes = nodeList;

            //Постройка Сегментов начало
            var defSegments = new List<KeyValuePair<Line, SegmentType>>();
            // Segment types come from the segment properties by side index: "door", "closet" and
            // "glass" are recognized, and anything else, or no entry, means panels.
            for (int i = 0; i < redLines.Count; i++)
            {
                SegmentType type = SegmentType.Panels;
                if (polyProps.Segments.ContainsKey(i))
                {
                    var sType = polyProps.Segments[i].Type;
                    if (!string.IsNullOrEmpty(sType))
                    {
                        switch (sType)
                        {
                            case "door":
                                type = SegmentType.Door;
                                break;
                            case "closet":
                                type = SegmentType.Closet;
                                break;
                            case "glass":
                                type = SegmentType.Glass;
                                break;
                            default:
                                type = SegmentType.Panels;
                                break;
                        }
                    }
                }
                defSegments.Add(new KeyValuePair<Line, SegmentType>(redLines[i], type));
            }

            var segments = new List<Segment>();
            var vSizes = polyProps.VSizes;
            for (int i = 0; i < defSegments.Count; i++)
            {
                //Segment construction
                var redLine = defSegments[i].Key;
                var bendType = BendType.Straight;
                var prevNode = nodes[i];
                var nextNode = nodes[(i + 1) % nodes.Count];
                var redLength = redLine.Length;
                // A side of 242 (within 0.1) between matching nodes and neighbours becomes a
                // U-type panel segment: both coaxial with glass on both sides, both outer right
                // corners with panels on both sides, or one of each with glass on the coaxial side
                // and panels on the corner side.
                double imprecision = 0.1;
                if (redLength > 242 - imprecision && redLength < 242 + imprecision)
                {
                    SegmentType nextSegment, prevSegment;
                    NodeType prevType = prevNode.Type;
                    NodeType nextType = nextNode.Type;
                    if (isClosed)
                    {
                        prevSegment = defSegments[(defSegments.Count + i - 1) % defSegments.Count].Value;
                        nextSegment = defSegments[(i + 1) % defSegments.Count].Value;
                    }
                    else
                    {
                        // On an open polyline the first and last sides get no neighbours, so they
                        // never become U-type.
                        if (i == 0 || i == defSegments.Count - 1)
                        {
                            prevSegment = SegmentType.None;
                            nextSegment = SegmentType.None;
                        }
                        else
                        {
                            prevSegment = defSegments[i - 1].Value;
                            nextSegment = defSegments[i + 1].Value;
                        }
                    }
                    if (prevType == NodeType.Coaxial && nextType == NodeType.Coaxial)
                    {
                        if (prevSegment == SegmentType.Glass && nextSegment == SegmentType.Glass)
                        {
                            bendType = BendType.UType;
                            defSegments[i] = new KeyValuePair<Line, SegmentType>(defSegments[i].Key, SegmentType.Panels);
                        }
                    }
                    else if (prevType == NodeType.OuterRightCorner && nextType == NodeType.OuterRightCorner)
                    {
                        if (prevSegment == SegmentType.Panels && nextSegment == SegmentType.Panels)
                        {
                            bendType = BendType.UType;
                            defSegments[i] = new KeyValuePair<Line, SegmentType>(defSegments[i].Key, SegmentType.Panels);
                        }
                    }
                    else if (prevType == NodeType.Coaxial && nextType == NodeType.OuterRightCorner)
                    {
                        if (prevSegment == SegmentType.Glass && nextSegment == SegmentType.Panels)
                        {
                            bendType = BendType.UType;
                            defSegments[i] = new KeyValuePair<Line, SegmentType>(defSegments[i].Key, SegmentType.Panels);
                        }
                    }
                    else if (prevType == NodeType.OuterRightCorner && nextType == NodeType.Coaxial)
                    {
                        if (prevSegment == SegmentType.Panels && nextSegment == SegmentType.Glass)
                        {
                            bendType = BendType.UType;
                            defSegments[i] = new KeyValuePair<Line, SegmentType>(defSegments[i].Key, SegmentType.Panels);
                        }
                    }
                }
                var segmentType = defSegments[i].Value;
                var curve = new LineCurve(defSegments[i].Key);
                var cells = new List<Cell>();
                // A door cell must be taller than this height.
                var minHeight = 2000;
                var prevHeightParam = polyProps.Plinth;
                var currHeightParam = 0.0;

                switch (segmentType)
                {
                    // Panel cells stack from the plinth with one seam between them; U-type
                    // segments get cells of type "u", other panel runs type "s".
                    case SegmentType.Panels:
                        var type = "s";
                        if (bendType == BendType.UType)
                            type = "u";
                        for (int k = 0; k < vSizes.Count; k++)
                        {
                            currHeightParam = prevHeightParam + vSizes[k];
                            var vInterval = new Interval(prevHeightParam, currHeightParam);
                            var cellPosition = new Position(sysIndex, 0, k);
                            cells.Add(new Cell(cellPosition, CellType.Panel, type, vInterval, projectSettings));
                            prevHeightParam = currHeightParam + polyProps.Seam;
                        }
                        break;

                    // Adds plinth, sizes and seams until the height passes 2000, makes one door
                    // cell from 0 to that height and stacks the remaining sizes above it as "d"
                    // panels; e.g. plinth 100, sizes 1200, 1200, 600 and seam 10 give a door up to
                    // 2510 and one panel from 2520 to 3120.
                    case SegmentType.Door:
                        var index = 0;
                        currHeightParam += polyProps.Plinth;
                        while (true)
                        {
                            // If the whole stack never passes 2000, no door cell is made and all
                            // sizes are stacked as "d" panels from the plinth.
                            if (index == vSizes.Count)
                            {
                                index = 0;
                                break;
                            }
                            currHeightParam += vSizes[index];
                            if (currHeightParam > minHeight)
                            {
                                var vIntervalDoor = new Interval(0, currHeightParam);
                                var cellPositionDoor = new Position(sysIndex, 0, 0);
                                cells.Add(new Cell(cellPositionDoor, CellType.Door, "d", vIntervalDoor, projectSettings));
                                prevHeightParam = currHeightParam + polyProps.Seam;
                                index++;
                                break;
                            }
                            else
                            {
                                currHeightParam += polyProps.Seam;
                                index++;
                            }
                        }
                        for (int k = index; k < vSizes.Count; k++)
                        {
                            currHeightParam = prevHeightParam + vSizes[k];
                            var vInterval = new Interval(prevHeightParam, currHeightParam);

                            var cellPosition = new Position(sysIndex, 0, k);
                            cells.Add(new Cell(cellPosition, CellType.Panel, "d", vInterval, projectSettings));
                            prevHeightParam = currHeightParam + polyProps.Seam;
                        }
                        break;

                    // A closet or glass is one cell from 0 up to plinth plus all sizes, all seams
                    // and the cornice.
                    case SegmentType.Closet:
                        currHeightParam = prevHeightParam + vSizes.Sum() + polyProps.Seam * (vSizes.Count - 1) + polyProps.Cornice;
                        var cellClosetPos = new Position(sysIndex, 0, 0);
                        cells.Add(new Cell(cellClosetPos, CellType.Closet, "e", new Interval(0, currHeightParam), projectSettings));
                        break;

                    case SegmentType.Glass:
                        // Glass marks both end nodes as candidates for a round corner, except
                        // inner right corners.
                        nextNode.PossiblyRounded = true;
                        prevNode.PossiblyRounded = true;
                        if (nextNode.Type == NodeType.InnerRightCorner)
                            nextNode.PossiblyRounded = false;
                        if (prevNode.Type == NodeType.InnerRightCorner)
                            prevNode.PossiblyRounded = false;
                        currHeightParam = prevHeightParam + vSizes.Sum() + polyProps.Seam * (vSizes.Count - 1) + polyProps.Cornice;
                        var cellPos = new Position(sysIndex, 0, 0);
                        cells.Add(new Cell(cellPos, CellType.Glass, "g", new Interval(0, currHeightParam), projectSettings));
                        break;

                    case SegmentType.None: default:
                        break;
                }
                double parStart = prevNode.PositionOnRedLine;
                // On a closed polyline the last segment ends at node 0, whose parameter is 0, so
                // the end is set to 1 to keep the interval increasing.
                double parEnd = nextNode.PositionOnRedLine == 0.0 ? 1.0 : nextNode.PositionOnRedLine;
                var position = new Interval(parStart, parEnd);

                // Edge axes are duplicates of the node axes, so each segment gets its own axis
                // objects.
                var axis = new PanelAxis()
                {
                    LeftAxis = prevNode.Axis.Duplicate(),
                    RightAxis = nextNode.Axis.Duplicate(),
                };

                var segment = new Segment(curve, i, axis, position, segmentType, cells, bendType);
                segment.LeftNodeType = prevNode.Type;
                segment.RightNodeType = nextNode.Type;
                segments.Add(segment);
            }
            // Each node records the type and bend of the segment on each side; on an open polyline
            // the outer sides of the end nodes get None and Udefined.
            for (int i = 0; i < nodes.Count; i++)
            {
                if (i == 0)
                {
                    if (isClosed)
                    {
                        nodes[i].LeftSegmentType = segments.Last().Type;
                        nodes[i].LeftUType = segments.Last().BendType;
                    }
                    else
                    {
                        nodes[i].LeftSegmentType = SegmentType.None;
                        nodes[i].LeftUType = BendType.Udefined;
                    }
                }
                else
                {
                    nodes[i].LeftSegmentType = segments[i - 1].Type;
                    nodes[i].LeftUType = segments[i - 1].BendType;
                }
                if (i == nodes.Count - 1)
                {
                    if (isClosed)
                    {
                        nodes[i].RightSegmentType = segments.Last().Type;
                        nodes[i].RightUType = segments.Last().BendType;
                    }
                    else
                    {
                        nodes[i].RightSegmentType = SegmentType.None;
                        nodes[i].RightUType = BendType.Udefined;
                    }
                }
                else
                {
                    nodes[i].RightSegmentType = segments[i].Type;
                    nodes[i].RightUType = segments[i].BendType;
                }
            }
            return segments;
        }

        /// <summary>
        /// Unrolls the segments along X to build the elevation and collects one floor-plan
        /// projection per segment; Support must already be set.
        /// </summary>
        public void BuildElevation(List<Segment> segments, PolyProps polyProps, bool isClosed, ProjectSettings projectSettings)
        {
            var height = polyProps.Height;
            var seamWidth = polyProps.Seam;
            var floorPlan = new FloorPlan();
            // The floor plan receives its own list holding the support system's vertical profiles.
            floorPlan.VerticalProfiles = new List<VerticalProfile>(Support.VerticalProfiles);
            var sysVProfiles = Support.VerticalProfiles;
            var cells = new List<UnrollGridCell>();
            var unrollAxes = new List<UnrollAxis>();
            var unrollLines = new Dictionary<int, Interval>();
            var horizontalProfiles = new Dictionary<int, Interval>();
            // Key i holds the seam gap before segment i; key 0 starts as an empty interval at 0.
            horizontalProfiles.Add(0, new Interval(0, 0));
            var floorPosition = 0.0;
            var elevationLength = 0.0;
            for (int i = 0; i < segments.Count; i++)
            {
                var segment = segments[i];
                // Seam widths at each edge are the edge's SeamTrim fraction of the seam, e.g. 0.5
                // of 10 gives 5.
                var seamLeft = segment.LeftEdgeSettings.SeamTrim * seamWidth;
                var seamRight = segment.RightEdgeSettings.SeamTrim * seamWidth;
                if (segment.Axis.LeftAxis != null)
                {
                    var axisName = segment.Axis.LeftAxis.Name.ID;
                    unrollAxes.Add(new UnrollAxis(axisName, new Plane(new Point3d(floorPosition, 0, 0), Vector3d.XAxis, Vector3d.YAxis)));
                }
                else
                {
                    unrollAxes.Add(new UnrollAxis(null, new Plane(new Point3d(floorPosition, 0, 0), Vector3d.XAxis, Vector3d.YAxis)));
                }
                var segmentDepth = 0.0;
                var panelLength = segment.PanelCurve.GetLength();
                var lineLength = segment.SegmentLine.GetLength();
                // Panel and door segments use the panel curve length and the material of the cell
                // covering height 1200, so such a segment must have a cell that includes 1200;
                // other segments use the red line length and no material.
                if (segment.Type == SegmentType.Panels || segment.Type == SegmentType.Door)
                {
                    var material = Utils.GetPanelCellMat(segment.Cells.Where(c => c.VInterval.IncludesParameter(1200)).First(), polyProps, projectSettings);
                    floorPlan.PanelProjections.Add(new FloorPanel(segment.PanelCurve, segment.Type, material.Name, segment.BendType));
                    segmentDepth = panelLength;
                }
                else
                {
                    floorPlan.PanelProjections.Add(new FloorPanel(segment.SegmentLine, segment.Type, string.Empty, segment.BendType));
                    segmentDepth = lineLength;
                }
                elevationLength += seamLeft;
                floorPosition += seamLeft;
                // A gap that is still set is extended to the end of this segment's left seam, so
                // it spans both seams; it is dropped instead when this segment is glass or its
                // left axis is a break.
                if (horizontalProfiles[i] != Interval.Unset)
                {
                    if (segment.Type != SegmentType.Glass)
                    {
                        if (segment.Axis.LeftAxis == null || (segment.Axis.LeftAxis != null && !segment.Axis.LeftAxis.IsBreak))
                        {
                            var interval = horizontalProfiles[i];
                            if (interval != Interval.Unset)
                            {
                                interval.T1 = floorPosition;
                            }
                            horizontalProfiles[i] = interval;
                        }
                        else
                        {
                            horizontalProfiles[i] = Interval.Unset;
                        }
                    }
                    else
                    {
                        horizontalProfiles[i] = Interval.Unset;
                    }
                }
                unrollLines.Add(i, new Interval(floorPosition, floorPosition + segmentDepth));
                floorPosition += (segmentDepth / 2);
                foreach (var midAx in segment.Axis.MiddleAxis)
                {
                    var name = midAx.Name.ID;
                    // Middle axes are placed by their parameter within the segment's span, e.g.
                    // 0.5 gives its centre.
                    var intPosition = new Interval(floorPosition - segmentDepth / 2, floorPosition + segmentDepth / 2);
                    var position = intPosition.ParameterAt(midAx.Parameter);
                    unrollAxes.Add(new UnrollAxis(name, new Plane(new Point3d(position, 0, 0), Vector3d.XAxis, Vector3d.YAxis)));
                }

                foreach (var cell in segment.Cells)
                {
                    var cellType = cell.Type;
                    Material cellMaterial = null;
                    var cellLength = cell.VInterval.Length;
                    if (cell.Type == CellType.Panel)
                    {
                        cellMaterial = Utils.GetPanelCellMat(cell, polyProps, projectSettings);
                    }

                    // Each cell sits at the segment's centre in X and at its middle height in Y,
                    // so the elevation uses heights as Y.
                    var middleHeight = (cell.VInterval.T1 - cell.VInterval.T0) / 2 + cell.VInterval.T0;
                    var plane = new Plane(new Point3d(floorPosition, middleHeight, 0), Vector3d.XAxis, Vector3d.YAxis);
                    var unrollGridCell = new UnrollGridCell(cellType, plane, cell.ID, segmentDepth, cellLength, cellMaterial);
                    cells.Add(unrollGridCell);
                }
                elevationLength += segmentDepth;
                elevationLength += seamRight;
                floorPosition += (segmentDepth / 2);
                // A glass segment starts no seam gap after itself.
                if (segment.Type != SegmentType.Glass)
                {
                    horizontalProfiles.Add(i + 1, new Interval(floorPosition, floorPosition + seamRight));
                }
                else
                {
                    horizontalProfiles.Add(i + 1, Interval.Unset);
                }
                floorPosition += seamRight;
                if (segment.Axis.RightAxis != null)
                {
                    var axisName = segment.Axis.RightAxis.Name.ID;
                    unrollAxes.Add(new UnrollAxis(axisName, new Plane(new Point3d(floorPosition, 0, 0), Vector3d.XAxis, Vector3d.YAxis)));
                }
                else
                {
                    unrollAxes.Add(new UnrollAxis(null, new Plane(new Point3d(floorPosition, 0, 0), Vector3d.XAxis, Vector3d.YAxis)));
                }
            }

            //Сопоставление осей со списком вертикальных профилей
            //Если у оси одна ось в xConst и одна из них равна null - берем профили с этой осью
            //Если у оси одна ось в xConst и обе одинаковы - берем профили с этой осью
            //Если у оси обе оси не null - берем профили с обеими осями
            //Линейная цепочка
            var axes = new List<UnrollAxis>();
            var axesProfiles = new List<KeyValuePair<string, List<VerticalProfile>>>();
            // Axes are grouped by exact X position, so a segment's right axis and the next
            // segment's left axis fall into one group.
            var groups = unrollAxes.GroupBy(ap => ap.Plane.OriginX);
            for (int i = 0; i < groups.Count(); i++)
            {
                var group = groups.ElementAt(i);
                // The first and last positions are kept only when they hold a single named axis.
                if (i == 0 || i == groups.Count() - 1)
                {
                    if (group.ToList().Count == 1 && group.First().ID != null)
                    {
                        var axis = group.First();
                        var profilesForAxis = sysVProfiles.Where(ps => ps.AxisID == axis.ID).ToList();
                        axes.Add(axis);
                        axesProfiles.Add(new KeyValuePair<string, List<VerticalProfile>>(axis.ID, profilesForAxis));
                    }
                }
                else
                {
                    // An inner position with two axes is kept once only if both share the same
                    // non-null name; a single axis is kept as is.
                    if (group.ToList().Count == 2)
                    {
                        var containNull = group.Where(a => a.ID == null).Any();
                        var isIDsAreEqual = group.Select(a => a.ID).Distinct().Count() == 1;
                        if (!containNull & isIDsAreEqual)
                        {
                            var axis = group.First();
                            var profilesForAxis = sysVProfiles.Where(ps => ps.AxisID == axis.ID).ToList();
                            axes.Add(axis);
                            axesProfiles.Add(new KeyValuePair<string, List<VerticalProfile>>(axis.ID, profilesForAxis));
                        }
                    }
                    else if (group.ToList().Count == 1)
                    {
                        var axis = group.First();
                        var profilesForAxis = sysVProfiles.Where(ps => ps.AxisID == axis.ID).ToList();
                        axes.Add(axis);
                        axesProfiles.Add(new KeyValuePair<string, List<VerticalProfile>>(axis.ID, profilesForAxis));
                    }
                    else
                    {
                        // Three or more axes at one position stop the build.
                        throw new Exception("Что-то очень много осей в одном месте!");
                    }
                }
            }
            var allLinesList = new List<Interval>();
            allLinesList.AddRange(unrollLines.Values);
            // The elevation lines are the segment spans plus every seam gap still set.
            allLinesList.AddRange(horizontalProfiles.Where(d => d.Value != Interval.Unset).Select(k => k.Value).ToList());
            this.Elevation = new Elevation(axes, cells, axesProfiles, allLinesList, elevationLength, height);
            this.FloorPlan = floorPlan;
        }

        /// <summary>
        /// Classifies a vertex by the signed angle, measured around Z, from the backward vector of
        /// the incoming side to the forward vector of the outgoing side: π means straight on, 3π/2
        /// an outer right corner and π/2 an inner right corner, each within imprecision, with acute
        /// and obtuse ranges between them.
        /// </summary>
        public static NodeType DefineNodeType(Vector3d vec1, Vector3d vec2, double imprecision = 0.05)
        {
            // For example, arriving along +X and turning to +Y gives vectors (-1,0,0) and (0,1,0)
            // with an angle of 3π/2, an outer right corner; turning to -Y gives π/2, an inner
            // right corner.
            var angle = Vector3d.VectorAngle(vec1, vec2, Vector3d.ZAxis);
            var nodeType = NodeType.Undefined;

            if (angle >= Math.PI - imprecision && angle <= Math.PI + imprecision)
                nodeType = NodeType.Coaxial;

            else if (angle >= (Math.PI * 3) / 2 - imprecision && angle <= (Math.PI * 3) / 2 + imprecision)
                nodeType = NodeType.OuterRightCorner;

            else if (angle > (Math.PI * 3) / 2 + imprecision && angle < 2 * Math.PI - imprecision)
                nodeType = NodeType.OuterAcuteCorner;

            else if (angle > Math.PI + imprecision && angle < (Math.PI * 3) / 2 - imprecision)
                nodeType = NodeType.OuterObtuseCorner;

            else if (angle >= Math.PI / 2 - imprecision && angle <= Math.PI / 2 + imprecision)
                nodeType = NodeType.InnerRightCorner;

            else if (angle > 0 && angle < Math.PI / 2 - imprecision)
                nodeType = NodeType.InnerAcuteCorner;

            else if (angle > Math.PI / 2 + imprecision && angle < Math.PI - imprecision)
                nodeType = NodeType.InnerObtuseCorner;

            // An angle of exactly 0, or within imprecision of 2π, matches no range and stays
            // Undefined.
            return nodeType;
        }
    }
}
