/*
 * Strips the active document back to its red lines when Run is true. It clears block definitions,
 * then deletes every object not on the "WPSCRedLines" layer when that layer exists. It calls
 * delete on every other layer and removes all render materials. Finally it rewrites the
 * "RedLineGuids" document string so it lists only ids that still resolve to objects.
 */
using Rhino;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Line = Rhino.Geometry.Line;
using Rhino.DocObjects;
using Rhino.Render;
using Rhino.ApplicationSettings;

namespace EvroNo.GH.Utilities
{
  public class UpdateComponent : GH_Component
  {

    public UpdateComponent() : base("Update", "UPD", "Description", "EvroNo", "Utilities")
    {
    }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      bool run = false;
      if (!DA.GetData<bool>(0, ref run) || !run) return;
      //Remove everything except red lines
      var doc = RhinoDoc.ActiveDoc;
      doc.InstanceDefinitions.Clear();
      var defLayer = doc.Layers.FindName("Default");

      var rLayer = doc.Layers.FindName("WPSCRedLines");
      // If the red-line layer is missing, no objects are deleted here, but the layer loop below
      // still runs.
      if (rLayer != null)
      {
        // The objects are copied to a list before deleting, so the table is not changed while it
        // is being enumerated; materials are copied the same way below.
        var toDeleteObjects = doc.Objects
          .Where(o => o.Attributes.LayerIndex != rLayer.Index)
          .ToList();
        toDeleteObjects.ForEach(o => doc.Objects.Delete(o));
      }
      var toDelete = doc.Layers
          .Where(l => l.Name != "WPSCRedLines")
          .ToList();
      toDelete.ForEach(layer => doc.Layers.Delete(layer));

      //Clean Materials
      var toDeleteMaterials = doc.RenderMaterials.ToList();
      toDeleteMaterials.ForEach(m => doc.RenderMaterials.Remove(m));

      OnPingDocument();
      // The string holds comma-separated object ids; entries that do not parse or no longer find
      // an object are dropped, so "a,bad,b" with b deleted becomes "a".
      var guidsStr = doc.Strings.GetValue("RedLineGuids");
      if (null != guidsStr)
      {
        var guids = guidsStr.Split(',').ToList();
        List<Guid> goodGuids = new List<Guid>();
        foreach (var guid in guids)
        {
          if (!Guid.TryParse(guid, out var parsedGuid)) continue;
          if (null != Rhino.RhinoDoc.ActiveDoc.Objects.FindId(parsedGuid))
            goodGuids.Add(parsedGuid);
        }
        var newguids = string.Join(",", goodGuids);
        doc.Strings.SetString("RedLineGuids", newguids);
      }
    }
    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("A01D59A4-461B-4C6B-9062-63C451B78466");
  }
}
