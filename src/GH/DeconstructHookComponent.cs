/*
 * Turns each input text, parsed as JSON into a HookInProfile, into one plane and one side label,
 * and returns them as two lists. Both outputs are filled in the same loop, so the plane and side
 * at a given index come from the same hook.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using EvroNo.Hooks;

namespace EvroNo.GH
{
    public class DeconstructHookComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructHookComponent class.
        /// </summary>
        public DeconstructHookComponent()
          : base("DeconstructHook", "DecHook",
              "Description",
              "EvroNo", "Deconstruct")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Hooks", "H", "Descrition", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "", GH_ParamAccess.list);
            pManager.AddTextParameter("Side", "S", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> Hooks = new List<string>();
            // With no input the solve stops here, and no outputs are set.
            if (!DA.GetDataList(0, Hooks))
                return;

            List<Rhino.Geometry.Plane> plList = new List<Rhino.Geometry.Plane>();
            List<string> sideList = new List<string>();
            foreach (var item in Hooks)
            {
                // Each string is parsed on its own, so the input order is the order of the
                // outputs.
                HookInProfile hook = JsonConvert.DeserializeObject<HookInProfile>(item);

                // The plane and the side are added together, which keeps the two output lists the
                // same length and index-aligned.
                plList.Add(hook.Plane);
                // The side is output as its string form, not as a number.
                sideList.Add(hook.Side.ToString());

            }

            DA.SetDataList(0, plList);
            DA.SetDataList(1, sideList);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // No icon is supplied, so Grasshopper shows its default component image.
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed GUID to match saved definitions to this component, so it
            // must stay the same.
            get { return new Guid("63471D03-60BD-4D98-80D2-B94CE3545FF0"); }
        }
    }
}
