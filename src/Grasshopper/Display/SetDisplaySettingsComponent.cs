/*
 * Grasshopper component that, when Run is true, sets up the active document's Perspective view: it
 * installs a red construction plane on world XY, shows grid and axes, maximizes the view, zooms to
 * a fixed box, and edits the Rendered display mode before assigning it to that view. Before
 * checking Run, it looks up each input GUID in the document and unions the found objects' bounding
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace EvroNo.Grasshopper.Display;

public class SetDisplaySettingsComponent : GH_Component
{
    public SetDisplaySettingsComponent() : base("SetDisplaySettings", "SetDS", "Description", "EvroNo", "Display") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
        pManager.AddTextParameter("GeometryGuids", "G", "", GH_ParamAccess.list);
        pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

    protected override void SolveInstance(IGH_DataAccess DA) {
        bool build = false;
        List<string> geometriesGuid = new();
        // Run is read first, so a missing Run value ends the solve before any GUID is parsed.
        if (!DA.GetData(1, ref build)) return;
        if (!DA.GetDataList(0, geometriesGuid)) return;
        var doc = RhinoDoc.ActiveDoc;
        var boundingBox = BoundingBox.Unset;
        // Null entries are dropped here, so an empty list after filtering takes the fallback box
        // below.
        geometriesGuid = geometriesGuid.Where(g => g != null).ToList();
        // The fallback box spans 3000 units in X and Y, centred on the origin, and rises from z 0
        // to 3000.
        if (geometriesGuid.Count == 0)
            boundingBox = new BoundingBox(new Point3d(-1500, -1500, 0), new Point3d(1500, 1500, 3000));
        else {
            for (int i = 0; i < geometriesGuid.Count; i++) {
                string g = geometriesGuid[i];
                if (g == null) { continue; }
                // Guid.Parse throws FormatException on any string that is not a GUID, which aborts
                // the whole solve.
                var guid = Guid.Parse(g);
                var geom = doc.Objects.FindId(guid);
                if (geom != null) {
                    if (boundingBox.Volume == 0)
                        boundingBox = geom.Geometry.GetBoundingBox(false);
                    else
                        boundingBox.Union(geom.Geometry.GetBoundingBox(false));
                }
            }
            foreach (string item in geometriesGuid) {
                if (item == null) { continue; }
                var guid = Guid.Parse(item);
                var geom = doc.Objects.FindId(guid);
                if (geom != null) {
                    boundingBox.Union(geom.Geometry.GetBoundingBox(false));
                }
            }
        }
        // Viewport and display-mode changes happen only when Run is true; the object lookups above
        // still run on every solve.
        if (!build) return;


        var constrGrid = new ConstructionPlane {
            Name = "WPSC",
            Plane = Plane.WorldXY,
            GridSpacing = 100,
            GridLineCount = 100,
            DepthBuffered = false,
            ThickLineColor = Color.Red,
            ThinLineColor = Color.Red,
            GridXColor = Color.Red,
            GridYColor = Color.Red,
            ThickLineFrequency = 10,
        };

        var modelV = RhinoDoc.ActiveDoc.Views.Find("Perspective", true);
        RhinoDoc.ActiveDoc.Views.ActiveView = modelV;
        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetConstructionPlane(constrGrid);

        //Activate construction plane
        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionGridVisible = true;
        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionAxesVisible = true;

        RhinoDoc.ActiveDoc.Views.ActiveView.Maximized = true;

        // The zoom target is fixed at 10000 by 10000 units in plan and 2500 high, independent of
        // the input objects.
        var box = new BoundingBox(new Point3d(-5000, -5000, 0), new Point3d(5000, 5000, 2500));
        RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(box);

        var regMode = DisplayModeDescription.FindByName("Rendered");
        regMode.DisplayAttributes.ViewSpecificAttributes.DrawGrid = true;
        regMode.DisplayAttributes.ViewSpecificAttributes.DrawGridAxes = true;

        regMode.DisplayAttributes.MeshSpecificAttributes.MeshWireThickness = 0;
        regMode.DisplayAttributes.MeshSpecificAttributes.ShowMeshWires = false;
        regMode.DisplayAttributes.FillMode = DisplayPipelineAttributes.FrameBufferFillMode.SolidColor;
        regMode.DisplayAttributes.SetFill(Color.Gray);
        // UpdateDisplayMode writes the edited attributes back to the named Rendered mode, so every
        // viewport using that mode shows the gray solid background without mesh wires.
        DisplayModeDescription.UpdateDisplayMode(regMode);
        doc.Views.Redraw();

        doc.Views.ActiveView.ActiveViewport.DisplayMode = regMode;
    }
    protected override Bitmap Icon => null;

    /// <summary>
    /// Grasshopper identifies this component in saved definitions by this GUID, so changing it
    /// breaks existing files.
    /// </summary>
    public override Guid ComponentGuid => new Guid("0CADC542-BD62-41B3-84D9-13390D8DC11D");
}
