using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Rhino.Geometry.Intersect;
using Newtonsoft.Json;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using System.Drawing;

namespace EvroNo.Grasshopper
{
    public class SerializeKeyValListComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SerializeKeyValListComponent class.
        /// </summary>
        public SerializeKeyValListComponent()
          : base("SerializeKeyValList", "SerKVL",
              "Description",
              "EvroNo", "Utils")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("KeyValList", "KV", "Список ключ:значение", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("JSON", "JSON", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var lines = new List<string>();
            DA.GetDataList(0, lines);

            // Splits each line on ':', keeping the first and last pieces. "a:b:c" gives key "a"
            // and value "c"; a line with no ':' gets its whole text as both key and value.
            var keyValuePairs = lines.Select(l => new KeyValuePair<string, string>(l.Split(':').First(), l.Split(':').Last())).ToList();

            // A list of pairs, not a dictionary, so duplicate keys are kept and the JSON is an
            // array of objects with Key and Value fields in input order.
            string jsonStr = JsonConvert.SerializeObject(keyValuePairs);

            DA.SetData(0, jsonStr);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("081525BA-57EE-4701-87FC-CEF5E00C8F9C");
    }
}
