using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace EvroNo.Grasshopper.Utilities
{
    public class GetCurveFromGuidComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the GetCurveFromGuidComponent class.
        /// </summary>
        public GetCurveFromGuidComponent()
          : base("GetCurveFromGuid", "GC",
              "Description",
              "EvroNo", "Utilities")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Guid", "Guid", "Guid кривой", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Curve", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string strId = string.Empty;
            if (!DA.GetData(0, ref strId)) return;
            // Guid.Parse throws on text that is not a well-formed GUID.
            Guid gId = Guid.Parse(strId);

            Curve cOut = null;

            // The lookup always uses the active document, whatever document the definition belongs
            // to.
            var rObj = RhinoDoc.ActiveDoc.Objects.FindId(gId);
            // When no object has that id, no output is set.
            if (rObj == null) return;

            // Objects that are not curves leave the output null, and it is still set.
            if (rObj.Geometry is Curve c)
            {
                cOut = c;
            }

            // The curve is the document object's own geometry instance.
            DA.SetData(0, cOut);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("7F5DCBB9-2D56-40B0-841C-993AD7BD28C6"); }
        }
    }
}
