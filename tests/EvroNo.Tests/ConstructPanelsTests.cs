using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// ConstructPanels: its licence check, and the work behind it (Kernel) on red lines of each kind.
    /// Project defaults: height 2800, rows 891/1220/594 above a 45 plinth with 10 seams, 16.6
    /// thick, corner radius 50 with tail 19, material 501.
    /// </summary>
    public class ConstructPanelsTests
    {
        static Kernel Build(Curve redLine, string properties = null, string nodeTypes = null)
        {
            var k = new Kernel();
            var id = k.AddRedLine(redLine, properties);
            if (nodeTypes != null)
            {
                var ob = k.Doc.Objects.FindId(id);
                ob.Attributes.SetUserString("NodeTypes", nodeTypes);
                ob.CommitChanges();
            }
            return k.Build(id);
        }

        static PolylineCurve Poly(params double[] xy) =>
            new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)));

        static double[] Lengths(Kernel k) => k.Panels.Where(p => p.Position.Row == 0).Select(p => Math.Round(p.Length, 3)).ToArray();

        [Fact]
        public void TwoPointLineGivesOneColumnOfThreePanels()
        {
            var k = Build(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));

            Assert.Equal(new[] { "O-00-00-s-001-1", "O-00-00-s-001-2", "O-00-00-s-001-3" }, k.Panels.Select(p => p.ID));
            Assert.All(k.Panels, p => Assert.Equal(2000, p.Length, 9));
            Assert.Equal(new[] { 891.0, 1220, 594 }, k.Panels.Select(p => p.Height));
            Assert.Equal(new[] { new Interval(45, 936), new Interval(946, 2166), new Interval(2176, 2770) }, k.Panels.Select(p => p.VerticalInterval));
            Assert.All(k.Panels, p => Assert.Equal("501", p.Material.Name));
            // All within the width limit of 2600.
            Assert.All(k.Panels, p => Assert.True(p.IsValid));
            Assert.Equal(new[] { 9, 9, 6 }, k.Panels.Select(p => p.Hooks.Count));

            var system = k.Systems.Single();
            Assert.Equal(2000, system.Elevation.Length, 9);
            Assert.Equal(2800, system.Elevation.Height);
            Assert.Single(system.FloorPlan.PanelProjections);
            Assert.Equal(5, k.Tables.Count);
            // The support parts are placed as blocks from the library, all in the WPSC_SS group.
            var placed = system.Support.VerticalProfiles.Count + system.Support.HorizontalProfiles.Count + system.Support.PieceElements.Count;
            Assert.Equal(placed, k.Doc.Objects.FindByGroup(k.Doc.Groups.FindName("WPSC_SS").Index).Length);
            Assert.NotNull(k.Doc.InstanceDefinitions.Find("HP-CD-3000_HP"));

            // Handed to the outputs as SolveInstance hands them.
            var outputs = new ConstructPanelsComponent().Params.Output;
            outputs[0].AddVolatileDataList(new GH_Path(0), k.Panels.Select(p => new GH.PanelGoo(p)));
            outputs[4].AddVolatileDataList(new GH_Path(0), k.Systems.Select(s => s.Elevation));
            outputs[5].AddVolatileDataList(new GH_Path(0), k.Systems.Select(s => s.FloorPlan));
            outputs[6].AddVolatileDataList(new GH_Path(0), new[] { k.SupportTable });
            Assert.Equal(new[] { 3, 0, 0, 0, 1, 1, 1 }, outputs.Select(p => p.VolatileDataCount));
            Assert.Same(system.Elevation, ((GH.ElevationGoo)outputs[4].VolatileData.AllData(true).Single()).Value);
            Assert.Same(system.FloorPlan, ((GH.FloorPlanGoo)outputs[5].VolatileData.AllData(true).Single()).Value);
        }

        [Fact]
        public void WithoutLicenceKeyNothingIsBuilt()
        {
            var k = new Kernel();
            var id = k.AddRedLine(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
            var doc = new GH_Document();
            var c = new ConstructPanelsComponent();
            doc.AddObject(c, false);
            c.Params.Input[0].AddVolatileData(new GH_Path(0), 0, id.ToString());
            doc.NewSolution(false);

            Assert.Equal("Пожалуйста, укажите лицензионный ключ.", c.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.All(c.Params.Output, p => Assert.Equal(0, p.VolatileDataCount));
            Assert.Single(k.Doc.Objects);
        }

        // Vector 1 points back along the incoming edge, vector 2 along the outgoing one; the angle
        // from 1 to 2 counter-clockwise gives the type.
        [Theory]
        [InlineData(-1, 0, 1, 0, NodeType.Coaxial)]
        [InlineData(-1, 0, 0, 1, NodeType.OuterRightCorner)]
        [InlineData(-1, 0, 0, -1, NodeType.InnerRightCorner)]
        [InlineData(-1, 0, 1, 1, NodeType.OuterObtuseCorner)]
        [InlineData(-1, 0, -1, 1, NodeType.OuterAcuteCorner)]
        [InlineData(-1, 0, 1, -1, NodeType.InnerObtuseCorner)]
        public void NodeTypeIsTheTurnOfTheRedLine(double x1, double y1, double x2, double y2, NodeType type)
        {
            Assert.Equal(type, WallSystem.DefineNodeType(new Vector3d(x1, y1, 0), new Vector3d(x2, y2, 0), Rhino.RhinoMath.ToRadians(3)));
        }

        [Fact]
        public void CornersAreSharpRoundedOrInner()
        {
            // A left turn is an outer corner. Marked "s" it is sharp: the shorter-or-equal first
            // wall stops the thickness short of the second, which runs through.
            var sharp = Build(Poly(0, 0, 2000, 0, 2000, 2000), nodeTypes: "1-s");
            Assert.Equal(new[] { 1983.4, 2000 }, Lengths(sharp));
            Assert.Equal(3983.4, sharp.Systems[0].Elevation.Length, 6);

            // Unmarked it is rounded: each wall gives up the shelf (radius + tail) and half a seam
            // to a corner column on the arc, whose curve (tail + quarter arc + tail, 126.54) loses
            // its half seams as parameters of the joined curve, that is 1.96 on each tail.
            var rounded = Build(Poly(0, 0, 2000, 0, 2000, 2000));
            Assert.Equal(new[] { 1921, 122.622, 1921 }, Lengths(rounded));
            Assert.Equal(new[] { "O-00-00-s-001-1", "O-00-00-c-002-1", "O-00-00-s-003-1" }, rounded.Panels.Where(p => p.Position.Row == 0).Select(p => p.ID));

            // A closed counter-clockwise rectangle rounds all four corners, the last one at node 0.
            var rect = Build(Poly(0, 0, 3000, 0, 3000, 2000, 0, 2000, 0, 0));
            Assert.Equal(new[] { 1416, 1416, 122.622, 1842, 122.622, 1416, 1416, 122.622, 1842, 122.622 }, Lengths(rect));
            Assert.Equal(30, rect.Panels.Count);
            Assert.Equal(2 * 2852 + 2 * 1852 + 4 * 132.622, rect.Systems[0].Elevation.Length, 2);

            // Clockwise, the corners are inner: the walls run the thickness past them, and the
            // column at each corner's right takes a whole seam.
            var inner = Build(Poly(0, 0, 0, 2000, 3000, 2000, 3000, 0, 0, 0));
            Assert.Equal(new[] { 2033.2, 1485, 1485, 2033.2, 1485, 1485 }, Lengths(inner));
        }

        [Fact]
        public void LongWallIsDividedIntoColumnsWithASupportAtTheSeam()
        {
            // 3000 needs two columns of at most 2600 with a seam of 10 between them.
            var k = Build(new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0)));
            Assert.Equal(new[] { 1495.0, 1495 }, Lengths(k));
            Assert.Equal(new[] { "O-00-00-s-001-1", "O-00-00-s-002-1" }, k.Panels.Where(p => p.Position.Row == 0).Select(p => p.ID));
            Assert.Equal(3000, k.Systems[0].Elevation.Length, 9);
            // Profiles at both ends (43 in), mid-panel, and on the seam.
            Assert.Equal(new[] { 43, 747.5, 1500, 2252.5, 2957 }, k.Systems[0].Support.VerticalProfiles.Select(v => Math.Round(v.Position3D.OriginX, 3)));
        }

        [Fact]
        public void DoorEdgeTakesTheRowsUpToTwoMetres()
        {
            var k = Build(Poly(0, 0, 1000, 0, 2000, 0, 3000, 0),
                "{\"Height\":2800,\"vSizes\":[891,1220,594],\"Seam\":10,\"Plinth\":45,\"Cornice\":30,\"Thickness\":16.6," +
                "\"Segments\":{\"1\":{\"Type\":\"door\"}},\"RCornerParam\":{\"Radius\":50,\"Tail\":19}}");
            var door = k.Systems[0].Doors.Single();
            Assert.Equal(990, door.Boundary.Width, 6);
            Assert.Equal(2166, door.Boundary.Height, 6);
            var above = k.Panels.Single(p => p.ID.Contains("-d-"));
            Assert.Equal("O-00-00-d-002-3", above.ID);
            Assert.Equal(new Interval(2176, 2770), above.VerticalInterval);
            Assert.Equal(new[] { 995.0, 990, 995 }, k.Panels.Where(p => p.Position.Row == 2).Select(p => Math.Round(p.Length, 3)));
            Assert.Equal(7, k.Panels.Count);
        }

        [Fact]
        public void ClosedOutlineMayStartOnAUBend()
        {
            // A closed 242 x 2000 wall: both short edges are U-bends (two quarter arcs, 142
            // between them, tails of 24, less the half seams as parameters of the joined curve).
            // Drawn from a short edge, the first column is a U-bend, which keeps only middle axes.
            var k = Build(Poly(0, 0, 242, 0, 242, 2000, 0, 2000, 0, 0));
            Assert.Equal(new[] { 341.515, 1842, 341.515, 1842 }, Lengths(k));
            Assert.Equal("O-00-00-u-001-1", k.Panels[0].ID);
            Assert.Equal(2 * 351.515 + 2 * 1852, k.Systems[0].Elevation.Length, 2);
        }

        [Fact]
        public void HooksSitOnProfileSlotsWithMirroredHoles()
        {
            var k = Build(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
            var bottom = k.Panels[0];
            // Columns U (19 from the right end), T (24 right of the middle) and S (19 from the left
            // end); rows spread over the profile slots (every 64 from 81.5 above the floor) that
            // lie 37 above the bottom and 89 below the top.
            Assert.Equal(new[] { "AU", "BU", "CU", "AT", "BT", "CT", "AS", "BS", "CS" }, bottom.Hooks.Select(h => h.Name));
            Assert.Equal(new[] { 100.5, 420.5, 740.5 }, bottom.Hooks.Take(3).Select(h => h.LocalCoordinates.Y));
            Assert.Equal(new[] { 95.5, 607.5, 1119.5 }, k.Panels[1].Hooks.Take(3).Select(h => h.LocalCoordinates.Y));
            Assert.Equal(new[] { 81.5, 465.5 }, k.Panels[2].Hooks.Take(2).Select(h => h.LocalCoordinates.Y));
            var origins = new[] { new Point3d(1981, 0, 145.5), new Point3d(976, 0, 145.5), new Point3d(19, 0, 145.5) };
            Assert.All(bottom.Hooks.Where(h => h.Name.StartsWith("A")).Zip(origins, (h, o) => h.Plane.Origin.DistanceTo(o)), d => Assert.True(d < 1e-9));

            // At the ends the hooks face inwards; the third hole goes to the side the hook faces.
            var au = bottom.Hooks[0];
            var @as = bottom.Hooks[6];
            Assert.Equal(Hooks.HookSide.Left, au.Side);
            Assert.Equal(Hooks.HookSide.Right, @as.Side);
            Assert.Equal(new Point2d(8.5, 0), au.Holes[2].Position);
            Assert.Equal(new Point2d(-8.5, 0), @as.Holes[2].Position);
            Assert.Equal(new Point2d(1972.5, 100.5), @as.Holes[2].CNCPosition);
            Assert.Equal(new[] { 4.5, 4.5, 3 }, au.Holes.Select(h => h.Diameter));

            // Each hook is a bracket with two euro screws in the support table.
            var pieces = Rows(k, 2);
            Assert.Equal(8, pieces["HIC-L"]);
            Assert.Equal(16, pieces["HIC-R"]);
            Assert.Equal(48, Rows(k, 3)["SCREW-EURO"]);
        }

        static System.Collections.Generic.Dictionary<string, double> Rows(Kernel k, int table) =>
            k.Tables[table].Rows.Cast<DataRow>().ToDictionary(r => (string)r["Name"], r => Convert.ToDouble(r["Value"]));

        [Fact]
        public void SupportTableCountsProfilesPiecesFastenersAndTapes()
        {
            var k = Build(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
            // One long U profile at each end and one mid-panel.
            Assert.Equal(3, Rows(k, 0)["VP-CO-032-23-U-2760"]);
            // Metres: the floor and ceiling trims run the whole 2000; four CD bars (two levels,
            // two spans) between the connectors.
            var horizontal = Rows(k, 1);
            Assert.Equal(2, horizontal["HP-FLOOR-3000"]);
            Assert.Equal(2, horizontal["HP-CEILING-3000"]);
            Assert.Equal(3.7, horizontal["HP-CD-3000"], 6);
            Assert.Equal(4, Rows(k, 2)["FASTENING-CD"]);
            // Each profile has four fastening levels: a U-032 fastening at each, fixed to the wall
            // with one dowel, washer and pan-head screw.
            Assert.Equal(12, Rows(k, 2)["FASTENING-U-032"]);
            var fasteners = Rows(k, 3);
            Assert.Equal(new[] { 12.0, 12, 12 }, new[] { "GYPSUM-DOWEL", "WASHER-5", "SCREW-PAN-HEAD" }.Select(n => fasteners[n]));
            // A 2000 trim takes 2 + floor(1800 / 500) screws, on the floor and on the ceiling.
            Assert.Equal(10, Rows(k, 3)["SCREW-CALC-SUL-FL"]);
            // All panels are 501, so the whole edge tape is W1000.
            var tapes = Rows(k, 4);
            Assert.Equal(0, tapes["EDGE-U727-ST9"]);
            Assert.Equal(3.7, tapes["EDGE-W1000-ST9"], 6);

            var screws = k.Tables[3].Rows.Cast<DataRow>().First(r => (string)r["Name"] == "SCREW-EURO");
            Assert.Equal("EN-022", screws["Article"]);
            Assert.Equal(1L, Convert.ToInt64(screws["PackValue"]));
            Assert.Equal("Упак. блок 100 шт. / упак.", screws["PackUnits"]);

            // Beside the four profiles fixed to the wall (16 of each), a sharp corner's two
            // profiles are fixed through the profile, a washer at each level, and its four L
            // fastenings take two dowels and pan-head screws each.
            fasteners = Rows(Build(Poly(0, 0, 2000, 0, 2000, 2000), nodeTypes: "1-s"), 3);
            Assert.Equal(new[] { 16 + 8.0, 16 + 8, 16 + 8 }, new[] { "GYPSUM-DOWEL", "WASHER-5", "SCREW-PAN-HEAD" }.Select(n => fasteners[n]));
            // Each U-bend's U-104 profile takes two of each at each of its four levels (16); two of
            // the six U-032 profiles are fixed to the wall (8).
            var uBends = Build(Poly(0, 0, 242, 0, 242, 2000, 0, 2000, 0, 0));
            Assert.Equal(8, Rows(uBends, 2)["FASTENING-U-104"]);
            fasteners = Rows(uBends, 3);
            Assert.Equal(new[] { 16 + 8.0, 16 + 8, 16 + 8 }, new[] { "GYPSUM-DOWEL", "WASHER-5", "SCREW-PAN-HEAD" }.Select(n => fasteners[n]));
        }

        [Fact]
        public void PanelTableKeepsItsColumnsUnderACommaDecimalCulture()
        {
            var k = Build(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
            var culture = Thread.CurrentThread.CurrentCulture;
            string csv;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                csv = Utils.CreateCSV(k.Panels);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            var lines = csv.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(',')).ToArray();
            Assert.Equal(4, lines.Length);
            Assert.All(lines, l => Assert.Equal(lines[0].Length, l.Length));
            Assert.Equal("2000.0", lines[1][Array.IndexOf(lines[0], "Width")]);
            Assert.Equal("16.6", lines[1][Array.IndexOf(lines[0], "Thickness")]);
        }
    }
}
