/*
 * These tests cover the red-line editing components, each in a fresh Kernel holding a closed
 * and/or open polyline. Props serializes a PolyProps with the default heights and sizes, after any
 * edit, into the JSON that AddRedLine attaches. Answers loads InputQueue with the picks and prompt
 * replies the interactive components consume in order, ending a pick loop with "" or "cancel".
 * Solve runs a component with each input as a list on path {0} and fails on any error message.
 * Read then loads the polyline and properties back through Utils.GetSystemPolyline, and the
 * document string "RedLineGuids" holds the comma-separated ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.GH;
using EvroNo.GH.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// The red-line editing jobs, each placed in a GH_Document and answered from the input queue;
    /// results are read back as ConstructPanels reads them (Utils.GetSystemPolyline).
    /// </summary>
    public class EditingJobsTests
    {
        // A closed red line (vertex 3 is straight) and an open one (vertex 1 is straight).
        static PolylineCurve Closed() => new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(3000, 0, 0), new Point3d(3000, 2000, 0), new Point3d(1500, 2000, 0), new Point3d(0, 2000, 0), new Point3d(0, 0, 0) });
        /// <summary>
        /// Vertex 1 at (1000,0) lies on a straight run; vertex 2 at (2000,0) is a corner.
        /// </summary>
        static PolylineCurve Open() => new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(2000, 0, 0), new Point3d(2000, 1500, 0) });

        /// <summary>
        /// The edit runs before serialization, so a test can set nodes, segments or height on top
        /// of the defaults. Props() without an edit gives the exact string the last test compares
        /// against.
        /// </summary>
        static string Props(Action<PolyProps> edit = null)
        {
            var p = new PolyProps { Height = 2800, Seam = 10, Plinth = 45, Cornice = 30, Thickness = 16.6, vSizes = new List<double> { 891, 1220, 594 }, RCornerParam = new RCornerParam(50, 19) };
            edit?.Invoke(p);
            return JsonConvert.SerializeObject(p);
        }

        /// <summary>
        /// The queue is cleared first so no reply left from an earlier test is consumed.
        /// </summary>
        static void Answers(params object[] answers)
        {
            InputQueue.Clear();
            foreach (var a in answers) InputQueue.Enqueue(a);
        }

        /// <summary>
        /// An object[] input becomes items 0..n-1 on path {0}; any other value, including a string,
        /// becomes a single item.
        /// </summary>
        static GH_Component Solve(GH_Component c, params object[] inputs)
        {
            var doc = new GH_Document();
            doc.AddObject(c, false);
            for (int i = 0; i < inputs.Length; i++)
            {
                int j = 0;
                foreach (var v in inputs[i] as object[] ?? new[] { inputs[i] })
                    c.Params.Input[i].AddVolatileData(new GH_Path(0), j++, v);
            }
            doc.NewSolution(false);
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            return c;
        }

        static PolyProps Read(Guid id, out Polyline polyline)
        {
            // The assertion fails unless the id resolves to a red line with properties.
            Assert.True(Utils.GetSystemPolyline(id.ToString(), null, out polyline, out var props));
            return props;
        }

        static PolyProps Read(Guid id) => Read(id, out _);

        [Fact]
        public void GuidAdderListsPickedCurvesAndGivesBareOnesDefaultProperties()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props(p => p.Height = 3000));
            var open = k.AddRedLine(Open());
            k.Doc.Strings.SetString("RedLineGuids", "");   // as GuidRemover leaves an emptied list
            // The closed line is given as a Guid, the open one as id text, and "" ends the
            // picking.
            Answers(closed, open.ToString(), "");
            Solve(new GuidAdderComponent(), true);

            // The emptied starting string adds no leading comma.
            Assert.Equal($"{closed},{open}", k.Doc.Strings.GetValue("RedLineGuids"));
            // A curve that has properties keeps them, with the adder's height 2800 written in.
            Assert.Equal(2800, Read(closed).Height);
            var added = Read(open, out var line);
            // The open line had no properties and receives the defaults.
            Assert.Equal(new[] { 2800, 10, 45, 30, 16.6 }, new[] { added.Height, added.Seam, added.Plinth, added.Cornice, added.Thickness });
            Assert.Equal(new double[] { 891, 1220, 594 }, added.vSizes);
            // Adding leaves the open line's four vertices as they were.
            Assert.Equal(4, line.Count);
        }

        [Fact]
        public void GuidRemoverDropsPickedCurvesFromTheList()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props());
            var open = k.AddRedLine(Open(), Props());
            k.Doc.Strings.SetString("RedLineGuids", $"{closed},{open}");
            // Only the closed line is picked before "" ends the loop.
            Answers(closed, "");
            Solve(new GuidRemoverComponent(), true);
            Assert.Equal(open.ToString(), k.Doc.Strings.GetValue("RedLineGuids"));
        }

        [Fact]
        public void SetVSizesReplacesThePanelHeights()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props());
            var open = k.AddRedLine(Open(), Props());
            // A curve without properties is no red line: it is passed over and the rest still change.
            var bare = k.AddRedLine(Open());
            // The inputs are the ids, the sizes as text, and the run flag.
            Solve(new SetVSizesComponent(), new object[] { closed.ToString(), bare.ToString(), open.ToString() }, new object[] { "1000", "1200", "600" }, true);
            Assert.Null(k.Doc.Objects.FindId(bare).Attributes.GetUserString("Properties"));
            foreach (var id in new[] { closed, open })
            {
                var p = Read(id);
                // vSizes keeps the entered heights. Worked through for VSizes: 2800 - 30 - 45 =
                // 2725 are available, and 1000 + 10 + 1200 + 10 = 2220 leave 505 for the third
                // panel instead of 600.
                Assert.Equal(new double[] { 1000, 1200, 600 }, p.vSizes);
                // usable height 2800 - 30, from the plinth 45 with 10 seams: the last is cut to 505
                Assert.Equal(new double[] { 1000, 1200, 505 }, p.VSizes);
            }
        }

        [Fact]
        public void SetRedLinePropertiesSetsTheNamedValue()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props());
            var open = k.AddRedLine(Open(), Props());
            // The inputs are the ids, the property name, the value as text, and the run flag.
            Solve(new SetRedLinePropertiesComponent(), new object[] { closed.ToString(), open.ToString() }, "Plinth", "100", true);
            Assert.All(new[] { closed, open }, id => Assert.Equal(100, Read(id).Plinth));
            // Properties that were not named keep their values.
            Assert.Equal(2800, Read(open).Height);

            // a value that is not a number leaves the property as it was
            Solve(new SetRedLinePropertiesComponent(), new object[] { closed.ToString() }, "Plinth", "abc", true);
            Assert.Equal(100, Read(closed).Plinth);
        }

        [Fact]
        public void SetNodeTypeSetsAVertexAndInsertsOneAfterTheSplitSegment()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props());
            var open = k.AddRedLine(Open(), Props(p =>
            {
                // Node 2 (the corner) is typed "s"; segments 1 and 2 carry door and glass.
                p.Nodes[2] = new PPNode { Type = "s" };
                p.Segments[1] = new PPSegProp { Type = "door" };
                p.Segments[2] = new PPSegProp { Type = "glass" };
            }));
            // The closed line is picked with orientation Left at vertex 2, (3000,2000).
            Answers(closed, "Orientation=Left", "3000,2000,0");
            Solve(new SetNodeTypeComponent(), true);
            // Rounding is off, and (1500,300) lands on (1500,0), between vertices 1 and 2.
            Answers(open, "PossiblyRounded=Off", "1500,300,0");   // off the line: pulled onto segment 1
            Solve(new SetNodeTypeComponent(), true);

            var node = Read(closed).Nodes.Single();
            // The closed line ends with one node: key 2, type "r", side "L".
            Assert.Equal((2, "r", "L"), (node.Key, node.Value.Type, node.Value.Side));
            var p2 = Read(open, out var line);
            // The new vertex (1500,0) is inserted at index 2.
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1500, 0, 0), new Point3d(2000, 0, 0), new Point3d(2000, 1500, 0) }, line.ToArray());
            // The old node 2 shifts to 3 and the new vertex 2 gets "s".
            Assert.Equal(new[] { "2:s", "3:s" }, p2.Nodes.Select(n => $"{n.Key}:{n.Value.Type}").OrderBy(s => s));
            // The door stays on the first half (1) of the split segment, the new second half (2)
            // gets no type, and glass moves from 2 to 3.
            Assert.Equal(new[] { "1:door", "3:glass" }, p2.Segments.Select(s => $"{s.Key}:{s.Value.Type}").OrderBy(s => s));
        }

        [Fact]
        public void SetSegmentTypeTypesPickedSegmentsAndResetsWholeCurves()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props(p => p.Segments[2] = new PPSegProp { Type = "glass" }));
            var open = k.AddRedLine(Open(), Props());
            // "id#n" picks segment n of a curve.
            Answers($"{closed}#0", $"{open}#2", "");
            // Input 0 is the type number; the single output item is true.
            var c = Solve(new SetSegmentTypeComponent(), 3, true);   // 3: Closet
            Assert.Equal(true, c.Params.Output[0].VolatileData.AllData(true).Single().ScriptVariable());
            // Segment 0 becomes a closet and the existing glass on segment 2 stays.
            Assert.Equal(new[] { "0:closet", "2:glass" }, Read(closed).Segments.Select(s => $"{s.Key}:{s.Value.Type}").OrderBy(s => s));
            Assert.Equal("closet", Read(open).Segments[2].Type);
            // Building the closed line gives one system with exactly one closet.
            Assert.Single(k.Build(closed).Systems.Single().Closets);

            // Picking the whole curve with type 1 clears every segment type.
            Answers(closed, "");
            Solve(new SetSegmentTypeComponent(), 1, true);            // 1: Panels, whole curve
            Assert.Empty(Read(closed).Segments);

            // A curve not added to the configurator is passed over; the red line picked with it is typed.
            var bare = k.AddRedLine(Open());
            // The bare curve's pick is skipped, while segment 1 of the closed line is still typed.
            Answers($"{bare}#0", $"{closed}#1", "");
            Solve(new SetSegmentTypeComponent(), 2, true);            // 2: Door
            Assert.Equal("door", Read(closed).Segments[1].Type);
            Assert.Null(k.Doc.Objects.FindId(bare).Attributes.GetUserString("Properties"));
        }

        [Fact]
        public void DeleteNodeRemovesAStraightVertexOnly()
        {
            var k = new Kernel();
            var open = k.AddRedLine(Open(), Props(p =>
            {
                p.Nodes[2] = new PPNode { Type = "s" };
                p.Segments[2] = new PPSegProp { Type = "door" };
            }));
            // After the refused corner, the component asks again and consumes the next reply.
            Answers(open, "2000,100,0", "1100,0,0");   // the corner is refused, then vertex 1 goes
            Solve(new DeleteNodeComponent(), true);

            var p2 = Read(open, out var line);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(2000, 0, 0), new Point3d(2000, 1500, 0) }, line.ToArray());
            // Indices after the removed vertex shift down by one: node 2 becomes 1 and the door on
            // segment 2 moves to 1.
            Assert.Equal("s", p2.Nodes.Single(n => n.Key == 1).Value.Type);
            Assert.Equal("door", p2.Segments.Single(s => s.Key == 1).Value.Type);

            // On a closed line node 0 is a corner like any other, and vertex 3 is straight.
            var closed = k.AddRedLine(Closed(), Props());
            // The corner at the origin is refused, then vertex 3 at (1500,2000) is removed.
            Answers(closed, "0,0,0", "1500,2000,0");
            Solve(new DeleteNodeComponent(), true);
            Read(closed, out line);
            // The closing point is kept, so five points remain.
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(3000, 0, 0), new Point3d(3000, 2000, 0), new Point3d(0, 2000, 0), new Point3d(0, 0, 0) }, line.ToArray());
        }

        [Fact]
        public void NodeSelectorGivesThePickedCurveAsText()
        {
            var k = new Kernel();
            var open = k.AddRedLine(Open(), Props());
            Answers(open);
            var c = Solve(new NodeSelector(), true);
            // The output is the picked curve's type name as text.
            Assert.Equal("Rhino.Geometry.PolylineCurve", c.Params.Output[0].VolatileData.AllData(true).Single().ToString());
        }

        [Fact]
        public void UpdateKeepsOnlyTheRedLines()
        {
            var k = new Kernel();
            var closed = k.AddRedLine(Closed(), Props());
            var open = k.AddRedLine(Open(), Props());
            Read(closed); Read(open);                              // ConstructPanels moves them to WPSCRedLines
            var other = k.Doc.Objects.AddCurve(new LineCurve(new Point3d(0, 5000, 0), new Point3d(100, 5000, 0)),
                new ObjectAttributes { LayerIndex = k.Doc.Layers.Add(new Layer { Name = "Panels" }) });
            k.Doc.InstanceDefinitions.Add("Hook", "", Point3d.Origin, new GeometryBase[] { new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)) }, null);
            k.Doc.RenderMaterials.Add(Rhino.Render.RenderMaterial.CreateBasicMaterial(new Material { Name = "Oak" }, k.Doc));
            // The list puts a non-red-line id between the two red lines.
            k.Doc.Strings.SetString("RedLineGuids", $"{closed},{other},{open}");
            Solve(new UpdateComponent(), true);

            // Only the two red lines remain, in the order closed, open.
            Assert.Equal(new[] { closed, open }, k.Doc.Objects.Select(o => o.Id));
            Assert.DoesNotContain("Panels", k.Doc.Layers.Select(l => l.Name));
            Assert.Empty(k.Doc.InstanceDefinitions);
            Assert.Empty(k.Doc.RenderMaterials);
            // The other curve's id is dropped from the list.
            Assert.Equal($"{closed},{open}", k.Doc.Strings.GetValue("RedLineGuids"));
        }

        [Fact]
        public void UploadBlocksReadsTheSupportElements()
        {
            new Kernel();
            // The test passes as long as the solve raises no error message, which Solve asserts.
            Solve(new UploadBlocksComponent(), true);
        }

        [Fact]
        public void MistakesLeaveTheRedLinesAlone()
        {
            var k = new Kernel();
            var bare = k.AddRedLine(Open());
            var open = k.AddRedLine(Open(), Props());
            k.Doc.Strings.SetString("RedLineGuids", open.ToString());
            Answers(bare, "1500,0,0");                             // a curve not added to the configurator
            Solve(new SetNodeTypeComponent(), true);
            Answers("cancel");                                     // nothing picked
            // A cancelled pick gives no output items.
            Assert.Empty(Solve(new SetSegmentTypeComponent(), 2, true).Params.Output[0].VolatileData.AllData(true));
            Answers("cancel");
            Solve(new GuidAdderComponent(), true);

            Assert.Null(k.Doc.Objects.FindId(bare).Attributes.GetUserString("Properties"));
            // The bare curve still has 4 vertices, so no vertex was inserted at (1500,0).
            Assert.Equal(4, ((Curve)k.Doc.Objects.FindId(bare).Geometry).TryGetPolyline(out var line) ? line.Count : 0);
            // The open line's properties equal the unedited default JSON, character for character.
            Assert.Equal(Props(), k.Doc.Objects.FindId(open).Attributes.GetUserString("Properties"));
            Assert.Equal(open.ToString(), k.Doc.Strings.GetValue("RedLineGuids"));
        }
    }
}
