/*
 * Sends a specification built from connected panels and subsystem tables without blocking the
 * Grasshopper solve. When Run is true, SolveInstance collects the Panels list and the SubSystem
 * text and deserializes that text as a JSON list of DataTable. It then hands both to
 * SpecSender.SpecSendAsync on a background task, which reports success or failure on the Rhino
 * command line.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Google.Apis.Sheets.v4;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System.Threading.Tasks;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;
using System.Data;

namespace EvroNo.GH
{
    public class SpecSenderComponent : GH_Component
    {
        public SpecSenderComponent()
          : base("SpecSender", "SS",
              "Description",
              "EvroNo", "Export")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panels", "Ps", "", GH_ParamAccess.list);
            pManager.AddTextParameter("SubSystem", "SbSys", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            if (!DA.GetData(2, ref run))
                return;
            if (!run)
                return;
            List<Panel> panels = new List<Panel>();
            // GetDataList returns false when no panels arrive, and that is reported as an error.
            if (!DA.GetDataList(0, panels))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Подключите панели для отображения!");
                return;
            }
            string subsys = string.Empty;
            if (!DA.GetData(1, ref subsys))
                return;
            // An empty SubSystem string stops the solve here, before any JSON is parsed.
            if (subsys == string.Empty || subsys == null)
                return;
            List<DataTable> dt = JsonConvert.DeserializeObject<List<DataTable>>(subsys);
            // SolveInstance returns at once. The task waits on Result, so the outcome message is
            // written only after sending finishes. The component has no outputs to update.
            Task.Factory.StartNew(() => {
                if (SpecSender.SpecSendAsync(panels, dt).Result)
                {
                    Rhino.RhinoApp.WriteLine("Спецификация успешно отправлена!");
                }
                else
                {
                    Rhino.RhinoApp.WriteLine("Ошибка отправки спецификации!");
                }
                
            });
        }
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("FBD64F89-FA13-47A8-ACE3-454C2F1E1C15");
    }
}
