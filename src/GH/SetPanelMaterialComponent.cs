/*
 * When Run is true, records a material abbreviation for one panel cell in the "Properties" JSON of
 * the panel's outline object, keyed by the panel's column and then its row, and writes the JSON
 * back. The component has no outputs; its only effect is on the Rhino object.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace EvroNo.GH
{
    public class SetPanelMaterialComponent : GH_Component
    {
        public SetPanelMaterialComponent() : base("SetPanelMaterial", "SetMat", "Назначает материал выбранной панели", "EvroNo", "Utilities") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), @"Panel", @"P", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "Назначение нового материала", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            // Run is checked first, so nothing else is read or changed while it is false or
            // missing; an empty material string also ends the solve.
            if (!DA.GetData(2, ref run) || !run) { return; }

            string stringMaterialAbbrev = string.Empty;
            if (!DA.GetData(1, ref stringMaterialAbbrev) || string.IsNullOrEmpty(stringMaterialAbbrev)) { return; }

            Panel panel = new Panel();
            if (!DA.GetData(0, ref panel)) { return; }

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            // The outline is found through the panel's PolyGuid text, which must parse as a Guid.
            if (!Guid.TryParse(panel.PolyGuid, out Guid guid)) { return; }

            var position = panel.Position;
            int column = position.Column;
            int row = position.Row;

            var obj = doc.Objects.FindId(guid);
            // The outline id comes from the panel; a deleted outline or one without a "Properties"
            // string is left as it is.
            if (obj == null || obj.Attributes.GetUserString("Properties") == null) { return; }
            var polyProps = JsonConvert.DeserializeObject<PolyProps>(obj.Attributes.GetUserString("Properties"));

            var segments = polyProps.Segments;
            // Column picks the segment and row picks the material in it, overwriting any existing
            // entry: column 2, row 0 with no segment 2 adds a new segment holding {0: material}.
            if (segments.ContainsKey(column))
            {
                var seg = segments[column];
                var mats = seg.Materials;
                if (mats.ContainsKey(row))
                {
                    mats[row] = stringMaterialAbbrev;
                }
                else
                {
                    mats.Add(row, stringMaterialAbbrev);
                }
                // Writing seg back into segments keeps the change even if PPSegProp is a value
                // type, in which case seg is a copy.
                seg.Materials = mats;
                segments[column] = seg;
            }
            else
            {
                PPSegProp pPSegProp = new PPSegProp();
                pPSegProp.Materials = new Dictionary<int, string> { { row, stringMaterialAbbrev } };
                segments.Add(column, pPSegProp);
            }

            polyProps.Segments = segments;

            // The whole PolyProps object is serialized again and stored under the same
            // "Properties" key.
            var stringPolyProps = JsonConvert.SerializeObject(polyProps);

            Utils.SetObjectAttributeUserString(obj, "Properties", stringPolyProps);
        }

        protected override Bitmap Icon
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
                return new Guid("5DDB6B32-0357-4675-9926-18A86B4D1320");
            }
        }
    }
}
