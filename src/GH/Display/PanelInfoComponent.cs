/*
 * Splits one panel into text outputs: its ID, PolyGuid, material name, and two dimensions
 * converted with ToString. If the panel input is missing, the component only raises a warning and
 * leaves the outputs unset.
 */
using Grasshopper.Kernel;
using System;

namespace EvroNo.GH.Display
{
    public class PanelInfoComponent : GH_Component
    {
        public PanelInfoComponent() : base("PanelInfo", "PInfo", "Description",
            "EvroNo", "Display")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("ID", "ID", "", GH_ParamAccess.item);
            pManager.AddTextParameter("PolyGuid", "G", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Width", "W", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Height", "H", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Panel panel = new Panel();
            // The new Panel only serves as the target for GetData; on failure the method returns
            // before any output is set.
            if (!DA.GetData(0, ref panel))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Подключите панель для отображения!");
                return;
            }

            DA.SetData(0, panel.ID);
            DA.SetData(1, panel.PolyGuid);
            DA.SetData(2, panel.Material.Name);
            // The Width output receives the panel's Length value, and the Height output receives
            // Height.
            DA.SetData(3, panel.Length.ToString());
            DA.SetData(4, panel.Height.ToString());
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("D8CA155A-D54D-4DFE-BCF7-ED96B6D25557");
    }
}
