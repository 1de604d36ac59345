/*
 * Keeps a Grasshopper output list of object ids and refreshes it when the Rhino document changes
 * in ways that touch the tracked curves. The document string "RedLineGuids" names those curves,
 * and GetDUT parses it, keeping only ids still present in the active document. While the Listen
 * input is true, SolveInstance subscribes to document events; each handler filters its event and,
 * if it is relevant, arms a one-shot Idle handler tagged with an EventType. On the next Idle,
 * OnIdle rebuilds actualGuids, expires the solution so SolveInstance outputs the new list, and
 * unsubscribes from Idle.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Runtime;

namespace EvroNo.GH
{
    public class DocTextListenerComponent : GH_Component
    {
        /// <summary>
        /// Last computed ids as strings. SolveInstance reads it as the output. It is null until the
        /// first Idle pass runs, and null again after a new document.
        /// </summary>
        List<string> actualGuids;
        /// <summary>
        /// Each handler field doubles as a subscription flag: non-null means the delegate is
        /// attached to the matching Rhino event. Hook and unhook test it, and removal uses the same
        /// delegate instance that was added.
        /// </summary>
        private EventHandler<DocumentEventArgs> m_new_document;
        private EventHandler<DocumentOpenEventArgs> m_end_open_document;
        private EventHandler<RhinoReplaceObjectEventArgs> m_rpl_obj_document;
        private EventHandler<RhinoModifyObjectAttributesEventArgs> m_obj_attr_document;
        private EventHandler<RhinoDoc.UserStringChangedArgs> m_us_changed_document;
        private EventHandler m_idle;

        /// <summary>
        /// Tags which kind of change armed the pending Idle pass; None means nothing is pending.
        /// </summary>
        enum EventType
        {
            None,
            NewDocument,
            EndOpenDocument,
            ReplaceRhinoObject,
            ModifyObjectAttributes,
            UserStringChanged
        }
        /// <summary>
        /// Set only when Idle is being hooked, so when several events arrive before one Idle, the
        /// first event's type is kept. Every type except NewDocument rebuilds the list the same
        /// way, so the difference mostly shows in the console message.
        /// </summary>
        private EventType m_event_type = EventType.None;


        public DocTextListenerComponent()
          : base("DocTextListener", "DTL",
            "Description",
            "EvroNo", "Utils")
        {
            // Arms one Idle pass as if a document had just opened. The output is then filled from
            // the current document without waiting for an event or for Listen.
            HookRhinoIdle(EventType.EndOpenDocument);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Listen", "Go", "Подписаться на события.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Guids", "G", "Guids объектов, которые сработали.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Reads Listen (default false), then always unhooks before hooking again. Repeated solves,
        /// including those OnIdle triggers with ExpireSolution, therefore never attach handlers
        /// twice. Listen false leaves all document events detached. The output is the last stored
        /// list, not a fresh read.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var listen = false;
            DA.GetData(0, ref listen);
            UnhookRhinoEvents();
            if (listen)
                HookRhinoEvents();  
            DA.SetDataList(0, actualGuids);
        }

        /// <summary>
        /// Этот метод запускается при включении TextDocListener. Он назначается однократно.
        /// </summary> 
        private void HookRhinoEvents()
        {
            // Each subscription is guarded by its field, so calling this twice attaches each
            // handler once. The assignment inside += stores the delegate that UnhookRhinoEvents
            // later removes.
            if (m_new_document == null)
            {
                RhinoDoc.NewDocument += m_new_document = OnNewDocument;
            }
            if (m_end_open_document == null)
            {
                RhinoDoc.EndOpenDocument += m_end_open_document = OnOpenDocument;
            }
            if (m_rpl_obj_document == null)
            {
                RhinoDoc.ReplaceRhinoObject += m_rpl_obj_document = ReplaceRhinoObject;
            }
            if (m_obj_attr_document == null)
            {
                RhinoDoc.ModifyObjectAttributes += m_obj_attr_document = ModifyObjectAttributes;
            }
            if (m_us_changed_document == null)
            {
                RhinoDoc.UserStringChanged += m_us_changed_document = UserStringChanged;
            }
        }

        /// <summary>
        /// Detaches each attached handler and nulls its field so a later HookRhinoEvents reattaches
        /// it. An Idle pass that is already armed is left in place.
        /// </summary>
        private void UnhookRhinoEvents()
        {
            if (m_new_document != null)
            {
                RhinoDoc.NewDocument -= m_new_document;
                m_new_document = null;
            }
            if (m_end_open_document != null)
            {
                RhinoDoc.EndOpenDocument -= m_end_open_document;
                m_end_open_document = null;
            }
            if (m_rpl_obj_document != null)
            {
                RhinoDoc.ReplaceRhinoObject -= m_rpl_obj_document;
                m_rpl_obj_document = null;
            }
            if (m_obj_attr_document != null)
            {
                RhinoDoc.ModifyObjectAttributes -= m_obj_attr_document;
                m_obj_attr_document = null;
            }
            if (m_us_changed_document != null)
            {
                RhinoDoc.UserStringChanged -= m_us_changed_document;
                m_us_changed_document = null;
            }
        }

        /// <summary>
        /// Only the first call before an Idle fires takes effect. While m_idle is set, further
        /// calls keep the existing event type and do not subscribe again.
        /// </summary>
        private void HookRhinoIdle(EventType eventType)
        {
            if (m_idle == null)
            {
                m_event_type = eventType;
                RhinoApp.Idle += m_idle = OnIdle;
            }
        }

        /// <summary>
        /// Resets the type before detaching, leaving the component with no pending pass.
        /// </summary>
        private void UnhookRhinoIdle()
        {
            m_event_type = EventType.None;
            if (m_idle != null)
            {
                RhinoApp.Idle -= m_idle;
                m_idle = null;
            }
        }

        /// <summary>
        /// Document creation and opening are not filtered; each arms an Idle pass directly.
        /// </summary>
        private void OnNewDocument(object sender, DocumentEventArgs args)
        {
            HookRhinoIdle(EventType.NewDocument);
        }
        private void OnOpenDocument(object sender, DocumentOpenEventArgs args)
        {
            HookRhinoIdle(EventType.EndOpenDocument);
        }
        /// <summary>
        /// Arms a pass only for objects whose id is currently in the tracked list; replacing any
        /// other object is ignored.
        /// </summary>
        private void ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs ea)
        {
            var guid = ea.ObjectId;
            if (GetDUT().Contains(guid))
            {
                HookRhinoIdle(EventType.ReplaceRhinoObject);
            }          
        }
        /// <summary>
        /// Three filters in order: the object must be a curve, it must be tracked, and its
        /// attributes must actually differ. Only then is an Idle pass armed.
        /// </summary>
        private void ModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs ea)
        {
            if (ea.RhinoObject.ObjectType != ObjectType.Curve)
                return;

            if (!GetDUT().Contains(ea.RhinoObject.Attributes.ObjectId))
                return;

            if (JsonAttributesEqual(ea.OldAttributes, ea.NewAttributes))
                return;

            HookRhinoIdle(EventType.ModifyObjectAttributes);
        }
        /// <summary>
        /// Compares attributes by their Json.NET serialization. Two distinct instances count as
        /// equal when every serialized member has the same value.
        /// </summary>
        private static bool JsonAttributesEqual(object oldAttr, object newAttr)
        {
            var oldJson = JsonConvert.SerializeObject(oldAttr);
            var newJson = JsonConvert.SerializeObject(newAttr);
            return oldJson == newJson;
        }
        private void UserStringChanged(object sender, RhinoDoc.UserStringChangedArgs ea)
        {
            // Reacts to the list key itself and to any key beginning with "ProjectInfo", such as
            // "ProjectInfoName"; other keys are ignored.
            if ((ea.Key == "RedLineGuids") || ea.Key.StartsWith("ProjectInfo"))
            {
                HookRhinoIdle(EventType.UserStringChanged);
            }
        }
        /// <summary>
        /// Runs once per armed pass. NewDocument clears the list, the other types re-read it from
        /// GetDUT as strings, and each of them expires the solution; None does nothing. Unhooking
        /// last makes the handler one-shot until another event arms it.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            switch (m_event_type)
            {
                case EventType.NewDocument:
                    // Null rather than empty, so the stored list stays null until an open or
                    // another tracked event rebuilds it.
                    actualGuids = null;
                    this.ExpireSolution(true);
                    break;

                case EventType.EndOpenDocument:
                    RhinoApp.WriteLine("Документ открыт");
                    actualGuids = GetDUT().Select(g => g.ToString()).ToList();
                    this.ExpireSolution(true);
                    break;

                case EventType.ReplaceRhinoObject:
                    RhinoApp.WriteLine("Контур обновлён");
                    actualGuids = GetDUT().Select(g => g.ToString()).ToList();
                    this.ExpireSolution(true);
                    break;

                case EventType.ModifyObjectAttributes:
                    RhinoApp.WriteLine("Атрибуты объекта обновлены");
                    actualGuids = GetDUT().Select(g => g.ToString()).ToList();
                    this.ExpireSolution(true);
                    break;

                case EventType.UserStringChanged:
                    RhinoApp.WriteLine("Изменен список контуров");
                    actualGuids = GetDUT().Select(g => g.ToString()).ToList();
                    this.ExpireSolution(true);
                    break;
            }
            UnhookRhinoIdle();
        }

        /// <summary>
        /// Reads the comma-separated ids from "RedLineGuids" and keeps those found in the active
        /// document, skipping empty or unparsable entries; returns an empty list if the key is
        /// absent or empty.
        /// </summary>
        private List<System.Guid> GetDUT()
        {
            List<Guid> guids = new List<Guid>();

            // Считываем UserString
            string guidListString = RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");
            if (!string.IsNullOrEmpty(guidListString))
            {
                // Splits on commas only: "id1,,junk,id2" gives four entries. The empty and
                // unparsable ones fail TryParse and are skipped, and ids that FindId does not
                // locate are dropped. An id repeated in the string is kept as many times as it
                // appears.
                var list = guidListString.Split(',').ToList();
                foreach (var item in list)
                {
                    // Проверяем есть ли такие объекты в рабочем окружении
                    if (!Guid.TryParse(item, out var dutGuid))
                        continue;
                    var dut = RhinoDoc.ActiveDoc.Objects.FindId(dutGuid);
                    if (dut != null)
                        guids.Add(dutGuid);
                }
                return guids;
            }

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
            // Fixed identity Grasshopper uses to recognise this component in saved definitions;
            // changing it detaches existing files from it.
            get { return new Guid("4C6B9BEC-2603-4CBE-B4F5-949CDD98DCB6"); }
        }
    }

}
