/*
 * Watches Rhino object selection while On is true and reports which selected objects belong to a
 * document-level list of red lines, along with their sizes. SolveInstance re-subscribes the
 * selection handlers, which keep SelectedGuids in step with the selection and arm a single Idle
 * callback. On idle, AddDefParams filters SelectedGuids against the ids stored under the
 * RedLineGuids document string, reads each match's VSizes user string, and fills TrueGuids and
 * TrueVals. ExpireSolution then reruns SolveInstance, which outputs those two lists. Deferring to
 * Idle folds a burst of selection events into one recompute.
 */
using EvroNo.Kernel.Segments;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.ApplicationSettings;

using System;
using Rhino.UI;
using System.Collections.Generic;
using System.Linq;

namespace EvroNo.Grasshopper.Utilities
{
    public class RedLineListenerComponent : GH_Component
    {
        /// <summary>
        /// Ids reported as selected by the events; changed only by the three selection handlers.
        /// </summary>
        private List<Guid> SelectedGuids { get; set; } = new List<Guid>();
        /// <summary>
        /// Lists sent to the Guids and NewValue outputs; AddDefParams replaces them and CleanOutput
        /// empties them.
        /// </summary>
        private List<Guid> TrueGuids { get; set; } = new List<Guid>();
        private List<string> TrueVals { get; set; } = new List<string>();

        /// <summary>
        /// Stored delegates let each handler be unsubscribed with the same instance, and a null
        /// field means that handler is not hooked.
        /// </summary>
        private EventHandler<RhinoObjectSelectionEventArgs> m_select_objects;
        private EventHandler<RhinoObjectSelectionEventArgs> m_deselect_objects;
        private EventHandler<RhinoDeselectAllObjectsEventArgs> m_deselect_all_objects;
        private EventHandler m_idle;
        /// <summary>
        /// Kind of selection change that armed the pending Idle callback; None when no callback is
        /// pending.
        /// </summary>
        private EventType m_event_type;

        public RedLineListenerComponent() : base("RedLineListener", "RLLnr", "", "EvroNo", "Utils")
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
            bool on = false;

            DA.GetData(0, ref on);

            // Unhooking first and then hooking again keeps exactly one subscription per event
            // while On is true; with On false the handlers stay off, but the last lists are still
            // output.
            UnhookRhinoEvents();
            if (on)
            {
                HookRhinoEvents();
            }

            DA.SetDataList(0, TrueGuids);
            DA.SetDataList(1, TrueVals);
        }

        private void HookRhinoEvents()
        {
            // select
            if (m_select_objects == null) { RhinoDoc.SelectObjects += m_select_objects = new EventHandler<RhinoObjectSelectionEventArgs>(OnSelectObjects); }

            // deselect
            if (m_deselect_objects == null) { RhinoDoc.DeselectObjects += m_deselect_objects = new EventHandler<RhinoObjectSelectionEventArgs>(OnDeselectObjects); }

            // deselect all
            if (m_deselect_all_objects == null) { RhinoDoc.DeselectAllObjects += m_deselect_all_objects = new EventHandler<RhinoDeselectAllObjectsEventArgs>(OnDeselectAllObjects); }
        }

        private void UnhookRhinoEvents()
        {
            // select
            if (m_select_objects != null)
            {
                RhinoDoc.SelectObjects -= m_select_objects;
                m_select_objects = null;
            }

            // deselect
            if (m_deselect_objects != null)
            {
                RhinoDoc.DeselectObjects -= m_deselect_objects;
                m_deselect_objects = null;
            }

            // deselect all
            if (m_deselect_all_objects != null)
            {
                RhinoDoc.DeselectAllObjects -= m_deselect_all_objects;
                m_deselect_all_objects = null;
            }
        }

        private void HookRhinoIdle(EventType eventType)
        {
            // Only the first event before the next idle arms the callback and sets the event type;
            // later events only update SelectedGuids.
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

        /*
         * Документация:
         * https://developer.rhino3d.com/api/RhinoCommon/html/T_Rhino_RhinoDoc.htm
         * https://developer.rhino3d.com/guides/rhinocommon/rhino-events-part-two/
         */

        #region Rhino Events

        // event select
        private void OnSelectObjects(object sender, RhinoObjectSelectionEventArgs args)
        {
            var ids = args.RhinoObjects.Select(rO => rO.Attributes.ObjectId).ToList();
            foreach (var id in ids)
            {
                SelectedGuids.Add(id);
            }

            HookRhinoIdle(EventType.SelectObjects);
        }

        // event deselect objects
        public void OnDeselectObjects(object sender, RhinoObjectSelectionEventArgs args)
        {
            var ids = args.RhinoObjects.Select(rO => rO.Attributes.ObjectId).ToList();
            foreach (var id in ids)
            {
                // List.Remove drops only the first matching id.
                SelectedGuids.Remove(id);
            }

            HookRhinoIdle(EventType.DeselectObjects);
        }

        // event deselect all objects
        public void OnDeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            SelectedGuids.Clear();

            HookRhinoIdle(EventType.DeselectAllObjects);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // Select and deselect clear both outputs before recomputing, while deselect-all only
            // recomputes from the now empty SelectedGuids; ExpireSolution(true) schedules a new
            // solve that outputs the fresh lists.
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
                case EventType.DeselectAllObjects:
                    AddDefParams();
                    
                    // It's expire GH_Doc of this RedLine Listener component and recalculating all downstreams.
                    ExpireSolution(true);
                    break;
                case EventType.None:
                default:
                    break;
            };

            // Unhooking resets the event type, so the next selection change arms a new callback.
            UnhookRhinoIdle();
        }

        // parse user selected object params
        #endregion /Rhino Events/

        public void AddDefParams()
        {
            // The document string holds comma-separated ids; parts that are not GUIDs are skipped,
            // and when none are left the outputs are not touched.
            string defaultGuidsStr = RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");
            if (string.IsNullOrEmpty(defaultGuidsStr))
                return;

            List<string> defaultGuidsStrs = defaultGuidsStr.Split(',').ToList();
            List<Guid> defaultGuids = new List<Guid>();

            foreach (string guidStr in defaultGuidsStrs)
            {
                if (Guid.TryParse(guidStr, out Guid guid))
                {
                    defaultGuids.Add(guid);
                }
            }

            // if no correct guids found -> return
            if (defaultGuids.Count < 1)
                return;

            // trues keeps matching ids found in the document; vSizes holds one list per size
            // position, so at most four positions are reported.
            List<Guid> trues = new List<Guid>();

            // Mesurings
            List<List<double>> vSizes = new List<List<double>>()
            {
                new List<double>(),
                new List<double>(),
                new List<double>(),
                new List<double>()
            };

            // filtering only that selected guids which are in defaultGuids
            foreach (Guid guid in SelectedGuids)
            {
                // Only selected ids that are listed and still exist in the document count; each
                // one is kept in trues even if its sizes fail to parse.
                if (defaultGuids.Contains(guid))
                {
                    RhinoObject redLine = RhinoDoc.ActiveDoc.Objects.FindId(guid);

                    if (redLine == null)
                        continue;

                    trues.Add(guid);

                    #region Add values

                    // Mesurings 
                    string valuesStr = redLine.Attributes.GetUserString("VSizes");
                    if (valuesStr == null)
                    {
                        // A red line with no sizes is given this four-value default through its
                        // attributes and uses it right away.
                        valuesStr = "891;1220;594;0";
                        redLine.Attributes.SetUserString("VSizes", valuesStr);
                    }

                    // Values are parsed with the current culture; a line whose sizes don't all
                    // parse gives no sizes, and parts past the fourth are not used.
                    if (!valuesStr.Split(';').All(x => double.TryParse(x, out _)))
                        continue;
                    // Example: "891;1220;594;0" adds 891, 1220, 594 and 0 to positions one to
                    // four, while "5;6" fills only the first two.
                    List<double> valuesD = valuesStr.Split(';').Select(x => double.Parse(x)).Take(vSizes.Count).ToList();

                    for (int i = 0; i < valuesD.Count; i++)
                    {
                        vSizes[i].Add(valuesD[i]);
                    }

                    #endregion Add values

                    // After new values store need to expire solution
                    ExpireSolution(false);
                }
            }

            // Sets true values to outputs
            TrueGuids = trues;

            List<string> trueVals = new List<string>();

            #region Add values

            // Each position yields its value when all matching lines agree and "*" otherwise, so
            // lines with 891;1220 and 891;1000 give "891" and "*"; the loop stops at the first
            // empty position, so with no matches the list is empty.
            foreach (List<double> lD in vSizes)
            {
                if (lD.Count == 0)
                {
                    break;
                }

                double val = lD.First();

                trueVals.Add(lD.All(x => x == val) ? val.ToString() : "*");
            }

            #endregion Add values

            TrueVals = trueVals;
        }

        /// <summary>
        /// Empties both output lists in place before AddDefParams replaces them.
        /// </summary>
        public void CleanOutput()
        {
            TrueGuids.Clear();
            TrueVals.Clear();
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("7A907D8A-DC8E-4C02-B317-E6222725B5BF");

        /// <summary>
        /// Which selection event is waiting for the Idle callback.
        /// </summary>
        private enum EventType
        {
            None,
            SelectObjects,
            DeselectObjects,
            DeselectAllObjects
        }
    }
}
