/*
 * Passes the connected floor plans to ExportFloorPlan.Export when Bake is true. The returned task
 * runs without being awaited, and only a failure is reported on the Rhino command line. The
 * component has no outputs.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;

namespace EvroNo.GH.Export
{
    public class ExportFloorPlanComponent : GH_Component
    {
        public ExportFloorPlanComponent() : base("ExportFloorPlan", "ExpFP", "Description",
            "EvroNo", "Export")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new FloorPlanParameter(), "FloorPlans", "FPs", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Bake", "B", "", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<FloorPlan> floorPlans = new List<FloorPlan>();
            // Returns silently without floor plans or while Bake is false; every solution that
            // sees Bake true starts another export.
            if (!DA.GetDataList(0, floorPlans)) return;
            bool bake = false;
            DA.GetData(1, ref bake);
            // The continuation reads InnerException because a faulted task wraps its error in an
            // AggregateException, and ExecuteSynchronously runs it on the thread that completes
            // the task.
            if (bake == false) return;

            // The returned task is not awaited; a failure is written to the command line.
            ExportFloorPlan.Export(floorPlans).ContinueWith(t => Rhino.RhinoApp.WriteLine("Ошибка экспорта: " + t.Exception.InnerException.Message),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted | System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override System.Guid ComponentGuid => new System.Guid("9AF9C262-8F03-49BB-AE04-31AF1EB707CB");
    }
}
