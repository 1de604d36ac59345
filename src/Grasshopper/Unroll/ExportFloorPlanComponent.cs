/*
 * Grasshopper component that passes a list of FloorPlan items to ExportFloorPlan.Export when its
 * Bake input is true; it has no outputs.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace EvroNo.Grasshopper.Unroll
{
    public class ExportFloorPlanComponent : GH_Component
    {
        public ExportFloorPlanComponent() : base("ExportFloorPlan", "ExpFP", "Description", "EvroNo", "Export")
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
            List<FloorPlan> floorPlans = new List<FloorPlan>();

            // Inputs are read by name; when the floor plan list cannot be read, the solve ends
            // before Bake is read.
            if (!DA.GetDataList("FloorPlans", floorPlans)) return;

            bool bake = false;
            DA.GetData("Bake", ref bake);

            // Bake defaults to false, so export runs only on solves where it is true, and runs
            // again on every such solve.
            if (!bake) return;

            ExportFloorPlan.Export(floorPlans);
        }
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("9AF9C262-8F03-49BB-AE04-31AF1EB707CB");
    }
}
