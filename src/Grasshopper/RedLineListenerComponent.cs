/*
 * Tracks the Rhino selection while the On input is true, and outputs which selected objects appear
 * in the document string "RedLineGuids", plus one summary value per size slot. The selection
 * handlers only update SelectedGuids and schedule a single idle callback. OnIdle then rebuilds
 * TrueGuids and TrueVals through AddDefParams and expires the solution, so SolveInstance can
 * publish them. SolveInstance detaches the selection handlers and attaches them again only when On
 * is true. A null handler field means that handler is not attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Rhino.Geometry.Intersect;
using Newtonsoft.Json;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using System.Drawing;

namespace EvroNo.Grasshopper
{
    public class RedLineListenerComponent : GH_Component
    {
        /// <summary>
        /// The delegate is stored so that UnhookRhinoEvents can remove the same instance it added.
        /// </summary>
        private EventHandler<Rhino.DocObjects.RhinoObjectSelectionEventArgs> m_select_objects;

        private EventHandler<Rhino.DocObjects.RhinoObjectSelectionEventArgs> m_deselect_objects;

        private EventHandler<Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs> m_deselect_all_objects;

        private EventHandler m_idle;

        /// <summary>
        /// Only the first event since the last idle sets this, because HookRhinoIdle returns early
        /// while m_idle is already attached.
        /// </summary>
        private EventType m_event_type = EventType.None;

        /// <summary>
        /// Filled by the select and deselect handlers and read by AddDefParams to find red-line
        /// objects.
        /// </summary>
        private List<Guid> SelectedGuids { get; set; } = new List<Guid>();
        /// <summary>
        /// TrueGuids and TrueVals hold the last computed outputs, which SolveInstance emits
        /// unchanged.
        /// </summary>
        private List<Guid> TrueGuids { get; set; } = new List<Guid>();
        private List<string> TrueVals { get; set; } = new List<string>();

        public RedLineListenerComponent()
          : base("RedLineListener", "RLLnr", "", "EvroNo", "Utils")
        {
        }

        private Dictionary<string, string> DefParams { get; set; }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("On", "On", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Guids", "G", "", GH_ParamAccess.list);
            pManager.AddTextParameter("NewValue", "V", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            DA.GetData<bool>(0, ref run);

            // Detaching first means a repeated solve never subscribes twice, and a false On leaves
            // the handlers detached.
            UnhookRhinoEvents();

            if (run)
                HookRhinoEvents();

            DA.SetDataList(0, TrueGuids);
            DA.SetDataList(1, TrueVals);
        }

        private void HookRhinoEvents()
        {
            if (m_select_objects == null)
                Rhino.RhinoDoc.SelectObjects += m_select_objects = OnSelectObjects;

            if (m_deselect_objects == null)
                Rhino.RhinoDoc.DeselectObjects += m_deselect_objects = OnDeselectObjects;

            if (m_deselect_all_objects == null)
                Rhino.RhinoDoc.DeselectAllObjects += m_deselect_all_objects = OnDeselectAllObjects;
        }

        private void UnhookRhinoEvents()
        {
            if (m_select_objects != null)
            {
                Rhino.RhinoDoc.SelectObjects -= m_select_objects;
                m_select_objects = null;
            }

            if (m_deselect_objects != null)
            {
                Rhino.RhinoDoc.DeselectObjects -= m_deselect_objects;
                m_deselect_objects = null;
            }

            if (m_deselect_all_objects != null)
            {
                Rhino.RhinoDoc.DeselectAllObjects -= m_deselect_all_objects;
                m_deselect_all_objects = null;
            }
        }

        /// <summary>
        /// Several selection events that arrive before Rhino goes idle share one callback, so they
        /// lead to one recompute.
        /// </summary>
        private void HookRhinoIdle(EventType eventType)
        {
            if (m_idle == null)
            {
                m_event_type = eventType;
                Rhino.RhinoApp.Idle += m_idle = OnIdle;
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

        private void OnSelectObjects(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs args)
        {
            // Takes each selected object's ObjectId; these are the keys compared against the
            // parsed "RedLineGuids" list.
            List<Guid> guids = args.RhinoObjects.Select(rO => rO.Attributes.ObjectId).ToList();
            foreach (var guid in guids)
            {
                SelectedGuids.Add(guid);
            }
            HookRhinoIdle(EventType.SelectObjects);
        }

        public void OnDeselectObjects(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs args)
        {
            List<Guid> guids = args.RhinoObjects.Select(rO => rO.Attributes.ObjectId).ToList();
            foreach (var guid in guids)
            {
                SelectedGuids.Remove(guid);
            }
            HookRhinoIdle(EventType.DeselectObjects);
        }

        public void OnDeselectAllObjects(object sender, Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs e)
        {
            SelectedGuids.Clear();
            HookRhinoIdle(EventType.DeselectAllObjects);
        }

        /// <summary>
        /// Runs once per batch of selection events, dispatched on the type the first event
        /// recorded.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            switch (m_event_type)
            {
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

                // CleanOutput is not called here. SelectedGuids is already empty, so AddDefParams
                // produces empty lists only if it gets past its early returns.
                case EventType.DeselectAllObjects:
                    AddDefParams();
                    ExpireSolution(true);
                    break;
            }

            // Detaching after the work means the next selection event schedules a fresh idle pass.
            UnhookRhinoIdle();
        }

        public void AddDefParams()
        {
            // Expects comma-separated GUIDs. Entries that do not parse are dropped, and if none
            // parse the outputs are left as they were.
            string stringGuids = RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");
            if (string.IsNullOrEmpty(stringGuids))
                return;
            List<string> guidStrings = stringGuids.Split(',').ToList();
            List<Guid> redLineGuids = new List<Guid>();
            foreach (string s in guidStrings)
            {
                Guid result;
                if (Guid.TryParse(s, out result))
                    redLineGuids.Add(result);
            }
            if (redLineGuids.Count < 1)
                return;
            List<Guid> trueGuids = new List<Guid>();
            // There are four slots, one for each vSizes index from 0 to 3, and each matched object
            // adds one value to every slot.
            List<List<double>> slotValues = new List<List<double>>()
            {
                new List<double>(),
                new List<double>(),
                new List<double>(),
                new List<double>()
            };
            foreach (Guid key in SelectedGuids)
            {
                if (redLineGuids.Contains(key))
                {
                    RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(key);
                    if (rhinoObject != null)
                    {
                        trueGuids.Add(key);
                        string userString = rhinoObject.Attributes.GetUserString("Properties");
                        // An object without a "Properties" string ends the whole method, so
                        // TrueGuids and TrueVals are not reassigned for this pass.
                        if (userString == null)
                            return;
                        PolyProps objectValue = JsonConvert.DeserializeObject<PolyProps>(userString);
                        List<double> vSizes = objectValue.vSizes;
                        // Missing sizes get defaults, and the result is written back to the
                        // object's "Properties" on the next lines.
                        if (vSizes == null || vSizes.Count == 0)
                            objectValue.vSizes = new List<double>()
              {
                891.0,
                1220.0,
                594.0
              };
                        string propsJson = JsonConvert.SerializeObject(objectValue);
                        rhinoObject.Attributes.SetUserString("Properties", propsJson);
                        // With vSizes [891, 1220, 594], the slots receive 891, 1220, 594 and 0.
                        // ElementAtOrDefault gives 0 for the absent index 3.
                        for (int index = 0; index < 4; ++index)
                        {
                            if (objectValue.vSizes.ElementAtOrDefault<double>(index) != 0.0)
                                slotValues[index].Add(objectValue.vSizes[index]);
                            else
                                slotValues[index].Add(0.0);
                        }
                        // This marks the component expired without starting a new solution; OnIdle
                        // requests that after AddDefParams returns.
                        ExpireSolution(false);
                    }
                }
            }
            TrueGuids = trueGuids;
            List<string> trueVals = new List<string>();
            foreach (List<double> values in slotValues)
            {
                // Every slot has the same count, so an empty slot means no object matched and
                // TrueVals stays empty.
                if (values.Count == 0)
                    break;
                {
                    double val = values.First<double>();
                    // If two objects have 891 and 891 in a slot, that slot gives "891". If they
                    // have 891 and 594, it gives "*".
                    trueVals.Add(values.All<double>(x => x == val) ? val.ToString() : "*");
                }
            }
            TrueVals = trueVals;
        }

        public void CleanOutput()
        {
            TrueGuids.Clear();
            TrueVals.Clear();
        }

        /// <summary>
        /// None means no pending idle work, and OnIdle's switch has no case for it.
        /// </summary>
        private enum EventType
        {
            None,
            SelectObjects,
            DeselectObjects,
            DeselectAllObjects,
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// This fixed id is how Grasshopper recognises the component in saved definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7A907D8A-DC8E-4C02-B317-E6222725B5BF");
    }
}
