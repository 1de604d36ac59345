/*
 * Watches one document string, named by the Section and Parameter inputs, and outputs its latest
 * value. While On is true, the component subscribes to Rhino's end-of-open and user-string-changed
 * events. Each of these handlers only arms a one-shot Idle handler, and the real work runs there.
 * After a document opens, a missing parameter is written from the DefValues defaults, or an
 * existing one is taken as the value. After a matching user-string change, the new value is read.
 * Whenever a value is taken or read, it is stored and the solution is expired, so the next solve
 * sends it to the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Newtonsoft.Json;


namespace EvroNo.Grasshopper.Utilities
{
    public class ProjParamListenerComponent : GH_Component
    {
        /// <summary>
        /// The handler references are kept so that each event is subscribed at most once and can be
        /// removed later; null means not subscribed.
        /// </summary>
        private EventHandler<Rhino.DocumentOpenEventArgs> m_end_open_document;
        private EventHandler<Rhino.RhinoDoc.UserStringChangedArgs> m_us_changed_document;
        private EventHandler m_idle;
        /// <summary>
        /// Tells OnIdle which event armed it. It is set only when the Idle handler is installed and
        /// is reset to None when that handler is removed.
        /// </summary>
        private EventType m_event_type = EventType.None;

        public ProjParamListenerComponent()
          : base("ProjParamListener", "ProjParLnr",
              "",
              "EvroNo", "Utils")
        {
        }

        #region Properties
        private string Section { get; set; }
        private string ParamKey { get; set; }
        /// <summary>
        /// Set only during Idle handling; it stays null until the first event delivers a value, and
        /// that is what the output shows.
        /// </summary>
        private string ParamVal { get; set; }
        /// <summary>
        /// Default values by parameter key, consulted only when an opened document lacks the
        /// parameter.
        /// </summary>
        private Dictionary<string, string> DefParams { get; set; }

        #endregion

        private enum EventType
        {
            None,
            EndOpenDocument,
            UserStringChanged
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("On", "On", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Section", "S", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Parameter", "P", "", GH_ParamAccess.item);
            pManager.AddTextParameter("DefValues", "D", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("NewValue", "V", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string par = string.Empty;
            // If reading Section or Parameter fails, the string stays empty, and the user-string
            // handler then ignores every change.
            DA.GetData(2, ref par);

            string sect = string.Empty;
            DA.GetData(1, ref sect);

            bool inputOn = false;
            DA.GetData(0, ref inputOn);

            string defPar = string.Empty;
            // DefValues must be a non-empty JSON list of key/value pairs, such as
            // [{"Key":"k","Value":"v"}]; otherwise the solve stops before the event subscriptions
            // are touched.
            if (!DA.GetData(3, ref defPar) || string.IsNullOrEmpty(defPar))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Ошибка JSON");
                return;
            }

            // Section and ParamKey are stored on every solve, whether On is true or not, so the
            // event handlers always compare against the latest inputs.
            Section = sect;
            ParamKey = par;

            List<KeyValuePair<string, string>> deserPars = new List<KeyValuePair<string, string>>();

            try
            {
                deserPars = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(defPar);
            }
            catch (JsonException exc)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, exc.Message);
                return;
            }

            // A duplicate key here makes ToDictionary throw.
            DefParams = deserPars.ToDictionary(x => x.Key, x => x.Value);

            // Turning On to false unhooks the events again.
            if (inputOn)
            {
                HookRhinoEvents();
            }
            else
            {
                UnhookRhinoEvents();
            }

            DA.SetData(0, ParamVal);
        }

        private void HookRhinoEvents()
        {
            // The null checks stop repeated solves with On true from adding the same handler
            // twice.
            if (m_end_open_document == null)
                Rhino.RhinoDoc.EndOpenDocument += m_end_open_document = new EventHandler<Rhino.DocumentOpenEventArgs>(OnOpenDocument);
            if (m_us_changed_document == null)
                Rhino.RhinoDoc.UserStringChanged += m_us_changed_document = new EventHandler<Rhino.RhinoDoc.UserStringChangedArgs>(UserStringChanged);
        }

        /// <summary>
        /// A deleted component stops listening; a later solve with On true hooks the events again.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            UnhookRhinoEvents();
            base.RemovedFromDocument(document);
        }

        private void UnhookRhinoEvents()
        {
            if (m_end_open_document != null)
            {
                Rhino.RhinoDoc.EndOpenDocument -= m_end_open_document;
                m_end_open_document = null;
            }
            if (m_us_changed_document != null)
            {
                Rhino.RhinoDoc.UserStringChanged -= m_us_changed_document;
                m_us_changed_document = null;
            }
        }

        private void HookRhinoIdle(EventType eventType)
        {
            // If Idle is already armed, a second event that arrives before it fires is ignored,
            // and the first event's type decides the work done.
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

        private void OnOpenDocument(object sender, Rhino.DocumentOpenEventArgs args)
        {
            HookRhinoIdle(EventType.EndOpenDocument);
        }

        private void UserStringChanged(object sender, Rhino.RhinoDoc.UserStringChangedArgs ea)
        {
            if (!string.IsNullOrEmpty(this.Section) && !string.IsNullOrEmpty(this.ParamKey))
            {
                // Only a changed key equal to Section, a backslash and ParamKey arms the Idle
                // handler.
                if (ea.Key == this.Section + "\\" + this.ParamKey)
                {
                    HookRhinoIdle(EventType.UserStringChanged);
                }
            }
        }

        /// <summary>
        /// Runs once: whatever the event type, the Idle handler removes itself at the end.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            switch (m_event_type)
            {
                case EventType.EndOpenDocument:
                    AddDefParams();
                    // Passing true asks Grasshopper to schedule a new solution right away; the
                    // other branches pass false, which only marks the solution expired.
                    this.ExpireSolution(true);
                    break;
                case EventType.UserStringChanged:
                    // An empty or missing value keeps the previous output and only prints a
                    // notice.
                    string newVal = RhinoDoc.ActiveDoc.Strings.GetValue(this.Section, this.ParamKey);
                    if (!string.IsNullOrEmpty(newVal))
                    {
                        this.ParamVal = newVal;
                        RhinoApp.WriteLine("Параметр проекта [" + this.ParamKey + "] изменен на [" + this.ParamVal + "].");
                        this.ExpireSolution(false);
                    }
                    else
                    {
                        RhinoApp.WriteLine("Параметр проекта [" + this.ParamKey + "] не найден.");
                    }
                    break;
            }

            UnhookRhinoIdle();
        }

        public void AddDefParams()
        {
            // The value is read from, and the default written to, the Section input's section.
            string existParam = RhinoDoc.ActiveDoc.Strings.GetValue(this.Section, this.ParamKey);

            // An absent or empty parameter is written from the defaults without setting ParamVal;
            // a parameter that is present becomes the output value.
            if (string.IsNullOrEmpty(existParam))
            {
                if (DefParams.ContainsKey(this.ParamKey))
                {
                    RhinoDoc.ActiveDoc.Strings.SetString(this.Section, this.ParamKey, DefParams[this.ParamKey]);
                }
                else
                {
                    RhinoApp.WriteLine("В списке параметров по-умолчанию отсутствует параметр [" + this.ParamKey + "]");
                }

            }
            else
            {
                this.ParamVal = existParam;
                this.ExpireSolution(false);
            }

        }


        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("4CA5C5CB-D02E-4717-85B3-732805FD05C6"); }
        }
    }
}
