/*
 * Looks up an object in the active Rhino document by an id given as text and outputs its geometry
 * when that geometry is a curve. Text that is not a valid Guid makes Guid.Parse throw. An id with
 * no object sets no output, and an object that is not a curve outputs null.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;

namespace EvroNo.GH.Utilities
{
    public class GetCurveFromGuidComponent : GH_Component
    {
        public GetCurveFromGuidComponent()
          : base("GetCurveFromGuid", "GC",
              "Description",
              "EvroNo", "Utilities")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Guid", "Guid", "Guid кривой", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Curve", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string sGuid = string.Empty;
            if (!DA.GetData(0, ref sGuid))
            {
                return;
            }

            Guid guid = Guid.Parse(sGuid);


            Curve res = null;

            var rObj = RhinoDoc.ActiveDoc.Objects.FindId(guid);

            if (rObj == null)
                return;

            if (rObj.Geometry is Curve curve)
            {
                res= curve;
            }

            
            DA.SetData(0, res);
        }
        
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("7F5DCBB9-2D56-40B0-841C-993AD7BD28C6");
    }
}
