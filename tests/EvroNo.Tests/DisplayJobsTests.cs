using System.Drawing;
using System.Linq;
using EvroNo.GH.Display;
using EvroNo.GH.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;

namespace EvroNo.Tests
{
    public class DisplayJobsTests
    {
        readonly ITestOutputHelper output;
        public DisplayJobsTests(ITestOutputHelper output) { this.output = output; }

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

        void Messages(GH_Component c)
        {
            foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                foreach (var m in c.RuntimeMessages(level)) output.WriteLine($"{level}: {m}");
        }

        [Fact]
        public void SetDisplaySettingsExplore()
        {
            var doc = RhinoDoc.CreateHeadless(null);
            RhinoDoc.ActiveDoc = doc;
            var id = doc.Objects.AddCurve(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)), null);
            var c = Place(new SetDisplaySettingsComponent(), null, true);
            Messages(c);
            output.WriteLine($"active {doc.Views.ActiveView.MainViewport.Name}");
            c = Place(new SetDisplaySettingsComponent(), new[] { id.ToString() }, true);
            Messages(c);
            foreach (var v in doc.Views)
                output.WriteLine($"{v.MainViewport.Name} active={v == doc.Views.ActiveView} max={v.Maximized} cplane={v.MainViewport.GetConstructionPlane().Name} grid={v.MainViewport.ConstructionGridVisible} mode={v.MainViewport.DisplayMode.EnglishName}");
            var r = DisplayModeDescription.FindByName("Rendered").DisplayAttributes;
            output.WriteLine($"{r.FillMode} {r.ViewSpecificAttributes.DrawGrid} {r.MeshSpecificAttributes.ShowMeshWires}");
        }

        static Mesh Section()
        {
            // three unwelded 10 x 2 quads in a row: white, black (the slot), white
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
        public void PreviewTestExplore()
        {
            RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
            var c = Place(new ColorMeshComponent(), Section(), Color.Red);
            Messages(c);
            var pipe = new DisplayPipeline();
            c.DrawViewportMeshes(new GH_PreviewArgs(pipe)); c.DrawViewportWires(new GH_PreviewArgs(pipe));
            output.WriteLine($"drawn {pipe.Drawn.Count} capable {c.IsPreviewCapable}");
            c = Place(new ColorMeshComponent(), null, Color.Red);
            Messages(c);
        }

        [Fact]
        public void ProfileBuilderExplore()
        {
            RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
            var c = Place(new ProfileBuilderComponent(), Section(), new Point3d(0, 0, 0), new[] { 300.0, 400.0 }, 150.0, null, null, null, null, new[] { 2 });
            Messages(c);
            foreach (var o in c.Params.Output)
                foreach (var path in o.VolatileData.Paths)
                    foreach (var g in o.VolatileData.get_Branch(path))
                        output.WriteLine($"{o.NickName} {path} {g} {(g is GH_Mesh gm ? gm.Value.Faces.Count + " faces " + gm.Value.GetBoundingBox(true) : "")}");
            c = Place(new ProfileBuilderComponent(), Section(), new Point3d(0, 0, 0), null, 150.0, null, null, null, null, new[] { 2 });
            Messages(c);
        }
    }
}
