/*
 * Assigns a segment type to picked polyline segments of configured curves and stores it in each
 * curve's JSON "Properties" user string. When Run is true and Type is not None, SolveInstance
 * narrows the global selection filter to curves and asks for objects through GetManyObject with
 * sub-object selection. It groups the picks by curve and rewrites each curve's Segments map, which
 * is keyed by segment index. Panels removes the stored type and keeps only materials, while other
 * types set the string from GetType. The saved filter state is restored on both exits.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvroNo.Kernel.Segments;
using Rhino.Commands;

namespace EvroNo.GH.Utilities
{
  public class SetSegmentTypeComponent : GH_Component
  {
    public SetSegmentTypeComponent() : base("SetSegmentType", "SetType", "Description", "EvroNo", "Utilities")
    {
    }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddIntegerParameter("Type", "T", "1 - Panels, 2 - Door, 3 - Closet, 4 - Glass", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddBooleanParameter("Success", "S", "", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      int selectedType = 0;
      bool run = false;
      if (!DA.GetData<bool>(1, ref run)) return;
      if (!run) return;
      // Run is checked first, so nothing is read or picked unless it is true.
      if (!DA.GetData<int>(0, ref selectedType)) return;
      SegmentType segType = (SegmentType)selectedType;

      // A None type ends the solve before any selection setting is changed.
      if (segType == SegmentType.None) return;

      // The filter state is saved here and restored both when nothing is picked and after all
      // curves are written.
      SelectionFilterSettingsState sFSS = SelectionFilterSettings.GetCurrentState();
      SelectionFilterSettings.GlobalGeometryFilter = ObjectType.Curve;

      ObjRef[] rhObjects;
      Result retval = GetManyObject($"Выберите сегменты для назначения типа {segType}. Для выбора сегмента полилинии зажмите Ctrl+Shift.", true, ObjectType.Curve, out rhObjects);
      
      if (retval != Result.Success || rhObjects == null)
      {
        RhinoApp.WriteLine("Ничего не выбрано");
        SelectionFilterSettings.UpdateFromState(sFSS);
        return;
      }

      // Grouping by object id means each curve is read and written once with all of its picked
      // component indices; picking a whole curve gives index -1.
      var segs = rhObjects.GroupBy(rO => rO.ObjectId).ToDictionary(g => g.Key, g => g.Select(i => i.GeometryComponentIndex.Index).ToList());
      var segsCurves = new List<Line>();
      
      foreach (var seg in segs)
      {
        var selectedSeg = RhinoDoc.ActiveDoc.Objects.FindId(seg.Key);
        var sProps = selectedSeg.Attributes.GetUserString("Properties");
        // A curve without a "Properties" user string has not been added to the configurator.
        if (string.IsNullOrEmpty(sProps))
        {
          RhinoApp.WriteLine("Сначала добавьте контур в Конфигуратор!");
          continue;
        }
        var pProps = JsonConvert.DeserializeObject<PolyProps>(sProps);
        var segments = pProps.Segments;
        if (!(selectedSeg.Geometry is Curve))
        {
          RhinoApp.WriteLine("Один из выбранных объектов не является кривой.");
          continue;
        }

        foreach (var s in seg.Value)
        {
          // A whole-curve pick affects every stored segment, but only for Panels: each entry keeps
          // its materials and loses its type, and entries without materials are removed. The break
          // then skips any further picks on that curve. For other types, a whole-curve pick is
          // skipped.
          if (s == -1)
          {
            if (segType != SegmentType.Panels)
              continue;
            // Keys are copied first because the loop removes and replaces dictionary entries.
            var keys = new List<int>(segments.Keys);
            foreach (var kId in keys)
            {
              var materials = segments[kId].Materials;
              if (materials == null || materials.Count == 0)
                segments.Remove(kId);
              else segments[kId] = new PPSegProp() { Materials = materials };
            }
            break;
          }
          if (segType != SegmentType.Panels)
          {
            // An existing entry keeps its other properties, such as materials, and only its Type
            // changes.
            var type = GetType(segType);
            if (segments.ContainsKey(s))
            {
              var segProp = segments[s];
              segProp.Type = type;
              segments[s] = segProp;
            }
            else
            {
              segments.Add(s, new PPSegProp() { Type = type });
            }
          }
          else
          {
            // Choosing Panels rebuilds the entry from its materials alone, dropping its type, or
            // removes it when it has no materials.
            var materials = segments.ContainsKey(s) ? segments[s].Materials : null;
            if (materials == null || materials.Count == 0)
              segments.Remove(s);
            else  segments[s] = new PPSegProp() { Materials = materials };
          }
        }
        pProps.Segments = segments;
        var uProps = JsonConvert.SerializeObject(pProps);
        SetObjectAttributeUserString(selectedSeg, "Properties", uProps);
      }
      SelectionFilterSettings.UpdateFromState(sFSS);
      DA.SetData(0, true);
    }
    /// <summary>
    /// Sets the string on a duplicate of the attributes and commits it with ModifyAttributes;
    /// returns false for a null object, an object with no document, or a failed SetUserString.
    /// </summary>
    public static bool SetObjectAttributeUserString(RhinoObject obj, string key, string value)
    {
      bool rc = false;
      if (obj != null && obj.Document != null)
      {
        ObjectAttributes att = obj.Attributes.Duplicate();
        if (att.SetUserString(key, value))
          rc = obj.Document.Objects.ModifyAttributes(obj.Id, att, true);
      }
      return rc;
    }

    /// <summary>
    /// Lets the user pick one to five objects one by one, with sub-object selection so that single
    /// polyline segments can be picked. rhObjects stays null unless the command succeeds with at
    /// least one object.
    /// </summary>
    public static Result GetManyObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
    {
      rhObjects = null;
      GetObject go = new GetObject();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      go.GeometryFilter = filter;
      go.OneByOnePostSelect = true;
      go.SubObjectSelect = true;
      go.GetMultiple(1, 5);
      Result rc = go.CommandResult();
      if (rc == Result.Success && go.ObjectCount > 0)
      {
        rhObjects = go.Objects();
      }
      go.Dispose();
      return rc;
    }

    /// <summary>
    /// Maps a type to the string stored in segment properties: None and Panels both give "panel",
    /// and an unlisted value gives an empty string.
    /// </summary>
    public static string GetType(SegmentType type)
    {
      switch(type)
      {
        case SegmentType.None:
        case SegmentType.Panels:
          return "panel";
        case SegmentType.Door:
          return "door";
        case SegmentType.Closet:
          return "closet";
        case SegmentType.Glass:
          return "glass";
        default: return "";
      }
    }
    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("B94C32A6-C720-4FB7-8C6B-F1DE66F582FC");
  }
}
