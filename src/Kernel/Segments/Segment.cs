/*
 * Models one piece of a wall: its base line, the cells on it, the edge settings taken from
 * neighbouring nodes and the named axes at its ends, and turns it into panels, a door, a closet or
 * a glass unit. Edge settings come from either the second constructor or SetEdgeParameters, and
 * every trimming, dividing and building method reads them, so they must be set first.
 * DividingPartIntoSegments splits a long piece into pieces no wider than the panel limit, numbers
 * their columns through a shared counter and adds a support group at each inner joint. BuildPanels
 * then derives PanelCurve, settles the middle axes by bend type and creates one Panel per panel
 * cell.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.Hooks;
using EvroNo.Kernel.Panels;

namespace EvroNo.Kernel.Segments
{
    public class Segment
    {
        /// <summary>
        /// Backing field for Index; SetCellsColumnIndex reads it directly, so it is assigned before
        /// that call.
        /// </summary>
        private int index;
        public int Index
        {
            get { return index; }
            // Setting Index also stamps the value as the column of every cell, so Cells must
            // already be non-null.
            set
            {
                index = value;
                SetCellsColumnIndex();
            }
        }
        public SegmentType Type { get; set; }

        public Curve SegmentLine { get; set; }   // Это отрезок стены, а кривая панелей - panelCurve, они могут отличаться на длину не большую чем seam
        public Curve PanelCurve { get; set; }
        public List<Cell> Cells { get; set; }


        public EdgeSettings LeftEdgeSettings { get; set; }
        public EdgeSettings RightEdgeSettings { get; set; }

        public NodeType LeftNodeType { get; set; }
        public NodeType RightNodeType { get; set; }

        /// <summary>
        /// Range this piece occupies within its parent; DividingPartIntoSegments maps sub-intervals
        /// through it and places seam support groups with ParameterAt.
        /// </summary>
        public Interval PositionInterval { get; set; }

        public BelongToWall BelongToWall { get; set; }
        

        public PanelAxis Axis { get; set; }

        public BendType BendType { get; set; }

        /// <summary>
        /// Filled only by BuildPanels, with "UType" or "PanelMid" paired with a NodeAngle at the
        /// panel curve's midpoint.
        /// </summary>
        public KeyValuePair<String, NodeAngle> SupportGroupId { get; set; }

        /// <summary>
        /// Apart from the first constructor, which sets it true, this flag is only copied or
        /// cleared, by TrimPolylinePart and SetEdgeParameters.
        /// </summary>
        public bool IsValid { get; set; }

        public Segment()
        {

        }
        /// <summary>
        /// Класс сегмента наделен данными:
        /// - В каждой из стен (wall) стены, от wallBase - стены расширенной на пол-шва (seam расчетная величина), часть панелей, 
        /// начиная с первого и заканчивая последним совпадает, даже в угловых стенах.
        /// - Для этого вспомогательная функция GetPanelBaseCurve(),
        /// - которая строит кривую для построения профиля panelsCurve, на пол-шва короче той же самой функции для WallBase,
        /// - в соответствии с положением сегмента.
        /// - стена (wall) состоит из сегментов (segment)
        /// - для создания кривой каждого сегмента необходимо знать положение левого и правого узла (node) - в функции Wall.DividingWallIntoSegments
        /// </summary>

        public Segment(Curve crv, int wallIndex, PanelAxis panelAxis, Interval position, SegmentType type, List<Cell> cells, BendType bendType = BendType.Udefined)
        {
            BelongToWall = new BelongToWall { WallsIndices = new List<int> { wallIndex } };
            Axis = panelAxis;
            Type = type;
            SegmentLine = crv;
            PositionInterval = position;
            Cells = cells;
            BendType = bendType;
            IsValid = true;
        }
        /// <summary>
        /// Used for split pieces; it sets neither IsValid nor Index, so IsValid keeps its default
        /// false unless the caller assigns it.
        /// </summary>
        public Segment(Curve crv, PanelAxis panelAxis, List<Cell> cells, EdgeSettings leftEdgeSettings, EdgeSettings rightEdgeSettings)
        {
            SegmentLine = crv;
            Axis = panelAxis;
            Cells = cells;
            LeftEdgeSettings = leftEdgeSettings;
            RightEdgeSettings = rightEdgeSettings;
        }

        public List<Panel> BuildPanels(PanelType type, PolyProps polyProps, ProjectSettings projectSettings)
        {
            var panels = new List<Panel>();

            // Must run first: it sets PanelCurve, which every later step and each Panel reads.
            GetPanelBaseCurve(BendType, polyProps);

            // U takes the right edge's hook offset and side, and S the left edge's; T, when added,
            // uses a fixed offset of 24 on the right side.
            var uOffset = RightEdgeSettings.HooksAxisOffset;
            var tOffset = 24;
            var sOffset = LeftEdgeSettings.HooksAxisOffset;
            var uSide = RightEdgeSettings.HookSide;
            var tSide = HookSide.Right;
            var sSide = LeftEdgeSettings.HookSide;
            var length = PanelCurve.GetLength();
            double panelMiddleMaxDim = 1300;

            // The list starts as U, S, and inserting T at position 1 gives U, T, S; the same list
            // instance is passed to every Panel built below.
            List<XAxis> xAxis = new List<XAxis>
            {
                new XAxis(XaxisHookPosition.U, uOffset, uSide),
                new XAxis(XaxisHookPosition.S, sOffset, sSide)
            };

            if (Type == SegmentType.Panels)
            {
                // PanelCurve's domain is 0..1, so 0.5 is the parameter midpoint; the NodeAngle
                // pairs the tangent reversed by π about Z with the tangent itself.
                Point3d midPanelPoint = PanelCurve.PointAt(0.5);
                Vector3d midPanelVector = PanelCurve.TangentAt(0.5);
                Vector3d supportGroupVectorTmp = midPanelVector;
                supportGroupVectorTmp.Rotate(Math.PI, Vector3d.ZAxis);
                NodeAngle midPanelSupportGroup = new NodeAngle(midPanelPoint, supportGroupVectorTmp, midPanelVector);

                var leftAxis = Axis.LeftAxis.Duplicate();
                var rightAxis = Axis.RightAxis.Duplicate();

                // A U bend replaces Axis entirely with three middle axes and no end axes; the
                // middle name is a copy of the left one with PanelMiddleID 1.
                if (this.BendType == BendType.UType)
                {
                    SupportGroupId = new KeyValuePair<string, NodeAngle>("UType", midPanelSupportGroup);
                    AxisName axisNameLeft = leftAxis.Name.Duplicate();
                    AxisName axisNameMiddle = leftAxis.Name.Duplicate();
                    AxisName axisNameRight = rightAxis.Name.Duplicate();
                    axisNameMiddle.PanelMiddleID = 1;
                    var midAxis = GetUTypeMiddleAxis(axisNameLeft, axisNameMiddle, axisNameRight, polyProps);
                    this.Axis =  new PanelAxis
                    {
                        LeftAxis = null,
                        MiddleAxis = midAxis,
                        RightAxis = null
                    };
                }
                else if (this.BendType == BendType.RoundCorner)
                {
                    // A round corner keeps one middle axis: a copy of the left axis at parameter
                    // 0.5 with DivideID and PanelMiddleID reset to 0, and no end axes.
                    Axis roundMidAxis = leftAxis.Duplicate();
                    roundMidAxis.Name.DivideID = 0;
                    roundMidAxis.Name.PanelMiddleID = 0;
                    roundMidAxis.Parameter = 0.5;
                    this.Axis = new PanelAxis
                    {
                        LeftAxis = null,
                        MiddleAxis = new List<Axis> { roundMidAxis },
                        RightAxis = null
                    };
                }
                else
                {
                    var axisNameTmp = this.Axis.LeftAxis.Name.Duplicate();
                    var double_tolerance = 0.001;

                    // A length of 1300 qualifies for a T column and a middle axis, while 1299.998
                    // does not, since 1299.998 > 1299.999 is false.
                    if (length > panelMiddleMaxDim - double_tolerance)
                    {
                        xAxis.Insert(1, new XAxis(XaxisHookPosition.T, tOffset, tSide));
                        SupportGroupId = new KeyValuePair<string, NodeAngle>("PanelMid", midPanelSupportGroup); // Id для идентификации средней оси

                        axisNameTmp.PanelMiddleID = 1;

                        this.Axis.MiddleAxis = new List<Axis> { new Axis { Name = axisNameTmp, Parameter = 0.5 } }; // Т- ось всегда строго посередине панели
                    }
                    else
                    {
                        // Resetting to an empty list clears any middle axis left from an earlier
                        // call.
                        this.Axis.MiddleAxis = new List<Axis>();
                    }
                }
            }

            // Only Panel cells produce panels here; door, closet and glass cells are handled by
            // their own Build methods.
            for (int i = 0; i < Cells.Count; i++)
            {
                var cell = Cells[i];

                if (cell.Type == CellType.Panel)
                {
                    Panel panel = new Panel(PanelCurve, cell, type, xAxis, polyProps, projectSettings);
                    panels.Add(panel);
                }
            }

            return panels;
        }

        private List<Axis> GetUTypeMiddleAxis(AxisName axisNameLeft, AxisName axisNameMiddle, AxisName axisNameRight, PolyProps pp)
        {

            double radius = pp.RCornerParam.Radius;

            // The fractions come from the SegmentLine length, not from the joined U curve, yet
            // they are used as parameters on the 0..1 PanelCurve.
            var pars = GetInternalUtypeTs(pp.RCornerParam.Tail, radius, SegmentLine.GetLength());

            // Inserting 0.5 between the two values gives [ratio, 0.5, 1 − ratio], e.g. [0.106,
            // 0.5, 0.894], matched to the left, middle and right names.
            pars.Insert(1, 0.5);

            var axis =  new List<Axis>
            {
                new Axis { Name = axisNameLeft, Parameter = pars[0] },
                new Axis { Name = axisNameMiddle, Parameter = pars[1] },
                new Axis { Name = axisNameRight, Parameter = pars[2] }
            };
            return axis;
        }

        /// <summary>
        /// Метод назначения PanelCurve для сигмента
        /// </summary>

        private void GetPanelBaseCurve(BendType bendType, PolyProps pp)
        {

            double seam = pp.Seam;
            double radius = pp.RCornerParam.Radius;
            // Each corner receives the tail plus half a seam as its straight extension.
            double tail = pp.RCornerParam.Tail + seam / 2;
            Curve baseCurve;

            // For a U bend, a corner sits at each end of SegmentLine, joined by a straight line
            // from the left corner's end to the right corner's start; the tail goes in the third
            // argument on the left and in the fourth on the right.
            if (bendType == BendType.UType)
            {
                var planeLeft = GetLeftCornerUTypePlane(SegmentLine);
                var planeRight = GetRightCornerUTypePlane(SegmentLine);

                var leftCornerCurve = Utils.GetCornerCurve(planeLeft, radius, tail, 0);
                var rightCornerCurve = Utils.GetCornerCurve(planeRight, radius, 0, tail);

                var middleLine = new LineCurve(new Line(leftCornerCurve.PointAtEnd, rightCornerCurve.PointAtStart));
                var curves = Curve.JoinCurves(new[] { leftCornerCurve, middleLine, rightCornerCurve });

                // Joining must give exactly one curve; otherwise the method throws and PanelCurve
                // keeps its earlier value.
                if (curves.Length != 1)
                    throw new Exception("U-профиль не собрался");

                baseCurve = curves.First().DuplicateCurve();
            }
            else
            {
                baseCurve = this.SegmentLine.DuplicateCurve();
            }

            baseCurve.Domain = new Interval(0, 1);

            double crvLength = baseCurve.GetLength();
            // With seam 10, SeamTrim 0.5 on both sides and length 1000, t0 = t1 = 0.005, so
            // parameters 0.005 to 0.995 are kept; on a line this removes 5 from each end.
            double t0 = seam * LeftEdgeSettings.SeamTrim / crvLength;
            double t1 = seam * RightEdgeSettings.SeamTrim / crvLength;

            var panelBase = baseCurve.Trim(t0, 1 - t1);

            if (panelBase != null)
            {
                // Renormalizing lets BuildPanels and the axes use fixed parameters such as 0.5 on
                // the trimmed curve.
                panelBase.Domain = new Interval(0, 1);
                this.PanelCurve = panelBase;
            }
            else
                throw new Exception("Базовая кривая панелей Сигмента не построилась");
        }

        private static List<double> GetInternalUtypeTs(double tail, double radius, double segmentLine)
        {
            // Worked case: radius 100, tail 50 and segment 1000 give 2π·100/8 ≈ 78.54, a corner
            // length of 128.54, an expansion of 157.08 + 800 = 957.08, a total of 1214.16 and a
            // ratio of about 0.106.
            var quarterCircleLength = 2 * Math.PI * radius / 8;
            var segmentCircleLength = quarterCircleLength + tail;
            var expansionLength = 2 * quarterCircleLength + (segmentLine - radius * 2);
            var segmentSideLen = 2 * segmentCircleLength + expansionLength;

            var ratio = segmentCircleLength / segmentSideLen;

            return new List<double> { ratio, 1 - ratio };
        }

        private Plane GetRightCornerUTypePlane(Curve curve)
        {
            // The right plane sits at the curve's end, with Y pointing back toward the start and X
            // being that direction turned 90° clockwise about Z.
            var p0 = curve.PointAtEnd;
            var zVector = curve.PointAtStart - curve.PointAtEnd;

            var xVector = zVector;
            xVector.Rotate(-Math.PI / 2, Vector3d.ZAxis);
            var outerPlane = new Plane(p0, xVector, zVector);

            return outerPlane;
        }
        private Plane GetLeftCornerUTypePlane(Curve curve)
        {
            // The left plane sits at the start, with X along the start-to-end direction and Y
            // being that direction turned 90° counterclockwise about Z.
            var p0 = curve.PointAtStart;
            var zVector = curve.PointAtEnd - curve.PointAtStart;

            var yVector = zVector;
            yVector.Rotate(Math.PI / 2, Vector3d.ZAxis);
            return new Plane(p0, zVector, yVector);
        }
        public Door BuildDoor(PolyProps polyProps)
        {
            List<Door> door = new List<Door>();

            // Doors use the base line cut by the same seam trims as the panel curve, but without
            // any U-bend corners.
            var trimedSegLine = TrimSegmentLine(polyProps);

            foreach (var cell in Cells)
            {
                var position = cell.Position;

                switch (cell.Type)
                {
                    case CellType.Door:
                        door.Add(new Door(position, trimedSegLine, cell.VInterval.Length));
                        break;
                    default:
                        break;
                }
            }

            // Exactly one Door cell is required; zero or several throw.
            if (door.Count != 1)
                throw new Exception("Что-то не то с дверьми!");

            return door.First();
        }
        private Curve TrimSegmentLine(PolyProps polyProps)
        {
            // Works on a 0..1 copy, so SegmentLine itself is unchanged.
            var trimedSegLine = this.SegmentLine.DuplicateCurve();
            trimedSegLine.Domain = new Interval(0, 1);

            var seamSize = polyProps.Seam;
            var crvLength = trimedSegLine.GetLength();
            var t0 = seamSize * LeftEdgeSettings.SeamTrim / crvLength;
            var t1 = seamSize * RightEdgeSettings.SeamTrim / crvLength;

            return trimedSegLine.Trim(t0, 1 - t1);
        }
        public Closet BuildCloset(PolyProps polyProps)
        {
            List<Closet> closet = new List<Closet>();

            var trimedSegLine = TrimSegmentLine(polyProps);

            foreach (var cell in Cells)
            {
                var position = cell.Position;

                switch (cell.Type)
                {
                    case CellType.Closet:
                        closet.Add(new Closet(position, trimedSegLine, cell.VInterval.Length));
                        break;
                    default:
                        break;
                }
            }

            if (closet.Count != 1)
                throw new Exception("Что-то не то со шкафом!");

            return closet.First();
        }
        public Glass BuildGlasses(PolyProps polyProps)
        {
            List<Glass> glasses = new List<Glass>();
            foreach (var cell in Cells)
            {
                var position = cell.Position;

                switch (cell.Type)
                {
                    case CellType.Glass:
                        // Unlike doors and closets, glass gets the untrimmed SegmentLine together
                        // with polyProps.
                        glasses.Add(new Glass(position, this.SegmentLine, cell.VInterval.Length, polyProps));
                        break;
                    default:
                        break;
                }
            }

            if (glasses.Count != 1)
                throw new Exception("Что-то не то с перегородкой!");

            return glasses.First();
        }

        internal void TrimPolylinePart(bool normalize = false)
        {
            var leftLen = this.LeftEdgeSettings.EdgeExtend;
            var rightLen = this.RightEdgeSettings.EdgeExtend;

            // Any curve is replaced by the straight line between its endpoints before trimming, so
            // bends in SegmentLine are lost.
            var line = new Line(this.SegmentLine.PointAtStart, this.SegmentLine.PointAtEnd);
            var trimedLine = Utils.TrimLine(line, leftLen, rightLen);

            this.SegmentLine = new LineCurve(trimedLine);

            // A remaining length under 60 marks the piece invalid but keeps it.
            if (this.SegmentLine.GetLength() < 60)
                IsValid = false;
        }

        public List<Segment> DividingPartIntoSegments(ref int columnIndex, PolyProps polyProps, ProjectSettings projectSettings, out List<SupportGroup> supportGroup)
        {
            var segments = new List<Segment>();

            supportGroup = new List<SupportGroup>();

            var segCrv = this.SegmentLine;
            var len = segCrv.GetLength();

            var seamSize = polyProps.Seam;
            // These are absolute trims at each end: SeamTrim times the seam width.
            var t0 = LeftEdgeSettings.SeamTrim * seamSize;
            var t1 = RightEdgeSettings.SeamTrim * seamSize;

            double maxPanelWidth = projectSettings.MaxPanelWidth;
            // An exact match on 1261 in VSizes lowers the width cap to 1244.
            if (polyProps.VSizes.Contains(1261))
                maxPanelWidth = 1244;

            // With length 3000, seam 10, t0 = t1 = 5 and a cap of 1200, this gives ceil(3000 /
            // 1210) = ceil(2.48) = 3 pieces.
            int count = (int)Math.Ceiling((len - (t0 + t1) + seamSize) / (maxPanelWidth + seamSize));

            // A non-positive count, as when the trims exceed the line length, yields no pieces.
            if (count < 1)
                return new List<Segment>();

            if ((len - (t0 - seamSize / 2 + (t1 - seamSize / 2))) / count <= 0)
                return new List<Segment>();

            var curv = segCrv.DuplicateCurve();
            curv.Domain = new Interval(0, 1);

            // Each end moves in by its trim less half a seam, so a SeamTrim of 0.5 gives exactly
            // 0..1.
            var positionalInt = new Interval((t0 - seamSize / 2) / len, 1 - (t1 - seamSize / 2) / len);
            // Equal parameter spans; in the example these are [0, 1/3], [1/3, 2/3] and [2/3, 1].
            List<Interval> divInt = DivideInterval(positionalInt, count);

            for (int i = 0; i < divInt.Count; i++)
            {
                Interval interval = divInt[i];

                // Outer pieces always reach the curve ends; their original edge settings, applied
                // below, still carry the end trims.
                if (i == 0)
                    interval.T0 = 0;

                if (i == count - 1)
                    interval.T1 = 1;

                Curve trimedSegLine = curv.Trim(interval);

                // Inner joints get fresh default EdgeSettings; only the first and last pieces keep
                // this piece's own settings.
                EdgeSettings leftEdgeSettings = new EdgeSettings(0.5f, 0, 19, HookSide.Left);
                EdgeSettings rightEdgeSettings = new EdgeSettings(0.5f, 0, 19, HookSide.Right);

                // Each left axis is numbered by piece index. Every piece but the last gets a right
                // axis copied from the original left axis and numbered i + 1, so neighbours share
                // the joint's name. The last piece keeps the original right axis with DivideID 0.
                var supPanelAxis = Axis.Duplicate();
                supPanelAxis.LeftAxis.Name.DivideID = i;
                if (i != divInt.Count - 1) 
                { 
                    supPanelAxis.RightAxis = Axis.LeftAxis.Duplicate();
                    supPanelAxis.RightAxis.Name.DivideID = i + 1;
                }
                else
                    supPanelAxis.RightAxis.Name.DivideID = 0;
                // Break flags are cleared on inner axes and inherited only at the two outer ends.
                supPanelAxis.LeftAxis.IsBreak = false;
                supPanelAxis.RightAxis.IsBreak = false; // по умолчанию все оси - нормальные
                if (i == 0)
                    supPanelAxis.LeftAxis.IsBreak = Axis.LeftAxis.IsBreak;
                if (i == divInt.Count - 1)
                    supPanelAxis.RightAxis.IsBreak = Axis.RightAxis.IsBreak;


                // Each piece gets its own cell copies, so assigning Index stamps a column only
                // into that piece's cells.
                var cells = Cells.Select(c => new Cell(c)).ToList();

                // Index is set after the constructor has assigned Cells, which its setter needs.
                var supSeg = new Segment(trimedSegLine, supPanelAxis, cells, leftEdgeSettings, rightEdgeSettings)
                {
                    IsValid = this.IsValid,
                    Index = columnIndex,
                    Type = this.Type,
                    BendType = this.BendType,
                    BelongToWall = this.BelongToWall
                };

                if (i == 0)
                    supSeg.LeftEdgeSettings = LeftEdgeSettings;

                if (i == count - 1)
                    supSeg.RightEdgeSettings = RightEdgeSettings;

                // Maps the local sub-interval into the parent's range, e.g. [1/3, 2/3] of a parent
                // spanning 0..3 gives 1..2.
                supSeg.PositionInterval = this.PositionInterval.ParameterIntervalAt(interval);

                segments.Add(supSeg);

                // One support group is added at each inner joint, count − 1 in all, placed where
                // this piece ends.
                if (i != (count - 1))
                {
                    double t = interval.T1;
                    Point3d pt = curv.PointAt(t);
                    Vector3d vec = curv.TangentAt(t);
                    Vector3d vecMinus = vec; vecMinus.Rotate(Math.PI, Vector3d.ZAxis);

                    var supPtMidpoint = new NodeAngle(pt, vecMinus, vec);

                    // The position along the parent is the equal share (i + 1)/count, e.g. 1/3 and
                    // 2/3 for three pieces.
                    double widthFraction = (1.0 / count) * (i + 1);

                    var relPos = PositionInterval.ParameterAt(widthFraction);

                    var seamAxis = supSeg.Axis.LeftAxis.Duplicate();
                    seamAxis.Name.DivideID = i+ 1;
                    supportGroup.Add(new SupportGroup(new KeyValuePair<string, NodeAngle>("Seam", supPtMidpoint), seamAxis, relPos, polyProps, projectSettings));


                }

                // The counter is passed by reference, so the caller sees it advanced by the number
                // of pieces and numbering continues across parts.
                columnIndex++;

            }

            return segments;
        }

        private List<Interval> DivideInterval(Interval bodyDomain, int count)
        {
            double minTotal = bodyDomain.Min;
            // A non-positive span, from an empty or reversed interval, gives an empty list.
            double span = (bodyDomain.Max - minTotal) / count;

            if (span <= 0)
                return new List<Interval>();

            var intervals = new List<Interval>();
            double pos = minTotal;
            for (int i = 0; i < count; i++)
            {
                var newPos = pos + span;

                Interval interval = new Interval(pos, newPos);
                intervals.Add(interval);

                pos = newPos;
            }

            return intervals;
        }

        private void SetCellsColumnIndex()
        {
            for (int i = 0; i < Cells.Count; i++)
            {
                var cell = Cells[i];
                // Position and the list entry are read, changed and written back, which keeps the
                // update correct even if they are value types.
                var cellPosition = cell.Position;
                cellPosition.Column = index;
                cell.Position = cellPosition;
                Cells[i] = cell;
            }
        }

        internal void SetEdgeParameters(Node leftNode, Node rightNode)
        {
            // All six fields are copied into new objects, so the segment shares no EdgeSettings
            // instance with the nodes; the left side comes from the left node's right settings and
            // the right side from the right node's left settings.
            LeftEdgeSettings = new EdgeSettings
            {
                SeamTrim = leftNode.RightEdgeSettings.SeamTrim,
                EdgeExtend = leftNode.RightEdgeSettings.EdgeExtend,
                HooksAxisOffset = leftNode.RightEdgeSettings.HooksAxisOffset,
                HookSide = leftNode.RightEdgeSettings.HookSide,
                PlinthOffset = leftNode.RightEdgeSettings.PlinthOffset,
                CorniceOffset = leftNode.RightEdgeSettings.CorniceOffset
            };

            RightEdgeSettings = new EdgeSettings
            {
                SeamTrim = rightNode.LeftEdgeSettings.SeamTrim,
                EdgeExtend = rightNode.LeftEdgeSettings.EdgeExtend,
                HooksAxisOffset = rightNode.LeftEdgeSettings.HooksAxisOffset,
                HookSide = rightNode.LeftEdgeSettings.HookSide,
                PlinthOffset = rightNode.LeftEdgeSettings.PlinthOffset,
                CorniceOffset = rightNode.LeftEdgeSettings.CorniceOffset
            };

            // An invalid node on either side marks the segment invalid; valid nodes never restore
            // it.
            if (!leftNode.IsValid || !rightNode.IsValid)
                this.IsValid = false;
        }
    }
}
