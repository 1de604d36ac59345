/*
 * Runs each display-side component through a real Grasshopper solution and checks what it hands to
 * Rhino. Place wires the inputs and solves once. Preview output is captured in
 * DisplayPipeline.Drawn, which records each draw's kind, colour and text, after the test calls
 * DrawViewportMeshes or DrawViewportWires itself. Tests that touch the Rhino document first make a
 * fresh headless one the active document, so no state carries over between tests.
 */
using System.Drawing;
using System.Linq;
using EvroNo.GH;
using EvroNo.GH.Display;
using EvroNo.GH.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace EvroNo.Tests
{
    public class DisplayJobsTests
    {
        /// <summary>
        /// Input i takes inputs[i]. Any enumerable other than a string goes in as a list on path
        /// {0}, a single value goes in as item 0, and null leaves that input empty. Adding the
        /// component to a new document first is what lets OnPingDocument find a document to solve.
        /// </summary>
        static GH_Component Place(GH_Component component, params object[] inputs)
        {
            new GH_Document().AddObject(component, false);
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] is System.Collections.IEnumerable list && !(inputs[i] is string))
                    component.Params.Input[i].AddVolatileDataList(new GH_Path(0), list);
                else if (inputs[i] != null)
                    component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
            component.OnPingDocument().NewSolution(false);
            return component;
        }

        [Fact]
        public void SetDisplaySettingsMaximisesPerspectiveOnTheRedWpscGrid()
        {
            // The line is added so that its id, as a string, can serve as the geometry input
            // below.
            var doc = RhinoDoc.CreateHeadless(null);
            RhinoDoc.ActiveDoc = doc;
            var id = doc.Objects.AddCurve(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)), null);
            // A null first input means there is no geometry, so only the toggle is set.
            Place(new SetDisplaySettingsComponent(), null, true);
            Assert.Equal("Top", doc.Views.ActiveView.MainViewport.Name); // no geometry input: no view touched

            // Given the id, the component switches to a maximised Perspective view with the WPSC
            // plane: a 100 spacing, 100 lines and red thin lines.
            Place(new SetDisplaySettingsComponent(), new[] { id.ToString() }, true);
            var view = doc.Views.ActiveView;
            var cplane = view.ActiveViewport.GetConstructionPlane();
            Assert.Equal(("Perspective", true), (view.MainViewport.Name, view.Maximized));
            Assert.Equal(("WPSC", 100.0, 100, Color.Red.ToArgb()), (cplane.Name, cplane.GridSpacing, cplane.GridLineCount, cplane.ThinLineColor.ToArgb()));
            Assert.Equal("Rendered", view.ActiveViewport.DisplayMode.EnglishName);
            Assert.Equal(DisplayPipelineAttributes.FrameBufferFillMode.SolidColor, view.ActiveViewport.DisplayMode.DisplayAttributes.FillMode);
        }

        /// <summary>
        /// Every quad gets its own four vertices, so each face keeps one flat colour. That gives 12
        /// vertices and 3 faces spanning 0..30 in X and 0..2 in Y.
        /// </summary>
        static Mesh Section()
        {
            // three unwelded 10 x 2 quads in a row: white, black (the slot in gap parts), white
            var m = new Mesh();
            for (int i = 0; i < 3; i++)
            {
                int a = m.Vertices.Add(10 * i, 0, 0); m.Vertices.Add(10 * i + 10, 0, 0);
                m.Vertices.Add(10 * i + 10, 2, 0); m.Vertices.Add(10 * i, 2, 0);
                m.Faces.AddFace(a, a + 1, a + 2, a + 3);
                for (int k = 0; k < 4; k++) m.VertexColors.Add(i == 1 ? Color.Black : Color.White);
            }
            return m;
        }

        [Fact]
        public void PreviewTestShadesTheMeshInItsColourAndDrawsNothingWithoutOne()
        {
            RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
            // The shaded draw happens in DrawViewportMeshes; DrawViewportWires adds nothing, so
            // exactly one red MeshShaded entry is expected.
            var c = Place(new ColorMeshComponent(), Section(), Color.Red);
            var pipeline = new DisplayPipeline();
            c.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
            c.DrawViewportWires(new GH_PreviewArgs(pipeline));
            Assert.Equal(new[] { ("MeshShaded", Color.Red.ToArgb()) }, pipeline.Drawn.Select(d => (d.Kind, d.Color.ToArgb())));
            Assert.Equal("0,0,0 - 30,2,0", c.ClippingBox.ToString());

            // With the mesh input left empty, nothing is drawn at all.
            c = Place(new ColorMeshComponent(), null, Color.Red);
            pipeline = new DisplayPipeline();
            c.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
            Assert.Empty(pipeline.Drawn);
        }

        [Fact]
        public void ProfileBuilderExtrudesOneClosedProfilePerLength()
        {
            RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
            // Offset 150 spaces the profiles along Y; bottom 88, gap, solid and top 32 by default.
            // 300: parts 88 | 32 32 32 32 32 | 52, void 2 merges the 2nd to 4th: 88 | 32 | 96 | 32 | 52
            // 400: parts 88 | 32 x 7 | 88, void 2 gives 88 | 32 | 96 | 32 | 32 | 32 | 88
            // faces: 8 walls per solid part, 8 walls and 2 slot caps per gap part, 3 + 3 end caps
            var c = Place(new ProfileBuilderComponent(), Section(), new Point3d(0, 0, 0), new[] { 300.0, 400.0 }, 150.0,
                null, null, null, null, new[] { 2 });
            // Profile i starts at Y = 150 × (i + 1) and reaches up to its length in Z. The face
            // counts follow the rule in the comment above: 5 × 8 + 2 × 2 + 6 = 50 for 300, and 7 ×
            // 8 + 3 × 2 + 6 = 68 for 400.
            var meshes = c.Params.Output[0].VolatileData.AllData(true).Cast<GH_Mesh>().Select(g => g.Value).ToList();
            Assert.Equal(new[] { 50, 68 }, meshes.Select(m => m.Faces.Count));
            Assert.Equal(new[] { "0,150,0 - 30,152,300", "0,300,0 - 30,302,400" }, meshes.Select(m => m.GetBoundingBox(true).ToString()));
            Assert.Equal(new[] { new Point3d(0, 150, 0), new Point3d(0, 300, 0) }, c.Params.Output[1].VolatileData.AllData(true).Cast<GH_Point>().Select(g => g.Value));
            Assert.Equal(new[] { true, true }, c.Params.Output[2].VolatileData.AllData(true).Cast<GH_Boolean>().Select(g => g.Value));
        }

        /// <summary>
        /// A straight 2000 wall with default properties, built as in the construct tests: one
        /// column of three panels.
        /// </summary>
        static Kernel TwoPointLine()
        {
            var k = new Kernel();
            return k.Build(k.AddRedLine(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0))));
        }

        [Fact]
        public void CustomPanelPreviewShadesLabelsAndDrawsHolesOfEachPanel()
        {
            var k = TwoPointLine();
            // The panels go in as a list; the colour is a single item.
            var c = Place(new CustomPanelPreviewComponent(), k.Panels.Select(p => new PanelGoo(p)).ToList(), Color.Orange);
            var pipeline = new DisplayPipeline();
            c.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
            c.DrawViewportWires(new GH_PreviewArgs(pipeline));
            var drawn = pipeline.Drawn.ToLookup(d => d.Kind);
            Assert.Equal(k.Panels.Select(p => Color.Orange.ToArgb()), drawn["MeshShaded"].Select(d => d.Color.ToArgb()));
            // panels 2000 long (not under 500): ID and material on two lines
            Assert.Equal(k.Panels.Select(p => p.ID + "\n(" + p.Material.Name + ")"), drawn["3dText"].Select(d => d.Text));
            // The expected counts are one Line per unwelded mesh edge and one Circle per hole,
            // summed over all panels.
            Assert.Equal(k.Panels.Sum(p => Utils.GetUnweldedEdges(p.Mesh).Count), drawn["Line"].Count());
            Assert.Equal(k.Panels.Sum(p => p.GetAllHoles().Count), drawn["Circle"].Count());
            // the viewport is told the panels' extent
            var box = BoundingBox.Empty;
            foreach (var p in k.Panels) box.Union(p.Mesh.GetBoundingBox(false));
            Assert.True(box.IsValid);
            Assert.Equal(box.ToString(), c.ClippingBox.ToString());
        }

        [Fact]
        public void TextOnViewportDrawsTheKernelsSupportTable()
        {
            var k = TwoPointLine();
            var tables = k.Tables;
            // Every table row becomes one row of cells, whichever table it comes from.
            int rows = tables.Sum(t => t.Rows.Count);
            foreach (var compact in new[] { false, true })
            {
                var pipeline = new DisplayPipeline();
                // The support table is the first input and the compact flag the fourth; the two
                // inputs between them stay empty.
                Place(new TextOnViewportComponent(), k.SupportTable, null, null, compact).DrawViewportWires(new GH_PreviewArgs(pipeline));
                // header band 5 + 14 + 5 high at y 30, body band under it, then the title and the cells
                Assert.Matches("^0,30 \\d+x24 fill d2000000$", pipeline.Drawn[0].Text);
                Assert.Matches("^0,54 \\d+x\\d+ fill 64000000$", pipeline.Drawn[1].Text);
                var texts = pipeline.Drawn.Skip(2).ToList();
                Assert.Equal(compact ? "ПОДСИСТЕМА" : "ЭЛЕМЕНТЫ ПОДСИСТЕМЫ", texts[0].Text);
                // ID, Name, Value, Units per row; Compact drops Name
                Assert.Equal(1 + rows * (compact ? 3 : 4), texts.Count);
                // names in their table's colour
                if (!compact)
                    Assert.Equal(new[] { "#BA5156", "#E5CB7C" }.Select(h => ColorTranslator.FromHtml(h).ToArgb()),
                        new[] { 0, 1 }.Select(t => texts.First(x => x.Text == (string)tables[t].Rows[0]["Name"]).Color.ToArgb()));
            }

            // nine unnamed tables: the eight colours start again with the ninth
            var nine = Enumerable.Range(0, 9).Select(t => tables[t % tables.Count]).ToList();
            // The nine tables are passed as a JSON string. Table 8 gets colour 8 mod 8 = 0, which
            // is #BA5156. Its first row's name also appears earlier, because nine[8] is tables[3],
            // so Last picks out the ninth table's cell.
            var all = new DisplayPipeline();
            Place(new TextOnViewportComponent(), JsonConvert.SerializeObject(nine), null, null, false).DrawViewportWires(new GH_PreviewArgs(all));
            Assert.Equal(ColorTranslator.FromHtml("#BA5156").ToArgb(), all.Drawn.Last(x => x.Text == (string)nine[8].Rows[0]["Name"]).Color.ToArgb());

            // no tables: the header, the empty body and the title
            var none = new DisplayPipeline();
            // "[]" deserialises to no tables, so the body band holds no rows and the title is the
            // final text drawn.
            Place(new TextOnViewportComponent(), "[]", null, null, false).DrawViewportWires(new GH_PreviewArgs(none));
            Assert.Equal("ПОДСИСТЕМА", none.Drawn.Last().Text);
        }
    }
}
