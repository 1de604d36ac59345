/*
 * Edits a configured polyline interactively and writes the result back into the JSON "Properties"
 * user string on the curve. SolveInstance saves the object-snap modes, calls InsertKnot, and then
 * restores them, because InsertKnot sets its own snaps. InsertKnot asks for a curve and then a
 * point on it. Picking an existing vertex sets or removes that vertex's node entry. Picking
 * elsewhere inserts a knot into a NURBS copy, replaces the curve, and shifts node and segment keys
 * after the split. Command-line options set the node type and side before the point is picked.
 */
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Commands;
using System.Linq;
using Newtonsoft.Json;
using Grasshopper.Kernel.Parameters;

namespace EvroNo.GH.Utilities
{
  public class SetNodeTypeComponent : GH_Component
  {
    public SetNodeTypeComponent() : base("SetNodeType", "SetNT", "Description", "EvroNo", "Utilities")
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
      if (!DA.GetData<bool>(0, ref run)) return;
      if (!run) return;
      // The user's snaps are captured before InsertKnot overwrites them with End, Near and Point.
      OsnapModes userModes = Rhino.ApplicationSettings.ModelAidSettings.OsnapModes;
      InsertKnot(Rhino.RhinoDoc.ActiveDoc);
      Rhino.ApplicationSettings.ModelAidSettings.OsnapModes = userModes;
    }

    /// <summary>
    /// Returns the getter's command result when a pick does not succeed, and Failure when the curve
    /// is not a polyline, cannot become NURBS, or has no stored Properties. Otherwise it returns
    /// Success.
    /// </summary>
    public static Result InsertKnot(Rhino.RhinoDoc doc)
    {
      Rhino.ApplicationSettings.ModelAidSettings.OsnapModes =  OsnapModes.End |
          OsnapModes.Near |
          OsnapModes.Point;
      GetObject go = new GetObject();
      go.SetCommandPrompt("Выберите контур, которому требуется добавить узел");
      go.GeometryFilter = ObjectType.Curve;
      go.SubObjectSelect = false;
      // Objects selected beforehand are not used, so the curve is always picked at this prompt.
      go.EnablePreSelect(false, true);
      go.DeselectAllBeforePostSelect = true;
      go.Get();
      Result res = go.CommandResult();
      if (res != Result.Success)
        return res;

      ObjRef oRef = go.Object(0);
      var crv = oRef.Curve();
      if (crv == null)
        return Rhino.Commands.Result.Failure;

      // Only curves readable as a polyline are accepted, since vertex and segment indices are the
      // keys of the stored node and segment maps.
      if (!crv.TryGetPolyline(out Polyline polyline))
        return Result.Failure;

      NurbsCurve nurbs = crv.ToNurbsCurve();
      if (null == nurbs)
        return Rhino.Commands.Result.Failure;

      Guid id = oRef.ObjectId;
      var curveObj = doc.Objects.FindId(id);
      if (curveObj == null)
        return Rhino.Commands.Result.Failure;

      var curveProps = curveObj.Attributes.GetUserString("Properties");
      PolyProps pProps = new PolyProps();
      // Without stored Properties the curve is treated as not yet added, and nothing is changed.
      if (!String.IsNullOrEmpty(curveProps))
      {
        pProps = JsonConvert.DeserializeObject<PolyProps>(curveProps);
      }
      else
      {
        RhinoApp.WriteLine("Сначала добавьте контур в Конфигуратор!");
        return Result.Failure;
      }

      var nodes = pProps.Nodes;
      var segments = pProps.Segments;

      bool closed = polyline.IsClosed;

      var polyPoints = polyline.ToList();
      var polySegPoints = polyline.GetSegments().ToList();
      // On a closed polyline the last point repeats the first, so it is dropped to keep one entry
      // per vertex; a closed square's 5 points become 4.
      if (closed) polyPoints.RemoveAt(polyPoints.Count - 1);

      // Reparameterising to 0..1 makes the vertex parameters and the picked point's parameter
      // comparable.
      crv.Domain = new Interval(0, 1);
      List<double> pTs = new List<double>();
      foreach (var point in polyPoints)
      {
        crv.ClosestPoint(point, out double insertionPointT);
        pTs.Add(insertionPointT);
      }

      // The ends are set to exactly 0 and 1; a closed curve also gets 1 appended to close the last
      // segment, so a closed square gives 0, t1, t2, t3, 1.
      pTs[0] = 0;
      if (closed)
        pTs.Add(1);
      else pTs[pTs.Count-1] = 1;

      // Interval i runs from vertex i to vertex i+1, so its index is the segment index.
      var polyPointsT = new List<Interval>();
      for (int i = 0; i < pTs.Count - 1; ++i)
      {
        polyPointsT.Add(new Interval(pTs[i], pTs[i + 1]));
      }


      GetPoint gp = new GetPoint();
      gp.SetCommandPrompt("Поставьте узел на контуре");
      var roundedName = new Rhino.UI.LocalizeStringPair("PossiblyRounded", "ДопустимоСкругление");
      // The toggle starts On; On keeps type "r" and Off switches to "s".
      OptionToggle ot = new OptionToggle(true, "Off", "On");
      int roundedOptionIndex = gp.AddOptionToggle(roundedName, ref ot);
      string[] options = new string[] { "Auto", "Left", "Right" };
      int op = 0;
      int orientationOptionIndex = gp.AddOptionList("Orientation", options, op);
      gp.Constrain(nurbs, false);
      // Type "r" with no side is the default vertex; while both stay at these values no node entry
      // is built, and picking a vertex that has an entry removes it.
      string rType = "r";
      string rSide = null;
      string type = rType;
      string side = rSide;
      // Changing an option loops back for another pick; a picked point makes one edit and ends the
      // loop, and any other successful result ends it with Success.
      while (true)
      {
        PPNode pNode = null;
        // The node is built from the option values set on earlier passes, so an option takes
        // effect at the next point pick.
        if ((type != rType) || (side != rSide))
        {
          pNode = new PPNode() { Type = type, Side = side };
        }
        PPSegProp segProp = new PPSegProp();
        GetResult ri = gp.Get();
        if (gp.CommandResult() != Result.Success)
          return gp.CommandResult();

        if (ri == GetResult.Point)
        {
          double insertionPointTs;
          double pointParam;
          var pickedCurve = gp.PointOnCurve(out pointParam);
          var pp = pickedCurve.PointAt(pointParam);
          crv.ClosestPoint(pp, out insertionPointTs);
          // On a closed curve the seam can report 1, which is mapped to 0 so it matches vertex 0
          // rather than the appended end value.
          if (pickedCurve.IsClosed && insertionPointTs == 1)
          {
            insertionPointTs = 0;
          }
          // An exact match means the pick landed on an existing vertex, so its node entry is
          // edited instead of inserting a knot.
          if (pTs.Contains(insertionPointTs))
          {
            int polyPointT = pTs.IndexOf(insertionPointTs);
            string t = "rounded";
            if (!ot.CurrentValue)
              t = "straight";
            RhinoApp.WriteLine($"Тип вершины {polyPointT} будет изменён на {t}");
            if (nodes.ContainsKey(polyPointT))
            {
              if (pNode != null)
              {
                nodes[polyPointT] = pNode;
              }
              else nodes.Remove(polyPointT);
            }
            else if (pNode != null)
            {
              nodes.Add(polyPointT, pNode);
            }
            pProps.Nodes = nodes;
            var cpProps = JsonConvert.SerializeObject(pProps);
            Guid idd = oRef.ObjectId;
            Utils.SetObjectAttributeUserString(doc.Objects.FindId(idd), "Properties", cpProps);
          }
          else
          {
            if (null == pickedCurve)
              return Rhino.Commands.Result.Failure;
            // The knot goes in at the parameter reported by the constrained pick; the 0..1 value
            // is used only to find the split segment.
            if (!nurbs.Knots.InsertKnot(pointParam))
              return Rhino.Commands.Result.Failure;
            // The first interval that contains the pick is the split segment; with pTs 0, 0.25,
            // 0.5, 1 and a pick at 0.3, segment 1 is split.
            var segmentIndex = polyPointsT.Select((d, i) => new { dom = d, index = i }).Where(o => o.dom.IncludesParameter(insertionPointTs)).First().index;
            var newNodes = new Dictionary<int, PPNode>();
            // The new vertex follows vertex `segmentIndex`, so it gets key segmentIndex + 1.
            if (pNode != null) newNodes.Add(segmentIndex + 1, pNode);
            var newSegs = new Dictionary<int, PPSegProp>();
            foreach (var node in nodes)
            {
              // Keys up to and including the split segment keep their index and later ones move up
              // by one. With segmentIndex 1, node 2 becomes 3 and segment 1 keeps its properties.
              if (node.Key < segmentIndex + 1)
              {
                newNodes.Add(node.Key, node.Value);
              }
              else
              {
                newNodes.Add(node.Key + 1, node.Value);
              }
            }
            // Segment keys shift the same way, so the second half of the split segment, key
            // segmentIndex + 1, starts with no entry while the first half keeps the old
            // properties.
            foreach (var segment in segments)
            {
              if (segment.Key < segmentIndex + 1)
              {
                newSegs.Add(segment.Key, segment.Value);
              }
              else
              {
                newSegs.Add(segment.Key + 1, segment.Value);
              }
            }
            pProps.Nodes = newNodes;
            pProps.Segments = newSegs;
            var uProps = JsonConvert.SerializeObject(pProps);
            // FindId is called again after Replace so the new properties go onto the object that
            // is now in the document.
            doc.Objects.Replace(oRef, nurbs);

            Guid idd = oRef.ObjectId;
            Utils.SetObjectAttributeUserString(doc.Objects.FindId(idd), "Properties", uProps);
          }
          doc.Views.Redraw();
          break;
        }
        else if (ri == GetResult.Option)
        {
          if (gp.OptionIndex() == roundedOptionIndex)
          {

            type = ot.CurrentValue ? rType : "s";
          }
          else if (gp.OptionIndex() == orientationOptionIndex)
          {
            op = gp.Option().CurrentListOptionIndex;
            // List index 0, 1 and 2 map to no side, "L" and "R".
            switch(op)
            {
              case 0:
                side = null;
                break;
              case 1:
                side = "L";
                break;
              case 2:
                side = "R";
                break;
            }
          }
        }
        else break;
      }

      return Result.Success;
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override Guid ComponentGuid => new Guid("E5EC1807-B51E-4024-A0F0-EE424E0DD483");
  }
}
