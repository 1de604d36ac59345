/*
 * Starts an elevation export from a list of elevations when the Bake input is true, and has no
 * outputs of its own.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace EvroNo.Grasshopper.Export
{
    public class ExportElevationsComponent : GH_Component
    {
        public ExportElevationsComponent()
          : base("ExportElevations", "EE", "Description", "EvroNo", "Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ElevationParameter(), "Elevations", "Es", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Bake", "B", "", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Elevation> Elevations = new List<Elevation>();
            // With no connected elevations the solve ends silently, before Bake is read.
            if (!DA.GetDataList(0, Elevations)) return;

            bool Bake = false;
            DA.GetData(1, ref Bake);
            // Bake defaults to false. Every solve while it stays true starts another export, so a
            // recompute with Bake still set exports again.
            if (!Bake) return;

            // The task is not awaited; a failure is written to the command line.
            ExportElevations.Export(Elevations).ContinueWith(t => Rhino.RhinoApp.WriteLine("Ошибка экспорта: " + t.Exception.InnerException.Message),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted | System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        protected override Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("6AEFBB66-1C94-47E8-922C-69C36B1DEA4F");
    }
}
