/*
 * Draws a viewport preview of a list of elevations, stacking each one above the previous along Y
 * with a 500-unit gap. SolveInstance only refills the Elevations and SelectedPanels lists from the
 * inputs. ClippingBox and DrawViewportWires then read those lists and must use the same stacking
 * rule, so that the drawn geometry stays inside the box the viewport clips to. Each cell is drawn
 * as a red outline with its ID as centred text and a linear dimension of its width.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EvroNo.GH.Preview
{
  public class ElevationPreviewComponent : GH_Component
  {
    /// <summary>
    /// Filled by SolveInstance and read by the preview overrides; list order sets the bottom-to-top
    /// stacking order on screen.
    /// </summary>
    public List<Elevation> Elevations { get; set; } = new List<Elevation>();
    public List<string> SelectedPanels { get; set; } = new List<string>();
    public List<Curve> Seams { get; set; } = new List<Curve>();
    public List<KeyValuePair<string, Plane>> Axis { get; set; } = new List<KeyValuePair<string, Plane>>();
    public ElevationPreviewComponent() : base("ElevationPreview", "EP", "Description", "EvroNo", "Display")
    {
    }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ElevationParameter(), "Elevations", "Es", "", GH_ParamAccess.list);
      pManager.AddTextParameter("Selected", "S", "Selected Panels", GH_ParamAccess.list);
      pManager.AddBooleanParameter("Bake", "B", "", GH_ParamAccess.item, false);
      // Selected and Bake may be left unconnected; when Selected is not connected, SelectedPanels
      // keeps whatever it holds after the reset below.
      pManager[1].Optional = true;
      pManager[2].Optional = true;
    }
    public override void ClearData()
    {
      Elevations.Clear();
      SelectedPanels.Clear();
      Seams.Clear();
      Axis.Clear();
      // The shared lists are emptied before the base clear, so the next solution starts with no
      // elevations.
      base.ClearData();
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // The lists are reset only on the first iteration of a solution, so data from the previous
      // solution is not kept.
      if (DA.Iteration == 0)
      {
        Elevations.Clear();
        SelectedPanels.Clear();
      }
      // Without elevations the method stops before reading the other inputs.
      if (!DA.GetDataList(0, Elevations)) return;
      DA.GetDataList(1, SelectedPanels);
      bool bake = false;
      DA.GetData(2, ref bake);
    }
    /// <summary>
    /// The union of elevation boxes, each shifted along Y as it is drawn.
    /// </summary>
    public override BoundingBox ClippingBox
    {
      get
      {
        // Starts unset so the first Union takes the first box as it is; with no elevations the
        // unset box is returned.
        var bbox = BoundingBox.Unset;
        double offsetY = 0;
        foreach (var elevation in Elevations)
        {
          // The translation matches DrawViewportWires: with heights 3000 and 2000, the second box
          // moves up by 3500 and a third by 6000.
          bbox.Union(elevation.GetBoundingBox(Transform.Translation(Vector3d.YAxis * offsetY)));
          offsetY += elevation.Height + 500;
        }
        return bbox;
      }
    }
    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
      double offsetY = 0;
      // Selected entries are expected as "prefix id"; an entry without a space is the id itself.
      var selectedIds = SelectedPanels.Select(i => i.Contains(' ') ? i.Split(' ')[1] : i).ToList();
      for (int i = 0; i < Elevations.Count; i++)
      {
        var elevation = Elevations[i];
        var xform = Transform.Translation(Vector3d.YAxis * offsetY);
        foreach (var cell in elevation.Cells)
        {
          var rect = cell.Boundary;
          rect.Transform(xform);
          var contour = rect.ToPolyline().ToPolylineCurve();
          var hatch = Hatch.Create(contour, 0, 0, 1, 0.01);

          var color = cell.GetCellColor();

          // Get dimension placement coordinates
          Plane dimplane = rect.Plane;
          // The plane keeps the rectangle's axes but sits at corner 0, so the points below are
          // local to that corner; with width 600 the dimension spans (0,0) to (600,0) and its line
          // passes through (0,-20).
          dimplane.Origin = rect.Corner(0);
          double theVal = rect.Width;
          double theOffset = 20;

          // Create linear dimension
          LinearDimension theDim = new LinearDimension(
              dimplane,
              new Point2d(0, 0), // defPoint
              new Point2d(theVal, 0),
              new Point2d(0, -theOffset));
          // The text plane is moved by the same translation as the outline, so the ID moves with
          // its cell.
          var textPlane = cell.GetTextIdPlane();
          textPlane.Transform(xform);
          Text3d text = new Text3d(
            cell.ID,
            textPlane,
            35)
          {
            FontFace = "Arial",
            HorizontalAlignment = TextHorizontalAlignment.Center,
            VerticalAlignment = TextVerticalAlignment.Middle
          };
          // A failing draw call is reported on the component as an error, and the loop goes on to
          // the next cell.
          try
          {
            args.Display.DrawCurve(contour, Color.Red, 3);
            args.Display.Draw3dText(text, Color.Black);
            args.Display.DrawAnnotation(theDim, Color.Black);
            
            
          }
          catch(Exception e)
          {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
          }
        }
        // Must match the step in ClippingBox, or the upper elevations would fall outside the
        // clipping box.
        offsetY += elevation.Height + 500;
      }
    }
    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
    }
    protected override System.Drawing.Bitmap Icon => null;
    public override Guid ComponentGuid => new Guid("8D0FDFF5-809E-479D-938E-EC5AB0AA6B69");
  }
}
