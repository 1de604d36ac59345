/*
 * These tests run the Grasshopper drawing components against one built model. The components
 * covered are the elevation and floor-plan exporters, floor-plan construction, elevation
 * deconstruction, and the elevation parameter and preview. The Built fixture adds a 2000-long red
 * line and a 3000 x 2000 rectangle to a Kernel and builds both once, and every test reads the
 * resulting elevations, panels and document. Solve puts a component into a fresh GH_Document,
 * feeds each non-null input list on path {0} and runs one solution. CommandLine captures console
 * text during a run, and On picks objects out of a written 3dm by walking nested layer names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using EvroNo.GH;
using EvroNo.GH.Export;
using EvroNo.GH.Preview;
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// The drawing jobs on what the kernel builds from a two-point red line (2000 long) and a closed
    /// 3000 x 2000 rectangle, handed on as ConstructPanels hands them.
    /// </summary>
    public class DrawingJobsTests : IClassFixture<DrawingJobsTests.Built>
    {
        /// <summary>
        /// xUnit creates this fixture once for the whole class and hands the same instance to every
        /// test, so anything a test bakes into K.Doc stays there for the tests that run after it.
        /// </summary>
        public class Built
        {
            public Kernel K = new Kernel();
            public Built()
            {
                var line = K.AddRedLine(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
                var rectangle = K.AddRedLine(new Rectangle3d(Plane.WorldXY, 3000, 2000).ToPolyline().ToPolylineCurve());
                // Both ids go to a single Build, so the kernel holds two systems: index 0 for the
                // line and index 1 for the rectangle, the order the floor and axis checks below
                // rely on.
                K.Build(line, rectangle);
            }
        }

        readonly Kernel k;
        readonly Elevation[] elevations;
        public DrawingJobsTests(Built built)
        {
            k = built.K;
            // xUnit constructs the test class anew for each fact while the fixture is shared, so
            // every test sets the fixture's document as the active one again.
            RhinoDoc.ActiveDoc = k.Doc;
            // One Elevation per system, in the order of k.Systems, so elevations[0] belongs to the
            // line and elevations[1] to the rectangle.
            elevations = k.Systems.Select(s => s.Elevation).ToArray();
        }

        /// <summary>
        /// Input i receives inputs[i] as a list on path {0}; a null entry leaves that input empty,
        /// which is how the floor-plan test runs with no plans. The component has to belong to a
        /// document because OnPingDocument returns its owner, and NewSolution(false) solves without
        /// first expiring every object.
        /// </summary>
        static T Solve<T>(T component, params object[][] inputs) where T : GH_Component
        {
            new GH_Document().AddObject(component, false);
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] != null) component.Params.Input[i].AddVolatileDataList(new GH_Path(0), inputs[i]);
            component.OnPingDocument().NewSolution(false);
            return component;
        }

        /// <summary>
        /// Console.Out is swapped for a StringWriter while run executes and is restored in finally
        /// even if run throws; the text written in between is returned.
        /// </summary>
        static string CommandLine(Action run)
        {
            var text = new StringWriter();
            var console = Console.Out;
            Console.SetOut(text);
            try { run(); } finally { Console.SetOut(console); }
            return text.ToString();
        }

        /// <summary>
        /// Deletes any file left under this temp name by an earlier run, so a file found afterwards
        /// can only come from the run under test; File.Delete does nothing when the file is absent.
        /// </summary>
        static string Written(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            File.Delete(path);
            return path;
        }

        // The objects on the layer at this path of layer names.
        static List<GeometryBase> On(File3dm file, params string[] path)
        {
            // The fold starts from a null layer, so the first name is searched with Guid.Empty as
            // parent, among top-level layers; each later name is searched among the children of
            // the layer found before it. For example, ("Panels", "Marks", "ID") finds Panels, then
            // Marks under it, then ID under Marks.
            var layer = path.Aggregate((Rhino.DocObjects.Layer)null, (parent, name) => file.AllLayers.FindName(name, parent?.Id ?? Guid.Empty));
            // Only objects whose own layer index matches are returned, so sublayer contents are
            // left out; this is why Texts(On(file, "Panels")) yields just the axis numbers.
            return file.Objects.Where(o => o.Attributes.LayerIndex == layer.Index).Select(o => o.Geometry).ToList();
        }

        static IEnumerable<string> Texts(IEnumerable<GeometryBase> objects) =>
            objects.OfType<AnnotationBase>().Where(a => !(a is Dimension)).Select(a => a.PlainText);

        [Fact]
        public void ExportElevationsWritesCellsBandsDimensionsAxesAndProfileBlocks()
        {
            // Nothing may be written while the export switch is false, which the next two lines
            // check.
            var path = Written("DRADATOExportDWGTest.3dm");
            Solve(new ExportElevationsComponent(), elevations, new object[] { false });
            Assert.False(File.Exists(path));

            // The true run writes the file; its command-line text is captured and discarded.
            CommandLine(() => Solve(new ExportElevationsComponent(), elevations, new object[] { true }));
            var file = File3dm.Read(path);
            var cells = elevations.SelectMany(e => e.Cells).ToList();
            // 33 cells over both elevations.
            Assert.Equal(33, cells.Count);
            // Each cell's ID mark appears in cell order.
            Assert.Equal(cells.Select(c => c.ID), Texts(On(file, "Panels", "Marks", "ID")));
            // Every cell is marked with material 501.
            Assert.Equal(Enumerable.Repeat("501", 33), Texts(On(file, "Panels", "Marks", "Material")));
            Assert.Equal(33, On(file, "Panels", "Hatches", "HatchType501").OfType<Hatch>().Count());
            Assert.Equal(33, On(file, "Panels", "Boundaries").Count);
            // The line's bands lie 50..250 under it and 200..400 over its 2800; the rectangle's
            // elevation is stacked 2800 + 1000 higher.
            var floor = On(file, "Floor", "Boundaries").Select(c => c.GetBoundingBox(true)).ToList();
            var ceiling = On(file, "Ceiling", "Boundaries").Select(c => c.GetBoundingBox(true)).ToList();
            // Worked through: the line's floor band spans y = -250..-50 and its ceiling band spans
            // 2800 + 200 = 3000 to 2800 + 400 = 3200. The rectangle's base is 2800 + 1000 = 3800,
            // so its floor band starts at 3800 - 250 = 3550 and its ceiling band ends at 3800 +
            // 2800 + 400 = 7000.
            Assert.Equal(new BoundingBox(0, -250, 0, 2000, -50, 0), floor[0]);
            Assert.Equal(new BoundingBox(0, 3000, 0, 2000, 3200, 0), ceiling[0]);
            Assert.Equal(3550, floor[1].Min.Y, 6);
            Assert.Equal(7000, ceiling[1].Max.Y, 6);
            // The hatch count equals the four band boundaries checked above, split across the two
            // band layers.
            Assert.Equal(4, On(file, "Floor", "Hatches").Count + On(file, "Ceiling", "Hatches").Count);
            // Axis numbers (on the first layer) 430 over each elevation: axes 0 and 1 of the line,
            // 0..3 of the rectangle.
            var numbers = Texts(On(file, "Panels")).ToList();
            // Axis numbers are written 1-based and restart for each elevation.
            Assert.Equal(new[] { "1", "2", "1", "2", "3", "4" }, numbers);
            // The layer name is used as the export writes it.
            var dims = On(file, "Dimentions").OfType<LinearDimension>().ToList();
            // Heights: a chain from 0 to 2800 for each elevation; lengths: one per elevation interval
            // (after the template's own dimension).
            Assert.Equal(5600, dims.Where(d => Math.Abs(d.Plane.XAxis.Y - 1) < 1e-9).Sum(d => d.NumericValue), 6);
            // Horizontal dimensions after the first, rounded to 3 decimals so floating noise does
            // not break the comparison.
            Assert.Equal(elevations.SelectMany(e => e.XDimentions).Select(i => Math.Round(i.Length, 3)),
                dims.Where(d => Math.Abs(d.Plane.XAxis.X - 1) < 1e-9).Skip(1).Select(d => Math.Round(d.NumericValue, 3)));
            // One profile block per profile name, placed once per profile, with its fasteners.
            var profiles = elevations.SelectMany(e => e.SSElements.SelectMany(s => s.Value)).ToList();
            var block = file.AllInstanceDefinitions.FindName("2DF_" + profiles[0].Name);
            // The count of references to this one block equals the number of profiles in both
            // elevations, so every profile here uses the same 2DF_ block.
            Assert.Equal(profiles.Count, file.Objects.Select(o => o.Geometry).OfType<InstanceReferenceGeometry>().Count(r => r.ParentIdefId == block.Id));
            var fastener = file.AllInstanceDefinitions.FindName("2DF_" + profiles[0].Parameters.WallFasteningType);
            var fasteners = block.GetObjectIds().Select(id => file.Objects.FindId(id).Geometry).OfType<InstanceReferenceGeometry>().ToList();
            // Each fastener reference inside the profile block sits at its insertion Y, found by
            // applying its Xform to the origin; these Y values must match the profile's fastening
            // levels in the same order.
            Assert.Equal(profiles[0].GetFastLvlsByProfLength(), fasteners.Where(r => r.ParentIdefId == fastener.Id).Select(r => (r.Xform * Point3d.Origin).Y));
            Assert.NotEmpty(fasteners);

            // A parameterless Elevation has no lists; the export's failure text reaches the
            // command line.
            var failure = CommandLine(() => Solve(new ExportElevationsComponent(), new object[] { new Elevation() }, new object[] { true }));
            Assert.Contains("Ошибка экспорта: ", failure);
        }

        [Fact]
        public void ExportFloorPlanWritesOutlinesHatchesDimensionsAndProfiles()
        {
            var path = Written("DRADATOExportFloorPlan.3dm");
            var plans = k.Systems.Select(s => s.FloorPlan).ToArray();
            // With no plans supplied, nothing is written even though the switch is true.
            Solve(new ExportFloorPlanComponent(), null, new object[] { true });
            Assert.False(File.Exists(path));

            CommandLine(() => Solve(new ExportFloorPlanComponent(), plans, new object[] { true }));
            var file = File3dm.Read(path);
            // 1 panel on the line, 10 around the rectangle (6 straight, 4 round corners).
            var outlines = On(file, "Panels").OfType<Curve>().ToList();
            // The 11 outlines are 1 panel on the line and 10 around the rectangle, as the comment
            // above says; all of them are closed.
            Assert.Equal(11, outlines.Count);
            Assert.All(outlines, o => Assert.True(o.IsClosed));
            var box = outlines[0].GetBoundingBox(true);
            Assert.Equal(2000, box.Max.X - box.Min.X, 6);
            // The first outline is the line's straight panel: 2000 long and 16.6 deep.
            Assert.Equal(16.6, box.Max.Y - box.Min.Y, 6);
            // The pattern is looked up by name because its index depends on the order of the
            // file's pattern table.
            int ansi34 = file.AllHatchPatterns.FindName("ANSI34").Index;
            Assert.Equal(11, On(file, "Panels", "Hatches").OfType<Hatch>().Count(h => h.PatternIndex == ansi34));
            var dims = On(file, "Dimentions");
            // Only straight projections receive linear dimensions; round corners are checked by
            // the radial count below.
            var straight = plans.SelectMany(p => p.PanelProjections).Where(p => p.BendType == EvroNo.Kernel.Segments.BendType.Straight);
            // The first linear dimension on the layer is skipped; the rest follow the straight
            // panels in order, rounded to 3 decimals.
            Assert.Equal(straight.Select(p => Math.Round(p.Curve.GetLength(), 3)),
                dims.OfType<LinearDimension>().Skip(1).Select(d => Math.Round(d.NumericValue, 3)));
            // One radial dimension per round corner of the rectangle.
            Assert.Equal(4, dims.OfType<RadialDimension>().Count());
            // Every profile below 1200 placed as its 2DT block, built from the profile section and a hatch.
            var profiles = plans.SelectMany(p => p.VerticalProfiles).ToList();
            var block = file.AllInstanceDefinitions.FindName("2DT_" + profiles[0].Name);
            // The 2DT block holds two objects: the profile section and its hatch.
            Assert.Equal(2, block.GetObjectIds().Length);
            var placed = file.Objects.Select(o => o.Geometry).OfType<InstanceReferenceGeometry>().Where(r => r.ParentIdefId == block.Id).ToList();
            // Each placed reference's insertion point equals the profile's Position3D origin
            // flattened to z = 0, in profile order.
            Assert.Equal(profiles.Select(p => new Point3d(p.Position3D.OriginX, p.Position3D.OriginY, 0)), placed.Select(r => r.Xform * Point3d.Origin));
        }

        [Fact]
        public void ConstructFloorPlaneCutsPanelsAt1200AndBakesOneGroup()
        {
            var panels = k.Panels.Select(p => (object)new PanelGoo(p)).ToArray();
            // Without baking, the curves are still computed but no group appears in the document.
            Assert.Equal(11, Solve(new ConstructFloorPlaneComponent(), panels, new object[] { false }).Curves.Count);
            Assert.Null(k.Doc.Groups.FindName("WPSCPlanGroup"));

            ConstructFloorPlaneComponent plan = null;
            // The plan is solved and baked twice in a row; the group count at the end shows what
            // repeated bakes leave in the document.
            for (int bake = 0; bake < 2; bake++)
                plan = Solve(new ConstructFloorPlaneComponent(), panels, new object[] { true });
            // The panels spanning 1200: the line's middle one and the rectangle's ten; each round
            // corner panel adds two straight ends and one radius.
            Assert.Equal(11, plan.Curves.Count);
            Assert.Equal(11, plan.Hatches.Count);
            // 1 + 6 + 4 * 2 = 15 linear dimensions: the line's panel, the six straight panels, and
            // two straight ends for each of the four corners.
            Assert.Equal(1 + 6 + 4 * 2, plan.LinearDimensions.Count);
            Assert.Equal(4, plan.RadialDimensions.Count);
            var style = k.Doc.DimStyles.FindName("WPSC_FloorDimStyle");
            Assert.All(plan.LinearDimensions, d => Assert.Equal(style.Id, d.DimensionStyleId));
            // The first linear dimension belongs to the line's 2000 panel.
            Assert.Equal(2000, plan.LinearDimensions[0].NumericValue, 6);
            var group = k.Doc.Groups.FindName("WPSCPlanGroup");
            // The count is 11 curves + 11 hatches + 15 linear + 4 radial = 41, one bake's worth
            // even after baking twice.
            Assert.Equal(41, k.Doc.Objects.FindByGroup(group.Index).Length);
        }

        [Fact]
        public void ConstructFloorPlaneLeavesOutAnOutlineThatCannotBeOffset()
        {
            // A corner radius of 10 under panels 16.6 thick: the corner's outline cannot be offset
            // inwards, so only the two straight panels get an outline and a hatch.
            var corner = new Kernel();
            // The corner kernel is built from an L-shaped line with explicit properties: radius 10
            // under a thickness of 16.6.
            corner.Build(corner.AddRedLine(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(2000, 0, 0), new Point3d(2000, 2000, 0) }),
                "{\"Height\":2800,\"vSizes\":[891,1220,594],\"Seam\":10,\"Plinth\":45,\"Cornice\":30,\"Thickness\":16.6,\"RCornerParam\":{\"Radius\":10,\"Tail\":19}}"));
            var plan = Solve(new ConstructFloorPlaneComponent(), corner.Panels.Select(p => (object)new PanelGoo(p)).ToArray(), new object[] { false });
            // Leaving the corner out raises no error message.
            Assert.Empty(plan.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(2, plan.Curves.Count);
            Assert.Equal(2, plan.Hatches.Count);
        }

        [Fact]
        public void DeconstructElevationGivesCellsAxesProfilesFloorAndCeiling()
        {
            // With no input, output 0 stays empty.
            var none = Solve(new DeconstructUnrollGrid());
            Assert.Equal(0, none.Params.Output[0].VolatileDataCount);

            var component = new DeconstructUnrollGrid();
            new GH_Document().AddObject(component, false);
            // Each elevation goes on its own branch {i}, so every output is nested under the
            // elevation index first.
            for (int i = 0; i < elevations.Length; i++)
                component.Params.Input[0].AddVolatileData(new GH_Path(i), 0, elevations[i]);
            component.OnPingDocument().NewSolution(false);
            // Out reads one branch of one output, addressed by the given path numbers.
            IList<IGH_Goo> Out(int output, params int[] path) => component.Params.Output[output].VolatileData.get_Branch(new GH_Path(path)).Cast<IGH_Goo>().ToList();

            var cell = elevations[0].Cells[0];
            // Output 0 at {0;0} holds the first cell's boundary rectangle.
            Assert.Equal(cell.Boundary, ((GH_Rectangle)Out(0, 0, 0)[0]).Value);
            // Output 10 gives the cell label as "ID (material)".
            Assert.Equal($"{cell.ID} (501)", Out(10, 0, 0)[0].ToString());
            // Branch {1;29} exists and {1;30} does not, so the rectangle's cells end at index 29.
            Assert.Single(Out(0, 1, 29));
            Assert.Null(component.Params.Output[0].VolatileData.get_Branch(new GH_Path(1, 30)));
            // The line's axes 0;0;0;0, 0;0;0;1 and 1;1;0;0 number 0 and 1 at indices 0 and 2.
            Assert.Equal(new[] { "0", "2" }, Out(4, 0).Select(n => n.ToString()));
            // Output 8 gives each elevation's height, 2800.
            Assert.Equal(new[] { "2800", "2800" }, new[] { Out(8, 0)[0].ToString(), Out(8, 1)[0].ToString() });
            // Output 11 is the floor line at y = 0 and output 12 the ceiling line at y = 2800,
            // both spanning the line's 2000.
            Assert.Equal(new Line(0, 0, 0, 2000, 0, 0), ((GH_Line)Out(11, 0)[0]).Value);
            Assert.Equal(new Line(0, 2800, 0, 2000, 2800, 0), ((GH_Line)Out(12, 0)[0]).Value);
            // A profile's section stands on its axis at its 2D position.
            var axis = elevations[0].Axis[0];
            var profile = elevations[0].SSElements[0].Value[0];
            Assert.Equal(profile.Name, Out(5, 0, 0)[0].ToString());
            var section = ((GH_Curve)Out(7, 0, 0, 0)[0]).Value.GetBoundingBox(true);
            // The section's horizontal centre must equal the axis plane's point at the profile's
            // 2D position.
            Assert.Equal(axis.Plane.PointAt(profile.Position2D.X, profile.Position2D.Y).X, (section.Min.X + section.Max.X) / 2, 6);
            // The section's bottom sits at the profile's 2D Y.
            Assert.Equal(profile.Position2D.Y, section.Min.Y, 6);
        }

        [Fact]
        public void ElevationParameterTakesAnEmptyElevation()
        {
            // A fresh goo holds an Elevation without lists: it copies, has no bounds, casts to no
            // count and previews nothing.
            var goo = new ElevationGoo();
            // Duplicating keeps Cells null.
            Assert.Null(((ElevationGoo)goo.Duplicate()).Value.Cells);
            Assert.False(goo.GetBoundingBox(Transform.Identity).IsValid);
            // The cast reports success but yields no number.
            Assert.True(goo.CastTo(out GH_Number count));
            Assert.Null(count);

            var param = new ElevationParameter();
            param.AddVolatileData(new GH_Path(0), 0, goo);
            // With only an empty goo, the parameter has no valid clipping box.
            Assert.False(param.ClippingBox.IsValid);
            var pipeline = new DisplayPipeline();
            param.DrawViewportWires(new GH_PreviewArgs(pipeline));
            Assert.Empty(pipeline.Drawn);
        }

        [Fact]
        public void ElevationPreviewDrawsCellsWithIdsAndWidths()
        {
            // With no input, the preview draws nothing.
            var none = Solve(new ElevationPreviewComponent());
            var nothing = new DisplayPipeline();
            none.DrawViewportWires(new GH_PreviewArgs(nothing));
            Assert.Empty(nothing.Drawn);

            var preview = Solve(new ElevationPreviewComponent(), elevations);
            var pipeline = new DisplayPipeline();
            preview.DrawViewportWires(new GH_PreviewArgs(pipeline));
            var cells = elevations.SelectMany(e => e.Cells).ToList();
            // Each cell outline is drawn once in red.
            Assert.Equal(cells.Count, pipeline.Drawn.Count(r => r.Kind == "Curve" && r.Color.ToArgb() == System.Drawing.Color.Red.ToArgb()));
            Assert.Equal(cells.Select(c => c.ID), pipeline.Drawn.Where(r => r.Kind == "3dText").Select(r => r.Text));
            // Each annotation reads "LinearDimension " plus the cell length with at most two
            // decimals in invariant culture, so 2000.00 prints as "2000".
            Assert.Equal(cells.Select(c => "LinearDimension " + c.Length.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)), pipeline.Drawn.Where(r => r.Kind == "Annotation").Select(r => r.Text));
            Assert.Equal("LinearDimension 2000", pipeline.Drawn.First(r => r.Kind == "Annotation").Text);
            Assert.Empty(preview.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            // A selected entry may be the panel id alone, without a prefix.
            var selected = Solve(new ElevationPreviewComponent(), elevations, new object[] { "Panel " + cells[0].ID, cells[1].ID });
            var withSelected = new DisplayPipeline();
            selected.DrawViewportWires(new GH_PreviewArgs(withSelected));
            Assert.Equal(cells.Select(c => c.ID), withSelected.Drawn.Where(r => r.Kind == "3dText").Select(r => r.Text));
        }
    }
}
