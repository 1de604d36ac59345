/*
 * Turns JSON hook strings into parallel lists of planes and side names. Each input string is
 * deserialized with Json.NET into a HookInProfile, and the profile's plane and side, as text, are
 * appended at the same index. If there is no input, the component returns without setting any
 * outputs.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using EvroNo.Hooks;

namespace EvroNo.Grasshopper
{
    public class DeconstructHook : GH_Component
    {
        public DeconstructHook()
          : base("DeconstructHook", "DecHook", "Description", "EvroNo", "Deconstruct") {}

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Hooks", "H", "Descrition", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "", GH_ParamAccess.list);
            pManager.AddTextParameter("Side", "S", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();
            if (!DA.GetDataList(0, data)) return;

            System.Collections.Generic.List<Plane> planes = new System.Collections.Generic.List<Plane>();
            System.Collections.Generic.List<string> sides = new System.Collections.Generic.List<string>();
            foreach (var hookString in data)
            {
                // Each string must deserialize to a HookInProfile object.
                HookInProfile hookInProfile = Newtonsoft.Json.JsonConvert.DeserializeObject<HookInProfile>(hookString);
                Plane plane = hookInProfile.Plane;
                string side = hookInProfile.Side.ToString();
                planes.Add(plane);
                sides.Add(side);
            }
            // Both outputs are index-aligned with the input, so item i of Plane and item i of Side
            // come from the same string.
            DA.SetDataList(0, planes);
            DA.SetDataList(1, sides);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override System.Guid ComponentGuid => new System.Guid("63471D03-60BD-4D98-80D2-B94CE3545FF0");
    }
}
