/*
 * Passes the connected elevations to ExportElevations.Export when the Bake input is true. The
 * returned task is not awaited; if it faults, the message of the first inner exception is written
 * to the Rhino command line, with the continuation run synchronously on the completing thread. The
 * component has no outputs.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;

namespace EvroNo.GH.Export
{
    public class ExportElevationsComponent : GH_Component
    {
        public ExportElevationsComponent() : base("ExportElevations", "EE", "Description",
            "EvroNo", "Export")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ElevationParameter(), "Elevations", "Es", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Bake", "B", "", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Elevation> elevations = new List<Elevation>();
            // Nothing happens without elevations or while Bake is false; every solution that sees
            // Bake true starts another export.
            if (!DA.GetDataList(0, elevations)) return;
            bool bake = false;
            DA.GetData(1, ref bake);
            if (bake == false) return;

            // The task is not awaited; a failure is written to the command line.
            ExportElevations.Export(elevations).ContinueWith(t => Rhino.RhinoApp.WriteLine("Ошибка экспорта: " + t.Exception.InnerException.Message),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted | System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override System.Guid ComponentGuid => new System.Guid("6AEFBB66-1C94-47E8-922C-69C36B1DEA4F");
    }
}
