using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroNo.Grasshopper
{
    public class SetPanelMaterialComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SetPanelMaterialComponent class.
        /// </summary>
        public SetPanelMaterialComponent()
          : base("SetPanelMaterial", "SetMat",
              "Назначает материал выбранной панели",
              "EvroNo", "Utilities")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "Назначение нового материала", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool isRun = false;
            // Nothing is written unless Run is true and a non-empty material is supplied; an
            // unchanged solve with Run left true rewrites the same value again.
            if (!DA.GetData(2, ref isRun)
                || isRun == false)
                return;

            string mat = string.Empty;
            if (!DA.GetData(1, ref mat)
                || string.IsNullOrEmpty(mat))
                return;

            Panel panel = new Panel();
            if (!DA.GetData(0, ref panel))
                return;

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            var guidStr = panel.PolyGuid;
            if (!Guid.TryParse(guidStr, out Guid guid)) return;
            // Column selects the segment and Row selects the layer within that segment's material
            // map.
            Position pos = panel.Position;
            int segmentNumber = pos.Column;
            int layerNumber = pos.Row;

            var polyObj = doc.Objects.FindId(guid);
            // A deleted outline or one without a "Properties" string is left as it is.
            if (polyObj == null || polyObj.Attributes.GetUserString("Properties") == null) return;
            // The outline object's "Properties" user string is read, updated and written back as a
            // whole, so all its other fields go through a JSON round trip.
            string jsonStr = polyObj.Attributes.GetUserString("Properties");
            var pps = JsonConvert.DeserializeObject<PolyProps>(jsonStr);

            Dictionary<int, PPSegProp> SegDict = pps.Segments;
            if (SegDict.ContainsKey(segmentNumber))
            {
                var segProp = SegDict[segmentNumber];
                Dictionary<int, string> MatDict = segProp.Materials;
                // An existing material for this layer is overwritten; otherwise a new entry is
                // added.
                if (MatDict.ContainsKey(layerNumber))
                {
                    MatDict[layerNumber] = mat;
                }
                else
                {
                    MatDict.Add(layerNumber, mat);
                }
                segProp.Materials = MatDict;
                SegDict[segmentNumber] = segProp;
            }
            else
            {
                // A segment with no entry yet is created holding only this one material.
                PPSegProp segProp = new PPSegProp();
                segProp.Materials = new Dictionary<int, string>() { { layerNumber, mat } };
                SegDict.Add(segmentNumber, segProp);
            }
            pps.Segments = SegDict;

            string resultJsonStr = JsonConvert.SerializeObject(pps);
            Utils.SetObjectAttributeUserString(polyObj, "Properties", resultJsonStr);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5DDB6B32-0357-4675-9926-18A86B4D1320");
    }
}
