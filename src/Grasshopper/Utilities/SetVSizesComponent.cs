/*
 * Grasshopper component that, when Run is true, replaces the vSizes list inside the "Properties"
 * JSON of each listed Rhino object with the numbers given in ValList. Every value is parsed before
 * any object is touched, so a single bad entry aborts the whole run with a console message.
 * Objects that are not found, or that carry no "Properties" string, are skipped. Each change is
 * written through a duplicated attribute set, and one line per object is printed.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using EvroNo.Kernel.Segments;
using EvroNo.Utils;

namespace EvroNo.Grasshopper.Utilities
{
    public class SetVSizesComponent : GH_Component
    {
        public SetVSizesComponent()
          : base("SetVSizes", "SetVS", "Description", "EvroNo", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Guids", "G", "", GH_ParamAccess.list);
            pManager.AddTextParameter("ValList", "V", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {

            bool run = false;
            // Run must be supplied and true; otherwise none of the other inputs are read.
            if (!DA.GetData(2, ref run))
            {
                return;
            }

            if (!run)
                return;

            List<string> guids = new List<string>();

            List<string> valList = new List<string>();

            if (!DA.GetDataList(0, guids))
                return;

            if (guids.Count == 0)
                return;

            if (!DA.GetDataList(1, valList))
                return;

            if (valList.Count == 0)
                return;

            List<double> values = new();

            // Parsing uses the current culture, so the decimal separator follows system settings.
            foreach (var s in valList)
            {
                if (double.TryParse(s, out var r))
                    values.Add(r);
                else
                {
                    RhinoApp.WriteLine("Некорректные значения высот! Назначение не произошло!");
                    return;
                }
            }

            foreach (var g in guids)
            {
                // Non-guid text makes Guid.Parse throw, ending the run partway through the list.
                var guid = Guid.Parse(g);

                var redLine = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                if (redLine is not null)
                {
                    var props = redLine.Attributes.GetUserString("Properties");
                    // Both null and empty strings are skipped, so deserialization only sees
                    // non-empty JSON.
                    if (string.IsNullOrEmpty(props))
                        continue;
                    var redLineProps = JsonConvert.DeserializeObject<PolyProps>(props);

                    // Each object receives its own new list, so the objects never share one list
                    // instance.
                    redLineProps.vSizes = new List<double>(values);

                    string userData = JsonConvert.SerializeObject(redLineProps);

                    var attributes = redLine.Attributes.Duplicate();

                    bool res = attributes.SetUserString("Properties", userData);

                    if (res)
                    {
                        redLine.Document.Objects.ModifyAttributes(redLine.Id, attributes, true);
                    }



                    // Heights are joined with colons, e.g. 600 and 1261 print as "600:1261".
                    RhinoApp.WriteLine($"Высоты панелей для кривой {g} изменены на {string.Join<double>(":", values)}");
                }
            }

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5235D9D8-02B9-44D9-99D5-8649CBAE0215"); }
        }
    }
}
