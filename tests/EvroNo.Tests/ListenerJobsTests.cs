/*
 * Tests the listener and utility Grasshopper components against a Kernel document holding two red
 * lines, whose ids are listed in the document string RedLineGuids. Place adds a component to a
 * Grasshopper document, feeds its inputs one by one through SetInput and solves. Out reads an
 * output back as strings, and Idle lets the host process pending work. Each listener test ends by
 * setting the first input to false, which switches the listener off.
 */
using System;
using System.IO;
using System.Linq;
using EvroNo.GH;
using EvroNo.GH.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// The listeners on a model with two registered red lines: each change the listener follows is
    /// read back after the host goes idle (one pass for the listener, one for the solution).
    /// </summary>
    public class ListenerJobsTests
    {
        readonly GH_Document gh = new GH_Document();
        readonly Kernel k = new Kernel();
        readonly Guid a, b;

        public ListenerJobsTests()
        {
            a = k.AddRedLine(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)), "{\"Height\":2800,\"Seam\":10}");
            b = k.AddRedLine(new LineCurve(new Point3d(0, 1000, 0), new Point3d(3000, 1000, 0)), "{\"Height\":2800,\"Seam\":12}");
            // The comma-joined id list that the text listener reads and filters.
            k.Doc.Strings.SetString("RedLineGuids", a + "," + b);
        }

        T Place<T>(T c, params object[] inputs) where T : GH_Component
        {
            gh.AddObject(c, false);
            for (int i = 0; i < inputs.Length; i++) SetInput(c, i, inputs[i]);
            gh.NewSolution(false);
            return c;
        }
        /// <summary>
        /// Replaces the input with a single item at path {0}, then expires and re-solves the
        /// component so that the new value takes effect before the next assertion.
        /// </summary>
        void SetInput(GH_Component c, int i, object value)
        {
            c.Params.Input[i].ClearData();
            c.Params.Input[i].AddVolatileData(new GH_Path(0), 0, value);
            c.ExpireSolution(false);
            gh.NewSolution(false);
        }
        /// <summary>
        /// Flattens every branch in order and turns each item into its display text.
        /// </summary>
        static string[] Out(GH_Component c, int i = 0) => c.Params.Output[i].VolatileData.AllData(true).Select(g => g.ToString()).ToArray();
        static void Idle() { RhinoApp.RaiseIdle(); RhinoApp.RaiseIdle(); }

        [Fact]
        public void DocTextListenerKeepsListedLinesThatStillExist()
        {
            var c = Place(new DocTextListenerComponent(), true);
            Idle();
            Assert.Equal(new[] { a.ToString(), b.ToString() }, Out(c));

            // RedLineGuids still lists b, so after an unrelated string change the output drops b
            // only because the object is gone from the document.
            k.Doc.Objects.Delete(b, true);
            k.Doc.Strings.SetString("ProjectInfo", "Stage", "R");
            Idle();
            Assert.Equal(new[] { a.ToString() }, Out(c));

            // GuidRemover leaves an empty string when it removes the last line.
            k.Doc.Strings.SetString("RedLineGuids", "");
            Idle();
            Assert.Empty(Out(c));

            // A list saved with a trailing comma.
            k.Doc.Strings.SetString("RedLineGuids", a + ",");
            Idle();
            Assert.Equal(new[] { a.ToString() }, Out(c));
            // Switches the listener off so that it stops following the document.
            SetInput(c, 0, false);
        }

        [Fact]
        public void RedLineListenerSharesValuesOfSelectedLines()
        {
            var c = Place(new RedLineListenerComponent(), true);
            k.Doc.Objects.Select(a, true);
            k.Doc.Objects.Select(b, true);
            Idle();
            Assert.Equal(new[] { a.ToString(), b.ToString() }, Out(c, 0));
            // Both lines are 2800 high, so the height is shown; their seams differ (10 and 12), so
            // the seam output is "*".
            Assert.Equal(new[] { "2800.00", "*" }, new[] { Out(c, 1)[0], Out(c, 2)[0] });
            Assert.Equal(new[] { "891", "1220", "594", "0" }, Out(c, 3));

            k.Doc.Objects.Select(b, false);
            Idle();
            // With only a selected, the output shows a's own seam of 10.
            Assert.Equal(new[] { a.ToString(), "2800.00", "10.00" }, new[] { Out(c, 0).Single(), Out(c, 1)[0], Out(c, 2)[0] });

            k.Doc.Objects.UnselectAll();
            Idle();
            Assert.Empty(Out(c, 0));
            // With nothing selected, the height output falls back to "*".
            Assert.Equal("*", Out(c, 1)[0]);
            SetInput(c, 0, false);
        }

        [Fact]
        public void ProjParamListenerFollowsItsStringAndWritesTheDefault()
        {
            // Inputs are on/off, section, key and the default as a JSON list of Key/Value pairs;
            // an empty default is not valid JSON and raises this error.
            var bad = Place(new ProjParamListenerComponent(), true, "ProjectInfo", "Stage", "");
            Assert.Equal(new[] { "Ошибка JSON" }, bad.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            var c = Place(new ProjParamListenerComponent(), true, "ProjectInfo", "Stage", "[{\"Key\":\"Stage\",\"Value\":\"P\"}]");
            var site = Place(new ProjParamListenerComponent(), true, "Site", "Stage", "[{\"Key\":\"Stage\",\"Value\":\"Q\"}]");
            // The listener follows the ProjectInfo string it was given, so it outputs R.
            k.Doc.Strings.SetString("ProjectInfo", "Stage", "R");
            Idle();
            Assert.Equal(new[] { "R" }, Out(c));

            // A model without the parameter gets the default, and the listener outputs it.
            var doc = RhinoDoc.Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".3dm"), out _);
            Idle(); Idle();
            Assert.Equal("P", doc.Strings.GetValue("ProjectInfo", "Stage"));
            Assert.Equal(new[] { "P" }, Out(c));
            // Each listener reads and writes its own section.
            Assert.Equal("Q", doc.Strings.GetValue("Site", "Stage"));
            Assert.Equal(new[] { "Q" }, Out(site));
            SetInput(site, 0, false);

            // Switched off, it no longer follows the string.
            SetInput(c, 0, false);
            // c is switched off, so this change is not reflected and its output stays P.
            doc.Strings.SetString("ProjectInfo", "Stage", "W");
            Idle();
            Assert.Equal(new[] { "P" }, Out(c));
        }

        [Fact]
        public void SerializeKeyValListGivesKeyValuePairs()
        {
            var c = new SerializeKeyValListComponent();
            gh.AddObject(c, false);
            c.Params.Input[0].AddVolatileDataList(new GH_Path(0), new[] { "Stage:P", "Floor:3" });
            gh.NewSolution(false);
            // Each "Key:Value" item is split into one object, and the list keeps the input order.
            Assert.Equal(new[] { "[{\"Key\":\"Stage\",\"Value\":\"P\"},{\"Key\":\"Floor\",\"Value\":\"3\"}]" }, Out(c));
        }

        [Fact]
        public void GetCurveFromGuidGivesTheDocumentCurve()
        {
            // Given b's id as text, the output is b's curve, which ends at (3000, 1000, 0).
            var c = Place(new GetCurveFromGuidComponent(), b.ToString());
            var curve = ((GH_Curve)c.Params.Output[0].VolatileData.AllData(true).Single()).Value;
            Assert.Equal(new Point3d(3000, 1000, 0), curve.PointAtEnd);

            // Text that is not an id gives no curve and one error.
            SetInput(c, 0, "not an id");
            Assert.Empty(Out(c));
            Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }
    }
}
