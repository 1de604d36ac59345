/*
 * When Run is true, this component collects the connected panels and a JSON subsystem description.
 * It turns the JSON into a list of DataTable objects and passes both to SpecSender.SpecSendAsync,
 * which it starts without waiting for it to finish. The component has no outputs. SupportElType is
 * a record for one subsystem element; the import component in this project serializes a list of
 * these records into its JSON output.
 */
using Grasshopper.Kernel;
using EvroNo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grasshopper.Kernel.Geometry.Delaunay;
using Newtonsoft.Json;
using EvroNo.Grasshopper;

namespace EvroNo.Grasshopper
{
    public class SpecSenderComponent : GH_Component
    {
        public SpecSenderComponent()
          : base("SpecSender", "SS",
              "Description",
              "EvroNo", "Export")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panels", "Ps", "", GH_ParamAccess.list);
            pManager.AddTextParameter("SubSystem", "SbSys", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            // Run is checked first, so nothing else is read or sent until Run is connected and
            // true.
            if (!DA.GetData(2, ref run)) return;
            if (!run) return;

            List<Panel> panelData = new List<Panel>();
            // If the panel input is unconnected or yields no data, the solve stops with an error
            // message.
            if (!DA.GetDataList(0, panelData))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Подключите панели для отображения!");
                return;
            }

            string subsysJson = string.Empty;

            // A failed read, an empty string or null ends the solve silently, before any JSON
            // parsing.
            if (!(DA.GetData(1, ref subsysJson) && subsysJson != string.Empty) || subsysJson == null)
            {
                return;
            }

            // The JSON must describe an array of tables.
            List<DataTable> supportTypes = JsonConvert.DeserializeObject<List<DataTable>>(subsysJson);

            SpecSender.SpecSendAsync(panelData, supportTypes);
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
            get { return new Guid("FBD64F89-FA13-47A8-ACE3-454C2F1E1C15"); }
        }
    }

    public struct SupportElType
    {
        public string InstructionID { get; set; }
        public string Name { get; set; }
        public string Article { get; set; }
        public string Description { get; set; }
        public string Units { get; set; }
        public int NumberPerPackage { get; set; }
        /// <summary>
        /// Arguments are assigned by name, not in property order: name fills Name, and package
        /// fills NumberPerPackage.
        /// </summary>
        public SupportElType(string name, int number, string instructionID,  string article, string description,  string units, int package)
        {
            Name = name;
            InstructionID = instructionID;
            Article = article;
            Description = description;
            Units = units;
            NumberPerPackage = package;
        }
    }
}
