/*
 * Exports floor plans to a new 3dm file through ExportFloorPlan.Export when the Bake input is
 * true, and has no outputs of its own.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using EvroNo.Kernel.FloorPlans;

namespace EvroNo.Grasshopper.Export
{
    public class ExportFloorPlanComponent : GH_Component
    {
        public ExportFloorPlanComponent()
          : base("ExportFloorPlan", "ExpFP", "Description", "EvroNo", "Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new FloorPlanParameter(), "FloorPlans", "FPs", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Bake", "B", "", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<FloorPlan> floorPlans= new List<FloorPlan>();
            // With no connected floor plans the solve ends silently, before Bake is read.
            if (!DA.GetDataList(0, floorPlans)) return;

            // Bake defaults to false. Any solve while it stays true starts another export and
            // writes another file.
            bool Bake = false;
            DA.GetData(1, ref Bake);
            // The continuation runs only for a faulted task. A false result from Export does not
            // fault the task, so it shows only through Export's own command-line messages.
            if (!Bake) return;

            // The export task is started but not awaited, so its result, including a missing
            // template or a failure, appears only in the Rhino command line.
            ExportFloorPlan.Export(floorPlans).ContinueWith(t => Rhino.RhinoApp.WriteLine("Ошибка экспорта: " + t.Exception.InnerException.Message),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted | System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        protected override Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("9AF9C262-8F03-49BB-AE04-31AF1EB707CB");
    }
}
