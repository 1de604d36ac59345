/*
 * Grasshopper component that, when Run is true, writes one number into a named property of the
 * JSON kept under the "Properties" user string of each listed Rhino object. Inputs are read in a
 * fixed order: run flag, guids, key, value. Any input that is missing or empty ends the solve
 * silently. The key is matched by reflection against a public property of PolyProps. For each
 * object the JSON is deserialized, that property is set, and the result is reserialized and
 * written back through a duplicated attribute set. No outputs are registered, so the component
 * acts only on the active document.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using EvroNo.Kernel.Segments;

namespace EvroNo.GH.Utilities
{
    public class SetRedLinePropertiesComponent : GH_Component
    {
        public SetRedLinePropertiesComponent()
          : base("SetRedLineProperties", "SetRLP", "Description", "EvroNo", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Guids", "G", "", GH_ParamAccess.list);
            pManager.AddTextParameter("Key", "K", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Value", "V", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            if (!DA.GetData(3, ref run))
            {
                return;
            }

            if (!run)
                return;

            List<string> guids = new List<string>();

            string key = string.Empty;
            string value = string.Empty;

            if (!DA.GetDataList(0, guids))
                return;

            if (guids.Count == 0)
                return;

            if (!DA.GetData(1, ref key))
                return;

            if (string.IsNullOrEmpty(key))
                return;

            if (!DA.GetData(2, ref value))
                return;

            if (string.IsNullOrEmpty(value))
                return;

            // GetProperty with only a name matches a public instance property case-sensitively; an
            // unknown key ends the solve with no message.
            var propInfo = typeof(PolyProps).GetProperty(key);

            if (propInfo == null) 
                return;

            // Only double-typed properties are handled; for a key of any other type the method
            // ends without writing anything.
            if (propInfo.PropertyType == typeof(double))
            {
                // Text that is not a number is refused, and no curve is changed.
                if (!double.TryParse(value, out double val))
                {
                    RhinoApp.WriteLine("Некорректное значение параметра! Назначение не произошло!");
                    return;
                }

                foreach (var g in guids)
                {
                    // Guid.Parse throws on text that is not a guid, which stops the loop and
                    // leaves objects earlier in the list already changed.
                    var guid = Guid.Parse(g);

                    // Ids not found in the active document are skipped without a message.
                    var redLine = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                    if (redLine is not null)
                    {
                        var props = redLine.Attributes.GetUserString("Properties");
                        if (props == null)
                            continue;
                        var redLineProps = JsonConvert.DeserializeObject<PolyProps>(props);

                        propInfo.SetValue(redLineProps, val);

                        string userData = JsonConvert.SerializeObject(redLineProps);

                        // The edit is made on a copy, and ModifyAttributes (quiet) then replaces
                        // the object's attributes in the document.
                        var attributes = redLine.Attributes.Duplicate();

                        bool res = attributes.SetUserString("Properties", userData);

                        if (res)
                        {
                            redLine.Document.Objects.ModifyAttributes(redLine.Id, attributes, true);
                           
                        }

                        // The value is printed with two decimals, e.g. 2.5 shows as "2.50".
                        RhinoApp.WriteLine($"Значение параметра Красных линий {propInfo.Name} изменено на {val:0.00}");
                    }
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
            // Grasshopper identifies the component in saved definitions by this value, so it must
            // stay fixed.
            get { return new Guid("5BB3D7D4-CB39-41F1-B4B6-6430093A1335"); }
        }
    }
}
