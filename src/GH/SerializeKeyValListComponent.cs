/*
 * Turns a list of "key:value" strings into a JSON array of key/value pairs on its single output.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EvroNo.GH
{
    public class SerializeKeyValListComponent : GH_Component
    {
        public SerializeKeyValListComponent() : base("SerializeKeyValList", "SerKVL", "Description", "EvroNo", "Utils") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("KeyValList", "KV", "Список ключ:значение", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("JSON", "JSON", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> keyValList = new List<string>();
            DA.GetDataList(0, keyValList);

            var pairs = keyValList.Select((l) =>
                {
                    // Only the first and last pieces of the split are used: "a:b:c" gives key "a"
                    // and value "c", and "a" with no colon gives key and value both "a".
                    return new KeyValuePair<string, string>(l.Split(':').First(), l.Split(':').Last());
                })
                .ToList();

            // Newtonsoft writes each pair as an object with Key and Value properties, e.g.
            // [{"Key":"w","Value":"10"}]; an empty input gives "[]".
            var json = JsonConvert.SerializeObject(pairs);

            DA.SetData(0, json);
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
            get
            {
                return new Guid("081525BA-57EE-4701-87FC-CEF5E00C8F9C");
            }
        }
    }
}
