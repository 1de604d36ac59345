/*
 * Grasshopper component that, while its Listen input is true, watches the Rhino document and
 * outputs the ids of objects listed under the "RedLineGuids" document string that still exist. It
 * reacts to new or opened documents, to replaced or re-attributed listed curves, and to changes of
 * certain user strings. Event handlers never recompute directly: each records an EventType and
 * subscribes OnIdle. On the next idle tick, OnIdle rebuilds the id list, expires the solution and
 * unsubscribes itself. SolveInstance only re-subscribes the document events and emits the list
 * that the last idle pass stored.
 */
using Grasshopper.Kernel;
using Rhino;
using System.Collections.Generic;
using System;

using System.Linq;
using Rhino.DocObjects;
using EvroNo.Kernel;

namespace EvroNo.Grasshopper
{
    public class DocTextListenerComponent : GH_Component
    {
        /// <summary>
        /// Output cache written by OnIdle and read by SolveInstance; it is null until the first
        /// idle pass and is set back to null after a new document.
        /// </summary>
        List<string> actualString;
        /// <summary>
        /// Each handler field holds its delegate while subscribed and is null otherwise, so it
        /// doubles as the subscription flag checked by HookRhinoEvents and UnhookRhinoEvents.
        /// </summary>
        private EventHandler<Rhino.DocumentEventArgs> m_new_document;
        private EventHandler<Rhino.DocumentOpenEventArgs> m_end_open_document;
        private EventHandler<RhinoReplaceObjectEventArgs> m_rpl_obj_document;
        private EventHandler<RhinoModifyObjectAttributesEventArgs> m_obj_attr_document;
        private EventHandler<Rhino.RhinoDoc.UserStringChangedArgs> m_us_changed_document;
        /// <summary>
        /// Non-null only between an event being queued and OnIdle running.
        /// </summary>
        private EventHandler m_idle;
        /// <summary>
        /// Reason for the pending idle pass; it is set only when idle is not already hooked, so the
        /// first event queued wins until OnIdle runs.
        /// </summary>
        private EventType m_event_type;

        public DocTextListenerComponent()
          : base("DocTextListenerComponent", "USL",
            "Description",
            "EvroNo", "Utils")
        {
            // Queues an idle pass so a component placed in an already open document fills its
            // output without waiting for a document event.
            this.HookRhinoIdle(EventType.EndOpenDocument);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Listen", "Go", "Подписаться на события.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Guids", "G", "Guids объектов, которые сработали.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var run = false;
            // run stays false when no value is read.
            DA.GetData(0, ref run);

            // Unhooking and then re-hooking on every solve leaves one subscription per event while
            // Listen is true and none once it turns false; the ExpireSolution calls in OnIdle
            // re-enter here without piling up handlers.
            UnhookRhinoEvents();
            if (run == true)
                HookRhinoEvents();

            // Emits the cached list even when not listening, so the last result stays on the
            // output.
            DA.SetDataList(0, actualString);
        }
        private void HookRhinoEvents()
        {
            // The null checks stop a second subscription, and the assignment inside each += stores
            // the delegate so UnhookRhinoEvents can remove that same instance.
            if (m_new_document == null) Rhino.RhinoDoc.NewDocument += m_new_document = OnNewDocument;
            if (m_end_open_document == null) Rhino.RhinoDoc.EndOpenDocument += this.m_end_open_document = new EventHandler<Rhino.DocumentOpenEventArgs>(OnOpenDocument);
            if (m_rpl_obj_document == null) Rhino.RhinoDoc.ReplaceRhinoObject += this.m_rpl_obj_document = new EventHandler<RhinoReplaceObjectEventArgs>(ReplaceRhinoObject);
            if (m_obj_attr_document == null) Rhino.RhinoDoc.ModifyObjectAttributes += this.m_obj_attr_document = new EventHandler<RhinoModifyObjectAttributesEventArgs>(ModifyObjectAttributes);
            if (m_us_changed_document == null) Rhino.RhinoDoc.UserStringChanged += this.m_us_changed_document = new EventHandler<Rhino.RhinoDoc.UserStringChangedArgs>(UserStringChanged);
        }
        private void UnhookRhinoEvents()
        {
            if (m_new_document != null)
            {
                Rhino.RhinoDoc.NewDocument -= m_new_document;
                m_new_document = null;
            }
            if (m_end_open_document != null)
            {
                Rhino.RhinoDoc.EndOpenDocument -= this.m_end_open_document;
                m_end_open_document = null;
            }
            if (m_rpl_obj_document != null)
            {
                Rhino.RhinoDoc.ReplaceRhinoObject -= this.m_rpl_obj_document;
                m_rpl_obj_document = null;
            }
            if (m_obj_attr_document != null)
            {
                Rhino.RhinoDoc.ModifyObjectAttributes -= this.m_obj_attr_document;
                m_obj_attr_document = null;
            }
            if (m_us_changed_document != null)
            {
                Rhino.RhinoDoc.UserStringChanged -= this.m_us_changed_document;
                m_us_changed_document = null;
            }
        }
        /// <summary>
        /// Subscribes OnIdle at most once; while a pass is pending, later calls change neither the
        /// subscription nor the stored event type.
        /// </summary>
        private void HookRhinoIdle(EventType eventType)
        {
            if (m_idle == null)
            {
                m_event_type = eventType;
                Rhino.RhinoApp.Idle += this.m_idle = new EventHandler(OnIdle);
            }
        }

        private void UnhookRhinoIdle()
        {
            // Resetting to None makes a later idle call with nothing queued fall through to the
            // default branch.
            m_event_type = EventType.None;
            if (m_idle != null)
            {
                Rhino.RhinoApp.Idle -= this.m_idle;
                m_idle = null;
            }
        }

        private void OnNewDocument(object sender, Rhino.DocumentEventArgs args)
        {
            HookRhinoIdle(EventType.NewDocument);
        }
        private void OnOpenDocument(object sender, Rhino.DocumentOpenEventArgs args)
        {
            HookRhinoIdle(EventType.EndOpenDocument);
        }
        /// <summary>
        /// Queues a refresh only when the replaced object's id is among the listed ids that still
        /// resolve in the active document.
        /// </summary>
        private void ReplaceRhinoObject(object obj, RhinoReplaceObjectEventArgs ea)
        {
          Guid objGuid =  ea.ObjectId;
            if (GetDUT().Contains(objGuid))
            {
                HookRhinoIdle(EventType.ReplaceRhinoObject);
            }
        }
        private void ModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs ea)
        {
            // Non-curves and curves missing from the list are ignored. So are changes whose
            // Converter.getBase64 encodings of the old and new attributes are equal, so edits that
            // leave that encoding unchanged trigger nothing.
            if (ea.RhinoObject.ObjectType != ObjectType.Curve)
                return;
            if (!GetDUT().Contains(ea.RhinoObject.Attributes.ObjectId))
                return;
            if (Converter.getBase64(ea.NewAttributes) == Converter.getBase64(ea.OldAttributes))
                return;
            HookRhinoIdle(EventType.ModifyObjectAttributes);
        }
        private void UserStringChanged(object sender, Rhino.RhinoDoc.UserStringChangedArgs ea)
        {
            // Reacts to the list key itself and to any key beginning with "ProjectInfo".
            if (ea.Key == "RedLineGuids" || ea.Key.StartsWith("ProjectInfo"))
            {
                HookRhinoIdle(EventType.UserStringChanged);
            }
        }
        /// <summary>
        /// One-shot deferred handler: it acts on the queued event type, then unhooks itself, so it
        /// runs once per queued event.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            switch (m_event_type)
            {
                case EventType.NewDocument:
                    // A new document has no list yet, so the output is cleared instead of being
                    // read.
                    actualString = null;
                    // ExpireSolution(true) schedules a new solve, and SolveInstance then outputs
                    // actualString.
                    ExpireSolution(true);
                    break;
                case EventType.EndOpenDocument:
                    RhinoApp.WriteLine("Документ открыт");
                    actualString = GetDUT().Select(g => g.ToString()).ToList();
                    ExpireSolution(true);
                    break;
                case EventType.ReplaceRhinoObject:
                    RhinoApp.WriteLine("Контур обновлён");
                    actualString = GetDUT().Select(g => g.ToString()).ToList();
                    ExpireSolution(true);
                    break;
                case EventType.ModifyObjectAttributes:
                    RhinoApp.WriteLine("Атрибуты объекта обновлены");
                    actualString = GetDUT().Select(g => g.ToString()).ToList();
                    ExpireSolution(true);
                    break;
                case EventType.UserStringChanged:
                    RhinoApp.WriteLine("Изменен список контуров");
                    actualString = GetDUT().Select(g => g.ToString()).ToList();
                    ExpireSolution(true);
                    break;
                default:
                    break;
            }

            // Runs after every branch, None included, so idle stays subscribed for at most one
            // tick.
            UnhookRhinoIdle();
        }
        /// <summary>
        /// Reads the active document's "RedLineGuids" string, splits it on commas and parses each
        /// entry as a Guid. Only ids the object table finds are kept; for example, with entries a,b
        /// where b was deleted, the result is just a. A missing string gives an empty list, and an
        /// entry that is not a Guid makes the Guid constructor throw.
        /// </summary>
        private List<Guid> GetDUT()
        {
            var dutGuids = new List<Guid>();

            var data = RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");

            if (data != null)
            {
                var splitted = data.Split(new char[] { ',' }).ToList();

                foreach (var guidStr in splitted)
                {
                    var guid = new Guid(guidStr);

                    if (RhinoDoc.ActiveDoc.Objects.FindId(guid) != null)
                    {
                        dutGuids.Add(guid);
                    }
                }

                return dutGuids;
            }
            else
                return new List<Guid>();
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
            get { return new Guid("4C6B9BEC-2603-4CBE-B4F5-949CDD98DCB6"); }
        }

        /// <summary>
        /// Reasons OnIdle can be queued for; None means nothing is pending.
        /// </summary>
        private enum EventType
        {
            None,
            NewDocument,
            EndOpenDocument,
            ReplaceRhinoObject,
            ModifyObjectAttributes,
            UserStringChanged
        }
    }

}
