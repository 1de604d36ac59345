/*
 * Reads a single panel and returns its ID, PolyGuid, material name, length and height as text
 * outputs. It raises a warning when no panel is connected.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using System;
using System.Drawing;
using EvroNo.Kernel.Panels;

namespace EvroNo.Grasshopper.Display
{
    public class PanelInfoComponent : GH_Component
    {
        public PanelInfoComponent()
          : base("PanelInfo", "PInfo", "Description", "EvroNo", "Display")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("ID", "ID", "", GH_ParamAccess.item);
            pManager.AddTextParameter("PolyGuid", "G", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Width", "W", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Height", "H", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A missing input returns early with a warning and leaves every output unset.
            Panel panel = new Panel();
            if (!DA.GetData(0, ref panel))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Подключите панель для отображения!");
                return;
            }

            DA.SetData(0, panel.ID);
            DA.SetData(1, panel.PolyGuid);
            DA.SetData(2, panel.Material.Name);
            // The Width output carries the panel's Length. Both numbers are turned into text with
            // ToString, so the decimal separator follows the current culture.
            DA.SetData(3, panel.Length.ToString());
            DA.SetData(4, panel.Height.ToString());
        }
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("D8CA155A-D54D-4DFE-BCF7-ED96B6D25557");
    }
}
