/*
 * Tests the panel components and the panel goo and parameter on panels that a Kernel builds. It
 * uses a straight 2000-long line and an L-shaped polyline, both added without a Properties string.
 * Build adds and builds both curves, and Both takes the first panel together with the first corner
 * panel. Solve places a component, feeds the given items, solves and requires no errors. Out
 * returns each output item's ScriptVariable, so values compare directly with Panel fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.GH;
using EvroNo.GH.Display;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// The panel jobs on panels that the kernel builds from a two-point red line (a flat panel)
    /// and from an L-shaped one (a corner panel), and once with no panel connected.
    /// </summary>
    public class PanelJobsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own Kernel and
        /// Grasshopper document.
        /// </summary>
        Kernel k = new Kernel();
        Guid line, corner;
        GH_Document doc = new GH_Document();

        Kernel Build()
        {
            line = k.AddRedLine(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
            // The bend at (2000, 3000) is what gives this system a corner panel.
            corner = k.AddRedLine(new Polyline(new[] { new Point3d(0, 3000, 0), new Point3d(2000, 3000, 0), new Point3d(2000, 5000, 0) }).ToPolylineCurve());
            return k.Build(line, corner);
        }

        /// <summary>
        /// First() is a panel of the straight line's system, because Panels keeps the order of the
        /// ids given to Build.
        /// </summary>
        Panel[] Both => new[] { k.Panels.First(), k.Panels.First(p => p.Type == PanelType.Corner) };

        // Places the component, gives each input its item (null: nothing) and solves.
        T Solve<T>(T c, params object[] inputs) where T : GH_Component
        {
            doc.AddObject(c, false);
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] != null) c.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
            doc.NewSolution(false);
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            return c;
        }

        static List<object> Out(GH_Component c, int i) => c.Params.Output[i].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();

        /// <summary>
        /// Used for runs with no item input: the component must warn and leave every output empty.
        /// </summary>
        static void AssertWarnsAndSetsNothing(GH_Component c)
        {
            Assert.NotEmpty(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.All(c.Params.Output, p => Assert.Equal(0, p.VolatileDataCount));
        }

        [Fact]
        public void PanelGooCastsAndPreviews()
        {
            Build();
            foreach (var panel in Both)
            {
                var goo = new PanelGoo(panel);
                // 501 is the material a panel gets when its line has no Properties, as the last
                // test checks.
                Assert.Equal($"Panel {panel.ID} (501) {panel.Position.System}", goo.ToString());
                Assert.True(goo.CastTo(out GH_Curve curve));
                Assert.Equal(panel.Length, curve.Value.GetLength(), 6);
                Assert.True(goo.CastTo(out GH_Number area));
                // The number cast is Length × Height scaled by 1e-6; for example, 1000 × 2800
                // gives 2.8.
                Assert.Equal(panel.Length * panel.Height / 1e6, area.Value, 9);
                Assert.True(goo.CastTo(out GH_Brep brep));
                // The brep's vertical extent equals the panel height.
                Assert.Equal(panel.Height, brep.Value.GetBoundingBox(true).Diagonal.Z, 6);
                Assert.True(goo.CastTo(out GH_Surface surface) && surface.Value != null);
                // The mesh cast hands back the panel's own Mesh object.
                Assert.True(goo.CastTo(out GH_Mesh mesh) && mesh.Value == panel.Mesh);

                var param = new PanelParameter();
                param.AddVolatileData(new GH_Path(0), 0, goo);
                // The pipeline records each draw call in Drawn, with its kind and any text.
                var pipeline = new DisplayPipeline();
                param.DrawViewportWires(new GH_PreviewArgs(pipeline));
                param.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
                // Wires draw one line per unwelded mesh edge plus a label that starts with the
                // panel ID; meshes draw one points call and one shaded mesh.
                Assert.Equal(Utils.GetUnweldedEdges(panel.Mesh).Count, pipeline.Drawn.Count(r => r.Kind == "Line"));
                Assert.Contains(pipeline.Drawn, r => r.Text != null && r.Text.StartsWith(panel.ID));
                Assert.Single(pipeline.Drawn, r => r.Kind == "Points");
                Assert.Single(pipeline.Drawn, r => r.Kind == "MeshShaded");
            }

            // An empty panel has no mesh, and its preview draws nothing.
            var empty = new PanelParameter();
            // A default PanelGoo holds no panel.
            empty.AddVolatileData(new GH_Path(0), 0, new PanelGoo());
            var blank = new DisplayPipeline();
            empty.DrawViewportWires(new GH_PreviewArgs(blank));
            empty.DrawViewportMeshes(new GH_PreviewArgs(blank));
            Assert.Empty(blank.Drawn);
        }

        [Fact]
        public void DeconstructPanelGivesPanelData()
        {
            Build();
            foreach (var panel in Both)
            {
                var c = Solve(new DeconstructPanelComponent(), new PanelGoo(panel));
                var holes = panel.Hooks.SelectMany(h => h.Holes).ToList();
                Assert.NotEmpty(holes);
                // Outputs 0–2 are ID, PolyGuid and type; 5, 6 and 11 are length, height and
                // material; 7 holds the hooks; 8–10 describe every hole of every hook in order.
                Assert.Equal(new object[] { panel.ID, panel.PolyGuid, panel.Type.ToString() }, new[] { 0, 1, 2 }.Select(i => Out(c, i).Single()));
                Assert.Equal(new object[] { panel.Length, panel.Height, "501" }, new[] { 5, 6, 11 }.Select(i => Out(c, i).Single()));
                Assert.Equal(panel.Hooks.Count, Out(c, 7).Count);
                Assert.Equal(holes.Select(h => h.Name), Out(c, 8).Select(s => ((string)s).Split('\n')[0]));
                // Hole planes sit at the CNC position with z set to 0.
                Assert.Equal(holes.Select(h => new Point3d(h.CNCPosition.X, h.CNCPosition.Y, 0)), Out(c, 9).Select(p => ((Plane)p).Origin));
                Assert.Equal(holes.Select(h => h.Diameter), Out(c, 10).Cast<double>());
            }
            Assert.Equal(new[] { line.ToString(), corner.ToString() }, Both.Select(p => p.PolyGuid));
            // Run with no panel input.
            AssertWarnsAndSetsNothing(Solve(new DeconstructPanelComponent()));
        }

        [Fact]
        public void DeconstructHookReadsDeconstructPanelHooks()
        {
            Build();
            foreach (var panel in Both)
            {
                // Hooks taken from the panel output are fed as one list, so they pass between the
                // two components unchanged.
                var hooks = Solve(new DeconstructPanelComponent(), new PanelGoo(panel)).Params.Output[7].VolatileData.AllData(true).ToList();
                var c = new DeconstructHookComponent();
                c.Params.Input[0].AddVolatileDataList(new GH_Path(0), hooks);
                Solve(c);
                Assert.Equal(panel.Hooks.Select(h => h.Plane), Out(c, 0).Cast<Plane>());
                Assert.Equal(panel.Hooks.Select(h => h.Side.ToString()), Out(c, 1).Cast<string>());
            }
            AssertWarnsAndSetsNothing(Solve(new DeconstructHookComponent()));
        }

        [Fact]
        public void PanelInfoGivesText()
        {
            Build();
            foreach (var panel in Both)
            {
                var c = Solve(new PanelInfoComponent(), new PanelGoo(panel));
                // Length and height come out as their ToString text.
                Assert.Equal(new object[] { panel.ID, panel.PolyGuid, "501", panel.Length.ToString(), panel.Height.ToString() },
                    Enumerable.Range(0, 5).Select(i => Out(c, i).Single()));
            }
            AssertWarnsAndSetsNothing(Solve(new PanelInfoComponent()));
        }

        [Fact]
        public void SetPanelMaterialRebuildsThePanelInTheNewMaterial()
        {
            Build();
            var before = k.Doc.Objects.FindId(line).Attributes.GetUserString("Properties");
            // With no panel, the component warns and the line's Properties string stays as it was.
            AssertWarnsAndSetsNothing(Solve(new SetPanelMaterialComponent(), null, "401", true));
            Assert.Equal(before, k.Doc.Objects.FindId(line).Attributes.GetUserString("Properties"));

            var ids = Both.Select(p => p.ID).ToList();
            foreach (var panel in Both)
                Solve(new SetPanelMaterialComponent(), new PanelGoo(panel), "401", true);
            // Build appends to Systems, so the old systems are cleared before rebuilding from the
            // updated document.
            k.Systems.Clear();
            k.Build(line, corner);
            // After rebuilding, exactly the two changed panels are in 401 and keep their IDs.
            Assert.Equal(ids, k.Panels.Where(p => p.Material.Name == "401").Select(p => p.ID));
            // Every other panel stays in 501.
            Assert.Equal(k.Panels.Count - 2, k.Panels.Count(p => p.Material.Name == "501"));
        }
    }
}
