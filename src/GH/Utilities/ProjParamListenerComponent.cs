/*
 * Watches one document string of the active Rhino document and outputs its value when it changes.
 * SolveInstance stores Section, Parameter and the defaults parsed from DefValues in properties
 * that the event handlers read. It then unhooks the document-open and user-string events and, if
 * On is true, hooks them again. Those handlers only record which event happened and hook
 * RhinoApp.Idle. OnIdle unhooks itself and then does one of two things: after a document opens it
 * writes a missing default, and after a user-string change it reads the new value into ParamVal.
 * In both cases it expires the solution so the next solve outputs ParamVal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Render;

using Newtonsoft.Json;
using Rhino.Commands;

using Rhino.DocObjects;
using System.Net.Http;


namespace EvroNo.GH.Utilities 
{
    public class ProjParamListenerComponent : GH_Component
    {
        public ProjParamListenerComponent() : base("ProjParamListener", "ProjParLnr", "", "EvroNo", "Utils")
        {
        }
        string Section { get; set; }
        string ParamKey { get; set; }
        /// <summary>
        /// The last value read from the document. Every solve outputs it, and it stays null until a
        /// value has been read.
        /// </summary>
        string ParamVal { get; set; }
        /// <summary>
        /// Defaults by parameter key, from the DefValues JSON. AddDefParams reads this.
        /// </summary>
        Dictionary<string, string> DefParams { get; set; }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("On", "On", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Section", "S", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Parameter", "P", "", GH_ParamAccess.item);
            pManager.AddTextParameter("DefValues", "D", "", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("NewValue", "V", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string param = string.Empty;

            if (!DA.GetData(2, ref param))
                param = string.Empty;

            string section = string.Empty;

            if (!DA.GetData(1, ref section))
                section = string.Empty;

            bool on = false;

            if (!DA.GetData(0, ref on))
                on = false;

            string sDefParams = string.Empty;

            if (!DA.GetData(3, ref sDefParams))
                sDefParams = string.Empty;

            // Empty DefValues is an error that ends the solve before the hooks are touched, so
            // existing listeners stay as they were.
            if (string.IsNullOrEmpty(sDefParams))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Ошибка JSON");
                return;
            }

            Section = section;
            ParamKey = param;

            List<KeyValuePair<string,string>> defParams = new List<KeyValuePair<string, string>>();

            try
            {
                // DefValues must be a JSON array of objects with Key and Value fields, for example
                // [{"Key":"Height","Value":"3000"}].
                defParams = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(sDefParams);
            }
            catch (JsonException ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // A key repeated in DefValues makes ToDictionary throw.
            DefParams = defParams.ToDictionary(x=>x.Key, x=>x.Value);


            // Always unhooks first, so turning On off removes the listeners.
            UnhookRhinoEvents();
            if (on)
            {
                HookRhinoEvents();
            }
                

            // Outputs ParamVal as last set by an event, not a fresh read of the document.
            DA.SetData(0, ParamVal);
        }
        /// <summary>
        /// A deleted component stops listening.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            UnhookRhinoEvents();
            base.RemovedFromDocument(document);
        }
        private void HookRhinoEvents()
        {


            // A null handler field means not subscribed, so repeated calls never add a second
            // subscription.
            if (m_end_open_document == null)
            {
                RhinoDoc.EndOpenDocument += m_end_open_document = new EventHandler<DocumentOpenEventArgs>(OnOpenDocument);
            }

            if (m_us_changed_document == null)
            {
                RhinoDoc.UserStringChanged += m_us_changed_document = new EventHandler<RhinoDoc.UserStringChangedArgs>(UserStringChanged);
            }
        }

        private void UnhookRhinoEvents()
        {
            if (null != m_end_open_document)
            {
                RhinoDoc.EndOpenDocument -= m_end_open_document;
                m_end_open_document = null;
            }

            if (m_us_changed_document != null)
            {
                RhinoDoc.UserStringChanged -= m_us_changed_document;
                m_us_changed_document = null;
            }
        }

        /// <summary>
        /// Responsible for tracking rhino idle event. 
        /// </summary>
        private void HookRhinoIdle(EventType eventType)
        {
            // The event type is recorded only when the hook is new. If a second event arrives
            // before Rhino goes idle, the first type is kept and the second is not handled. For
            // example, a user string change right after a document opens runs only the open
            // handling.
            if (m_idle == null)
            {
                m_event_type = eventType;
                Rhino.RhinoApp.Idle += m_idle = new EventHandler(OnIdle);
            }
        }

        /// <summary>
        /// Responsible for removing the hook on rhino idle event. 
        /// </summary>
        private void UnhookRhinoIdle()
        {
            m_event_type = EventType.None;

            if (m_idle != null)
            {
                Rhino.RhinoApp.Idle -= m_idle;
                m_idle = null;
            }
        }

        /// <summary>
        /// Event handler associated with RhinoDoc.EndOpenDocument event.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="args">Document open event arguments.</param>
        private void OnOpenDocument(object sender, DocumentOpenEventArgs args)
        {
            HookRhinoIdle(EventType.EndOpenDocument);
        }

        /// <summary>
        /// Work is scheduled only for the watched key, formed as Section, a backslash and ParamKey.
        /// With Section or Parameter empty, nothing is watched.
        /// </summary>
        private void UserStringChanged(object sender, RhinoDoc.UserStringChangedArgs ea)
        {
            if (!string.IsNullOrEmpty(Section)
                && !string.IsNullOrEmpty(ParamKey)
                && ea.Key == Section + "\\" + ParamKey)
            {
                HookRhinoIdle(EventType.UserStringChanged);
            }
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // The Idle hook is removed before the run, so each triggering event is handled
            // exactly once and a default written here schedules its own pass.
            var eventType = m_event_type;
            UnhookRhinoIdle();
            switch (eventType)
            {
                case EventType.EndOpenDocument:
                    AddDefParams();
                    // Expiring with recompute runs SolveInstance again, which outputs the current
                    // ParamVal.
                    ExpireSolution(true);
                    break;
                case EventType.UserStringChanged:
                    string sVal = RhinoDoc.ActiveDoc.Strings.GetValue(Section, ParamKey) ;
                    // An empty or missing value leaves ParamVal unchanged and does not rerun the
                    // solve.
                    if (!string.IsNullOrEmpty(sVal) )
                    {
                        ParamVal = sVal;
                        RhinoApp.WriteLine($"Параметр проекта [{ParamKey}] изменен на [{ParamVal}].");
                        ExpireSolution(true);
                    }
                    else
                    {
                        RhinoApp.WriteLine($"Параметр проекта [{ParamKey}] не найден.");
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Reads the parameter from Section. If it is missing, the default is written there, and
        /// that write can then fire UserStringChanged for the watched key.
        /// </summary>
        public void AddDefParams()
        {
            string sVal = RhinoDoc.ActiveDoc.Strings.GetValue(Section, ParamKey);

            if (string.IsNullOrEmpty(sVal))
            {
                // Only keys present in DefValues can be filled in. For any other key, a message is
                // written and nothing is set.
                if (DefParams.ContainsKey(ParamKey))
                {
                    RhinoDoc.ActiveDoc.Strings.SetString(Section, ParamKey, DefParams[ParamKey]);
                }
                else
                {
                    RhinoApp.WriteLine("В списке параметров по-умолчанию отсутствует параметр [" + ParamKey + "]");
                }
            }
            else
            {
                // When a value already exists, it becomes the output. ExpireSolution(false) only
                // marks the solution stale; when called from OnIdle, the ExpireSolution(true) that
                // follows runs it.
                ParamVal = sVal;
                ExpireSolution(false);
            }
        }
        enum EventType
        {
            None,
            EndOpenDocument,
            UserStringChanged,
        };

        private EventHandler<DocumentOpenEventArgs> m_end_open_document;
        private EventHandler<RhinoDoc.UserStringChangedArgs> m_us_changed_document;
        private EventHandler m_idle;
        /// <summary>
        /// The event the pending idle pass will handle; None when no pass is pending.
        /// </summary>
        private EventType m_event_type = EventType.None;


        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("4CA5C5CB-D02E-4717-85B3-732805FD05C6");
    }
}
