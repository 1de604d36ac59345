/*
 * Watches Rhino selection while the On input is true and reports on the selected objects whose ids
 * appear in the document string "RedLineGuids": their ids, a shared height, a shared seam and four
 * per-index size values, with "*" where the objects disagree. The selection handlers only update
 * SelectedGuids and attach a single Idle handler. OnIdle then rebuilds the cached output fields
 * through AddDefParams and expires the solution, and SolveInstance just copies those fields to the
 * outputs. The Idle handler stays attached until it runs once, so a burst of selection events
 * within one idle cycle leads to one recompute, using the event type of the first event in the
 * burst.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EvroNo.GH
{
    public class RedLineListenerComponent : GH_Component
    {
        public RedLineListenerComponent() : base("RedLineListener", "RLLnr", "", "EvroNo", "Utils") { }

        /// <summary>
        /// Each handler is kept so the same delegate can be removed later; null means it is not
        /// attached, which is what HookRhinoEvents and UnhookRhinoEvents test.
        /// </summary>
        private EventHandler<RhinoObjectSelectionEventArgs> m_select_objects = null;
        private EventHandler<RhinoObjectSelectionEventArgs> m_deselect_objects = null;
        private EventHandler<RhinoDeselectAllObjectsEventArgs> m_deselect_all_objects = null;
        private EventHandler m_idle = null;

        /// <summary>
        /// Set by the first event that attaches the Idle handler and reset to None by
        /// UnhookRhinoIdle; OnIdle chooses its work from it.
        /// </summary>
        private EventType m_event_type = EventType.None;
        private enum EventType
        {
            None = 0,
            SelectObjects = 1,
            DeselectObjects = 2,
            DeselectAllObjects = 3,
        }

        /// <summary>
        /// Ids of currently selected objects, kept in step with select and deselect events; they
        /// are matched against RedLineGuids only when the outputs are rebuilt.
        /// </summary>
        private List<Guid> SelectedGuids { get; set; } = new List<Guid>();
        private List<Guid> TrueGuids { get; set; } = new List<Guid>();
        private List<string> TrueVals { get; set; } = new List<string>();
        private string Height { get; set; }
        private string Seam { get; set; }
        private Dictionary<string, string> DefParams { get; set; }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("On", "On", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Guids", "G", "", GH_ParamAccess.list);
            pManager.AddTextParameter("Height", "H", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Seam", "S", "", GH_ParamAccess.item);
            pManager.AddTextParameter("VSizes", "V", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            DA.GetData(0, ref run);

            // Unhooking first and then hooking only when On is true means a re-solve never
            // attaches a second set of handlers, and switching On to false detaches them;
            // SelectedGuids is kept across that.
            UnhookRhinoEvents();

            if (run)
            {
                HookRhinoEvents();
            }

            DA.SetDataList(0, TrueGuids);
            DA.SetData(1, Height);
            DA.SetData(2, Seam);
            DA.SetDataList(3, TrueVals);
        }

        private void HookRhinoEvents()
        {
            if (m_select_objects == null)
            {
                RhinoDoc.SelectObjects += m_select_objects = new EventHandler<RhinoObjectSelectionEventArgs>(OnSelectObjects);
            }
            if (m_deselect_objects == null)
            {
                RhinoDoc.DeselectObjects += m_deselect_objects = new EventHandler<RhinoObjectSelectionEventArgs>(OnDeselectObjects);
            }
            if (m_deselect_all_objects == null)
            {
                RhinoDoc.DeselectAllObjects += m_deselect_all_objects = new EventHandler<RhinoDeselectAllObjectsEventArgs>(OnDeselectAllObjects);
            }
        }

        private void UnhookRhinoEvents()
        {
            if (m_select_objects != null)
            {
                RhinoDoc.SelectObjects -= m_select_objects;
                m_select_objects = null;
            }
            if (m_deselect_objects != null)
            {
                RhinoDoc.DeselectObjects -= m_deselect_objects;
                m_deselect_objects = null;
            }
            if (m_deselect_all_objects != null)
            {
                RhinoDoc.DeselectAllObjects -= m_deselect_all_objects;
                m_deselect_all_objects = null;
            }
        }

        private void HookRhinoIdle(EventType eventType)
        {
            // While an Idle handler is pending, later calls change neither the handler nor
            // m_event_type.
            if (m_idle == null)
            {
                m_event_type = eventType;
                Rhino.RhinoApp.Idle += m_idle = new EventHandler(OnIdle);
            }
        }

        private void UnhookRhinoIdle()
        {
            m_event_type = EventType.None;
            if (m_idle != null)
            {
                Rhino.RhinoApp.Idle -= m_idle;
                m_idle = null;
            }
        }

        private void OnSelectObjects(object sender, RhinoObjectSelectionEventArgs args)
        {
            // Ids are appended without checking for duplicates; OnDeselectObjects removes one
            // occurrence per deselected object.
            foreach (Guid guid in args.RhinoObjects.Select(rO => rO.Attributes.ObjectId).ToList())
            {
                SelectedGuids.Add(guid);
            }

            HookRhinoIdle(EventType.SelectObjects);
        }

        public void OnDeselectObjects(object sender, RhinoObjectSelectionEventArgs args)
        {
            foreach (Guid guid in args.RhinoObjects.Select(rO => rO.Attributes.ObjectId).ToList())
            {
                SelectedGuids.Remove(guid);
            }

            HookRhinoIdle(EventType.DeselectObjects);
        }

        public void OnDeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            SelectedGuids.Clear();

            HookRhinoIdle(EventType.DeselectAllObjects);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // Не return в каждом, так как нужно, чтобы строка отключения все равно выполнялась, а если return - не выполняется
            switch (m_event_type)
            {
                // For select and deselect the outputs are emptied first, so if AddDefParams
                // returns early (no usable "RedLineGuids") the component shows empty outputs
                // rather than stale ones.
                case EventType.SelectObjects:
                    CleanOutput();
                    AddDefParams();
                    ExpireSolution(true);
                    break;
                case EventType.DeselectObjects:
                    CleanOutput();
                    AddDefParams();
                    ExpireSolution(true);
                    break;
                // Deselect-all skips CleanOutput: SelectedGuids is already empty, so when
                // "RedLineGuids" holds a valid id AddDefParams sets Height and Seam to "*" and
                // both lists to empty, and otherwise the previous outputs remain.
                case EventType.DeselectAllObjects:
                    AddDefParams();
                    ExpireSolution(true);
                    break;
                default:
                    break;
            }
            // Detaching after one run makes the Idle work happen once per scheduled event; the
            // next selection event attaches it again.
            UnhookRhinoIdle();
        }

        public void AddDefParams()
        {
            // Reads a comma-separated list of ids from the active document; pieces that fail
            // Guid.TryParse are dropped, and the method returns with outputs untouched if the
            // string is missing, empty or has no valid id.
            var stringGuids = Rhino.RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");
            if (string.IsNullOrEmpty(stringGuids))
            {
                return;
            }

            var guidStrings = stringGuids.Split(',').ToList();
            List<Guid> redLineGuids = new List<Guid>();
            foreach (var guidString in guidStrings)
            {
                if (Guid.TryParse(guidString, out Guid parsedGuid))
                {
                    redLineGuids.Add(parsedGuid);
                }
            }

            if (redLineGuids.Count < 1)
            {
                return;
            }

            List<Guid> matchedGuids = new List<Guid>();

            // 0 means no value read yet and -1 means two outlines disagreed: heights 2.5 then 2.5
            // keep h at 2.5 and give "2.50", while 2.5 then 3 set h to -1 and give "*". An outline
            // whose value is 0 leaves h unset, so the next outline's value is taken.
            double h = 0,
                s = 0;
            // One list per size index 0 to 3; each outline with Properties adds exactly one value
            // to every list, so all four end with the same count.
            List<List<double>> vSizes = new List<List<double>>()
            {
                new List<double>(),
                new List<double>(),
                new List<double>(),
                new List<double>()
            };

            foreach (var guid in SelectedGuids)
            {
                if (!redLineGuids.Contains(guid)) { continue; }

                RhinoObject rO = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(guid);
                if (rO == null)
                {
                    continue;
                }

                matchedGuids.Add(guid);

                var propsSerial = rO.Attributes.GetUserString("Properties");
                if (propsSerial == null)
                {
                    // An outline without "Properties" adds no height, seam or sizes; the other
                    // outlines are still read.
                    continue;
                }

                var props = JsonConvert.DeserializeObject<PolyProps>(propsSerial);

                if (h == 0)
                {
                    h = props.Height;
                }
                else if (h != -1 && h != props.Height)
                {
                    h = -1;
                }

                if (s == 0)
                {
                    s = props.Seam;
                }
                else if (s != -1 && s != props.Seam)
                {
                    s = -1;
                }

                // Outlines with no sizes get a default list of three values, and the updated
                // Properties string is written back to the object, so rebuilding the outputs also
                // changes the document.
                if (props.vSizes == null || props.vSizes.Count == 0)
                {
                    props.vSizes = new List<double> { 891, 1220, 594 };
                }

                var newValue = JsonConvert.SerializeObject(props);
                rO.Attributes.SetUserString("Properties", newValue);

                for (int i = 0; i < 4; i++)
                {
                    // ElementAtOrDefault yields 0 past the end of the list, so with three sizes
                    // index 3 records 0.
                    if (props.vSizes.ElementAtOrDefault(i) != 0)
                        vSizes[i].Add(props.vSizes[i]);
                    else
                        vSizes[i].Add(0);
                }

                ExpireSolution(false);
            }

            // Height and Seam become "*" both when values differ and when no outline gave a
            // nonzero value.
            if (h != 0 && h != -1)
            {
                Height = h.ToString("0.00");
            }
            else
            {
                Height = "*";
            }

            if (s != 0 && s != -1)
            {
                Seam = s.ToString("0.00");
            }
            else
            {
                Seam = "*";
            }
            TrueGuids = matchedGuids;
            List<string> trueVals = new List<string>();

            // Each column gives its value when all entries match, e.g. [891, 891] gives "891" and
            // [891, 900] gives "*"; the loop stops at the first empty column, which here means no
            // outline had Properties, and TrueVals stays empty.
            foreach (var column in vSizes)
            {
                if (column.Count == 0) { break; }

                var fstVal = column.First();
                var allSame = column.All((x) => { return x == fstVal; });

                trueVals.Add(allSame ? fstVal.ToString() : "*");
            }
            TrueVals = trueVals;
        }

        public void CleanOutput()
        {
            Height = null;
            Seam = null;
            TrueGuids.Clear();
            TrueVals.Clear();
        }

        protected override Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Fixed id by which Grasshopper identifies this component type in saved definitions.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("7A907D8A-DC8E-4C02-B317-E6222725B5BF");
            }
        }
    }
}
