/*
 * Builds wall systems from curves in a headless Rhino document, the same way the panel component
 * does, so that tests can inspect the results. A test adds curves with AddRedLine and then passes
 * their ids to Build. Build fills Settings, Systems and SupportTable, and Panels and Tables read
 * them afterwards.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EvroNo.Tests
{
    /// <summary>
    /// Runs what ConstructPanels' SolveInstance runs after its licence check, on red lines added
    /// to a new active document.
    /// </summary>
    public class Kernel
    {
        /// <summary>
        /// A headless document with no file behind it, so each Kernel starts from an empty model.
        /// </summary>
        public RhinoDoc Doc = RhinoDoc.CreateHeadless(null);
        public List<WallSystem> Systems = new List<WallSystem>();
        public ProjectSettings Settings;
        public string SupportTable;

        /// <summary>
        /// Makes this document the active one, so code that reads RhinoDoc.ActiveDoc sees the
        /// curves added here.
        /// </summary>
        public Kernel() { RhinoDoc.ActiveDoc = Doc; }

        public System.Guid AddRedLine(Curve curve, string properties = null)
        {
            var attributes = new ObjectAttributes();
            if (properties != null)
                attributes.SetUserString("Properties", properties);
            return Doc.Objects.AddCurve(curve, attributes);
        }

        public Kernel Build(params System.Guid[] ids)
        {
            var component = new ConstructPanelsComponent();
            Settings = new ProjectSettings(component.GetProjectInfoFromRhino(Doc));
            // csNum advances for every id, even one that yields no system, so it stays equal to
            // the id's position; segNum is passed by ref, so segment numbering carries on from one
            // system to the next.
            int segNum = 0, csNum = 0;
            // Every system built in this call joins this one group.
            int group = Doc.Groups.Add("WPSC_SS");
            foreach (var id in ids)
            {
                if (Utils.GetSystemPolyline(id.ToString(), Settings, out Polyline system, out PolyProps props))
                    Systems.Add(new WallSystem(system, props, Settings, csNum, ref segNum, group));
                csNum++;
            }
            // The table is stored as JSON, and Tables deserializes a new copy on each access.
            SupportTable = JsonConvert.SerializeObject(WallSystem.GetAllElements(Systems.Select(s => s.Support).ToList(), Settings.SupportElTypes));
            return this;
        }

        public List<Panel> Panels => Systems.SelectMany(s => s.Panels).ToList();
        public List<DataTable> Tables => JsonConvert.DeserializeObject<List<DataTable>>(SupportTable);
    }
}
